/*
 * Account calls against the game API: sign-up or login by Facebook, by device username and by
 * email through a native form, plus username change and token refresh. Each call builds a query
 * string on an endpoint path and starts a URLRequest via apiRequest. In the completion it turns
 * the JSON reply into a typed response whose error field is set before the handler runs. The
 * sign-up variants funnel into processSignup, which validates the user and decodes its metadata.
 */
using UnityEngine;
using System.Collections.Generic;

public class ApiAuth : Api
{
	public const string kApiAuthLoginOrSignupWithEmailNotification      = "kApiAuthLoginOrSignupWithEmailNotification";

	/// <summary>
	/// Endpoint paths relative to BASE_URL. As serialized fields, they can be changed per instance
	/// in the Unity inspector.
	/// </summary>
	[SerializeField]
	private string m_signupApi                                          = "user/signup";
    [SerializeField]
    private string m_signupWithUsernameApi                              = "user/signup_device";
    [SerializeField]
	private string m_changeUsernameApi                                  = "actions/user/change_username";
	[SerializeField]
	private string m_refreshTokenApi                                    = "user/reftoken";

	/// <summary>
	/// userMetaDict is the raw "user" object and userMeta its decoded form. accessToken is filled
	/// only when that decoding produced a value.
	/// </summary>
	public class ResponseData : ResponseData__
	{
		public Dictionary							userMetaDict = null;
		public UserMeta								userMeta = null;
        public string                               accessToken = null;
	}

    public class ChangeUsernameResponseData : ResponseData__
    {
        public string username;
    }

	// Response Handlers

	private RESPONSE_HANDLER<ResponseData>			m_loginOrSignupWithEmailResponseHandler = null;


    /// <summary>
    /// The sign-up fields are base64-encoded into one "post" query value. The handler always gets a
    /// ResponseData: on a transport error or an invalid user only error is set. Otherwise the user
    /// fields are filled, and accessToken stays null if the metadata could not be decoded.
    /// </summary>
    private void processSignup(Dictionary signupDict, string signupApi, RESPONSE_HANDLER<ResponseData> responseHandler)
    {
        ResponseData finalResponseData = new ResponseData();

        string apiRequestParams = string.Format("{0}?base64=true&post={1}", signupApi, Helper.base64Encode(signupDict));
        apiRequest(apiRequestParams).start( delegate(URLRequest request, Error error) {
            request.debugPrint();

            Error responseError = error;
            Dictionary json = request.responseJson;
			if (responseError == null)
			{
				responseError = checkIfUserIsValid(json);
				if (responseError == null)
				{
					Dictionary userMetaDict = json.dictionaryForKey("user");

					// #UserMeta

					finalResponseData.userMetaDict = userMetaDict;
					finalResponseData.userMeta = MetaDataDecoder.decodeUserMeta(userMetaDict);

					if (finalResponseData.userMeta != null)
					{
		                finalResponseData.accessToken = json.stringValueForKey("token", null);
                    }
				}
			}

            // Set directly rather than through sendResponse, so the error is recorded even when no
            // handler is given.
            finalResponseData.error = responseError;

            if (responseHandler != null)
            {
                responseHandler(finalResponseData);
            }
        });
    }

	/// <summary>
	/// Social fields are sent only as a pair of non-empty values, and email and password only when
	/// non-empty. Both names and the device id are always sent.
	/// </summary>
	private void signup(string firstName, string lastName, string email, string password, string socialPlatform, string socialId, RESPONSE_HANDLER<ResponseData> responseHandler)
    {
        Dictionary signupDict = new Dictionary();
        if (!string.IsNullOrEmpty(socialPlatform) && !string.IsNullOrEmpty(socialId))
        {
            signupDict.Add("social", socialPlatform);
            signupDict.Add("id_social", socialId);
        }
        signupDict.Add("fname", Helper.safeString(firstName));
        signupDict.Add("lname", Helper.safeString(lastName));
		if (!string.IsNullOrEmpty(email))
		{
			signupDict.Add("email", email);
		}
		if (!string.IsNullOrEmpty(password))
		{
			signupDict.Add("password", password);
		}
		signupDict.Add("id_device", Device.currentDevice.uniqueIdentifierEXT);

        processSignup(signupDict, m_signupApi, responseHandler);
    }

    /// <summary>
    /// Works in two stages. preResponseHandler hears only failures of the first callback.
    /// responseHandler hears failures of the second or, on success, the result of a Facebook
    /// sign-up with no password.
    /// </summary>
    public void loginOrSignupWithFacebook(RESPONSE_HANDLER<ResponseData> preResponseHandler, RESPONSE_HANDLER<ResponseData> responseHandler)
    {
        ApiSocial.sharedApi.loginWithFacebook(delegate(ApiSocial.LoginResponseData responseData)
        {
            if (responseData.error != null)
            {
                sendResponse<ResponseData>(new ResponseData(), responseData.error, preResponseHandler);
            }
        },
        delegate(ApiSocial.LoginResponseData responseData)
        {
            if (responseData.error != null)
            {
                sendResponse<ResponseData>(new ResponseData(), responseData.error, responseHandler);
            }
            else
            {
                signup(responseData.firstName, responseData.lastName, responseData.email, null, "facebook", responseData.id, responseHandler);
            }
		}
        );
    }

