using System;
using System.Reflection;
using System.Text;
using MiniJSON;
using UnityEngine;
using Xunit;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;
using List = System.Collections.Generic.List<object>;

/// The project's foundation classes: Dictionary's reads and commit queue, Helper's number rules,
/// Engine's delayed dispatch and Ease, Session's status push and Api's error parsing.
public class FoundationTests
{
	const string kUserStatusCacheKey = "com.aob.cache.UserStatusMetaPending.0";

	public FoundationTests()
	{
		PlayerLoopHost.Reset();
		PlayerLoopHost.PlayerPrefsPath = null;
	}

	[Fact]
	public void DictionaryReadsConvertValuesAndFallBackToDefaults()
	{
		Dictionary dict = (Dictionary)Json.Deserialize(
			"{\"long\":42,\"double\":2.75,\"text\":\"17\",\"fraction\":\"0.5\",\"word\":\"abc\",\"yes\":true,\"no\":false,"
			+ "\"one\":1,\"zero\":0,\"flag\":\"false\",\"none\":null,\"object\":{\"k\":\"v\"},\"array\":[1,\"x\"],"
			+ "\"big\":9007199254740993}");
		dict.Add("int", 7);
		dict.Add("float", 1.5f);

		// Numbers of every stored type and numeric strings; a double is truncated to an int.
		Assert.Equal(42, dict.intValueForKey("long"));
		Assert.Equal(2, dict.intValueForKey("double"));
		Assert.Equal(17, dict.intValueForKey("text"));
		Assert.Equal(7, dict.intValueForKey("int"));
		Assert.Equal(1, dict.intValueForKey("yes"));
		Assert.Equal(9007199254740993L, dict.longValueForKey("big"));
		Assert.Equal(7L, dict.longValueForKey("int"));
		Assert.Equal(2.75f, dict.floatValueForKey("double"));
		Assert.Equal(42f, dict.floatValueForKey("long"));
		Assert.Equal(1.5f, dict.floatValueForKey("float"));
		Assert.Equal(0.5f, dict.floatValueForKey("fraction"));

		// Missing, null and non-numeric values give the default.
		Assert.Equal(0, dict.intValueForKey("missing"));
		Assert.Equal(5, dict.intValueForKey("missing", 5));
		Assert.Equal(5, dict.intValueForKey("word", 5));
		Assert.Equal(5, dict.intValueForKey("none", 5));
		Assert.Equal(3L, dict.longValueForKey("object", 3));
		Assert.Equal(10f, dict.floatValueForKey("missing", 10));
		// A missing section passed on as null reads as empty.
		Dictionary absent = dict.dictionaryForKey("missing");
		Assert.Equal(4, absent.intValueForKey("k", 4));
		Assert.Equal("d", absent.stringValueForKey("k", "d"));
		Assert.Null(absent.dictionaryForKey("k"));

		// Bools: true/false, numbers and their strings; "only an explicit false fails".
		Assert.True(dict.boolValueForKey("yes"));
		Assert.False(dict.boolValueForKey("no", true));
		Assert.True(dict.boolValueForKey("one"));
		Assert.False(dict.boolValueForKey("zero", true));
		Assert.False(dict.boolValueForKey("flag", true));
		Assert.True(dict.boolValueForKey("text"));
		Assert.True(dict.boolValueForKey("missing", true));
		Assert.False(dict.boolValueForKey("missing"));
		Assert.True(dict.boolValueForKey("word", true));

		// Strings: numbers read as their text; missing, null and nested values give the default.
		Assert.Equal("abc", dict.stringValueForKey("word"));
		Assert.Equal("42", dict.stringValueForKey("long"));
		Assert.Equal("2.75", dict.stringValueForKey("double"));
		Assert.Null(dict.stringValueForKey("missing"));
		Assert.Null(dict.stringValueForKey("none"));
		Assert.Equal("-", dict.stringValueForKey("object", "-"));

		// Nested objects and arrays; anything else gives the default.
		Assert.Equal("v", dict.dictionaryForKey("object").stringValueForKey("k"));
		Assert.Null(dict.dictionaryForKey("array"));
		Assert.Null(dict.dictionaryForKey("missing"));
		Assert.Equal(2, dict.listForKey("array").Count);
		Assert.Null(dict.listForKey("object"));
		List fallback = new List();
		Assert.Same(fallback, dict.listForKey("missing", fallback));

		// objectForKey: default(T) when missing or not a T.
		Assert.Equal("abc", dict.objectForKey<string>("word"));
		Assert.Null(dict.objectForKey<string>("long"));
		Assert.Null(dict.objectForKey<Dictionary>("missing"));
		Assert.IsType<List>(dict.objectForKey<object>("array"));
	}

