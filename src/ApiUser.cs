/*
 * Wraps the game server's user endpoints: base layout, save game, status pushes, player and friend
 * lookups, multiplayer results and defense logs, resource requests, store items and push
 * registration. Each public method builds a query string from a serialized endpoint path plus the
 * access token and parameters, and sends it through apiRequest. In the callback it turns the JSON
 * reply into a typed ResponseData__ subclass or an ApiError. Most methods hand any error to
 * refreshTokenIfNeededForError, and when that takes over they re-run themselves with the refreshed
 * token instead of answering; otherwise sendResponse delivers data and error to the caller's
 * handler. Besides the endpoint paths, the only mutable state is the flag raised while the base
 * layout is being read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.UI;

public class ApiUser : Api
{
	
	/// <summary>
	/// Each endpoint path is serialized so the Unity inspector can override its default; every
	/// request appends a query string to one of these paths.
	/// </summary>
	[SerializeField] private string m_commitUserStatusApi = "actions/user/set_status";
	
	[SerializeField] private string m_saveGameReadApi = "actions/user/get_data";
	[SerializeField] private string m_saveGameWriteApi = "actions/user/update_data";
	
	[SerializeField] private string m_myBaseMetaApiRead = "actions/user/get_level";
	[SerializeField] private string m_myBaseMetaApiWrite = "actions/user/update_level";
	/// <summary>
	/// True only between sending the base-layout read in requestMyBaseMetaData and the arrival of
	/// its reply; the public setter lets other code change it too.
	/// </summary>
	private bool m_isRunningSaveMyBaseRequest;
	
	[SerializeField] private string m_getUserMetaApi = "actions/user/get";
	[SerializeField] private string m_getUserMetaBoundToSocialFriendApi = "rows/user";
	
	[SerializeField] private string m_saveMultiplayerGameApi = "actions/users/save_multiplayer_game";
	[SerializeField] private string m_multiplayerDefenseLogApi = "actions/users/defense_log";
	[SerializeField] private string m_multiplayerDefenseLogUnreadCountApi = "actions/users/get_unread_defense_log_count";
	
	[SerializeField] private string m_IAPItemsApi = "rows/purchases";

	[SerializeField] private string m_requestResourcesApi = "actions/user/requestResources";
	[SerializeField] private string m_requestIncommingResourcesRequestApi = "actions/user/getResourcesRequest";
	[SerializeField] private string m_requestAnswerResourcesRequestApi = "actions/user/getResourcesRequestAnswer";
	[SerializeField] private string m_requestHandleResourcesRequestApi = "actions/user/handleResourcesRequest";

	[SerializeField] private string m_requestRegisterPushNotificationToken = "actions/user/device_register";
	
	public bool isRunningSaveMyBaseRequest {
		get {
			return m_isRunningSaveMyBaseRequest;
		}
		set {
			m_isRunningSaveMyBaseRequest = value;
		}
	}
	
	/// <summary>
	/// Called with true when the device has no network, so the caller can fall back to local data;
	/// saveMyBaseMetaData also calls it after a reply.
	/// </summary>
	public delegate void MyBaseMetaLocalOfflineDelegate(bool arg);
	
	#region - Utility Methods -
	
	public class RequestMyBaseMetaResponseData : ResponseData__
	{
		public Dictionary baseMetaDict;
		public MyBaseMeta baseMeta;
	}
	/// <summary>
	/// Reads the player's base layout. Offline, it only calls offlineLoadDelegate(true), and
	/// responseHandler is never called. defaultBaseMeta is handed to MyBaseMeta.deserialize
	/// together with the reply.
	/// </summary>
	public void requestMyBaseMetaData (string accessToken, LevelMeta defaultBaseMeta, RESPONSE_HANDLER<RequestMyBaseMetaResponseData> responseHandler, MyBaseMetaLocalOfflineDelegate offlineLoadDelegate) {
		// Will offline load instead.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			// Start offline load;
			if (offlineLoadDelegate != null) {
				offlineLoadDelegate (true);
			}
			return;
		}

		// Raised before sending and cleared first thing in the callback, so it is reset whatever
		// the reply is; the offline branch never touches it.
		isRunningSaveMyBaseRequest = true;
		// The token always travels as a query parameter, here and in every other request of this
		// class.
		string apiString = string.Format ("{0}?token={1}", m_myBaseMetaApiRead, accessToken);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			isRunningSaveMyBaseRequest = false;
			RequestMyBaseMetaResponseData responseData = new RequestMyBaseMetaResponseData();
			Error callbackError = error;
			
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				// validateToken decides whether the reply counts; a rejected reply becomes an
				// InvalidToken error, so the refresh step below can react to it.
				if (validateToken(jsonDict)) {
					MyBaseMeta baseMeta = new MyBaseMeta ();
					baseMeta.deserialize (jsonDict, defaultBaseMeta);
					
					responseData.baseMetaDict = jsonDict;
					responseData.baseMeta = baseMeta;
				} else {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					    // Refresh token success, try again.
					    requestMyBaseMetaData(refreshTokenResponseData.token, defaultBaseMeta, responseHandler, offlineLoadDelegate);
				} else {
					    // Refresh token failed, do nothing.
				}
			})) {
				// When refreshTokenIfNeededForError returns true, the handler is not called here.
				// On a successful refresh the whole read is re-run with the new token; on a failed
				// refresh nothing from this call reaches responseHandler.
				return;
			}

			// Reached on success, on a transport error, or when no refresh was started; the
			// responseData fields stay null if there was an error.
			sendResponse (responseData, callbackError, responseHandler);
		});
	}

	/// <summary>
	/// Offline, this calls offlineSaveDelegate(true) and returns without calling responseHandler.
	/// Otherwise it calls the handler first and then offlineSaveDelegate(whether the write failed).
	/// </summary>
	public void saveMyBaseMetaData (MyBaseMeta myBaseMeta, string accessToken, RESPONSE_HANDLER<ResponseData__> responseHandler, MyBaseMetaLocalOfflineDelegate offlineSaveDelegate) {

		// Check internet availability
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			// Invoke offline save delegate if no internet connection.
			if(offlineSaveDelegate!=null){
				offlineSaveDelegate(true);
			}
			return;
		}

		// The layout is serialized to a dictionary and sent base64-encoded in the post query
		// parameter, with base64=true in the query.
		Dictionary toCommitDict = myBaseMeta.serialize ();
		string apiString = string.Format ("{0}?base64=true&post={1}&token={2}", m_myBaseMetaApiWrite, Helper.base64Encode (toCommitDict), accessToken);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			ResponseData__ responseData = new ResponseData__();
			Error callbackError = error;
			
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					saveMyBaseMetaData(myBaseMeta, refreshTokenResponseData.token, responseHandler, offlineSaveDelegate);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
			// A failed write (the server could not be reached) is kept for the next save-game
			// download, as an offline one is.
			if(offlineSaveDelegate!=null){
				// Called with true when callbackError is set and false on a valid reply; it is not
				// called at all when a token refresh took over.
				offlineSaveDelegate(null != callbackError);
			}
		});
	}
	
	public class PushUserStatusResponseData : ResponseData__
	{
		public Dictionary userMetaDict;
		public UserMeta userMeta;
	}
	/// <summary>
	/// Sends pending status changes if there are any. Returns false without a request when getPush
	/// yields null, and true once a request is started; the result arrives later through
	/// responseHandler.
	/// </summary>
	public bool pushUserStatus (Dictionary commitDict, string accessToken, RESPONSE_HANDLER<PushUserStatusResponseData> responseHandler)
	{
		string metaDataSetVersion = null;
		
		// getPush hands back the dictionary to send and, through the out parameter, the version
		// string that is appended to the query.
		Dictionary toCommitDict = commitDict.getPush(out metaDataSetVersion);
		if (toCommitDict != null) {
		
			string apiString = string.Format("{0}?base64=true&post={1}&token={2}&version={3}",
				m_commitUserStatusApi, Helper.base64Encode(toCommitDict), accessToken, metaDataSetVersion);
		
			apiRequest(apiString).start(delegate(URLRequest request, Error error) {
				request.debugPrint();
				PushUserStatusResponseData responseData = new PushUserStatusResponseData();
				
				if (error != null) {
					// Failed, do nothing.
				} else {
					Dictionary jsonDict = request.responseJson;
					// markPushDone runs only once the reply passes validateToken; a transport
					// error or a rejected token never reaches it.
					if (validateToken(jsonDict)) {
						// Success
						commitDict.markPushDone();
						
						// return data
						jsonDict = jsonDict.dictionaryForKey("user");
						// Only the reply's "user" sub-dictionary is decoded, and both the raw
						// dictionary and the decoded UserMeta go to the handler.
						UserMeta userMeta = MetaDataDecoder.decodeUserMeta(jsonDict);
						responseData.userMetaDict = jsonDict;
						responseData.userMeta = userMeta;
					} else {
						error = new ApiError(ApiError.Code.InvalidToken);
					}
				}

				// Token expiration handling
				if (refreshTokenIfNeededForError (error, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
					if (refreshTokenResponseData.success) {
						// Refresh token success, try again.
						pushUserStatus(commitDict, refreshTokenResponseData.token, responseHandler);
					} else {
						// Refresh token failed, do nothing.
					}
				})) {
					return;
				}

				sendResponse(responseData, error, responseHandler);
			});
			
			return true;
		}
		
		return false;
	}
	
	public class RequestSaveGameResponseData : ResponseData__
	{
		public SaveGame saveGame;
	}
	/// <summary>
	/// Downloads the save game; SaveGame.deserialize gets the reply's "data" sub-dictionary, not
	/// the whole reply.
	/// </summary>
	public void requestSaveGame (string accessToken, RESPONSE_HANDLER<RequestSaveGameResponseData> responseHandler)
	{
		string apiString = string.Format ("{0}?token={1}", m_saveGameReadApi , accessToken);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			Error callbackError = error;
			RequestSaveGameResponseData responseData = new RequestSaveGameResponseData();
			
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				} else {
					SaveGame saveGame = new SaveGame();
					saveGame.deserialize (jsonDict.dictionaryForKey ("data"));
					
					responseData.saveGame = saveGame;
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestSaveGame(refreshTokenResponseData.token, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse(responseData, callbackError, responseHandler);
		});
	}

	/// <summary>
	/// Uploads the whole serialized save game. A retry after a token refresh serializes the same
	/// SaveGame object again, so changes made in between are included in it.
	/// </summary>
	public void updateSaveGame (SaveGame saveGame, string accessToken, RESPONSE_HANDLER<ResponseData__> responseHandler)
	{
		Dictionary toCommitDict = saveGame.serialize ();
		string apiString = string.Format ("{0}?base64=true&post={1}&token={2}", m_saveGameWriteApi, Helper.base64Encode (toCommitDict) , accessToken);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			Error callbackError = error;
			
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					updateSaveGame(saveGame, refreshTokenResponseData.token, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			// This write returns no data, so the handler gets an empty ResponseData__.
			sendResponse(new ResponseData__(), callbackError, responseHandler);
		});
	}
	
	public class RequestIAPItemsResponseData : ResponseData__
	{
		public IAPItemMeta[] itemsMeta;
	}
	/// <summary>
	/// Fetches the store item list from the server for the android platform. It then asks the IAP
	/// service for product details of those SKUs and keeps only the items the store returns.
	/// </summary>
	public void requestIAPItemsMeta (string accessToken, RESPONSE_HANDLER<RequestIAPItemsResponseData> responseHandler)
	{
		string platform = null;
		platform = "android";
		string apiString = string.Format ("{0}?style=simple&token={1}&platform={2}", m_IAPItemsApi, accessToken, platform);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			Error callbackError = error;
			// Stays null on any error; decodeIAPItemsMeta returning null is treated as an Unknown
			// error.
			IAPItemMeta[] items = null;
			RequestIAPItemsResponseData responseData = new RequestIAPItemsResponseData();
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				} else {
					items = MetaDataDecoder.decodeIAPItemsMeta (jsonDict);
					if (items == null) {
						callbackError = new ApiError(ApiError.Code.Unknown);
					}
				}
			}

			// Token expiration handling
			if (callbackError != null) {
				// Unlike the other methods, the refresh check runs only when there is an error,
				// because the success path goes on to the store query.
				if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
					if (refreshTokenResponseData.success) {
						// Refresh token success, try again.
						requestIAPItemsMeta(refreshTokenResponseData.token, responseHandler);
					} else {
						// Refresh token failed, do nothing.
					}
				})) {
					return;
				}
				sendResponse(responseData, callbackError, responseHandler);
			}else{
				
				// Collects the SKUs in server order; for example, items A, B, C give
				// ["A","B","C"].
				string[] skuArray = new string[items.Length];
				for (int i =0; i < items.Length; i++) {
					skuArray[i] = items[i].sku;
				}

				// When requestProductsInfo returns false, the block below answers with the
				// unfiltered items; otherwise the callback answers once the store replies.
				if (!IAP.sharedService.requestProductsInfo(skuArray, delegate(IAP.ProductInfo[] products, Error products_error) {
					if (products_error == null) {
						List<IAPItemMeta> filteredItems = new List<IAPItemMeta>();
						// Keeps server order and drops items with no matching product. For
						// example, server items A, B, C with store products C, A yield [A, C],
						// each with its productInfo set. On products_error, itemsMeta stays null.
						foreach (IAPItemMeta item in items) {
							foreach (IAP.ProductInfo productInfo in products) {
								if (productInfo.sku.Equals(item.sku)) {
									item.productInfo = productInfo;
									filteredItems.Add(item);
									break;
								}
							}
						}
						responseData.itemsMeta = filteredItems.ToArray();
					}
					sendResponse(responseData, products_error, responseHandler);
				})){
					// Product information could not be requested, return the unfiltered items.
					responseData.itemsMeta = items;
					// callbackError is null on this path, so the handler sees success with the
					// server's full list.
					sendResponse(responseData, callbackError, responseHandler);
				}
			}
		});
	}
	
	public class RequestUserMetaResponseData : ResponseData__
	{
		public UserMeta userMeta;
	}
	/// <summary>
	/// The arguments are checked in order to choose the user. A negative userId asks for a random
	/// user, then a non-empty socialId and socialType pair is tried, then a positive userId. A
	/// userId of 0 without both social fields falls to the last query, which asks for social and
	/// status only. For example, userId -1 with socialId set still fetches a random user.
	/// </summary>
	public void requestUserMeta (int userId, string accessToken, string socialId, string socialType, RESPONSE_HANDLER<RequestUserMetaResponseData> responseHandler)
	{	
		string apiString = null;
		if (userId < 0) {
			apiString = string.Format ("{0}?token={1}&random=true&get=level,social,status", m_getUserMetaApi, accessToken);
		} else if (!string.IsNullOrEmpty (socialId) && !string.IsNullOrEmpty (socialType)) {
			apiString = string.Format ("{0}?token={1}&id_social={2}&social={3}&get=level,social,status", m_getUserMetaApi, accessToken, socialId, socialType);
		} else if( userId > 0 ){
			apiString = string.Format ("{0}?token={1}&id_user={2}&get=level,social,status", m_getUserMetaApi, accessToken, userId);	
		} else {
			apiString = string.Format ("{0}?token={1}&get=social,status", m_getUserMetaApi, accessToken);	
		}
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			RequestUserMetaResponseData responseData = new RequestUserMetaResponseData();
			Error callbackError = error;
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				} else {
					// A valid reply without a "user" dictionary is reported as Unknown.
					Dictionary userMetaDict = jsonDict.dictionaryForKey ("user");
					
					if (userMetaDict != null) {
						UserMeta userMeta = new UserMeta ();
						userMeta.deserialize (userMetaDict);
						responseData.userMeta = userMeta;
					} else {
						callbackError = new ApiError(ApiError.Code.Unknown);
					}
				}
			}
			
			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestUserMeta (userId, refreshTokenResponseData.token, socialId, socialType, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}
	
	public class RequestUserMetaForFriendsResponseData : ResponseData__
	{
		public UserMeta[] userMeta;
	}
	/// <summary>
	/// Looks up the accounts bound to the given friends' social ids in one request; the ids are
	/// grouped by social type inside a base64-encoded post parameter.
	/// </summary>
	public void requestUserMetaForSocialFriends (FriendMeta[] friends, string accessToken, RESPONSE_HANDLER<RequestUserMetaForFriendsResponseData> responseHandler)
	{	
		
		Dictionary sendParam = new Dictionary ();
		sendParam.Add ("style", "simple");
		sendParam.Add ("get", "level,social,status");
		
		// Only the facebook, twitter and google lists are created up front; each friend's
		// socialType is used as the key that picks the list its socialId is appended to.
		Dictionary sendSocial = new Dictionary ();
		sendSocial.Add ("facebook", new List<string>());
		sendSocial.Add ("twitter", new List<string>());
		sendSocial.Add ("google", new List<string>());
		
		foreach (FriendMeta friend in friends) {
			((List<string>)sendSocial[friend.socialType]).Add (friend.socialId);
		}
		
		sendParam.Add ("social", sendSocial);
		
		string apiString = string.Format("{0}?base64=true&token={1}&post={2}", 
			m_getUserMetaBoundToSocialFriendApi, accessToken, Helper.base64Encode(sendParam));
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			RequestUserMetaForFriendsResponseData responseData = new RequestUserMetaForFriendsResponseData();
			Error callbackError = error;
			if (error == null) {
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				} else {
					List jsonList = jsonDict.listForKey ("list");
					
					if (jsonList != null) {
						// The array is sized from the list; index starts at -1, so the
						// pre-increment writes the first entry at 0.
						UserMeta[] userMetas = new UserMeta[jsonList.Count];
						int index = -1;
						foreach (Dictionary userMetaDict in jsonList) {
							UserMeta userMeta = new UserMeta ();
							userMeta.deserialize (userMetaDict);
							userMetas[++index] = userMeta;
						}
						responseData.userMeta = userMetas;
					} else {
						callbackError = new ApiError(ApiError.Code.Unknown);
					}
				}
			}
			
			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestUserMetaForSocialFriends (friends, refreshTokenResponseData.token, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}
	
	public class SaveMultiplayerGameResponseData : ResponseData__
	{
		public Dictionary userMetaDict;
		public UserMeta userMeta;
	}
	/// <summary>
	/// Reports a finished match against victimUserMeta with its win flag, stars, trophies and
	/// silver figures; the "user" record in the reply is decoded into userMeta.
	/// </summary>
	public void requestSaveMultiplayerGame (UserMeta victimUserMeta, string accessToken
	                                        , bool win, int stars, int trophys, float silver_won,
	                                        float silver_steal
	                                        , RESPONSE_HANDLER<SaveMultiplayerGameResponseData> responseHandler)
	{
		Dictionary obj = new Dictionary ();
		obj.Add ("player_id", victimUserMeta.id);
		// win is sent as the string "true" or "false", not as a boolean.
		obj.Add ("win", win ? "true" : "false");
		obj.Add ("stars", stars);
		obj.Add ("trophy_won", trophys);
		obj.Add ("silver_won", silver_won);
		obj.Add ("silver_steal", silver_steal);
		
		string apiString = string.Format ("{0}?base64=true&token={1}&post={2}", m_saveMultiplayerGameApi, accessToken, Helper.base64Encode (obj));
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			SaveMultiplayerGameResponseData responseData = new SaveMultiplayerGameResponseData();
			Error callbackError = error;
			if (error == null) { 
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				} else {
					Dictionary userMetaDict = jsonDict.dictionaryForKey ("user");
					
					if (userMetaDict != null) {
						UserMeta userMeta = new UserMeta();
						userMeta.deserialize (userMetaDict);
						responseData.userMeta = userMeta;
						responseData.userMetaDict = userMetaDict;
					} else {
						callbackError = new ApiError(ApiError.Code.Unknown);
					}
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestSaveMultiplayerGame(victimUserMeta, refreshTokenResponseData.token, win, stars, trophys, silver_won, silver_steal, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse(responseData, callbackError, responseHandler);
		});
	}
	
	public class RequestMultiplayerLogResponseData : ResponseData__
	{
		/// <summary>
		/// Carries the reply's "total", or 0 when it is missing; the unread-count call fills only
		/// this field, while the log call also fills logs.
		/// </summary>
		public int numLogsMax;
		public MultiplayerGameLogMeta[] logs;
	}
	/// <summary>
	/// Fetches only the number of unread defense logs, which is reported in numLogsMax.
	/// </summary>
	public void requestMultiplayerUnreadDefenseLogCount (string accessToken, RESPONSE_HANDLER<RequestMultiplayerLogResponseData> responseHandler)
	{
		string apiString = string.Format ("{0}?token={1}", m_multiplayerDefenseLogUnreadCountApi , accessToken);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			RequestMultiplayerLogResponseData responseData = new RequestMultiplayerLogResponseData();
			Error callbackError = error;
			
			// In this method and the ones below a transport error is passed on as it is; only a
			// reply is checked for an invalid token, which may trigger a refresh.
			Dictionary jsonDict = request.responseJson;
			if (null != error) {
				// Passed on as it is.
			} else if (!validateToken(jsonDict)) {
				callbackError = new ApiError(ApiError.Code.InvalidToken);
			} else {
				responseData.numLogsMax = jsonDict.intValueForKey ("total", 0);
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestMultiplayerUnreadDefenseLogCount(refreshTokenResponseData.token, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}
	/// <summary>
	/// Fetches one page of defense logs. start and limith are passed straight into the query, and
	/// numLogsMax holds the server's total, so callers can page through the logs.
	/// </summary>
	public void requestMultiplayerDefenseLog (string accessToken, int start, int limith, RESPONSE_HANDLER<RequestMultiplayerLogResponseData> responseHandler)
	{	
		string apiString = string.Format ("{0}?token={1}&start={2}&limit={3}", m_multiplayerDefenseLogApi , accessToken, start, limith);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			RequestMultiplayerLogResponseData responseData = new RequestMultiplayerLogResponseData();
			Error callbackError = error;
			
			Dictionary jsonDict = request.responseJson;
			if (null != error) {
				// Passed on as it is.
			} else if (!validateToken(jsonDict)) {
				callbackError = new ApiError(ApiError.Code.InvalidToken);
			} else {
				List jsonList = jsonDict.listForKey ("list");
				if (jsonList != null) {
					MultiplayerGameLogMeta[] logs = new MultiplayerGameLogMeta[jsonList.Count];
					int index = -1;
					foreach (Dictionary logDict in jsonList) {
						MultiplayerGameLogMeta log = new MultiplayerGameLogMeta ();
						log.deserialize (logDict);
						logs [++index] = log;
					}
					responseData.logs = logs;
					responseData.numLogsMax = jsonDict.intValueForKey ("total", 0);
				} else {
					// A valid reply without a "list" is an Unknown error, whereas an empty list
					// yields a zero-length array.
					callbackError = new ApiError (ApiError.Code.Unknown);
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestMultiplayerDefenseLog(refreshTokenResponseData.token, start, limith, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}
	
	public class RequestResourcesResponseData : ResponseData__
	{
	}
	public void requestResources (string accessToken, int toUserId, int count, RESPONSE_HANDLER<RequestResourcesResponseData> responseHandler)
	{	
		// Asks user toUserId for count units of silver; the resource type is fixed in the query,
		// and only token validity is checked in the reply.
		string apiString = string.Format ("{0}?token={1}&id_user={2}&count={3}&resource=silver", m_requestResourcesApi, accessToken, toUserId, count);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			RequestResourcesResponseData responseData = new RequestResourcesResponseData();
			Error callbackError = error;
			
			Dictionary jsonDict = request.responseJson;
			if (null != error) {
				// Passed on as it is.
			} else if (!validateToken(jsonDict)) {
				callbackError = new ApiError(ApiError.Code.InvalidToken);
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestResources(refreshTokenResponseData.token, toUserId, count, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}
	
	public class RequestResourcesRequestsListResponseData : ResponseData__
	{
		public ReqResMeta[] reqMeta;
	}
	public void requestResourcesRequestsList (string accessToken, bool answerApi, RESPONSE_HANDLER<RequestResourcesRequestsListResponseData> responseHandler)
	{	
		// answerApi picks between the answer endpoint and the incoming-request endpoint, and also
		// changes which statuses are kept below.
		string apiString = string.Format ("{0}?token={1}", answerApi ? m_requestAnswerResourcesRequestApi : m_requestIncommingResourcesRequestApi, accessToken);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			RequestResourcesRequestsListResponseData responseData = new RequestResourcesRequestsListResponseData();
			Error callbackError = error;

			Dictionary jsonDict = request.responseJson;
			if (null != error) {
				// Passed on as it is.
			} else if (!validateToken(jsonDict)) {
				callbackError = new ApiError(ApiError.Code.InvalidToken);
			} else {
				List jsonList = jsonDict.listForKey ("rows");
				if (jsonList != null) {
					List<ReqResMeta> arrList = new List<ReqResMeta>();
					foreach (Dictionary reqResMetaDict in jsonList) {
						ReqResMeta reqResMeta = new ReqResMeta ();
						reqResMeta.deserialize (reqResMetaDict);
						// Entries whose user is null after deserializing are skipped in both
						// modes.
						if(reqResMeta.user == null){
							continue;
						}
						// Answer mode drops Handled and Unhandle entries and keeps every other
						// status; incoming mode keeps only Unhandle. For example, entries with
						// Unhandle, Handled and a third status keep only the third in answer mode
						// and only the first in incoming mode.
						if(answerApi){
							if(reqResMeta.status == ReqResMeta.Status.Handled || reqResMeta.status == ReqResMeta.Status.Unhandle){
								continue;
							}
						}else{
							if(reqResMeta.status != ReqResMeta.Status.Unhandle){
								continue;
							}
						}
						arrList.Add(reqResMeta);
					}
					responseData.reqMeta = arrList.ToArray();
				} else {
					// Without "rows", a non-zero "logged" value means an empty result rather than
					// a failure; a zero or missing value gives Unknown.
					int offsetExceeded = jsonDict.intValueForKey("logged", 0);
					if(offsetExceeded == 0){
						callbackError = new ApiError (ApiError.Code.Unknown);
					}else{
						// Just an empty list.
						responseData.reqMeta = new ReqResMeta[0];
					}
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestResourcesRequestsList(refreshTokenResponseData.token, answerApi, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}
	
	public void requestHandleResourcesRequestList (string accessToken, int requestId, int status, RESPONSE_HANDLER<RequestResourcesResponseData> responseHandler)
	{	
		// Sends the player's decision on request requestId as the integer status; a reply whose
		// "logged" value is 0 or missing counts as Unknown.
		string apiString = string.Format ("{0}?token={1}&id_request={2}&status={3}", m_requestHandleResourcesRequestApi, accessToken, requestId, status);
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();
			
			RequestResourcesResponseData responseData = new RequestResourcesResponseData();
			Error callbackError = error;

			Dictionary jsonDict = request.responseJson;
			if (null != error) {
				// Passed on as it is.
			} else if (!validateToken(jsonDict)) {
				callbackError = new ApiError(ApiError.Code.InvalidToken);
			} else {
				int offsetExceeded = jsonDict.intValueForKey("logged", 0);
				if(offsetExceeded == 0){
					callbackError = new ApiError (ApiError.Code.Unknown);
				}
			}

			// Token expiration handling
			if (refreshTokenIfNeededForError (callbackError, accessToken, delegate(Api.RefreshTokenResponseData__ refreshTokenResponseData) {
				if (refreshTokenResponseData.success) {
					// Refresh token success, try again.
					requestHandleResourcesRequestList(refreshTokenResponseData.token, requestId, status, responseHandler);
				} else {
					// Refresh token failed, do nothing.
				}
			})) {
				return;
			}

			sendResponse (responseData, callbackError, responseHandler);
		});
	}

	/// <summary>
	/// Registers the device's push token. Returns false without a request when that token is null,
	/// otherwise true once the request is sent.
	/// </summary>
	public bool requestRegisterPushNotificationToken (string accessToken, string pushNotificationToken, RESPONSE_HANDLER<ResponseData__> responseHandler) {

		// Check push notification token.
		if (pushNotificationToken == null) {
			return false;
		}

		string platform = null;
		platform = "android";
		if (platform == null) {
			return false;
		}

		string apiString = string.Format ("{0}?token={1}&deviceID={2}&system={3}", 
		                                  m_requestRegisterPushNotificationToken, accessToken, pushNotificationToken, platform);

		if (platform == "android") {
			// Android registrations carry two extra query parameters, environment and apiKey.
			apiString = string.Format ("{0}&environment=production&apiKey=YOUR_API_KEY", apiString);
		}
		
		apiRequest (apiString).start (delegate(URLRequest request, Error error) {
			request.debugPrint();

			ResponseData__ responseData = new ResponseData__();
			Error callbackError = error;
			if (error == null) { 
				Dictionary jsonDict = request.responseJson;
				if (!validateToken(jsonDict)) {
					callbackError = new ApiError(ApiError.Code.InvalidToken);
				}
			}

			// Unlike the other requests, an invalid token here goes straight to the handler, with
			// no refresh and no retry.
			sendResponse(responseData, callbackError, responseHandler);
		});

		return true;
	}
	#endregion
}
