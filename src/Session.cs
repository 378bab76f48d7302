/*
 * Holds one persistent Session component that ties the game to its server APIs and to PlayerPrefs
 * storage. Start restores the cached login and game metadata, and downloads the metadata when the
 * cache is incomplete or from another metadata version. After that, Update runs a set of
 * self-guarding refresh steps on every unpaused frame while a user is logged in: user status,
 * lives, defense-log counts, resource requests and the save game. Bits in m_internalFlags are the
 * shared state that keeps these asynchronous requests from overlapping and marks work still due.
 * Results reach the rest of the game through NotificationCenter posts and through completion
 * delegates passed to the public request methods.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class Session : MonoBehaviour
{
    /// <summary>
    /// Names of the notifications posted through NotificationCenter.defaultCenter with this Session
    /// as sender; each string equals its constant's name.
    /// </summary>
    public const string kSessionUserDidLoginNotification                                 = "kSessionUserDidLoginNotification";
    public const string kSessionMetaDataRequestStartedNotification                       = "kSessionMetaDataRequestStartedNotification";
    public const string kSessionMetaDataRequestEndedNotification                         = "kSessionMetaDataRequestEndedNotification";
    public const string kSessionDidDownloadSaveGameNotification                          = "kSessionDidDownloadSaveGameNotification";
    public const string kSessionDidReceiveUnreadDefenseLogCountNotification              = "kSessionDidReceiveUnreadDefenseLogCountNotification";
    public const string kSessionDidReceiveRequestResourcesNotificationsNotification      = "kSessionDidReceiveRequestResourcesNotificationsNotification";
    public const string kSessionWillSyncUserStatusNotification                           = "kSessionWillSyncUserStatusNotification";
    public const string kSessionDidSyncUserStatusNotification                             = "kSessionDidSyncUserStatusNotification";
    //
    public static Session                   sharedSession                 = null;
    //
    public delegate void                    OPERATION_COMPLETION(Session session, Error error);
    //
    public delegate void                    OPERATION_COMPLETION_REQUEST_USER_META(Session session, UserMeta userMeta, Error error);
    /// <summary>
    /// Every completion delegate gets this Session first and an Error last. The callers below pass
    /// the API response's error, so a null Error there marks success; in the cache-hit paths of the
    /// profile picture methods the Error passed is null.
    /// </summary>
    public delegate void                    OPERATION_COMPLETION_REQUEST_USER_META_FOR_FRIENDS(Session session, UserMeta[] userMeta, Error error);
    public delegate void                    OPERATION_COMPLETION_REQUEST_FRIENDS(Session session, int totalFriends, FriendMeta[] loadedFriends, Error error);
    public delegate void                    OPERATION_COMPLETION_DOWNLOAD_PROFILE_PICTURE(Session session, Texture2D picture, Error error);
    public delegate void                    OPERATION_COMPLETION_REQUEST_MULTIPLAYER_LOG(Session session, int totalLogs, MultiplayerGameLogMeta[] loadedLogs, Error error);
    public delegate void                    OPERATION_COMPLETION_REQUEST_HANDLE_RESOURCES_REQUEST(Session session, ReqResMeta reqMeta, Error error);
    //
    protected enum      InternalFlag:int
    {
        // bits flags
        MetadataRequestRunning                              = 1 << 0,
        MetadataVersionCheckRequestRunning                  = 1 << 1,
        RequestRandomSuggestionVictimUserMetaRunning        = 1 << 2,
        CommitUserStatusMetaPending                         = 1 << 3,
        PushUserStatusMetaPending                           = 1 << 4,
        CurrentUserMetaRefreshed                            = 1 << 5,
        RefreshingLifes                                     = 1 << 6,
        RequestingSaveGame                                  = 1 << 7,
        SaveGameRequeststed                                 = 1 << 8,
        /// <summary>
        /// Bit 9 is left unassigned, so ToClearOnLogout covers it without any flag using it.
        /// </summary>
        MustRequestMultiplayerUnreadDefenseLogCount         = 1 << 10,
        RequestingMultiplayerUnreadDefenseLogCount          = 1 << 11,
        MustRequestResourcesRequestsNotifications           = 1 << 12,
        RequestResourcesRequestsNotificationsRunning        = 1 << 13,
        NormalizeFacebookUser                               = 1 << 14,
        /// <summary>
        /// int.MaxValue is bits 0 to 30, so this mask is every flag bit except the two
        /// metadata-request bits, the two resources-notification bits and NormalizeFacebookUser.
        /// Logout clears it, so a metadata download or resources-notification request still in
        /// flight keeps its running bit until its own callback clears it.
        /// </summary>
        ToClearOnLogout                                     = 
            int.MaxValue & ~(MetadataRequestRunning | MetadataVersionCheckRequestRunning |
            MustRequestResourcesRequestsNotifications | RequestResourcesRequestsNotificationsRunning |
            NormalizeFacebookUser),
    }
    //
    private const string                    kUserMetaCacheName                            = "com.aob.cache.UserMeta";
    /// <summary>
    /// PlayerPrefs keys. The user meta and access token keys are global, as are the nine metadata
    /// keys. The save game, pending user status and local base keys go through
    /// userDependentCacheName to get one entry per user id.
    /// </summary>
    private const string                    kAccessTokenCacheName                         = "com.aob.cache.AccessToken";
    private const string                    kUserStatusMetaPendingCacheName               = "com.aob.cache.UserStatusMetaPending";
    private const string                    kGlobalSettingsMetaCacheName                  = "com.aob.cache.GlobalSettings";
    private const string                    kBallsMetaCacheName                           = "com.aob.cache.BallsMeta";
    private const string                    kBricksMetaCacheName                          = "com.aob.cache.BricksMeta";
    private const string                    kSkillsMetaCacheName                          = "com.aob.cache.SkillsMeta";
    private const string                    kPowerupsMetaCacheName                        = "com.aob.cache.PowerupsMeta";
    private const string                    kPaddlesMetaCacheName                         = "com.aob.cache.PaddlesMeta";
    private const string                    kChaptersMetaCacheName                        = "com.aob.cache.ChaptersMeta";
    private const string                    kLevelsMetaCacheName                          = "com.aob.cache.LevelsMeta";
    private const string                    kDefaultBaseMetaCacheName                     = "com.aob.cache.DefaultBaseMeta";
    private const string                    kMyBaseMetaLocalCacheName                     = "com.aob.cache.MyBaseMetaLocal";
    private const string                    kSaveGameMetaCacheName                        = "com.aob.cache.SaveGameMeta";
    // PlayerPrefs
    private const string                    game_center_display_username_key    = "gc_display_user_name";
    /// <summary>
    /// install_timestamp_key holds the string that installTimestampKey returns and Start assigns to
    /// Device.currentDevice.customUniqueIdentifierExtension; once stored, this class never replaces
    /// or deletes it.
    /// </summary>
    private const string                    install_timestamp_key               = "install_timestamp";
    //
    [SerializeField]
    private long                            m_unreadDefenseLogCountRefreshMinutesFrequency                  = 15;
    [SerializeField]
    private long                            m_resourcesRequestNotificationsRefreshMinutesFrequency          = 15;
    /// <summary>
    /// Backing fields for the lazily fetched API components; the private properties below fill them
    /// with GetComponent on this GameObject on first use.
    /// </summary>
    private ApiSocial                       m_apiSocial;
    private ApiAuth                         m_apiAuth;
    private ApiMetaData                     m_apiMetaData;
    private ApiUser                         m_apiUser;
    //
    private InternalFlag                    m_internalFlags;
    //
    private UserMeta                        m_userMeta;
    private string                          m_accessToken;
    /// <summary>
    /// Status deltas committed by commitUserStatusMeta but not yet folded into the per-user pending
    /// cache entry; pushUserStatusMetaPending merges it there and resets it to null.
    /// </summary>
    private UserStatusMeta                  m_userStatusMetaPending;
    //
    private bool                            m_isLoggingInWithFacebook;
    /// <summary>
    /// True from the start of a Facebook login until one of its two callbacks runs. It blocks a
    /// second concurrent Facebook login and makes isFacebookLoggedIn return false meanwhile.
    /// </summary>
    private int                             m_unreadDefenseLogCount;
    /// <summary>
    /// realtimeSinceStartup at the last unread-count reply, or at the latest frame while logged
    /// out; the periodic refresh measures its interval from it.
    /// </summary>
    private float                           m_unreadDefenseLogCountRefreshLastTime;
    //
    private int                             m_profilePictureId;
    private Texture2D                       m_profilePicture;
    //
    private float                           m_resourcesRequestNotificationsRefreshLastTime;
    /// <summary>
    /// Both request lists start as empty arrays rather than null, and logout restores them to
    /// empty, so readers can take Length without a null check; a successful API reply replaces an
    /// array wholesale.
    /// </summary>
    private ReqResMeta[]                    m_incommingResourcesRequests = new ReqResMeta[0];
    private ReqResMeta[]                    m_answerResourcesRequests = new ReqResMeta[0];
    //
    private MemoryCache                     m_profilePhotosCache = new MemoryCache();
    //
    private GlobalSettingsMeta              m_globalSettingsMeta;
    //
    private BrickMeta[]                     m_bricksMeta;
    private BallMeta[]                      m_ballsMeta;
    private SkillMeta[]                     m_skillsMeta;
    private PowerupMeta[]                   m_powerupsMeta;
    private PaddleMeta[]                    m_paddlesMeta;
    private ChapterMeta[]                   m_chaptersMeta;
    private LevelMeta[]                     m_levelsMeta;
    private LevelMeta                       m_defaultBaseMeta;
    //
    private MyBaseMeta                      m_myBaseMeta;
    private SaveGame                        m_saveGame;
    /// <summary>
    /// Cached core upgrade level of the player's base, where -1 means not yet computed.
    /// myBaseUpgradeLevel rescans the base grid when it sees -1, and requestMyBaseMetaData resets
    /// it to -1 after each new base arrives.
    /// </summary>
    private int                             m_myBaseUpgradeLevelUpgraded   = -1;
    /// <summary>
    /// m_myBaseBuildTime is the core brick's remaining build time copied from the base meta, and
    /// m_myBaseBuildTimeOrigin is the realtimeSinceStartup it is measured from;
    /// myBaseUpgradeLevelPendingValue zeroes both once that time has elapsed.
    /// </summary>
    private float                           m_myBaseBuildTime;
    private float                           m_myBaseBuildTimeOrigin;
    //
    private IAPItemMeta[]                   m_iapItemsMeta;
    //
    private UserMeta                        m_randomSuggestionVictimUserMeta;
    //
    private bool                            m_isPaused;
    //
    private const int                       metadata_version                    = 1;
    /// <summary>
    /// Start compares the stored value with metadata_version and decodes cached metadata only when
    /// they match. Raising the constant therefore makes every existing install download metadata
    /// once, after which requestMetaData stores the new value.
    /// </summary>
    private const string                    metadata_version_key                = "metadata_version";

    /// <summary>
    /// PlayerPrefs.GetInt yields 0 for a missing key, so a first launch with no stored version
    /// reads as a mismatch against version 1.
    /// </summary>
    private static bool checkMetaDataVersion()
    {
        if (PlayerPrefs.GetInt(metadata_version_key) == metadata_version)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called only after a complete metadata download has been cached; it does not call
    /// PlayerPrefs.Save itself.
    /// </summary>
    private static void markCheckMetaDataVersion()
    {
        PlayerPrefs.SetInt(metadata_version_key, metadata_version);
    }

	/// <summary>
	/// Keeps a single Session. The first instance becomes sharedSession and survives scene loads;
	/// any later instance logs an error and destroys its whole GameObject, including any other
	/// components on it.
	/// </summary>
	private void Awake()
	{
        if (null != sharedSession && this != sharedSession)
        {
            Debug.LogError("Multiple Session instance detected on " + gameObject.name + ", gameObject will be destroyed");
            Destroy(gameObject);
            return;
        }
        
        if (null == sharedSession)
        {
	        sharedSession = this;
            DontDestroyOnLoad(gameObject);
        }
        
	}
    
	private void Start()
    {
        // Only the shared instance initializes, so an instance that Awake rejected does nothing
        // here.
        if(this == sharedSession)
        {
            m_userMeta = MetaDataDecoder.decodeUserMeta(readJsonData(kUserMetaCacheName));
            m_accessToken = readData(kAccessTokenCacheName);

            {
                // With no cached login, installTimestampKey(null) stores the current
                // seconds-since-1970 when no timestamp exists. With a cached login it passes
                // string.Empty, so an install that has a login but no timestamp stores and uses an
                // empty string. An existing timestamp is returned unchanged either way.
                if(null == m_userMeta || string.IsNullOrEmpty(m_accessToken))
                {
                   Device.currentDevice.customUniqueIdentifierExtension = installTimestampKey(null);
                } else
                {
                    Device.currentDevice.customUniqueIdentifierExtension = installTimestampKey(string.Empty);
                }
            }
            
            // Registers the hooks through which Api asks this instance for a new access token and
            // push notifications reach remoteNotificationObserver.
            Api.RefreshTokenCallbackFunc = refreshTokenCallbackFunc;
            PushNotificationService.sharedService.remoteNotificationObserver = remoteNotificationObserver;
            
            // When the stored version does not match, nothing is decoded and all nine fields stay
            // null, which the check below turns into a download.
            if(checkMetaDataVersion()) 
            {
                m_globalSettingsMeta = MetaDataDecoder.decodeGlobalSettingsMeta(readJsonData(kGlobalSettingsMetaCacheName));
                m_bricksMeta = MetaDataDecoder.decodeBricksMeta(readJsonData(kBricksMetaCacheName));
                m_ballsMeta = MetaDataDecoder.decodeBallsMeta(readJsonData(kBallsMetaCacheName));
                m_skillsMeta = MetaDataDecoder.decodeSkillsMeta(readJsonData(kSkillsMetaCacheName));
                m_powerupsMeta = MetaDataDecoder.decodePowerupsMeta(readJsonData(kPowerupsMetaCacheName));
                m_paddlesMeta = MetaDataDecoder.decodePaddlesMeta(readJsonData(kPaddlesMetaCacheName));
                m_chaptersMeta = MetaDataDecoder.decodeChaptersMeta(readJsonData(kChaptersMetaCacheName));
                m_levelsMeta = MetaDataDecoder.decodeLevelsMeta(readJsonData(kLevelsMetaCacheName));
                m_defaultBaseMeta = MetaDataDecoder.decodeDefaultBaseLevelMeta(readJsonData(kDefaultBaseMetaCacheName));

                // Sets the LevelMeta grid dimensions from the cached global settings, as
                // requestMetaData does after a download.
                if(null != m_globalSettingsMeta)
                {
                    LevelMeta.assignLinesAndRowsNum(m_globalSettingsMeta.levelPosition);
                }
            }

    		// All-or-nothing: if any of the nine cached parts is missing or failed to decode,
    		// every part is discarded and the whole set is downloaded, so cached parts are never
    		// combined with parts from a later download. requestMetaData(false) marks the request
    		// as not a refresh.
    		if (null == m_globalSettingsMeta  ||
    		    null == m_bricksMeta ||
    			null == m_ballsMeta ||
    			null == m_skillsMeta ||
                null == m_powerupsMeta ||
    			null == m_paddlesMeta ||
                null == m_chaptersMeta ||
            	null == m_levelsMeta ||
                null == m_defaultBaseMeta)
    		{
	            m_globalSettingsMeta = null;
	            m_bricksMeta = null;
	            m_ballsMeta = null;
	            m_skillsMeta = null;
	            m_powerupsMeta = null;
	            m_paddlesMeta = null;
	            m_chaptersMeta = null;
	            m_levelsMeta = null;
	            m_defaultBaseMeta = null;
    			requestMetaData(false);
    		} else
    		{
                // With a full cache no request is made, but the same ended notification is still
                // posted, deferred through Engine.sharedEngine.dispatchShort, with a null error
                // and loaded_from_cache set to true in its user info.
                Engine.sharedEngine.dispatchShort(delegate {
                
                    Dictionary dict = new Dictionary();
                    
                    dict.Add("loaded_from_cache", true);
                    
                    NotificationCenter.defaultCenter.postNotification(kSessionMetaDataRequestEndedNotification, this, null, dict);
                });
    		}
            

            // Both Must flags are set so the first logged-in Update fetches the unread defense-log
            // count and the resources-request lists at once, instead of waiting for their periodic
            // intervals.
            setInternalFlag(InternalFlag.MustRequestMultiplayerUnreadDefenseLogCount | InternalFlag.MustRequestResourcesRequestsNotifications, true);

            // The main theme starts here only when there is no cached user.
            if (null == m_userMeta)
            {
                Music.sharedInstance.playMainThemeSound();
            }
        } 
	}

	private void Update() 
	{
        // Runs once per frame unless the app is paused. Nothing happens until the initial internet
        // check has passed. After that, while logged in and with no metadata download running,
        // each step below is called every frame and decides from its own flags or timers whether
        // to do any work.
        if(m_isPaused)
        {
            return;
        }
        
        if(checkInitialInternetConnectionIfMust())
        {
            if(isLoggedIn)
            {
                // The steps are held back during a metadata download. During the download that
                // Start launches after a cache miss the meta fields are null, and refreshLifes,
                // commitUserStatusMeta and the save-game path read globalSettings and the
                // metadata.
                if(!checkInternalFlag(InternalFlag.MetadataRequestRunning))
                {
                    pushUserStatusMetaPending();
                    refreshCurrentUserMeta();
                    refreshLifes();
                    refreshMultiplayerUnreadDefenseLogCount();
                    refreshResourcesRequestNotifications();
                    updateSaveGame();
                
                    
                    // A suggestion is requested whenever none is held;
                    // requestRandomSuggesionVictimUserMeta returns early while one is running, so
                    // at most one such request is open at a time.
                    if(null == m_randomSuggestionVictimUserMeta)
                    {
                        requestRandomSuggesionVictimUserMeta(null);
                    }
                }
            } else 
            {
                // While logged out, the defense-log timer is kept at the current time, and the
                // held suggestion and its running flag are cleared, so the next login starts with
                // a fresh suggestion request.
                m_unreadDefenseLogCountRefreshLastTime = Time.realtimeSinceStartup;
                
                m_randomSuggestionVictimUserMeta = null;
                setInternalFlag(InternalFlag.RequestRandomSuggestionVictimUserMetaRunning, false);
            }
        }
    }
    
    /// <summary>
    /// On resume with a user logged in, the resources-request lists and the current user meta are
    /// marked for refresh on the next Update; m_isPaused makes Update skip all work while the app
    /// is in the background.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused && isLoggedIn)
        {
            setInternalFlag(InternalFlag.MustRequestResourcesRequestsNotifications, true);
            setInternalFlag(InternalFlag.CurrentUserMetaRefreshed, false);
        }
        m_isPaused = paused;
    }

    /// <summary>
    /// Returns the stored install timestamp, creating it on first need. A missing key gets
    /// defaultValue when that is not null; otherwise it gets the current
    /// TimeManager.timeIntevalSince1970 formatted as a decimal string. Both writes are saved at
    /// once. With no stored key, defaultValue null and a clock reading of 1234, the method stores
    /// and returns "1234".
    /// </summary>
    private string installTimestampKey(string defaultValue)
    {
        string installTimestamp = PlayerPrefs.HasKey(install_timestamp_key) ? PlayerPrefs.GetString(install_timestamp_key) : null;
        if(null == installTimestamp && null != defaultValue)
        {
            PlayerPrefs.SetString(install_timestamp_key, installTimestamp = defaultValue);
            PlayerPrefs.Save();
        } else if(null == installTimestamp) 
        {
            long timeintevalSince1970 = TimeManager.timeIntevalSince1970;
            PlayerPrefs.SetString(install_timestamp_key, installTimestamp = string.Format("{0}", timeintevalSince1970));
            PlayerPrefs.Save();
        }
        return installTimestamp;
    }

    
    /// <summary>
    /// State of the one-time startup connectivity check: 0 means check on the next call, 1 means
    /// the alert is showing and the check waits, 255 means passed. Once it reaches 255 the check
    /// never runs again in this session.
    /// </summary>
    private int m_initialCheckInternetConnectionState = 0; // 0: init, 1: running, 255 done
    private bool checkInitialInternetConnectionIfMust()
    {
        switch (m_initialCheckInternetConnectionState)
        {
            case 0:
                {
                    // While offline and the splash screen is still visible, the check returns
                    // false without an alert and repeats next frame. Otherwise the alert is shown
                    // once, and its Retry button sets the state back to 0 so the following Update
                    // checks again.
                    if(Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        if(!Application.isShowingSplashScreen)
                        {
                            m_initialCheckInternetConnectionState = 1;
                        
                            UIAlertView.showAlertWithTitle("Internet Connection Error", "It seems that you are not connected to internet.\nPlease check your internet connection and try again.",
                                "Retry", null, null,
                                delegate (UIAlertView alertView, UIAlertView.Option option) {
                                    m_initialCheckInternetConnectionState = 0;
                                }
                            );
                        }
                        return false;
                    } 

                    m_initialCheckInternetConnectionState = 255;
                }
                break;

            case 1:
                return false;
        }

        return true;
    }

    public bool showNoInternetConnectionError()
    {
        // Shows a dismiss-only alert and returns true when the device reports no reachability;
        // otherwise it shows nothing and returns false.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIAlertView.showAlertWithTitle("Internet Connection Error", "It seems that you are not connected to internet.\nPlease check your internet connection and try again.",
                "Dismiss", null, null,
                delegate (UIAlertView alertView, UIAlertView.Option option) {
                }
            );
            return true;
        }
        return false;
    }
    
   //
    private ApiSocial apiSocial
    {
        get
        {
            // Each API accessor fetches its component with GetComponent on first use and keeps it.
            // Unity returns null when the GameObject lacks the component, and the next access then
            // tries again. The empty setters discard any assignment, as do the other empty setters
            // in this class.
            if (null == m_apiSocial)
            {
                m_apiSocial = GetComponent<ApiSocial>();
            }
            return m_apiSocial;
        }
        set {}
    }
    
    private ApiAuth apiAuth
    {
        get
        {
            if (null == m_apiAuth)
            {
                m_apiAuth = GetComponent<ApiAuth>();
            }
            return m_apiAuth;
        }
        set {}
    }
    
    private ApiMetaData apiMetaData
    {
        get
        {
            if (null == m_apiMetaData)
            {
                m_apiMetaData = GetComponent<ApiMetaData>();
            }
            return m_apiMetaData;
        }
        set {}
    }
    
    private ApiUser apiUser
    {
        get
        {
            if (null == m_apiUser)
            {
                m_apiUser = GetComponent<ApiUser>();
            }
            return m_apiUser;
        }
        set {}
    }
    
    protected void setInternalFlag(InternalFlag flag, bool value)
    {
        // Sets or clears every bit of flag at once, which lets callers pass an OR of several flags
        // or a mask such as ToClearOnLogout.
        if(value)
        {
            m_internalFlags |= flag;
        } else
        {
            m_internalFlags &= ~flag;
        }
    }
    
    protected bool checkInternalFlag(InternalFlag flag, bool exact = false)
    {
        // By default the result is true when any bit of flag is set; with exact, only when all of
        // them are. For MetadataRequestRunning | RequestingSaveGame with only the first bit set,
        // the default check returns true and the exact check returns false.
        if(exact)
        {
            return (int)flag == ((int)m_internalFlags &  (int)flag);
        }
        return 0 != ((int)m_internalFlags &  (int)flag);
    }
    
    /// <summary>
    /// Global settings from the cache or from the latest metadata download; null until one of them
    /// has succeeded. Members such as remainingTimeUntilGainANewLife and commitUserStatusMeta read
    /// it directly.
    /// </summary>
    public GlobalSettingsMeta globalSettings
    {
        get
        {
            return m_globalSettingsMeta;
        }
        set {}
    }
    
    /// <summary>
    /// The getter returns null when the key is absent. The setter deletes the key for null or empty
    /// input, stores any other value, and saves PlayerPrefs immediately in both cases.
    /// </summary>
    public string gameCenterUserDisplayNameCached
    {
        get
        {
            if(PlayerPrefs.HasKey(game_center_display_username_key))
            {
                string value = PlayerPrefs.GetString(game_center_display_username_key);
                return value;
            }
            return null;
        }
        set
        {
            if(string.IsNullOrEmpty(value))
            {
                PlayerPrefs.DeleteKey(game_center_display_username_key);
            } else
            {
                PlayerPrefs.SetString(game_center_display_username_key, value);
            }
            PlayerPrefs.Save();
        }
    }
    
    public UserMeta user
    {
        get
        {
            return m_userMeta;
        }
        set {}
    }
    
    public UserStatusMeta userStatus
    {
        get
        {
            // Null while no user is loaded. Otherwise it returns the live status object inside
            // m_userMeta, which commitUserStatusMeta and refreshLifes change in place.
            return null != m_userMeta ? m_userMeta.status : null;
        }
        set {}
    }
    
    public string accessToken
    {
        get
        {
            return m_accessToken;
        }
        set {}
    }
    
    public int unreadDefenseLogCount
    {
        get
        {
            return m_unreadDefenseLogCount;
        }
        set
        {
            // Values above 99 are stored as 99, so 150 becomes 99; every assignment posts the
            // unread-count notification, even when the value is unchanged.
            m_unreadDefenseLogCount = Mathf.Min(value, 99);
            NotificationCenter.defaultCenter.postNotification(kSessionDidReceiveUnreadDefenseLogCountNotification, this, null, null);
        }
    }
    
    
    /// <summary>
    /// The setters store the given array as is, null included; the refresh and handling code
    /// replace these arrays rather than editing them.
    /// </summary>
    public ReqResMeta[] incommingResourcesRequests
    {
        get
        {
            return m_incommingResourcesRequests;
        }
        set
        {
            m_incommingResourcesRequests = value;
        }
    }
    
    public ReqResMeta[] answerResourcesRequests
    {
        get
        {
            return m_answerResourcesRequests;
        }
        set
        {
            m_answerResourcesRequests = value;
        }
    }
    
    private string userDependentCacheName(string cacheNameKey)
    {
        // Appends the current user's id, or 0 without a user, to a cache key. For user 42 the
        // save-game key becomes the save-game prefix followed by ".42". Values written while no
        // user is loaded share the ".0" entry.
        string result = string.Format("{0}.{1}", cacheNameKey, null != m_userMeta ? m_userMeta.id : 0);
        return result;
    }
    
    private void autocompleteTutorialIfMust()
    {
        // Ends all tutorials once the save game records three or more played levels; it expects
        // m_saveGame to be loaded, which both callers ensure.
        if(3 <= m_saveGame.playedLevelsCount)
        {
            TutorialManager.sharedManager.endAllTutorials();
        }
    }
    
    public SaveGame saveGame
    {
	    get
	    {
            // Loads lazily from the current user's cache entry; when that entry is missing,
            // readJsonData returns null, which is handed to SaveGame.deserialize unchanged. Once
            // loaded, the instance stays until logout, resetSaveGame or a downloaded save game
            // replaces it.
            if(null == m_saveGame)
            {
                Dictionary dict = readJsonData(userDependentCacheName(kSaveGameMetaCacheName));
                m_saveGame = new SaveGame();
                m_saveGame.deserialize(dict);
                autocompleteTutorialIfMust();
            }
            
            return m_saveGame;
        }
        set {}
    }
    
    public void resetSaveGame()
    {
       {
            // Resets progress in three parts: a status delta that cancels the current counters, a
            // base restored to the default layout, and a fresh dirty save game. The delta holds
            // the negated current matches won and lost, xp, gold and silver plus five lives, and
            // is committed additively. commitUserStatusMeta caps the lives at the maximum and
            // queues the delta for the server. This requires a logged-in user, loaded metadata and
            // a loaded base.
            UserStatusMeta status = new UserStatusMeta();
            
            status.lifesNum = 5;
            status.matchesWon = -userStatus.matchesWon;
            status.matchesLost = -userStatus.matchesLost;
            status.xp = -userStatus.xp;
            status.gold = -userStatus.gold;
            status.silver = -userStatus.silver;
            
            commitUserStatusMeta(status, true /* additive*/);
        }

        // The base takes the default layout and the cached upgrade level is set straight to 1. The
        // local copy is deleted so updateSaveGame finds no old local edits to upload. After a
        // successful upload the base is downloaded again, which resets the upgrade cache.
        m_myBaseMeta.applyEdit(m_defaultBaseMeta.bricksMapping);
      
        m_myBaseUpgradeLevelUpgraded = 1;
        myBaseMetaLocal = null;
        saveMyBaseMetaData((Session session, Error error) => { 
            
            if(null == error)
            { 
                session.requestMyBaseMetaData(null);
            }
            
        });
        
        // The new save game is marked dirty, so updateSaveGame caches and uploads it on the next
        // frame after the save game has been downloaded for this login.
        m_saveGame = new SaveGame();
        m_saveGame.isDirty = true;
    }
    
    public float remainingTimeUntilGainANewLife
    {
        get
        {
            // Seconds until the next life, never negative because lifesTime is clamped at 0; with
            // no user it falls back to the refill time from the global settings.
            if(null != userStatus)
            {
                float result = Mathf.Max(0, userStatus.lifesTime);
            
                return result;
            }
        
            return globalSettings.refillLifeTime;
        }
        set {}
    }
    
    public int playerXpLevelReached
    {
        get
        {
            // The level gate uses stars won in the save game, not xp. It is 0 with no user, so
            // isLevelBlocked then blocks any level whose xpNeeded is above 0.
            if(null == user)
            {
                return 0;
            } 
            
            return saveGame.wonStars;
        }
        set {}
    }
    
    public bool isLoggedIn
    {
        get
        {
            // Needs both a user and a non-empty token. Logout clears only the user, which is
            // enough to make this false.
            return null != m_userMeta && !string.IsNullOrEmpty(m_accessToken);
        }
        set {}
    }
    
    //
    // Meta source
    public BrickMeta[] allBricksMeta
    {
        get
        {
            return m_bricksMeta;
        }
        set {}
    }
    
    public BrickMeta coreBrickMeta
    {
        get
        {
            // Linear scan that returns the first brick flagged as core, or null when there is
            // none; the brick metadata must be loaded before use.
            for(int k=0; k<m_bricksMeta.Length; k++)
            {
                if(m_bricksMeta[k].core)
                {
                    return m_bricksMeta[k];
                }
            }
            return null;
        }
        set {}
    }
    
    public BallMeta[] allBallsMeta
    {
        get
        {
            return m_ballsMeta;
        }
        set {}
    }
    
	
	public SkillMeta[] allSkilsMeta
	{
		get
		{
			return m_skillsMeta;
		}
        set {}
	}
    
    public PowerupMeta[] allPowerupsMeta
    {
        get
        {
            return m_powerupsMeta;
        }
        set {}
    }
    
    public PaddleMeta[] allPaddlesMeta
    {
        get
        {
            return m_paddlesMeta;
        }
        set {}
    }
    
    public ChapterMeta[] allChaptersMeta
    {
        get
        {
            return m_chaptersMeta;
        }
        set {}
    }
    
    public LevelMeta[] allLevelsMeta
    {
        get
        {
            return m_levelsMeta;
        }
        set {}
    }
    
    public LevelMeta defaultBaseMeta
    {
        get
        {
            return m_defaultBaseMeta;
        }
        set {}
    }
    
    public MyBaseMeta myBaseMeta
    {
        get
        {
            return m_myBaseMeta;
        }
        set {}
    }

    public MyBaseMeta myBaseMetaLocal
    {
        get
        {
            // Each read builds a new MyBaseMeta from the current user's PlayerPrefs entry and the
            // default base meta, passing null to deserializeLocal when the entry is empty or
            // missing. Edits to the returned object persist only when it is assigned back.
            // Assigning null deletes the entry; a value whose serializeLocal returns null leaves
            // the stored entry as it was. Both setter paths save PlayerPrefs.
            string encoded = PlayerPrefs.GetString(userDependentCacheName(kMyBaseMetaLocalCacheName));
            Dictionary objectMyBaseMeta = string.IsNullOrEmpty(encoded) ? null : (Dictionary)Json.Deserialize(encoded);
            MyBaseMeta decodedMyBaseMeta = new MyBaseMeta();
            decodedMyBaseMeta.deserializeLocal(objectMyBaseMeta, defaultBaseMeta);
            Debug.Log("LOADED myBaseMetaLocal needsCommitFromLocal: " + decodedMyBaseMeta.needsCommitFromLocal);
            return decodedMyBaseMeta;
        }
        set
        {
            if(null != value)
            {
                Dictionary serializedMyBaseMeta = value.serializeLocal();
                if(null != serializedMyBaseMeta)
                {
                    string encoded = Json.Serialize(serializedMyBaseMeta);
                    PlayerPrefs.SetString(userDependentCacheName(kMyBaseMetaLocalCacheName), encoded);
                    Debug.Log("ASSIGNED myBaseMetaLocal needsCommitFromLocal: " + value.needsCommitFromLocal);
                }
            } else
            {
                PlayerPrefs.DeleteKey(userDependentCacheName(kMyBaseMetaLocalCacheName));
            }
            PlayerPrefs.Save();
        }
    }
    
    public int myBaseUpgradeLevelPendingValue
    {
        get
        {
            // Returns -1 while a core upgrade is still building and 0 otherwise. With a build time
            // of 60 and an origin of 100 seconds, a read at 130 returns -1. A read at 160 clears
            // both fields and returns 0, so later reads return 0 without timing. Either field at 0
            // means no build is tracked.
            if(0 < m_myBaseBuildTime && 0 < m_myBaseBuildTimeOrigin)
            {
                if((Time.realtimeSinceStartup - m_myBaseBuildTimeOrigin) >= m_myBaseBuildTime)
                {
                    m_myBaseBuildTimeOrigin = 0;
                    m_myBaseBuildTime = 0;
                } else
                {
                    return -1;
                }
            }  
            return 0;
        }
        set {}
    }

    
    public int myBaseUpgradeLevel
    {
        get
        {
            // Level of the core brick in the player's base, counting from 1, minus one while its
            // upgrade is still building. A missing base, a base without an editable level, or a
            // grid without any core brick all give 1.
            if(null == m_myBaseMeta)
            {
                return 1;
            }
            
            if(null == m_myBaseMeta.editableLevelMeta)
            {
                return 1;
            }
            
            if(-1 == m_myBaseUpgradeLevelUpgraded) 
            {
                // When the cache holds -1, the grid is scanned line by line for the first core
                // brick. Its upgrade index plus one is cached and that cell's build time is
                // copied. An index past the brick's upgrade levels counts as 0.
                LevelMeta.BrickMappingNode[,] bricksMapping = m_myBaseMeta.editableLevelMeta.bricksMapping;
                {
                    for(int line=0; line<LevelMeta.kLinesNum; line++)
                    {
                        for(int row=0; row<LevelMeta.kRowsNum; row++)
                        {
                            LevelMeta.BrickMappingNode node = bricksMapping[line, row];
                            
                            if(null == node)
                            {
                                continue;
                            }
                            
                            BrickMeta brickMeta = sharedSession.brickMetaWithBrickId(node.usedBrickId);
                            if(null == brickMeta)
                            {
                                continue;
                            }
                            
                            int upgradeLevelIndex = node.usedBrickUpgradeLevelIndex < brickMeta.upgradeLevels.Length ? node.usedBrickUpgradeLevelIndex : 0;

                            if(brickMeta.core)
                            {
                                // For an upgrade index of 2 the cached level is 3, and while that
                                // upgrade builds the result is 3 + (-1) = 2.
                                m_myBaseUpgradeLevelUpgraded = upgradeLevelIndex + 1;
                                
                                float[,] buildTime = m_myBaseMeta.brickBuildTime;
                                if(null != buildTime)
                                {
                                    // Only the time is copied. The origin comes from
                                    // requestMyBaseMetaData or syncMyBaseBuildTimeExternal, which
                                    // both set it to realtimeSinceStartup at their call.
                                    m_myBaseBuildTime = buildTime[line, row];
                                    // don't care about remaining value 
                                }
                                
                                return m_myBaseUpgradeLevelUpgraded + myBaseUpgradeLevelPendingValue;
                            }
                        }
                    }
                }
            } 
            
            // Reached with a cached level or after a scan found no core; any cached value of 0 or
            // below, including -1, reads as 1.
            return m_myBaseUpgradeLevelUpgraded <= 0 ? 1 : m_myBaseUpgradeLevelUpgraded + myBaseUpgradeLevelPendingValue;
	    }
        // Assigning -1 makes the next read rescan the base grid.
        set
        {
            m_myBaseUpgradeLevelUpgraded = value;
        }
    }
    
    public BrickUpgradeLevelMeta myBaseCurrentUpgradeLevelMeta
    {
        get
        {
    	    // upgradeLevels is zero-based while the level counts from 1, so level 1 reads index 0;
    	    // the core brick meta must exist.
    	    int             level = this.myBaseUpgradeLevel;
    	    BrickMeta       coreMeta = this.coreBrickMeta;
    	    return          coreMeta.upgradeLevels[level-1];
    	}
        set {}
    }
    
    public BrickUpgradeLevelMeta myBaseNextUpgradeLevelMeta
    {
        get
        {
            int             level = this.myBaseUpgradeLevel;
            BrickMeta       coreMeta = this.coreBrickMeta;
            // Returns the entry after the current one, or null at the top level. With three
            // upgrade levels, level 3 fails 3 <= 2 and gives null, while level 2 returns index 2.
            if(level <= coreMeta.upgradeLevels.Length -1)
            {
                return coreMeta.upgradeLevels[level];
            }
            return null;
        }
        set {}
    }
    
	
	public IAPItemMeta[] iapItemsMeta
	{
		get
		{
			return m_iapItemsMeta;
		}
		set {}
	}
    
    
    
    public UserMeta randomSuggestionVictimUserMeta
    {
        get
        {
            return m_randomSuggestionVictimUserMeta;
        }
        set {}
    }
    
    public void syncMyBaseBuildTimeExternal(float value)
    {   
        // Restarts the core build countdown from now with the given remaining time, which
        // myBaseUpgradeLevelPendingValue then measures against.
        m_myBaseBuildTime = value;
        m_myBaseBuildTimeOrigin = Time.realtimeSinceStartup;
    }
    
	//
	public BrickMeta brickMetaWithBrickId(int brickId)
	{
		// These lookups scan the metadata arrays linearly and return the first entry with the
		// matching id, or null when none matches; the arrays must already be loaded.
		for(int k=0; k < m_bricksMeta.Length; k++)
		{
			BrickMeta brickMeta = m_bricksMeta[k];
			if(brickMeta.id == brickId)
			{
				return brickMeta;
			}
		}
		return null;
	}
	
	public BallMeta ballMetaWithBallId(int ballId)
	{
        foreach(BallMeta m in m_ballsMeta){
            if(m.id == ballId){
                return m;
            }
        }
		return null;
	}
	
	public SkillMeta skillMetaWithSkillId(int skillId)
	{
		foreach(SkillMeta m in m_skillsMeta){
			if(m.id == skillId){
				return m;
			}
		}
		return null;
	}
	
	
	public PaddleMeta paddleMetaWithPaddleId(int paddleId)
	{
		foreach(PaddleMeta pMeta in m_paddlesMeta){
			if(pMeta.id == paddleId){
				return pMeta;
			}
		}
		return null;
	}
	
	public ChapterMeta chapterMetaWithChapterId(int chapterId)
	{
		foreach(ChapterMeta cMeta in m_chaptersMeta){
			if(cMeta.id == chapterId){
				return cMeta;
			}
		}
		return null;
	}
	
	public LevelMeta[] levelsMetaForChapter(ChapterMeta chapterMeta)
	{
        // Collects the levels whose chapter id matches, in metadata order; a chapter with no
        // matching levels yields an empty array.
        List<LevelMeta> list = new List<LevelMeta>();
        foreach(LevelMeta m in m_levelsMeta){
            if(chapterMeta.id == m.idChapter){
                list.Add(m);
            }
        }
        return list.ToArray();
	}

	public LevelMeta levelMetaForLevelMetaId(int metaId)
	{
		foreach(LevelMeta lMeta in m_levelsMeta){
			if(lMeta.id == metaId){
				return lMeta;
			}
		}
		return null;
	}
	
	public bool isLevelBlocked(LevelMeta levelMeta)
	{
        // A level is blocked when it needs more than the stars counted by playerXpLevelReached; a
        // need of 5 with 5 stars is open.
        if(levelMeta.xpNeeded > playerXpLevelReached)
        {
            return true;
        }
        
		return false;
	}
	
	public bool isBallUnlocked(BallMeta ballMeta)
	{
        // Default balls are always unlocked. Any other ball needs the core level required by its
        // first upgrade level, so a requirement of 3 with a base at level 2 keeps it locked, and a
        // core upgrade still building counts one level lower.
        if(ballMeta.isDefaultBall)
        {
            return true;
        }
        return ballMeta.upgradeLevels[0].coreLevelNeeded <= myBaseUpgradeLevel;
	}
    
	public bool isSkillUnlocked(SkillMeta skillMeta)
	{
        // Skills stay locked until the first welcome tutorial is complete, then follow the same
        // core-level rule as balls.
        if(!TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WelcomeLevel1))
        {
            return false;
        }

        return skillMeta.upgradeLevels[0].coreLevelNeeded <= myBaseUpgradeLevel;
	}
     
    
    public void computeMinimumWinsForVictimUserMeta(UserMeta userMeta, out float silver)
    {
        // Silver offered for beating a victim's base: the rewardSilver of each brick at its
        // upgrade level, summed over the victim's base grid, or over the default base when the
        // victim has none, then rounded with Helper.roundUp. A victim whose status equals
        // UserStatusMeta.NULL yields 0. For bricks rewarding 10.5 and 4, the sum 14.5 is passed to
        // roundUp.
        silver = 0;
        
        if(userMeta.status == UserStatusMeta.NULL)
        {
            return;
        }
        
        LevelMeta.BrickMappingNode[,] bricksMapping = (null != userMeta.baseLevelMeta ? userMeta.baseLevelMeta : defaultBaseMeta).bricksMapping;
        bool coreFound = false;
        {
            for(int line=0; line<LevelMeta.kLinesNum; line++)
            {
                for(int row=0; row<LevelMeta.kRowsNum; row++)
                {
                    LevelMeta.BrickMappingNode node = bricksMapping[line, row];
                    
                    if(null == node)
                    {
                        continue;
                    }
                    
                    BrickMeta brickMeta = brickMetaWithBrickId(node.usedBrickId);
                    
                    if(null == brickMeta)
                    {
                        continue;
                    }
                    
                    // Only the first core brick found counts; any later core cell is skipped.
                    if(brickMeta.core)
                    {
                        if(coreFound)
                        {
                            continue;
                        } 
                        
                        coreFound = true;
                    }
                    
                    // An upgrade index beyond the brick's levels falls back to level 0, as in
                    // myBaseUpgradeLevel.
                    int upgradeLevelIndex = node.usedBrickUpgradeLevelIndex < brickMeta.upgradeLevels.Length ? node.usedBrickUpgradeLevelIndex : 0;
                    
                    BrickUpgradeLevelMeta levelMeta = brickMeta.upgradeLevels[upgradeLevelIndex];
                    if(null != levelMeta)
                    {
                        silver += levelMeta.rewardSilver;
                    }
                }
            }
        }

        silver = Helper.roundUp(silver);
    }
    
    public void computeMinimumStealsForVictimUserMeta(UserMeta userMeta, out float silver)
    {
        // Silver stolen from a victim: the global steal percentage of the victim's silver, rounded
        // with Helper.roundUp. A victim with null status yields 0. With a percentage of 20 and
        // 1000 silver, the product is 200.
        UserStatusMeta status = userMeta.status;

        if(null == status)
        {
            silver = 0;
            return;
        }

        float stealResourcesPercent = globalSettings.stealResourcesPercent / 100.0f;
        
        // silver 
        silver =  Helper.roundUp(stealResourcesPercent * status.silver);
    }
    
    public void computeMinimumWinAndStealsForVictimUserMeta(UserMeta userMeta, out float silver)
    {
        // Adds the win reward and the steal amount computed by the two methods above; the out
        // parameter first holds the win reward alone.
        computeMinimumWinsForVictimUserMeta(userMeta, out silver);
        
        float tempSilver;
        
        computeMinimumStealsForVictimUserMeta(userMeta, out tempSilver);
        
        silver = silver + tempSilver;
    }
    
    public bool isPowerupAvailable(PowerupMeta powerup, bool multiplayer)
    {
        // A powerup is excluded in multiplayer when it is single-player only, and in single player
        // while the save game has fewer levels than its unlock index. The powerup with id 13 also
        // needs the first paddle in the metadata upgraded at least once in the save game.
        if(multiplayer && powerup.singlePlayerOnly)
        {
            return false;
        }
    
        if(!multiplayer && saveGame.levelsCount < powerup.unlocksAtLevelIndex)
        {   
            return false;
        }

        if(13 == powerup.id)
        {
            SaveGame.paddle_t paddleData = saveGame.paddleData(allPaddlesMeta[0].id);
            if(null == paddleData || paddleData.upgradeLevelIndex < 1)
            {
                return false;
            }
        }

        return true;
    }
    
    public PowerupMeta[] getAvailablePowerups(bool multiplayer)
    {
        // Filters m_powerupsMeta through isPowerupAvailable and keeps metadata order.
        List<PowerupMeta> result = new List<PowerupMeta>();
        
        for(int i=0; i<m_powerupsMeta.Length; i++)
        {
            PowerupMeta powerupMeta = m_powerupsMeta[i];
            if(isPowerupAvailable(powerupMeta, multiplayer))
            {
                result.Add(powerupMeta);
            }
        }
        return result.ToArray();
    }
	
    //
	public void writeData(string cacheName, string data)
	{
		// A null value is ignored rather than deleting the key. Nothing here calls
		// PlayerPrefs.Save, so the write reaches disk whenever PlayerPrefs next saves.
		if(null != data)
		{
			PlayerPrefs.SetString(cacheName, data);
		}
	}
	
	public string readData(string cacheName)
	{
		// Returns null for a missing key rather than PlayerPrefs' empty-string default;
		// readJsonData relies on that to skip parsing.
		if(PlayerPrefs.HasKey(cacheName))
		{
			return PlayerPrefs.GetString(cacheName);
		}
		return null;
	}
	
	
	
	public void writeJsonData(string cacheName, Dictionary data)
	{
		// Serializes with MiniJSON and stores the result through writeData; a null dictionary
		// writes nothing and leaves any older entry.
		if(null != data)
		{
			string encodedData = Json.Serialize(data);
			writeData(cacheName, encodedData);
		}
	}
	
	public Dictionary readJsonData(string cacheName)
	{
		// Returns null for a missing key; a stored value must parse to a JSON object, since the
		// result is cast to Dictionary.
		string encodedData = readData(cacheName); 
		if(null != encodedData)
		{
	        return (Dictionary)Json.Deserialize(encodedData);
		}
		return null;
	}
	
    
	private void requestMetaData(bool refreshing)
	{
		// Downloads all metadata, one request at a time; a call while one is running returns at
		// once. Observers get a started notification and then an ended notification with one of
		// three outcomes. It carries the API error, or reports success after all nine parts are
		// cached and installed, or carries an Unknown SessionError when any part is missing. The
		// ended notification carries the refreshing argument in its user info.
		if(checkInternalFlag(InternalFlag.MetadataRequestRunning))
		{
			return;
		}
		
		setInternalFlag(InternalFlag.MetadataRequestRunning, true);
        Dictionary dict = new Dictionary();
        dict.Add("refreshing", refreshing); 
        NotificationCenter.defaultCenter.postNotification(kSessionMetaDataRequestStartedNotification, this, null,  null);
		apiMetaData.requestMetaData(delegate(ApiMetaData.ResponseData responseData) {
				
			// The running bit is cleared before anything else, so an observer of the ended
			// notification can start a new request.
			setInternalFlag(InternalFlag.MetadataRequestRunning, false);
			
            if(null != responseData.error)
            {
                NotificationCenter.defaultCenter.postNotification(kSessionMetaDataRequestEndedNotification, this, responseData.error, dict);
            } else if(null != responseData.globalSettings &&
                      null != responseData.bricksMeta &&
                      null != responseData.ballsMeta &&
                      null != responseData.skillsMeta &&
                      null != responseData.powerupsMeta &&
                      null != responseData.paddlesMeta &&
                      null != responseData.chaptersMeta &&
                      null != responseData.levelsMeta &&
                      null != responseData.defaultBaseLevelMeta
				)
            {
				
				// The raw server strings are cached as received, so the next Start decodes exactly
				// what this download installed.
				writeData(kGlobalSettingsMetaCacheName, responseData.globalSettingsStr);
				writeData(kBricksMetaCacheName, responseData.bricksMetaStr);
				writeData(kBallsMetaCacheName, responseData.ballsMetaStr);
				writeData(kSkillsMetaCacheName, responseData.skillsMetaStr);
                writeData(kPowerupsMetaCacheName, responseData.powerupsMetaStr);
				writeData(kPaddlesMetaCacheName, responseData.paddlesMetaStr);
				writeData(kChaptersMetaCacheName, responseData.chaptersMetaStr);
				writeData(kLevelsMetaCacheName, responseData.levelsMetaStr);
				writeData(kDefaultBaseMetaCacheName, responseData.defaultBaseLevelMetaStr);
				
				m_globalSettingsMeta = responseData.globalSettings;
				m_bricksMeta = responseData.bricksMeta;
				m_ballsMeta = responseData.ballsMeta;
				m_skillsMeta = responseData.skillsMeta;
                m_powerupsMeta = responseData.powerupsMeta;
				m_paddlesMeta = responseData.paddlesMeta;
				m_chaptersMeta = responseData.chaptersMeta;
				m_levelsMeta = responseData.levelsMeta;
            	m_defaultBaseMeta = responseData.defaultBaseLevelMeta;

                // The version is stored only after a complete set has been cached, so Start trusts
                // the cache only when it holds a full set from this metadata version.
                markCheckMetaDataVersion();
                LevelMeta.assignLinesAndRowsNum(m_globalSettingsMeta.levelPosition);
	
				NotificationCenter.defaultCenter.postNotification(kSessionMetaDataRequestEndedNotification, this, null, dict);
			} else {
                // The response lacked one of the nine parts; no field or cache entry is changed.
                NotificationCenter.defaultCenter.postNotification(kSessionMetaDataRequestEndedNotification, this, new SessionError(ApiError.Code.Unknown), dict);
            }
		});
	}

    private void remoteNotificationObserver(Dictionary reserved)
    {
        // Push notification handler. While logged in it refreshes the unread defense-log count and
        // then, one after the other, the incoming and answer resources-request lists, resetting
        // each periodic timer when its reply arrives. It leaves alone the Must and running flags
        // that the periodic refreshes use.
        if(isLoggedIn)
        {
            apiUser.requestMultiplayerUnreadDefenseLogCount(accessToken, delegate(ApiUser.RequestMultiplayerLogResponseData responseData) {
                    if(null == responseData.error)
                    {
                        unreadDefenseLogCount = responseData.numLogsMax;
                        NotificationCenter.defaultCenter.postNotification(kSessionDidReceiveUnreadDefenseLogCountNotification, this, null, null);
                    }  
                    m_unreadDefenseLogCountRefreshLastTime = Time.realtimeSinceStartup;
                });

            // The answer list is requested inside the incoming list's callback, so the resources
            // notification is posted once, after both replies, whether or not either succeeded.
            apiUser.requestResourcesRequestsList(accessToken, false, delegate(ApiUser.RequestResourcesRequestsListResponseData responseData) {
                if(null == responseData.error)
                {
                    incommingResourcesRequests = responseData.reqMeta;
                }
                
                apiUser.requestResourcesRequestsList(accessToken, true, delegate(ApiUser.RequestResourcesRequestsListResponseData responseData2) {
                
                    if(null == responseData2.error)
                    {
                        answerResourcesRequests = responseData2.reqMeta;
                    }
                    
                    NotificationCenter.defaultCenter.postNotification(kSessionDidReceiveRequestResourcesNotificationsNotification, this, null, null);
                    m_resourcesRequestNotificationsRefreshLastTime = Time.realtimeSinceStartup;
                });
            });
        }
    }

    private void refreshTokenCallbackFunc(string tokenToRefresh, Api.REFRESH_TOKEN_COMPLETION refreshTokenCompletion)
	{
        // Called by Api when a token needs refreshing. While logged in it refreshes the current
        // access token and, on success, stores and caches the new one. An error with a completion
        // shows a Retry alert that reruns the whole call; an error without a completion ends
        // silently. While logged out, a completion receives an InvalidToken error at once.
        if(isLoggedIn)
        {
            apiAuth.refreshToken(accessToken, delegate(Api.RefreshTokenResponseData__ responseData)
                {
                    if(null == responseData.error)
                    {
                        m_accessToken = responseData.token;
                        writeData(kAccessTokenCacheName, m_accessToken);
                    }
                    if (null != refreshTokenCompletion)
                    {
                        if(null == responseData.error)
                        {
                            refreshTokenCompletion(responseData);
                        } else
                        {
                            UIAlertView.showAlertWithTitle("Error", responseData.error.message, 
                            "Retry", null, null,
                            delegate (UIAlertView alertView, UIAlertView.Option option) {
                                refreshTokenCallbackFunc(tokenToRefresh, refreshTokenCompletion);
                            });
                        }
                    }
                });
        } else
        {
            if (null == refreshTokenCompletion)
            {
                return;
            }
            Api.RefreshTokenResponseData__ responseData = new Api.RefreshTokenResponseData__();
            responseData.error = new ApiError(ApiError.Code.InvalidToken);
            
            refreshTokenCompletion(responseData);
        }
	}
    
    private void processLoginOrSignupResponse(ApiAuth.ResponseData responseData, OPERATION_COMPLETION completion, bool isRefreshTokenLogin = false)
    {
        // Shared handling of every login and signup reply. A reply carrying a user replaces the
        // in-memory user and token and caches both, even if it also carries an error. The
        // completion runs before the login notification. A successful normal login then clears
        // SaveGameRequeststed, so updateSaveGame downloads the save game of the account now logged
        // in.
        if(null != responseData.userMeta)
        {
            m_userMeta = responseData.userMeta;
            m_accessToken = responseData.accessToken;
            
            writeJsonData(kUserMetaCacheName, responseData.userMetaDict);
            writeData(kAccessTokenCacheName, m_accessToken);
        }
        
        if (null != completion)
        {
            completion(this, responseData.error);
        }
        
        if(null == responseData.error && !isRefreshTokenLogin)
        {
            NotificationCenter.defaultCenter.postNotification(kSessionUserDidLoginNotification, this, null, null);
            setInternalFlag(InternalFlag.SaveGameRequeststed, false);
        }
    }
    
    public bool loginOrSignupWithFacebook(OPERATION_COMPLETION precompletion, OPERATION_COMPLETION completion)
    {
        // Starts a Facebook login unless one is running and returns whether it started.
        // precompletion and completion are called from separate API callbacks; the running flag is
        // cleared in both, and only the second applies the reply through
        // processLoginOrSignupResponse.
        if(!m_isLoggingInWithFacebook)
        {
            m_isLoggingInWithFacebook = true;
            apiAuth.loginOrSignupWithFacebook(
                delegate (ApiAuth.ResponseData responseData) {
                if (null != precompletion)
                {
                    precompletion(this, responseData.error);
                }
                m_isLoggingInWithFacebook = false;
            },
                delegate (ApiAuth.ResponseData responseData) {
                
                processLoginOrSignupResponse(responseData, completion);
                m_isLoggingInWithFacebook = false;
            }
            );
            return true;
        }
        return false;
    }
    
    public void loginOrSignupWithUsername(string username, OPERATION_COMPLETION completion)
    {
		// Username and email logins have no running guard; each reply goes through
		// processLoginOrSignupResponse.
		apiAuth.loginOrSignupWithUsername(username, 
            delegate (ApiAuth.ResponseData responseData) {
            
            processLoginOrSignupResponse(responseData, completion);
        }
        );
    }
    
    public void loginOrSignupWithEmail(string email, string password, OPERATION_COMPLETION completion)
    {
		apiAuth.loginOrSignupWithEmail(email, password, 
            delegate (ApiAuth.ResponseData responseData) {
            
            processLoginOrSignupResponse(responseData, completion);
        }
        );
    }
    
    public bool changeUsername(string newUsername, OPERATION_COMPLETION completion)
    {
        // Returns false without a request when no one is logged in, when the new name is null or
        // empty, or when it equals the current name (compared case-sensitively). Otherwise it
        // returns true and updates the local username only when the reply carries one.
        if (null == m_userMeta || string.IsNullOrEmpty(m_accessToken) || string.IsNullOrEmpty(newUsername) || m_userMeta.username.Equals(newUsername))
        {
            return false;
        }

        apiAuth.changeUsername(newUsername, accessToken,
            delegate(ApiAuth.ChangeUsernameResponseData responseData) {

            if (null != responseData.username)
            {
                m_userMeta.username = responseData.username;
            }

            if (null != completion)
            {
                completion(this, responseData.error);
            }
        }
        );
        return true;
    }

    public void logout()
    {
        // Signs out of Facebook, deletes the cached user and token and this user's save game and
        // pending status, then resets in-memory account data. The per-user local base entry is
        // kept. m_accessToken is not cleared, but isLoggedIn turns false because the user is null,
        // which also makes Update clear the victim suggestion.
        apiSocial.logoutFacebook();
        
        PlayerPrefs.DeleteKey(kUserMetaCacheName);
        PlayerPrefs.DeleteKey(kAccessTokenCacheName);
        // The per-user keys are built before m_userMeta is cleared, since userDependentCacheName
        // reads its id.
        if(null != m_userMeta)
        {
            PlayerPrefs.DeleteKey(userDependentCacheName(kSaveGameMetaCacheName));
            PlayerPrefs.DeleteKey(userDependentCacheName(kUserStatusMetaPendingCacheName));
        }

        m_userMeta = null;
        
        m_profilePictureId = 0;
        m_profilePicture = null;
        m_myBaseMeta = null;
        m_saveGame = null;
        m_iapItemsMeta = null;
        m_unreadDefenseLogCount = 0;
        m_incommingResourcesRequests = new ReqResMeta[0];
        m_answerResourcesRequests = new ReqResMeta[0];
        
        // Clearing the mask and then setting the three flags gives the next login an immediate
        // unread-count fetch, an immediate resources-request fetch and a pending Facebook
        // normalization check. The bits left out of the mask keep their value.
        setInternalFlag(InternalFlag.ToClearOnLogout, false);
        setInternalFlag(InternalFlag.MustRequestMultiplayerUnreadDefenseLogCount | InternalFlag.MustRequestResourcesRequestsNotifications | InternalFlag.NormalizeFacebookUser, true);
    }
    
    public bool registerPushNotificationToken(string pushNotificationsToken, OPERATION_COMPLETION completion)
    {
        // Returns the API's result for starting the request; the completion reports its error.
        return apiUser.requestRegisterPushNotificationToken(m_accessToken, pushNotificationsToken,
            delegate (Api.ResponseData__ responseData) {

                if (null != completion)
                {
                    completion(this, responseData.error);
                }
            }
        );
    }
    
    //
    private void pushUserStatusMetaPending()
    {
        // Runs only when a commit is pending. It rebuilds the full set of unsent status changes
        // from the user's cache entry plus the in-memory delta, and sends it unless an earlier
        // push is still running. It writes the set back to the cache in either case, so changes
        // survive until the server confirms them.
        if(checkInternalFlag(InternalFlag.CommitUserStatusMetaPending))
        {
            NotificationCenter.defaultCenter.postNotification(kSessionWillSyncUserStatusNotification, this, null, null /*no userinfo yet*/);
            
            setInternalFlag(InternalFlag.CommitUserStatusMetaPending, false);

            // A missing or empty entry starts a fresh dictionary.
            string data = readData(userDependentCacheName(kUserStatusMetaPendingCacheName));
            Dictionary commitDict = null;
            if(!string.IsNullOrEmpty(data))
            {
                commitDict = (Dictionary)Json.Deserialize(data);
            } else 
            {
                commitDict = new Dictionary();
            }
            
            if(null != m_userStatusMetaPending)
            {
                commitDict.commit(m_userStatusMetaPending);
                m_userStatusMetaPending = null;
            }
            
            // The && short-circuits, so while a push is running pushUserStatus is not called and
            // the merged changes are only cached. PushUserStatusMetaPending is set only when
            // pushUserStatus reports that it started.
            if(!checkInternalFlag(InternalFlag.PushUserStatusMetaPending) && 
                apiUser.pushUserStatus(commitDict, accessToken,
                    delegate(ApiUser.PushUserStatusResponseData responseData) {
                
                        setInternalFlag(InternalFlag.PushUserStatusMetaPending, false);
                
                        if(null != responseData.userMeta)
                        {
                            m_userMeta = responseData.userMeta;
                            writeJsonData(kUserMetaCacheName, responseData.userMetaDict);
                            // The cache, not commitDict: a pass during the push may have cached newer commits.
                            Dictionary cachedDict = readJsonData(userDependentCacheName(kUserStatusMetaPendingCacheName));
                            cachedDict.markPushDone();
                            writeJsonData(userDependentCacheName(kUserStatusMetaPendingCacheName), cachedDict);
                            // Those commits found this push running and were only cached: a next pass sends them.
                            setInternalFlag(InternalFlag.CommitUserStatusMetaPending, true);
                        }
                        
                        NotificationCenter.defaultCenter.postNotification(kSessionDidSyncUserStatusNotification, this, responseData.error, null);
                    }
                )
            )
            {
                setInternalFlag(InternalFlag.PushUserStatusMetaPending, true);
            }
            
            // Written after the push call so the cache also holds the changes just sent;
            // markPushDone in the callback then works on this entry.
            writeJsonData(userDependentCacheName(kUserStatusMetaPendingCacheName), commitDict);
        }
    }
    
    public void commitUserStatusMeta(UserStatusMeta status, bool additive = true)
    {
        // Applies a status change locally at once and queues it for the server. When additive and
        // a user is loaded, the change is merged into the live status and lives are capped at the
        // global maximum.
        if(additive && null != userStatus)
        {
            userStatus.merge(status);
            
            if(userStatus.lifesNum > globalSettings.maximumLifesNum)
            {
                userStatus.lifesNum = globalSettings.maximumLifesNum;
            }
        } 

        // The change joins the in-memory pending delta whether or not it was applied locally, and
        // the commit flag makes the next Update push it.
        if(null == m_userStatusMetaPending)
        {
            m_userStatusMetaPending = status;
        } else
        {
            m_userStatusMetaPending.merge(status);
        }
        
        setInternalFlag(InternalFlag.CommitUserStatusMetaPending, true);
    }
    
    private void refreshCurrentUserMeta()
    {
        // Refreshes the current user from the server once, until the flag is cleared by
        // OnApplicationPause on resume or by logout through ToClearOnLogout. The flag is set
        // before the request, so a failed request is not retried before then. A reply without a
        // user leaves the current one, and the reply is not written to the cache.
        if(checkInternalFlag(InternalFlag.CurrentUserMetaRefreshed))
        {
            return;
        }
        
        setInternalFlag(InternalFlag.CurrentUserMetaRefreshed, true);

        requestUserMeta(0, delegate(Session session, UserMeta _userMeta, Error error) {
            if(null != _userMeta)
            {
                m_userMeta = _userMeta;
            }
        });
    }

    
    private void refreshLifes()
    {
        // While lives are at zero, counts the life timer down by TimeManager.deltaTime every
        // frame; when it reaches 0 it commits the global maximum number of lives additively. With
        // a timer at 1.0 and a deltaTime of 0.25, the refill is committed on the fourth frame. The
        // countdown stops once lives are above zero.
        if(null != m_userMeta && null != m_userMeta.status)
        {
            if(m_userMeta.status.lifesNum <= 0)
            {
                float newLiftTime;
                m_userMeta.status.lifesTime = newLiftTime = m_userMeta.status.lifesTime - TimeManager.deltaTime;
                if(newLiftTime <= 0)
                {
                    UserStatusMeta donotCommitTotalUserStatus = new UserStatusMeta();
                    {
                        donotCommitTotalUserStatus.lifesNum = globalSettings.maximumLifesNum;
                        
                        commitUserStatusMeta(donotCommitTotalUserStatus, true /*additive*/);
                    }
                }
            }
        }
    }
    
    private void updateSaveGame()
    {
        // Per-frame save-game work: linking a Facebook session to an account without a Facebook
        // id, downloading the save game and base once per login, and then uploading the save game
        // whenever it is dirty. Reading saveGame here loads it from the user's cache entry if it
        // is not loaded yet.
        if(null != saveGame)
        {
        } 
        
        if(isLoggedIn)
        {
            // Checked only while NormalizeFacebookUser is set, which logout sets again. The flag
            // is cleared once a login has started; if loginOrSignupWithFacebook returns false, the
            // check repeats next frame.
            if(checkInternalFlag(InternalFlag.NormalizeFacebookUser) && string.IsNullOrEmpty(m_userMeta.facebookId) && isFacebookLoggedIn())
            {
                if(loginOrSignupWithFacebook(
                    delegate (Session session, Error error) {
                    }
                    , delegate (Session session, Error error) {
                        
                    }))
                {
                    setInternalFlag(InternalFlag.NormalizeFacebookUser, false);
                }
                // else the api instance is busy, keep trying
            }
            
            // Both flags false means no download has finished since the last login and none is
            // running. On success SaveGameRequeststed is set, which stops further downloads. On
            // any failure only RequestingSaveGame is cleared, so the download is retried on the
            // next frame.
            if(!checkInternalFlag(InternalFlag.SaveGameRequeststed) && !checkInternalFlag(InternalFlag.RequestingSaveGame))
            {
                setInternalFlag(InternalFlag.RequestingSaveGame, true);
                
                apiUser.requestSaveGame(accessToken, 
                    delegate(ApiUser.RequestSaveGameResponseData responseData) {
                        if(null != responseData.saveGame)
                        {
                            m_saveGame = responseData.saveGame;
                            writeJsonData(userDependentCacheName(kSaveGameMetaCacheName), m_saveGame.serialize());
                            autocompleteTutorialIfMust();

                            // Completes the download. On success it marks the save game
                            // downloaded, posts the downloaded notification and starts loading
                            // in-app purchase items; in every case it clears RequestingSaveGame.
                            Session.OPERATION_COMPLETION requestMyBaseCompletion = delegate(Session session, Error error) {
                                
                                if(null == error)
                                {
                                    setInternalFlag(InternalFlag.SaveGameRequeststed, true);
                                
                                    NotificationCenter.defaultCenter.postNotification(kSessionDidDownloadSaveGameNotification, this, responseData.error, null);

                                    requestIAPItemsMeta(
                                        delegate(Session arg0, Error arg1) {
                                        }
                                    );
                                } 
                                setInternalFlag(InternalFlag.RequestingSaveGame, false);
                            };

                            // A local base with needsCommitFromLocal is installed and uploaded
                            // before the server copy is requested, so its edits are sent before
                            // the downloaded base replaces m_myBaseMeta.
                            MyBaseMeta myBaseMetaLocal = this.myBaseMetaLocal;
                            if(null != myBaseMetaLocal && myBaseMetaLocal.needsCommitFromLocal)
                            {
                                m_myBaseMeta = myBaseMetaLocal;
                                // A failed upload ends this request as a failed base read does, so
                                // the save game is requested again on a later frame.
                                this.saveMyBaseMetaData(delegate(Session session, Error error){
                                    if(null == error) {
                                        requestMyBaseMetaData(requestMyBaseCompletion);
                                    } else {
                                        requestMyBaseCompletion(session, error);
                                    }
                                });
                            } else
                            {
                                requestMyBaseMetaData(requestMyBaseCompletion);
                            }
                        } else
                        {
                            setInternalFlag(InternalFlag.RequestingSaveGame, false);
                        }
                    }
                );
            }

            // Dirty changes are uploaded only after this login's download has completed, so a
            // local save game never goes up before the server copy has been fetched. The dirty
            // flag is cleared and the cache written before the upload, whose reply is ignored.
            if(saveGame.isDirty && checkInternalFlag(InternalFlag.SaveGameRequeststed))
            {
                saveGame.isDirty = false;
                writeJsonData(userDependentCacheName(kSaveGameMetaCacheName), m_saveGame.serialize());
                apiUser.updateSaveGame(saveGame, accessToken,
                    delegate(Api.ResponseData__ responseData) {

                    }
                );
            }
        }
    }
    
	//
    public void requestUserMeta(OPERATION_COMPLETION_REQUEST_USER_META completion)
    {
        // Same request as requestUserMeta(0, completion).
        apiUser.requestUserMeta(0, accessToken, null, null, 
            delegate(ApiUser.RequestUserMetaResponseData responseData) {
            
                if (null != completion)
                {
                    completion(this, responseData.userMeta, responseData.error);
                }
            }
        );
    }
    
    public void requestMyBaseMetaData(OPERATION_COMPLETION completion)
    {
        // Downloads the player's base, passing the default base to the API. A reply with a base
        // installs it, resets the cached upgrade level, restarts the build timer origin and
        // overwrites the local copy. The second callback installs the local copy instead and
        // completes with no error.
        apiUser.requestMyBaseMetaData(accessToken, defaultBaseMeta, 
        delegate(ApiUser.RequestMyBaseMetaResponseData responseData) {
            if(null != responseData.baseMeta)
            {
                m_myBaseMeta = responseData.baseMeta;
                m_myBaseUpgradeLevelUpgraded = -1;
                m_myBaseBuildTimeOrigin = Time.realtimeSinceStartup;
                myBaseMetaLocal = m_myBaseMeta;
            }

            if (null != completion)
            {
                completion(this, responseData.error);
            }
        },
        delegate(bool /*needsCommitFromLocal*/ arg) {
            // The local copy read here is a fresh decode of the cached entry; see myBaseMetaLocal.
            m_myBaseMeta = myBaseMetaLocal;
            m_myBaseUpgradeLevelUpgraded = -1;
            m_myBaseBuildTimeOrigin = Time.realtimeSinceStartup;

            if (null != completion)
            {
                completion(this, null);
            }
        });
    }
    
    public void saveMyBaseMetaData(OPERATION_COMPLETION completion, bool offlineSupport = false)
    {
        // Uploads the current base. With offlineSupport, the API may call back on a failed write.
        // The callback then stores the needsCommitFromLocal value on the base and caches the base
        // locally, so updateSaveGame uploads it the next time the save game is downloaded.
        ApiUser.MyBaseMetaLocalOfflineDelegate offlineWriteFailureCallback = null;
        if(offlineSupport)
        {
            offlineWriteFailureCallback = delegate(bool needsCommitFromLocal) { 
                if(null != myBaseMeta) 
                { 
                    myBaseMeta.needsCommitFromLocal = needsCommitFromLocal; 
                    myBaseMetaLocal = myBaseMeta; 
                } 
            };
        }
        
        apiUser.saveMyBaseMetaData(myBaseMeta, accessToken, 
        delegate(Api.ResponseData__ responseData) {
            if (null != completion)
            {
                completion(this, responseData.error);
            }
        },
        offlineWriteFailureCallback);
    }
    
    public bool isSavingMyBase()
    {
        // Reports the API's own flag for a running base upload.
        return apiUser.isRunningSaveMyBaseRequest;
    }
    
    public bool isMyBaseUnlocked()
    {
        // The base unlocks once the third level of the first chapter has at least one star; a
        // missing save entry for that level counts as locked. This needs loaded metadata with at
        // least three levels in the first chapter.
        LevelMeta[] level1MetaArray = levelsMetaForChapter(allChaptersMeta[0]);
        SaveGame.level_t level3SaveData = saveGame.levelData(level1MetaArray[2].id);
        
        if(null == level3SaveData)
        {
            return false;
        }

        return 1 <= level3SaveData.stars;
    }
    
    public void requestUserMeta(int userId, OPERATION_COMPLETION_REQUEST_USER_META completion)
    {
        // Generic user lookup by id; the reply and error go straight to the completion without
        // touching session state.
        apiUser.requestUserMeta(userId, accessToken, null, null,
        delegate(ApiUser.RequestUserMetaResponseData responseData) {
        
            if (null != completion)
            {
                completion(this, responseData.userMeta, responseData.error);
            }
        }
        );
    }

    public void requestUserMetaBySocialId(string socialId, string socialType, OPERATION_COMPLETION_REQUEST_USER_META completion)
    {
        // Looks a user up by social id and type, passing int.MaxValue in the id slot alongside
        // them.
        apiUser.requestUserMeta(int.MaxValue, accessToken, socialId, socialType,
            delegate(ApiUser.RequestUserMetaResponseData responseData) {
            
            if (null != completion)
            {
                completion(this, responseData.userMeta, responseData.error);
            }
        });
    }
    
    public void requestRandomUserMeta(OPERATION_COMPLETION_REQUEST_USER_META completion)
    {
        // Differs from requestUserMeta only by passing -1 as the id.
        apiUser.requestUserMeta(-1, accessToken, null, null, 
            delegate(ApiUser.RequestUserMetaResponseData responseData) {
            
                if (null != completion)
                {
                    completion(this, responseData.userMeta, responseData.error);
                }
            }
        );
    }
    
    public void requestUserMetaForSocialFriends(FriendMeta[] friends, OPERATION_COMPLETION_REQUEST_USER_META_FOR_FRIENDS completion)
    {
		// Passes the friends through; the completion receives the API's user array unchanged.
		apiUser.requestUserMetaForSocialFriends(friends, accessToken, 
            delegate(ApiUser.RequestUserMetaForFriendsResponseData responseData) {
            
                if (null != completion)
                {
                    completion(this, responseData.userMeta, responseData.error);
                }
            }
        );
	}
    
    public bool requestRandomSuggesionVictimUserMeta(OPERATION_COMPLETION_REQUEST_USER_META completion)
    {
        // One request at a time: returns false while one is running and true when a new one
        // starts. A reply with a user replaces the held suggestion; one without a user keeps the
        // previous suggestion. The completion runs before the running flag is cleared.
        if(checkInternalFlag(InternalFlag.RequestRandomSuggestionVictimUserMetaRunning))
        {
            return false;
        }
        
        setInternalFlag(InternalFlag.RequestRandomSuggestionVictimUserMetaRunning, true);
        
        requestRandomUserMeta(delegate(Session session, UserMeta userMeta, Error error) {
            
            if(null != userMeta)
            {
                m_randomSuggestionVictimUserMeta = userMeta;
            }
            
            if (null != completion)
            {
                completion(session, userMeta, error);
            }
            
            setInternalFlag(InternalFlag.RequestRandomSuggestionVictimUserMetaRunning, false);
        });
        
        return true;
    }

    public void requestIAPItemsMeta(OPERATION_COMPLETION completion)
    {
        apiUser.requestIAPItemsMeta(accessToken,
            delegate(ApiUser.RequestIAPItemsResponseData responseData) {
            
                // On error the previous item list is kept, and only the completion sees the error.
                if(null == responseData.error)
                {
                    m_iapItemsMeta = responseData.itemsMeta;
                }

                if (null != completion)
                {
                    completion(this, responseData.error);
                }
            }
        );
    }
    
    public void saveMultiplayerGame(UserMeta victimUserMeta, bool win, int stars, int trophys, float silver_won, OPERATION_COMPLETION completion = null)
    {
        // Computes the stolen silver locally with computeMinimumStealsForVictimUserMeta and sends
        // it with the match result. A successful reply with a user replaces the current user and
        // its cache entry, and the completion runs in every case.
        float silver_stolen = 0;
        
        computeMinimumStealsForVictimUserMeta(victimUserMeta, out silver_stolen);
        
        apiUser.requestSaveMultiplayerGame(victimUserMeta, accessToken, win, stars, trophys, silver_won, silver_stolen,
            delegate(ApiUser.SaveMultiplayerGameResponseData responseData) {
                
                if(null == responseData.error && null != responseData.userMeta)
                {
                    m_userMeta = responseData.userMeta;
                    writeJsonData(kUserMetaCacheName, responseData.userMetaDict);
                }
                
                if (null != completion)
                {
                    completion(this, responseData.error);
                }
            }
        );
    }

    public void requestMultiplayerDefenseLog(int start, int limith, OPERATION_COMPLETION_REQUEST_MULTIPLAYER_LOG completion)
    {
        // Loads a page of defense logs. The completion receives the total count, the page and the
        // error first; after a successful load the unread count is then set to 0, which posts the
        // unread-count notification.
        apiUser.requestMultiplayerDefenseLog(accessToken, start, limith,
            delegate(ApiUser.RequestMultiplayerLogResponseData responseData) {
            
                if (null != completion)
                {
                    completion(this, responseData.numLogsMax, responseData.logs, responseData.error);
                }
                if(null == responseData.error)
                {
                    unreadDefenseLogCount = 0;
                }
            }
        );
    }
	
    private void refreshMultiplayerUnreadDefenseLogCount()
    {
        // Two-phase refresh. While the Must flag is set and no request runs, that flag is swapped
        // for the running flag and one request starts. Otherwise, once more than 60 times the
        // frequency in seconds has passed since the last reply, the Must flag is set for the next
        // frame; with 15 minutes, that happens 901 seconds after a reply. The timer resets on
        // failures too, so a failed request is retried only after the next interval.
        if(checkInternalFlag(InternalFlag.MustRequestMultiplayerUnreadDefenseLogCount))
        {   
            if(!checkInternalFlag(InternalFlag.RequestingMultiplayerUnreadDefenseLogCount))
            {
                setInternalFlag(InternalFlag.MustRequestMultiplayerUnreadDefenseLogCount, false);
                setInternalFlag(InternalFlag.RequestingMultiplayerUnreadDefenseLogCount, true);
                
                apiUser.requestMultiplayerUnreadDefenseLogCount(accessToken, delegate(ApiUser.RequestMultiplayerLogResponseData responseData) {

                    if(null == responseData.error)
                    {
                        unreadDefenseLogCount = responseData.numLogsMax;
                    }  
                    
                    setInternalFlag(InternalFlag.RequestingMultiplayerUnreadDefenseLogCount, false);
                    m_unreadDefenseLogCountRefreshLastTime = Time.realtimeSinceStartup;
                });
            }
        } else if((long)(Time.realtimeSinceStartup - m_unreadDefenseLogCountRefreshLastTime) > (60 * m_unreadDefenseLogCountRefreshMinutesFrequency))
        {
            setInternalFlag(InternalFlag.MustRequestMultiplayerUnreadDefenseLogCount, true);
        } 
    }
    

    
    private void refreshResourcesRequestNotifications()
    {
        // Same two-phase scheme for the resources-request lists. The incoming list is fetched
        // first and the answer list inside its callback, and each list is kept when its request
        // fails. The notification, the running-bit reset and the timer reset all follow the second
        // reply.
        if(checkInternalFlag(InternalFlag.MustRequestResourcesRequestsNotifications))
        {
            if(!checkInternalFlag(InternalFlag.RequestResourcesRequestsNotificationsRunning))
            {

                setInternalFlag(InternalFlag.MustRequestResourcesRequestsNotifications, false);
                setInternalFlag(InternalFlag.RequestResourcesRequestsNotificationsRunning, true);
                
                apiUser.requestResourcesRequestsList(accessToken, false, delegate(ApiUser.RequestResourcesRequestsListResponseData responseData) {
                    if(null == responseData.error)
                    {
                        incommingResourcesRequests = responseData.reqMeta;
                    }
                    
                    apiUser.requestResourcesRequestsList(accessToken, true, delegate(ApiUser.RequestResourcesRequestsListResponseData responseData2) {
                    
                        if(null == responseData2.error)
                        {
                            answerResourcesRequests = responseData2.reqMeta;
                        }
                        
                        NotificationCenter.defaultCenter.postNotification(kSessionDidReceiveRequestResourcesNotificationsNotification, this, null, null);

                        setInternalFlag(InternalFlag.RequestResourcesRequestsNotificationsRunning, false);
                        
                        m_resourcesRequestNotificationsRefreshLastTime = Time.realtimeSinceStartup;
                    
                    });
                });
            }
            
        } else if((long)(Time.realtimeSinceStartup - m_resourcesRequestNotificationsRefreshLastTime) > (60 * m_resourcesRequestNotificationsRefreshMinutesFrequency))
        {
            setInternalFlag(InternalFlag.MustRequestResourcesRequestsNotifications, true);
        }
    }
    
    
    public void requestResources(int toUserId, int count, OPERATION_COMPLETION completion)
    {   
        // Passes straight through to the API; no local list changes.
        apiUser.requestResources(accessToken, toUserId, count,
            delegate(ApiUser.RequestResourcesResponseData responseData) {
            
                if (null != completion)
                {
                    completion(this, responseData.error);
                }
            }
        );
        
    }
    
    public void handleResourcesRequest(ReqResMeta reqMeta, ReqResMeta.Status newStatus, OPERATION_COMPLETION_REQUEST_HANDLE_RESOURCES_REQUEST completion)
    {
        // Sets a request's status on the server. On success the request leaves the incoming list
        // when accepted or rejected, or the answer list when handled. The object's status is then
        // updated and the resources notification posted; any other status changes only the
        // object's status. The completion receives the same request object in every case.
        apiUser.requestHandleResourcesRequestList(accessToken, reqMeta.id, (int)newStatus,
            delegate(ApiUser.RequestResourcesResponseData responseData) {

                if(null == responseData.error)
                {
                    switch (newStatus) {
                    case ReqResMeta.Status.Accepted:
                    case ReqResMeta.Status.Rejected:
					incommingResourcesRequests = removeResourcesRequestNotification(reqMeta, incommingResourcesRequests);
                        break;
                    case ReqResMeta.Status.Handled:
					answerResourcesRequests = removeResourcesRequestNotification(reqMeta, answerResourcesRequests);
                        break;
                    default:
                        break;
                    }

                    reqMeta.status = newStatus;
					
					NotificationCenter.defaultCenter.postNotification(kSessionDidReceiveRequestResourcesNotificationsNotification, this, null, null);
				}
				
				if (null != completion)
				{
					completion(this, reqMeta, responseData.error);
				}
			}
		);
    }
    
    private ReqResMeta[] removeResourcesRequestNotification(ReqResMeta reqMeta, ReqResMeta[] container)
    {
        // Returns a new array without the first element whose id matches; an id that is not found
        // gives a same-length copy. For ids 4, 7 and 9, removing 7 sets indexToRemove to 1 and
        // yields 4 and 9.
        int indexToRemove = -1;
		for (int k = 0; k < container.Length; k++) {
			if(container[k].id == reqMeta.id)
			{
				indexToRemove = k;
				break;
			}
		}

        int numFriendsToLoad = (container.Length - (indexToRemove >= 0 ? 1 : 0));
        ReqResMeta[] newContainer = new ReqResMeta[numFriendsToLoad];
        // The write index starts at -1 and is pre-incremented, so the first kept element lands at
        // index 0.
        int friendsToLoadEffective = -1;
        for (int k = 0; k < container.Length; k++) {
            ReqResMeta _reqMeta = container[k];
            if(indexToRemove != k)
            {
                newContainer[++friendsToLoadEffective] = _reqMeta;
            }
        }
        return newContainer;
    }
    
    // social
    public bool isFacebookLoggedIn()
    {
        // Reports not logged in while a Facebook login started by this session is running;
        // otherwise it defers to the API.
        if(m_isLoggingInWithFacebook)
        {
            return false;
        }
            
        return apiSocial.isFacebookLoggedIn();
    }
    
    public void logoutFacebook()
    {
        apiSocial.logoutFacebook();
    }
    
    public bool loadFacebookFriends(bool invitable, int offset, int limith, 
        OPERATION_COMPLETION_REQUEST_FRIENDS completion)
    {
    
        // Returns the API's result for starting the load; the completion receives the total friend
        // count, the loaded page and the error.
        return apiSocial.loadFacebookFriends(invitable, offset, limith,
            delegate(ApiSocial.FriendsLoadResponseData responseData) {
            
                if(null != completion)
                {
                    completion(this, responseData.numFriendsMax, responseData.friends, responseData.error);
                }
            }
        );
    }
    
    public void downloadMyProfilePicture(OPERATION_COMPLETION_DOWNLOAD_PROFILE_PICTURE completion)
    {
        // Keeps one profile picture for the logged-in user. A change of user drops the held
        // picture, and a held picture is handed to the completion at once with no request. A
        // download stores whatever texture the reply has, so a failed one leaves null and the next
        // call tries again. With no user, the completion receives null and no error.
        if(null != m_userMeta)
        {
            if(m_profilePictureId != m_userMeta.id)
            {
                m_profilePictureId = m_userMeta.id;
                m_profilePicture = null;
            }
            
            if(null != m_profilePicture)
            {
                if(null != completion)
                {
                    completion(this, m_profilePicture, null);
                }
            } else
            {
                apiSocial.downloadUserProfilePicture(m_userMeta,
                    delegate(ApiSocial.ProfilePictureDownloadResponseData responseData) {
                        m_profilePicture = responseData.texture;
                    
                        if(null != completion)
                        {
                            completion(this, m_profilePicture, responseData.error);
                        }
                    }
                );
            }
            
        } else
        {
            m_profilePictureId = 0;
            m_profilePicture = null;
            
            if(null != completion)
            {
                completion(this, m_profilePicture, null);
            }
        }
    }
    
    public URLRequest downloadUserProfilePicture(UserMeta _userMeta, OPERATION_COMPLETION_DOWNLOAD_PROFILE_PICTURE completion)
    {
        // Looks the picture up in the shared memory cache, keyed by the user id as text. A cache
        // hit calls the completion at once and returns null; a miss returns the API's request. A
        // successful texture is cached only when a completion was passed, since the caching step
        // sits inside that check.
        string key = _userMeta.id.ToString();
        object cachedObject = m_profilePhotosCache.objectWithKey(key);
        
        if(null != cachedObject)
        {
            if(null != completion)
            {
                completion(this, (Texture2D)cachedObject, null);
            }   
            return null;
        }
        
        return apiSocial.downloadUserProfilePicture(_userMeta,
            delegate(ApiSocial.ProfilePictureDownloadResponseData responseData) {

                if(null != completion)
                {
                    if(null == responseData.error && null != responseData.texture)
                    {
                        m_profilePhotosCache.addObjectWithKey(responseData.texture, key);
                    }
                    completion(this, responseData.texture, responseData.error);
                }
            }
        );
    }
    
    public URLRequest downloadFriendProfilePicture(FriendMeta friendMeta, OPERATION_COMPLETION_DOWNLOAD_PROFILE_PICTURE completion)
    {
        // Uses the same cache, keyed by the friend's social id; here a successful texture is
        // cached whether or not a completion was passed.
        string key = friendMeta.socialId;
        object cachedObject = m_profilePhotosCache.objectWithKey(key);
        
        if(null != cachedObject)
        {
            if(null != completion)
            {
                completion(this, (Texture2D)cachedObject, null);
            }   
            return null;
        }
        
        return apiSocial.downloadFriendProfilePicture(friendMeta,
            delegate(ApiSocial.ProfilePictureDownloadResponseData responseData) {
            
                if(null == responseData.error && null != responseData.texture)
                {
                    m_profilePhotosCache.addObjectWithKey(responseData.texture, key);
                }
                if(null != completion)
                {
                    completion(this, responseData.texture, responseData.error);
                }
            }
        );
    }
}