	[Fact]
	public void ForeachKVPConvertsValuesAndTheStaticFormSkipsNull()
	{
		// JSON numbers are long, in-memory ones int: both read as the delegate's type.
		Dictionary levels = (Dictionary)Json.Deserialize("{\"3\":2,\"5\":1}");
		levels.Add("8", 4);
		long sum = 0;
		string keys = "";
		Dictionary.foreachKVP(levels, delegate(string key, long value) { keys += key; sum += value; });
		Assert.Equal("358", keys);
		Assert.Equal(7L, sum);

		Dictionary.foreachKVP(null, delegate(string key, long value) { throw new InvalidOperationException(); });

		Dictionary balls = (Dictionary)Json.Deserialize("{\"4\":\"2\",\"6\":3}");
		string pairs = "";
		balls.foreachKVP<string>((key, value) => { pairs += key + "=" + value + ";"; });
		Assert.Equal("4=2;6=3;", pairs);

		Dictionary sections = (Dictionary)Json.Deserialize("{\"a\":{\"stars\":3}}");
		int stars = 0;
		sections.foreachKVP<Dictionary>((key, value) => { stars += value.intValueForKey("stars"); });
		Assert.Equal(3, stars);
	}

	[Fact]
	public void CommitQueueKeepsDeltasCommittedDuringAPush()
	{
		Dictionary queue = new Dictionary();
		string version;
		Assert.Null(queue.getPush(out version));
		Assert.Null(version);

		// The first delta is queued as it is: a spend keeps its sign.
		queue.commit(status(-3, 25, -1));
		queue = roundTrip(queue);

		Dictionary push = queue.getPush(out version);
		Assert.Equal("1", version);
		Assert.Equal(-3f, push.floatValueForKey("gold"));
		Assert.Equal(25f, push.floatValueForKey("silver"));
		Assert.Equal(-1, push.intValueForKey("lifes_num"));

		// Deltas committed while the push is in flight merge into one pending delta, persisted in
		// between.
		queue = roundTrip(queue);
		queue.commit(status(0, 5, 0));
		queue = roundTrip(queue);
		queue.commit(status(7, 0, 0));
		queue = roundTrip(queue);

		// Until confirmed, the same push goes again with its version.
		push = queue.getPush(out version);
		Assert.Equal("1", version);
		Assert.Equal(3, push.Count);
		Assert.Equal(-3f, push.floatValueForKey("gold"));

		queue.markPushDone();
		queue = roundTrip(queue);

		push = queue.getPush(out version);
		Assert.Equal("3", version);
		Assert.Equal(2, push.Count);
		Assert.Equal(7f, push.floatValueForKey("gold"));
		Assert.Equal(5f, push.floatValueForKey("silver"));

		queue.markPushDone();
		Assert.Null(queue.getPush(out version));
	}

	[Fact]
	public void HelperNumberRules()
	{
		// roundUp is the ceiling: 150/40 = 3.75 gives 4.
		Assert.Equal(4f, Helper.roundUp(150f / 40f));
		Assert.Equal(4f, Helper.roundUp(4f));
		Assert.Equal(-1f, Helper.roundUp(-1.5f));

		// stepValue moves by at most maxStep and stops at the target, from either side.
		Assert.Equal(0.5f, Helper.stepValue(0.25f, 1f, 0.25f));
		Assert.Equal(1f, Helper.stepValue(0.9f, 1f, 0.25f));
		Assert.Equal(0f, Helper.stepValue(0.1f, 0f, 0.5f));
		Assert.Equal(2f, Helper.stepValue(3f, 0f, 1f));
		Assert.Equal(1f, Helper.stepValue(1f, 1f, 0.5f));

		Assert.Equal(10f, Helper.nonZeroValue(0f, 10f));
		Assert.Equal(3f, Helper.nonZeroValue(3f, 10f));

		// formatNumber groups thousands; a float keeps up to two decimals, a long none.
		Assert.Equal("1,234,567", Helper.formatNumber(1234567L));
		Assert.Equal("1,234.5", Helper.formatNumber(1234.5f));
		Assert.Equal("1,234", Helper.formatNumber((long)1234.5f));
		Assert.Equal("0.33", Helper.formatNumber(1f / 3f));
		Assert.Equal("-250", Helper.formatNumber(-250));
		Assert.Equal("0", Helper.formatNumber(0));

		// formatTime: a countdown clock in whole seconds, rounded up.
		Assert.Equal("1:06", Helper.formatTime(65.2f, false));
		Assert.Equal("0:09", Helper.formatTime(9f, false));
		Assert.Equal("1:02:05", Helper.formatTime(3725f, false));
		Assert.Equal("0:00", Helper.formatTime(-2f, false));
		Assert.Equal("1m 05s", Helper.formatTime(65f, true));
		Assert.Equal("1h 02m", Helper.formatTime(3725f, true));
	}