    /// <summary>
    /// Device-based sign-up posts only the username and device id, then follows the same validation
    /// path as the other sign-ups.
    /// </summary>
    public void loginOrSignupWithUsername(string username, RESPONSE_HANDLER<ResponseData> responseHandler)
    {
        Dictionary signupDict = new Dictionary();
        signupDict.Add("username", username);
        signupDict.Add("id_device", Device.currentDevice.uniqueIdentifierEXT);

        processSignup(signupDict, m_signupWithUsernameApi, responseHandler);
    }

    public void changeUsername(string newUsername, string accessToken, RESPONSE_HANDLER<ChangeUsernameResponseData> responseHandler)
    {
        // The username is escaped for the query string; the token goes as given.
        string apiRequestParams = string.Format("{0}?username={1}&token={2}", m_changeUsernameApi, System.Uri.EscapeDataString(newUsername), accessToken);
        apiRequest(apiRequestParams).start(delegate(URLRequest request, Error error) {
            request.debugPrint();

            ChangeUsernameResponseData responseData = new ChangeUsernameResponseData();

            Error responseError = error;
            if (responseError == null)
            {
                Dictionary json = request.responseJson;

                // A reply with valid false but no message yields neither an error nor a username,
                // so the caller sees a null username with a null error.
                bool valid = json.boolValueForKey("valid", false);
                if (valid == false)
                {
                    string possibleErrorMessage = findPossibleErrorMessage(json);
                    if (possibleErrorMessage != null)
                    {
                        responseError = new ApiError(ApiError.Code.Generic, possibleErrorMessage);
					}
				}
				else
				{
					// The username is echoed from the request, not read from the reply.
					responseData.username = newUsername;
				}
			}

			sendResponse<ChangeUsernameResponseData>(responseData, responseError, responseHandler);
		});
    }

    public void refreshToken(string accessToken, RESPONSE_HANDLER<RefreshTokenResponseData__> responseHandler)
    {
        string apiRequestParams = m_refreshTokenApi + "?token=" + accessToken;
        apiRequest(apiRequestParams).start(delegate(URLRequest request, Error error) {
            request.debugPrint();

            RefreshTokenResponseData__ responseData = new RefreshTokenResponseData__();

            Error responseError = error;
            if (responseError == null)
            {
                Dictionary json = request.responseJson;

                string newToken = json.stringValueForKey("token", null);

                // Empty becomes null so that success and the error agree: a reply either has a
                // non-empty token and no error, or a null token and an error.
                responseData.token = string.IsNullOrEmpty(newToken) ? null : newToken;

                if (responseData.token == null)
                {
                    responseError = new ApiError(ApiError.Code.InvalidToken);
                }
            }

            sendResponse<RefreshTokenResponseData__>(responseData, responseError, responseHandler);

        });
    }


	#region Login or signup with email and password
	private void openNativeEmailConnectForm()
	{
	}

	private void showNativeEmailConnectFormLoadingSpinner(bool flag)
	{
	}

	private void closeNativeEmailConnectForm()
	{
	}

	/// <summary>
	/// Receives the native form's JSON message. A cancel closes the form and reports
	/// EmailLoginOperationCanceled to the stored handler.
	/// </summary>
	private void login_or_signup_with_email_receiver_func(string message)
	{
		Debug.Log("login_or_signup_with_email_receiver_func received a message");

		Dictionary dict = (Dictionary)MiniJSON.Json.Deserialize(message);

		bool cancel = dict.boolValueForKey("cancel", false);
		
		if (cancel)
		{
			closeNativeEmailConnectForm();

			if (m_loginOrSignupWithEmailResponseHandler != null)
			{
				sendResponse<ResponseData>(new ResponseData(), new ApiError(ApiError.Code.EmailLoginOperationCanceled), m_loginOrSignupWithEmailResponseHandler);
				// Cleared after use, so the pending handler hears at most one result.
				m_loginOrSignupWithEmailResponseHandler = null;
			}
		}
		else
		{
			string email = dict.stringValueForKey("email");
			string password = dict.stringValueForKey("password");
			
			showNativeEmailConnectFormLoadingSpinner(true);
			loginOrSignupWithEmail(email, password, delegate(ResponseData responseData) {

				showNativeEmailConnectFormLoadingSpinner(false);

				if (m_loginOrSignupWithEmailResponseHandler != null)
				{
					m_loginOrSignupWithEmailResponseHandler(responseData);
					m_loginOrSignupWithEmailResponseHandler = null;
				}

			});
		}
	}

	public void loginOrSignupWithEmail(string email, string password, RESPONSE_HANDLER<ResponseData> responseHandler)
	{
		m_loginOrSignupWithEmailResponseHandler = responseHandler;
	}
	#endregion

}
