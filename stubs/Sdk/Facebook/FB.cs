// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): one local account, set by FB_USER_ID and FB_USER_NAME,
// whose friends are the accounts of FB_FRIENDS.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get; private set; }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
		}

		/// <summary>
		/// Signs in the account of FB_USER_ID; without it the login answers cancelled.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string userId = Environment.GetEnvironmentVariable("FB_USER_ID");
			Result result;
			if (string.IsNullOrEmpty(userId))
			{
				result = new Result(new Dictionary<string, object> { { "cancelled", true } }, null, true);
			}
			else
			{
				IsLoggedIn = true;
				result = new Result(new Dictionary<string, object> { { "user_id", userId } }, null, false);
			}
			callback?.Invoke(result);
		}

		public static void LogOut()
		{
			IsLoggedIn = false;
		}

		/// <summary>
		/// "me" answers the account's id and the fields asked for (name by default); "me/friends" answers
		/// the page (formData offset and limit) of the accounts in FB_FRIENDS ("id:name,id:name"); any
		/// other query (the invitable friends) answers an empty list.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			string[] parts = query.TrimStart('/').Split('?');
			Dictionary<string, object> answer = new Dictionary<string, object>();
			if (parts[0] == "me")
			{
				string name = Environment.GetEnvironmentVariable("FB_USER_NAME");
				if (string.IsNullOrEmpty(name))
				{
					name = "Facebook Player";
				}
				int space = name.IndexOf(' ');
				Dictionary<string, object> account = new Dictionary<string, object>
				{
					{ "name", name },
					{ "first_name", space < 0 ? name : name.Substring(0, space) },
					{ "last_name", space < 0 ? string.Empty : name.Substring(space + 1) }
				};
				answer["id"] = Environment.GetEnvironmentVariable("FB_USER_ID");
				string fields = parts.Length > 1 && parts[1].StartsWith("fields=") ? parts[1].Substring("fields=".Length) : "name";
				foreach (string field in fields.Split(','))
				{
					if (account.ContainsKey(field))
					{
						answer[field] = account[field];
					}
				}
			}
			else
			{
				List<object> friends = new List<object>();
				string setting = Environment.GetEnvironmentVariable("FB_FRIENDS");
				if (parts[0] == "me/friends" && !string.IsNullOrEmpty(setting))
				{
					foreach (string pair in setting.Split(','))
					{
						string[] idName = pair.Split(':', 2);
						friends.Add(new Dictionary<string, object> { { "id", idName[0].Trim() }, { "name", idName[1].Trim() } });
					}
				}
				string value;
				int offset = null != formData && formData.TryGetValue("offset", out value) ? int.Parse(value) : 0;
				int limit = null != formData && formData.TryGetValue("limit", out value) ? int.Parse(value) : friends.Count;
				offset = Math.Min(offset, friends.Count);
				answer["data"] = friends.GetRange(offset, Math.Min(limit, friends.Count - offset));
				answer["summary"] = new Dictionary<string, object> { { "total_count", (long)friends.Count } };
			}
			callback?.Invoke(new Result(answer, null, false));
		}

		public static class Canvas
		{
			/// <summary>
			/// There is no Facebook canvas here: every payment answers unpaid.
			/// </summary>
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				string error = "payment not made: there is no Facebook canvas";
				callback?.Invoke(new Result(new Dictionary<string, object> { { "error", error } }, error, false));
			}
		}
	}
}
