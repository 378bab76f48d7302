using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Implements facebook operations API
/// </summary>
public class ApiSocial : Api {

	public static ApiSocial sharedApi = null;


	/// <summary>
	/// Login response Data.
	/// </summary>
	public class LoginResponseData: Api.ResponseData__ {
		
		public string id;
		public string firstName;
		public string lastName;
		public string email;
	}


	/// <summary>
	/// Friends load response Data.
	/// </summary>
	public class FriendsLoadResponseData: Api.ResponseData__ {
		
		public int numFriendsMax;
		public FriendMeta[] friends;
	}


	/// <summary>
	/// Profile Picture Download Response Data
	/// </summary>
	public class ProfilePictureDownloadResponseData: Api.ResponseData__ {
	
		// The bytes.
		public byte[] bytes;
		
		// The texture.
		public Texture2D texture;
	}


	static Facebook.Unity.InitDelegate sc;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start() {
		
		// The last instance to start becomes the shared instance.
		ApiSocial.sharedApi = this;

		// Init runs only once; ActivateApp is logged only after initialization completes.
		if (!Facebook.Unity.FB.IsInitialized) {
			// Initialize the Facebook SDK
		    Facebook.Unity.FB.Init( delegate() {
				Debug.Log("Facebook initialized");
				// Log app has been activated
				Facebook.Unity.FB.ActivateApp();
			});
		}
	}


	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update() {
		

	}


	/// <summary>
	/// Returns the value for key in the specified dictionary and key.
	/// </summary>
	/// <param name="dict">Dictionary.</param>
	/// <param name="key">Key.</param>
	/// <typeparam name="T">value type to be returned.</typeparam>
	T valueForKey<T>( IDictionary<string,object> dict, string key ) {
		
		try
		{
			// A missing key or a value of another type yields default(T), which is null for
			// reference types and 0 for numbers, instead of throwing.
			T value = (T) dict[key];
			return value;
		}
		catch (KeyNotFoundException) {
		}
		catch ( System.InvalidCastException ) {
			
		}
		return default(T);
	}



	/// <summary>
	/// Whether user has logged with facebook.
	/// </summary>
	/// <returns><c>true</c>, if facebook logged in was ised, <c>false</c> otherwise.</returns>
	public bool isFacebookLoggedIn() {
		
		return Facebook.Unity.FB.IsLoggedIn;
	}


	/// <summary>
	/// Logs out from facebook.
	/// </summary>
	public void logoutFacebook() {

		if (Facebook.Unity.FB.IsLoggedIn) {
			Facebook.Unity.FB.LogOut();
		}
	}


	/// <summary>
	/// Processe the login with facebook.
	/// </summary>
	/// <param name="preResponseHandler">Pre response handler.</param>
	/// <param name="responseHandler">Response handler.</param>
	void processLoginWithFacebook( RESPONSE_HANDLER<LoginResponseData> preResponseHandler, RESPONSE_HANDLER<LoginResponseData> responseHandler ) {

		LoginResponseData responseData = new LoginResponseData();
		
		List<string> permissions = new List<string>();
		permissions.Add("public_profile");
		permissions.Add("email");
		permissions.Add("user_friends");
		
		// Login with respective permissions:
		Facebook.Unity.FB.LogInWithReadPermissions(permissions, delegate( Facebook.Unity.ILoginResult result ) {
			// login operation error check:
			if (result.Error != null) {
				// A Facebook error goes to the pre-response handler, then to the final handler, which
				// always ends the login.
				this.sendResponse(responseData, new ApiError(ApiError.Code.FacebookOperationError, result.Error, null), preResponseHandler );
				this.sendResponse(responseData, new ApiError(ApiError.Code.FacebookOperationError, result.Error, null), responseHandler );
				return;
			}
			// check if user canceled login operation:
			if (!Facebook.Unity.FB.IsLoggedIn) {
				// A cancel is reported to the final handler, not the pre-response handler.
				this.sendResponse(responseData, new ApiError(ApiError.Code.FacebookOperationCanceled, string.Empty, null), responseHandler );
				Debug.Log("FB Login canceled");
				return;
			}
			
			// The pre-response handler learns that login succeeded before the user details arrive;
			// the final handler runs only after the /me fetch.
			this.sendResponse(responseData, null, preResponseHandler );
			
			// Fetch user info:
			Facebook.Unity.FB.API("/me?fields=first_name,last_name,email", Facebook.Unity.HttpMethod.GET, delegate( Facebook.Unity.IGraphResult fetch_result ) {
				// login operation error check:
				if (fetch_result.Error != null) {
					this.sendResponse(responseData, new ApiError(ApiError.Code.FacebookOperationError, fetch_result.Error, null), responseHandler );
					// The session is closed when the profile fetch fails, so a failed login never
					// leaves the player signed in.
					Facebook.Unity.FB.LogOut();
					return;
				}
				
				IDictionary<string, object> results = fetch_result.ResultDictionary;
				responseData.id = this.valueForKey<string>(results, "id");
				responseData.firstName = this.valueForKey<string>(results, "first_name");
				responseData.lastName = this.valueForKey<string>(results, "last_name");
				responseData.email = this.valueForKey<string>(results, "email");
				
				this.sendResponse(responseData, null, responseHandler );
			});
		});
	}