	[Fact]
	public void EngineDispatchesAfterTheDelayOnTheMainLoop()
	{
		string log = "";
		Engine engine = Engine.sharedEngine;
		engine.dispatchAfter(0.5f, delegate { log += "a"; });
		engine.dispatchAfter(0f, delegate
		{
			log += "z";
			// Queued while running: waits for a later frame.
			engine.dispatchAfter(0f, delegate { log += "n"; });
		});
		engine.dispatchShort(delegate { log += "s"; });
		engine.dispatchMedium(delegate { log += "m"; });

		PlayerLoopHost.RunFrame(0.04f);
		Assert.Equal("z", log);
		PlayerLoopHost.RunFrame(0.04f);
		Assert.Equal("zn", log);

		// Real time: a frozen game (the victory popup sets timeScale 0) does not hold the calls.
		Time.timeScale = 0;
		PlayerLoopHost.RunFrame(0.04f);
		Assert.Equal("zns", log);
		PlayerLoopHost.RunFrame(0.3f);
		Assert.Equal("zns", log);
		PlayerLoopHost.RunFrame(0.2f);
		Assert.Equal("znsam", log);

		PlayerLoopHost.RunFrame(1f);
		Assert.Equal("znsam", log);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void EaseRunsForItsDurationAndCancels()
	{
		float value = -1;
		int completed = 0;
		// With the last argument the speed is a duration: 2 seconds here.
		Ease ease = Ease.start(Ease.LinearInterpolation, delegate(float v) { value = v; }, delegate { completed++; }, 10f, 30f, 2f, true);
		Assert.Equal(10f, value);

		PlayerLoopHost.RunFrame(0.5f);
		Assert.Equal(15f, value, 3);
		PlayerLoopHost.RunFrame(1f);
		Assert.Equal(25f, value, 3);
		Assert.True(ease);
		PlayerLoopHost.RunFrame(1f);
		Assert.Equal(30f, value);
		Assert.Equal(1, completed);
		Assert.False(ease);

		// Without it the speed is a rate (1 / duration); cancel stops it without the completion.
		ease = Ease.start(Ease.QuinticEaseOut, delegate(float v) { value = v; }, delegate { completed++; }, 0f, 1f, 4f);
		PlayerLoopHost.RunFrame(0.125f);
		Assert.Equal(Ease.QuinticEaseOut(0.5f), value, 4);
		ease.cancel();
		PlayerLoopHost.RunFrame(1f);
		Assert.Equal(Ease.QuinticEaseOut(0.5f), value, 4);
		Assert.Equal(1, completed);
		Assert.False(ease);
	}

	[Fact]
	public void SessionPushesCommittedStatusThroughApiUser()
	{
		GameObject go = new GameObject("Session");
		go.AddComponent<ApiUser>();
		Session session = go.AddComponent<Session>();
		MethodInfo pushPending = typeof(Session).GetMethod("pushUserStatusMetaPending", BindingFlags.NonPublic | BindingFlags.Instance);

		// The commit made before a pass goes out as it is: a spend keeps its sign.
		session.commitUserStatusMeta(status(-3, 25, -1));
		pushPending.Invoke(session, null);

		URLRequest[] requests = UnityEngine.Object.FindObjectsOfType<URLRequest>();
		Assert.Single(requests);
		string url = requests[0].URL;
		Assert.Contains("actions/user/set_status?base64=true&post=", url);
		Assert.EndsWith("&version=1", url);

		// The payload survives the query string: escaped Base64 of the delta's JSON.
		string post = queryValue(url, "post");
		Assert.DoesNotContain("+", post);
		Assert.DoesNotContain("/", post);
		Dictionary payload = (Dictionary)Json.Deserialize(Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(post))));
		Assert.Equal(-3f, payload.floatValueForKey("gold"));
		Assert.Equal(25f, payload.floatValueForKey("silver"));
		Assert.Equal(-1, payload.intValueForKey("lifes_num"));
		Assert.Equal(3, payload.Count);

