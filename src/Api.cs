/*
 * Shared base for API clients: builds endpoint URLs, turns common JSON reply fields into errors
 * and hands typed replies to caller delegates. Its static refresh state lets InvalidToken failures
 * from any instance share one token refresh.
 */
using UnityEngine;

public class Api : MonoBehaviour
{
	/// <summary>
	/// Read once. The environment variable overrides the built-in address, and endpoint paths are
	/// appended directly after its trailing slash.
	/// </summary>
	public static readonly string BASE_URL = System.Environment.GetEnvironmentVariable("GAME_API_URL") ?? "https://mobile.game.example/api/v1/";

	public delegate void RESPONSE_HANDLER<T>(T responseData) where T : ResponseData__;

    // # Public methods

	public class ResponseData__
    {
        #region public properties
        public Error error;
        #endregion
    }

	public class RefreshTokenResponseData__ : ResponseData__
	{
		public string token;

		public bool success
		{
			get { return !string.IsNullOrEmpty(token); }
		}
	}

    public delegate void REFRESH_TOKEN_CALLBACK(string tokenToRefresh, REFRESH_TOKEN_COMPLETION refreshTokenCompletion);
	public delegate void REFRESH_TOKEN_COMPLETION(RefreshTokenResponseData__ refreshTokenResponseData);

	/// <summary>
	/// A null handler drops the reply without recording the error. A null reply still reaches the
	/// handler.
	/// </summary>
	protected void sendResponse<T>(T responseData, Error error, RESPONSE_HANDLER<T> responseHandler) where T : ResponseData__
    {
        if (responseHandler != null)
        {
            if (responseData != null)
            {
                responseData.error = error;
            }
            responseHandler(responseData);
        }
    }

	public URLRequest apiRequest(string api)
	{
		return URLRequest.requestWithURL(BASE_URL + api);
	}

	public bool validateToken(Dictionary dict)
	{
		if (dict == null)
		{
			return false;
		}
		return dict.boolValueForKey("token", true);
	}

	/// <summary>
	/// A list under "errors" is joined with newlines, e.g. ["Taken","Too short"] gives "Taken\nToo
	/// short". A plain string is returned as is. An empty list, any other type or a missing key
	/// gives null.
	/// </summary>
	public string findPossibleErrorMessage(Dictionary json)
	{
		if (json == null)
		{
			return null;
		}

		object errors = json.objectForKey<object>("errors");
		string message = null;
		if (errors != null)
		{
			try
			{
				List errorsList = (List)errors;
				if (errorsList.Count > 0)
				{
					message = (string)errorsList[0];
					for (int i = 1; i < errorsList.Count; i++)
					{
						message += "\n" + (string)errorsList[i];
					}
				}
			}
			catch (System.InvalidCastException)
			{
				try
				{
					message = (string)errors;
				}
				catch (System.InvalidCastException)
				{
				}
			}
		}
		return message;
	}

	/// <summary>
	/// For an invalid reply, a nonzero soft_deleted id gives a reactivation error carrying that id
	/// in userInfo; otherwise any server message gives an email-exists error. A valid reply, or an
	/// invalid one with neither field, gives null.
	/// </summary>
	public Error checkIfUserIsValid(Dictionary json)
	{
		bool valid = json.boolValueForKey("valid", false);
		if (!valid)
		{
			int softDeletedId = json.intValueForKey("soft_deleted", 0);
			if (softDeletedId != 0)
			{
				Dictionary userInfo = new Dictionary();
				userInfo.Add("id", softDeletedId);
				return new ApiError(ApiError.Code.UserAccountNeedsReactivation, null, userInfo);
			}

			string possibleErrorMessage = findPossibleErrorMessage(json);
			if (possibleErrorMessage != null)
			{
				return new ApiError(ApiError.Code.UserEmailAlreadyExists, possibleErrorMessage);
			}
		}
		return null;
	}

	/// <summary>
	/// Returns true whenever the error is InvalidToken and a callback is installed. The first such
	/// call starts the callback, and later calls before it completes only queue their completion.
	/// On completion, every queued completion gets the same reply, then the queue and flag are
	/// reset so the next failure starts a fresh refresh.
	/// </summary>
	public bool refreshTokenIfNeededForError(Error error, string tokenToRefresh, REFRESH_TOKEN_COMPLETION refreshTokenCompletion)
	{
		if (error != null && error.code == (int)ApiError.Code.InvalidToken && RefreshTokenCallbackFunc != null)
		{
			if (!ms_isRunningRefreshTokenCallbackFunc)
			{
				ms_isRunningRefreshTokenCallbackFunc = true;
				if (refreshTokenCompletion != null)
				{
					ms_runningRefreshTokenCallbackFuncCompletionsList.Add(refreshTokenCompletion);
				}
				RefreshTokenCallbackFunc(tokenToRefresh, delegate(RefreshTokenResponseData__ refreshTokenResponseData) {
					foreach (REFRESH_TOKEN_COMPLETION completion in ms_runningRefreshTokenCallbackFuncCompletionsList)
					{
						completion(refreshTokenResponseData);
					}
					ms_runningRefreshTokenCallbackFuncCompletionsList.Clear();
					ms_isRunningRefreshTokenCallbackFunc = false;
				});
			}
			else if (refreshTokenCompletion != null)
			{
				ms_runningRefreshTokenCallbackFuncCompletionsList.Add(refreshTokenCompletion);
			}
			return true;
		}
		return false;
	}
	
    /// <summary>
    /// While null, no refresh is attempted and refreshTokenIfNeededForError returns false.
    /// </summary>
    public static REFRESH_TOKEN_CALLBACK RefreshTokenCallbackFunc = null;

    /// <summary>
    /// Static, so this state is shared by every Api subclass and instance.
    /// </summary>
    private static bool                                             ms_isRunningRefreshTokenCallbackFunc = false;
	private static System.Collections.Generic.List<REFRESH_TOKEN_COMPLETION>	ms_runningRefreshTokenCallbackFuncCompletionsList = new System.Collections.Generic.List<REFRESH_TOKEN_COMPLETION>();
}