	/// <summary>
	/// Logins with facebook and runs the login request if necessary
	/// </summary>
	/// <param name="preResponseHandler">Pre response handler.</param>
	/// <param name="responseHandler">Response handler.</param>
	public void loginWithFacebook( RESPONSE_HANDLER<LoginResponseData> preResponseHandler, RESPONSE_HANDLER<LoginResponseData> responseHandler ) {
		
		if (!Facebook.Unity.FB.IsInitialized) {
			// Login waits for initialization to finish, because the SDK cannot log in before Init
			// completes.
			Facebook.Unity.FB.Init( delegate() {
				Facebook.Unity.FB.ActivateApp();
				this.processLoginWithFacebook( preResponseHandler, responseHandler );
			});
		}
		else if (Facebook.Unity.FB.IsLoggedIn) {
			// An existing session is ended first so the login dialog always runs again with the
			// permissions listed below.
			Facebook.Unity.FB.LogOut();
			this.processLoginWithFacebook( preResponseHandler, responseHandler );
		}
		else this.processLoginWithFacebook( preResponseHandler, responseHandler );
	}


	/// <summary>
	/// Loads the facebook friends( both invitable and not) . At most 'limith' friends are loaded
	/// </summary>
	/// <returns><c>true</c>, if facebook friends was oaded, <c>false</c> otherwise.</returns>
	/// <param name="invitable">If set to <c>true</c>, then all invitable frineds will be loaded, otherwise all friends</param>
	/// <param name="offset">Offset</param>
	/// <param name="limith">Limith.</param>
	/// <param name="responseHandler">Response handler.</param>
	public bool loadFacebookFriends( bool invitable, int offset, int limith, RESPONSE_HANDLER<FriendsLoadResponseData> responseHandler) {

		if (!Facebook.Unity.FB.IsLoggedIn) {
			return false;
		}
		
		FriendsLoadResponseData responseData = new FriendsLoadResponseData();
		
		string querry = invitable ? "me/invitable_friends" : "me/friends";
		// The query has no format placeholders, so string.Format returns it unchanged; offset and
		// limith travel only in the dictionary.
		Facebook.Unity.FB.API( string.Format( querry, offset, limith ), Facebook.Unity.HttpMethod.GET, delegate( Facebook.Unity.IGraphResult result ) {
			if (result.Error != null) {
				this.sendResponse( responseData, new ApiError( ApiError.Code.FacebookOperationError, result.Error, null ), responseHandler);
				return;
			}
			
			IDictionary<string, object> results = result.ResultDictionary;

			int num_friends_max = -1;
			
			IDictionary<string,object> friends_summary = this.valueForKey<IDictionary<string,object>>(results, "summary");
			if (friends_summary != null) {
				// The count is read as Int64 and narrowed to int; when there is no summary or no
				// count it stays -1 or becomes 0.
				num_friends_max = (int) this.valueForKey<System.Int64>(friends_summary, "total_count");
			}
			
			// When "data" is missing this is null, and the foreach below would then throw.
			List<object> friends_array = this.valueForKey<List<object>>(results, "data");
			List<FriendMeta> friends = new List<FriendMeta>();
			foreach (IDictionary<string,object> friend_result in friends_array) {
				string socialUserId = this.valueForKey<string>(friend_result, "id");
				string socialName = this.valueForKey<string>(friend_result, "name");
				
				string photoURL = null;
				// The photo URL sits under picture.data.url; when any level is missing, photoURL
				// stays null.
				IDictionary<string,object> photoDict = this.valueForKey<IDictionary<string,object>>(friend_result, "picture");
				if (photoDict != null) {
					photoDict = this.valueForKey<IDictionary<string,object>>(photoDict, "data");
					if (photoDict != null) {
						photoURL = this.valueForKey<string>(photoDict, "url");
					}
				}
				FriendMeta fm = new FriendMeta();
				fm.initWithFacebookApiParams(socialUserId, socialName, photoURL, invitable);
				friends.Add( fm );
			}
			
			responseData.numFriendsMax = num_friends_max;
			responseData.friends = friends.ToArray();
			
			this.sendResponse( responseData, null, responseHandler);
		}, new Dictionary<string,string>() { {"offset", offset.ToString()}, {"limit", limith.ToString()} });
		
		return true;
	}