		// The queue Session persists holds the push in flight.
		Dictionary persisted = (Dictionary)Json.Deserialize(PlayerPrefs.GetString(kUserStatusCacheKey));
		string version;
		Assert.Equal(25f, persisted.getPush(out version).floatValueForKey("silver"));
		Assert.Equal("1", version);

		// A commit during the push is persisted as pending; no second request starts.
		session.commitUserStatusMeta(status(2, 0, 0));
		pushPending.Invoke(session, null);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<URLRequest>());

		// What the confirmed push leaves (markPushDone, as ApiUser does on success) is the later
		// delta, under the next version.
		persisted = (Dictionary)Json.Deserialize(PlayerPrefs.GetString(kUserStatusCacheKey));
		persisted.markPushDone();
		Dictionary next = persisted.getPush(out version);
		Assert.Equal("2", version);
		Assert.Single(next);
		Assert.Equal(2f, next.floatValueForKey("gold"));
	}

	[Fact]
	public void ApiParsesErrorsOfAParsedReply()
	{
		Api api = new GameObject("Api").AddComponent<Api>();

		// A list of errors is joined by newlines; one string stands alone; anything else is no message.
		Assert.Equal("a\nb\nc", api.findPossibleErrorMessage(parse("{\"errors\":[\"a\",\"b\",\"c\"]}")));
		Assert.Equal("Email taken", api.findPossibleErrorMessage(parse("{\"errors\":\"Email taken\"}")));
		Assert.Null(api.findPossibleErrorMessage(parse("{\"errors\":5}")));
		Assert.Null(api.findPossibleErrorMessage(parse("{\"errors\":[]}")));
		Assert.Null(api.findPossibleErrorMessage(parse("{}")));
		Assert.Null(api.findPossibleErrorMessage(null));

		// A valid user, or an invalid one without a message, is no error.
		Assert.Null(api.checkIfUserIsValid(parse("{\"valid\":true,\"errors\":[\"ignored\"]}")));
		Assert.Null(api.checkIfUserIsValid(parse("{\"valid\":false}")));

		Error taken = api.checkIfUserIsValid(parse("{\"valid\":false,\"errors\":[\"Username taken\",\"Try another\"]}"));
		Assert.Equal(ApiError.kDomain, taken.domain);
		Assert.Equal((int)ApiError.Code.UserEmailAlreadyExists, taken.code);
		Assert.Equal("Username taken\nTry another", taken.message);

		// A soft-deleted id wins over the message and travels in userInfo; the code's text fills in.
		Error deleted = api.checkIfUserIsValid(parse("{\"valid\":false,\"soft_deleted\":17,\"errors\":\"x\"}"));
		Assert.Equal((int)ApiError.Code.UserAccountNeedsReactivation, deleted.code);
		Assert.Equal(17, deleted.userInfo.intValueForKey("id"));
		Assert.Equal("This account has been deactivated.\nDo you want to reactivate it?", deleted.message);

		// The reply's token flag: only an explicit false fails.
		Assert.True(api.validateToken(parse("{}")));
		Assert.False(api.validateToken(parse("{\"token\":false}")));
		Assert.False(api.validateToken(null));
	}

	static UserStatusMeta status(float gold, float silver, int lifes)
	{
		UserStatusMeta meta = new UserStatusMeta();
		meta.gold = gold;
		meta.silver = silver;
		meta.lifesNum = lifes;
		return meta;
	}

	static Dictionary roundTrip(Dictionary dict)
	{
		return (Dictionary)Json.Deserialize(Json.Serialize(dict));
	}

	static Dictionary parse(string json)
	{
		return (Dictionary)Json.Deserialize(json);
	}

	static string queryValue(string url, string name)
	{
		foreach (string pair in url.Substring(url.IndexOf('?') + 1).Split('&'))
		{
			if (pair.StartsWith(name + "="))
			{
				return pair.Substring(name.Length + 1);
			}
		}
		return null;
	}
}