	/// <summary>
	/// Processe the download profile picture operation
	/// </summary>
	/// <param name="URL">URL.</param>
	/// <param name="responseHandler">Response handler.</param>
	URLRequest processDownloadProfilePicture( string URL, RESPONSE_HANDLER<ProfilePictureDownloadResponseData> responseHandler ) {

		ProfilePictureDownloadResponseData responseData = new ProfilePictureDownloadResponseData();

		URLRequest request = URLRequest.requestWithURL( URL );
		request.start ( delegate( URLRequest req, Error error ) {
			// On error, bytes and texture stay null, and the error is passed on with the empty
			// response.
			if (error == null) {
				responseData.bytes = req.responseData;
				responseData.texture = req.responseImage;
			}
			
			this.sendResponse( responseData, error, responseHandler );
		});

		// The request is returned so the caller can hold on to the running download.
		return request;
	}


	/// <summary>
	/// Downloads the user profile picture.
	/// </summary>
	/// <param name="userMeta">Friends meta.</param>
	/// <param name="responseHandler">Response handler.</param>
	public URLRequest downloadUserProfilePicture( UserMeta userMeta, RESPONSE_HANDLER<ProfilePictureDownloadResponseData> responseHandler ) {
			
		if (userMeta != null && !string.IsNullOrEmpty( userMeta.facebookId ) ) {
			// The Graph picture endpoint is asked for a 128 by 128 image of the user.
			return this.processDownloadProfilePicture( "https://graph.facebook.com/" + userMeta.facebookId + "/picture?width=128&height=128", responseHandler );
		}

		// Null means no download was started, either because userMeta is null or because it has no
		// Facebook id.
		return null;
	}


	/// <summary>
	/// Downloads the friend profile picture.
	/// </summary>
	/// <param name="friendMeta">Friends meta.</param>
	/// <param name="responseHandler">Response handler.</param>
	public URLRequest downloadFriendProfilePicture( FriendMeta friendMeta, RESPONSE_HANDLER<ProfilePictureDownloadResponseData> responseHandler ) {
		
		if (friendMeta == null) return null;

		// The URL taken from the friends list is preferred; otherwise the download falls back to
		// the Facebook id of the linked user.
		if (!string.IsNullOrEmpty( friendMeta.socialPhotoURL )) {
			return this.processDownloadProfilePicture( friendMeta.socialPhotoURL, responseHandler );
		}

		return this.downloadUserProfilePicture( friendMeta.userMeta, responseHandler );
	}
}
