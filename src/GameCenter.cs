/*
 * Keeps one persistent component that signs the player in to Google Play Games, tracks achievement
 * progress locally and reports achievements and scores. Progress lives in LocalAchievement
 * entries, held in a lazily loaded map keyed by achievement id and restored from and saved to
 * PlayerPrefs as JSON. Steps reported while signed out are queued in each entry's nextSteps and
 * sent once signed in. consume moves queued steps into steps, and a failed report puts them back
 * in the queue. Every finished sign-in attempt calls syncAchievements, which merges server
 * progress into the entries already in the map.
 */
using Facebook.Unity;
using GooglePlayGames.OurUtils;
using MiniJSON;
using UnityEngine;
using Achievement = GooglePlayGames.BasicApi.Achievement;

// game center / play game services
// docs: https://github.com/playgameservices/play-games-plugin-for-unity
// integration: https://developers.google.com/games/services/unity/guide
public class GameCenter : MonoBehaviour
{
    /// <summary>
    /// Progress record for one achievement: steps already reported, nextSteps queued for the next
    /// report, and totalSteps needed to complete it. It round-trips through a Dictionary using the
    /// four key constants, so serialize and deserialize must keep the same keys or cached entries
    /// will not load back.
    /// </summary>
    public class LocalAchievement : ISerializable
    {
        /// <summary>
        /// A total of one step marks a one-shot achievement, which is reported with ReportProgress
        /// at 100 percent instead of as an increment.
        /// </summary>
        public const long kOneShootSteps = 1;
        public const long kZeroSteps = 0;

        const string kId = "id";
        const string kTotalSteps = "totalSteps";
        const string kSteps = "steps";
        const string kNextSteps = "nextSteps";

        string m_id;
        long m_totalSteps;
        /// <summary>
        /// Steps already handed to the platform; consume adds the queued amount here.
        /// </summary>
        long m_steps;
        /// <summary>
        /// Steps queued but not yet reported; a positive value makes the entry pending.
        /// </summary>
        long m_nextSteps;

        /// <summary>
        /// Rebuilds an entry from cached data, passing kZeroSteps as the fallback for each numeric
        /// key.
        /// </summary>
        public LocalAchievement(Dictionary dict)
        {
            deserialize(dict);
        }

        /// <summary>
        /// A new entry starts with nothing reported and nothing queued.
        /// </summary>
        public LocalAchievement(string _id, long _totalSteps)
        {
            m_id = _id;
            m_totalSteps = _totalSteps;
            m_steps = kZeroSteps;
            m_nextSteps = kZeroSteps;
        }

        public Dictionary serialize()
        {
            Dictionary dict = new Dictionary();
            dict.Add(kId, m_id);
            dict.Add(kTotalSteps, m_totalSteps);
            dict.Add(kSteps, m_steps);
            dict.Add(kNextSteps, m_nextSteps);
            return dict;
        }

        public void deserialize(Dictionary dict)
        {
            m_id = dict.stringValueForKey(kId);
            m_totalSteps = dict.longValueForKey(kTotalSteps, kZeroSteps);
            m_steps = dict.longValueForKey(kSteps, kZeroSteps);
            m_nextSteps = dict.longValueForKey(kNextSteps, kZeroSteps);
        }

        // update fields
        public void syncFromAchievement(UnityEngine.SocialPlatforms.IAchievement source)
        {
            // query more fields from PlayGames api
            var achievement = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(source.id);
            // A null lookup leaves the entry unchanged.
            if (achievement == null)
            {
                return;
            }

            // Keeps the larger of the local and server step counts so progress never goes
            // backwards, e.g. local 4 and server 6 give 6, local 7 and server 6 keep 7.
            m_steps = (long) Mathf.Max(m_steps, achievement.CurrentSteps);
            // The total is raised to at least 1, so percentCompleted does not divide by zero after
            // a sync; a server total of 0 becomes 1.
            m_totalSteps = (long) Mathf.Max(1, achievement.TotalSteps);
        }

        /// <summary>
        /// Moves the queued steps into the reported count and returns how many moved, e.g. steps 3
        /// and nextSteps 2 leave steps 5, nextSteps 0 and return 2. Callers send the result to the
        /// platform and add it back to nextSteps if that report fails.
        /// </summary>
        public long consume()
        {
            var result = m_nextSteps;
            m_steps += m_nextSteps;
            m_nextSteps = kZeroSteps;
            return result;
        }

        public string id
        {
            get { return m_id; }
            // Assignments to this and the other setter-less-in-effect properties are ignored.
            set { }
        }

        public long totalSteps
        {
            get { return m_totalSteps; }
            set { }
        }

        public long steps
        {
            get { return m_steps; }
            set { }
        }

        public long nextSteps
        {
            get { return m_nextSteps; }
            // The only writable property: reportAchievement adds new steps to it, and failed
            // reports add consumed steps back.
            set { m_nextSteps = value; }
        }

        public double percentCompleted
        {
            get
            {
                // Percent of the total already reported, ignoring queued steps; 3 of 4 gives 75.0.
                var result = (double) m_steps / (double) m_totalSteps * 100.0;
                return result;
            }
            set { }
        }

        public bool pending
        {
            get { return m_nextSteps > kZeroSteps; }
            set { }
        }

        public bool completed
        {
            get
            {
                // Queued steps count toward completion: total 10, steps 7, nextSteps 3 gives true,
                // while steps alone would give false. A zero or negative queue is not counted.
                if (m_nextSteps > kZeroSteps)
                {
                    return (m_steps + m_nextSteps) >= m_totalSteps;
                }

                return (m_steps) >= m_totalSteps;
            }
            set { }
        }

        public bool isOneShoot
        {
            get { return kOneShootSteps == m_totalSteps; }
            set { }
        }
    }


    // sharedInstance autoset on Awake
    public static GameCenter sharedInstance = null;

    // in Editor
    [SerializeField] bool m_autoAuthenticate = true;
    // Cached achievements
    const string kLocalAchievements = "local_achievements";
    // map<key=achievementId, value=LocalAchievement>
    Dictionary m_localAchievementsMap;

    /// <summary>
    /// Set while an Authenticate call is outstanding and cleared in its callback; authenticate
    /// refuses to start a second call meanwhile.
    /// </summary>
    bool m_isAuthenticating;

    // update achievements on flight?
    bool m_isSyncingAchievements;

    //
    // Unity API
    //

    void Awake()
    {
        // The first instance becomes sharedInstance and is kept across scene loads; any later
        // instance destroys its own GameObject so only one stays active.
        if (null != sharedInstance && this != sharedInstance)
        {
            Debug.LogError("Multiple GameCenter instance detected on " + gameObject.name +
                           ", gameObject will be destroyed");
            Destroy(gameObject);
        }
        else if (null == sharedInstance)
        {
            sharedInstance = this;
            DontDestroyOnLoad(gameObject);
        }
    }


    void Start()
    {
        // The client configuration is initialized before Activate, and both happen before
        // authenticate touches PlayGamesPlatform.Instance.
        var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();

        // authenticate automatic?
        if (m_autoAuthenticate)
        {
            // Automatic sign-in is deferred by 0.25 through Engine.sharedEngine.dispatchAfter and
            // passes no caller completion.
            Engine.sharedEngine.dispatchAfter(0.25f, () => { this.authenticate(null); });
        }
    }

    //
    // public API
    //

    // user callback
    public delegate void COMPLETION(bool success);

    /**
     * Authenticate user.
     * \param completion (e.g. void completion(bool success))
     * \return false if already authenticated, in this case the completion block won't be called
     */
    public bool authenticate(COMPLETION completion)
    {
        // While a sign-in is in flight or already done, this returns false and never calls
        // completion, so callers that need a result check isAuthenticated first, as the Safe
        // methods do.
        if (this.isAuthenticated || this.isAuthenticating)
        {
            return false;
        }

        m_isAuthenticating = true;

        // http://developers.google.com/games/services/unity/unityplugin#authenticating_the_user
        GooglePlayGames.PlayGamesPlatform.Instance.Authenticate((bool success) =>
        {
            // The flag is cleared before the completion runs, so a completion that calls
            // authenticate again is not refused as in progress. syncAchievements runs after the
            // caller's completion whatever success is, and it returns early when not signed in.
            m_isAuthenticating = false;

            if (null != completion)
            {
                completion(success);
            }

            syncAchievements();
        });
        return true;
    }

    public bool isAuthenticated
    {
        get { return GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated(); }
        set { }
    }

    public bool isAuthenticating
    {
        get { return m_isAuthenticating; }
        set { }
    }

    bool isSyncingAchievements
    {
        get { return m_isSyncingAchievements; }
        set { m_isSyncingAchievements = value; }
    }

    public Dictionary achievements
    {
        get
        {
            // The map is built once, on the first read of this property, from the JSON stored
            // under kLocalAchievements; later reads return the same map, so other methods go
            // through this property to be sure it is loaded.
            if (null == m_localAchievementsMap)
            {
                // init map with cached achievements (status pending or just invalid achievements)
                m_localAchievementsMap = new Dictionary();
                var json = PlayerPrefs.GetString(kLocalAchievements);
                if (!string.IsNullOrEmpty(json))
                {
                    // The cached JSON is an object mapping each achievement id to a serialized
                    // entry, e.g. {ach: {id: ach, totalSteps: 5, steps: 2, nextSteps: 1}}.
                    var dict = (Dictionary) Json.Deserialize(json);
                    dict.foreachKVP<Dictionary>((key, value) =>
                    {
                        var achievement = new GameCenter.LocalAchievement(value);
                        m_localAchievementsMap.Add(key, achievement);
                    });
                }
            }

            return m_localAchievementsMap;
        }
        set { }
    }

    public string userDisplayName
    {
        get
        {
            // Returns null while signed out.
            if (this.isAuthenticated)
            {
                return GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName;
            }

            return null;
        }
        set { }
    }

    void syncAchievements()
    {
        // Skips when signed out or when a load is already running, so repeated sign-ins do not
        // start overlapping loads.
        if (!isAuthenticated || isSyncingAchievements)
        {
            return;
        }

        isSyncingAchievements = true;
        GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements((loadedAchievements) =>
        {
            foreach (var achievement in loadedAchievements)
            {
                // Only achievements that already have a local entry are updated; ids loaded from
                // the server with no local entry are skipped.
                var localAchievement = achievements.objectForKey<GameCenter.LocalAchievement>(achievement.id);
                if (localAchievement != null)
                {
                    localAchievement.syncFromAchievement(achievement);
                }
            }

            // Cleared at the end of the callback, which lets the next sync start.
            isSyncingAchievements = false;
        });
    }

    /// <summary>
    /// Returns the existing entry for id if there is one, and then the steps argument (the total)
    /// is not applied; otherwise it creates an entry with that total and adds it to the map.
    /// </summary>
    public LocalAchievement createAchievement(string id, long steps)
    {
        var achievement = achievements.objectForKey<GameCenter.LocalAchievement>(id);
        if (achievement == null)
        {
            achievement = new GameCenter.LocalAchievement(id, steps);
            achievements.Add(id, achievement);
        }

        return achievement;
    }

    public void reportAchievement(LocalAchievement achievement, long steps)
    {
        // increment steps until authentication, we need to report it before
        achievement.nextSteps += steps;

        // Signed out: the steps stay queued in nextSteps for reportPendingAchievements or a later
        // call.
        if (!isAuthenticated)
        {
            return;
        }

        // Sends only once queued plus reported steps reach the total. With total 5: reporting 2
        // queues 2 and sends nothing; reporting 3 more makes nextSteps 5, consume returns 5 and
        // IncrementAchievement gets 5.
        if (achievement.pending && achievement.completed)
        {
            // report achievement only if cosumed total steps != 0
            var consumed = achievement.consume();
            if (consumed > 0)
            {
                // report it
            }

            // check one shoot or incremental achievement
            if (achievement.isOneShoot)
            {
                // One-shot achievements go out as 100 percent progress, incremental ones as an
                // increment of the consumed count.
                GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achievement.id,
                    100.0, (bool success) =>
                    {
                        // a failed report keeps its steps pending, to be sent again
                        if (!success)
                        {
                            // The callback captured consumed, so exactly the amount that was sent
                            // is queued again.
                            achievement.nextSteps += consumed;
                        }
                    });
            }
            else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(achievement.id,
                    (int) consumed,
                    (bool success) =>
                    {
                        // a failed report keeps its steps pending, to be sent again
                        if (!success)
                        {
                            achievement.nextSteps += consumed;
                        }
                    });
            }
        }
    }

    public void reportPendingAchievements()
    {
        if (!isAuthenticated)
        {
            return;
        }

        // check if we slave pending achievements
        bool needsCaching = false;
        // Through the property, which loads the cached map on first use.
        achievements.foreachKVP<GameCenter.LocalAchievement>((key, value) =>
        {
            // Unlike reportAchievement, this sends every pending entry whether or not it is
            // complete, so partial progress on incremental achievements goes out as increments.
            if (value.pending)
            {
                // report achievement only if cosumed total steps != 0
                var consumed = value.consume();
                if (consumed > 0)
                {
                    // report it
                }

                // check one shoot or incremental achievement
                if (value.isOneShoot)
                {
                    GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(value.id,
                        100.0, (bool success) =>
                        {
                            // a failed report keeps its steps pending, to be sent again
                            if (!success)
                            {
                                value.nextSteps += consumed;
                            }
                        });
                }
                else
                {
                    GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(value.id,
                        (int) consumed,
                        (bool success) =>
                        {
                            // a failed report keeps its steps pending, to be sent again
                            if (!success)
                            {
                                value.nextSteps += consumed;
                            }
                        });
                }

                // Any pending entry causes the whole map to be saved to PlayerPrefs below.
                needsCaching = true;
            }
        });

        if (needsCaching)
        {
            // cache current achievements status
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            // The field can be read directly here because the achievements property above has
            // already filled it. The snapshot is taken after consume but before the platform
            // callbacks run, so it stores the emptied queues.
            m_localAchievementsMap.foreachKVP<GameCenter.LocalAchievement>((key, value) => { dict.Add(key, value.serialize()); });
            var json = Json.Serialize(dict);
            // An empty serialization result leaves the previous cache in place.
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            PlayerPrefs.SetString(kLocalAchievements, json);
        }
    }

    /**
     * Show the default Google Play Services native screen with achievements lists ( and leaderboards ).
     * \see showAchievementsUISafe
    */
    public void showAchievementsUI()
    {
        // Does nothing while signed out; showAchievementsUISafe signs in first.
        if (this.isAuthenticated)
        {
            GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
        }
    }

    /**
     * Authenticate if needed and show the achievements native screen. 
     * \see showAchievementsUI
     * \param completion called only if needs to authenticate
     */
    public void showAchievementsUISafe(COMPLETION completion)
    {
        // Three cases: signed out and idle, sign in, show the screen on success and pass success
        // to completion; already signed in, show it and report true; sign-in in progress, report
        // false without showing.
        if (!this.isAuthenticated && !this.isAuthenticating)
        {
            // authenticate first
            this.authenticate((success) =>
            {
                if (success)
                {
                    this.showAchievementsUI();
                }

                if (null != completion)
                {
                    completion(success);
                }
            });
        }
        else if (this.isAuthenticated)
        {
            this.showAchievementsUI();
            if (null != completion)
            {
                completion(true);
            }
        }
        else
        {
            if (null != completion)
            {
                completion(false);
            }
        }
    }

    /**
     Post score to the backend.
    */
    public void reportScore(string leaderboardId, long score, COMPLETION completion)
    {
        // Signed out: completion gets false at once and nothing is sent.
        if (!this.isAuthenticated)
        {
            if (null != completion)
            {
                completion(false);
            }

            return;
        }

        // post score
        // https://developers.google.com/games/services/unity/unityplugin#submitting_a_score
        GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(score, leaderboardId, success =>
        {
            if (null != completion)
            {
                completion(success);
            }
        });
    }

    public void reportScoreSafe(string leaderboardId, long score, COMPLETION completion)
    {
        // Same three cases as showAchievementsUISafe; while a sign-in is in progress the score is
        // dropped and completion gets false. After a successful sign-in, reportScore checks
        // isAuthenticated again before sending.
        if (!isAuthenticated && !isAuthenticating)
        {
            // authenticate first
            authenticate(success =>
            {
                if (success)
                {
                    this.reportScore(leaderboardId, score, completion);
                }
                else
                {
                    if (null != completion)
                    {
                        completion(success);
                    }
                }
            });
        }
        else if (this.isAuthenticated)
        {
            reportScore(leaderboardId, score, completion);
        }
        else
        {
            if (null != completion)
            {
                completion(false);
            }
        }
    }

    /**
     * Show the default Google Play Services native screen with registered leaderboards.
    */
    public void showLeaderboardsUI()
    {
        // Does nothing while signed out.
        if (this.isAuthenticated)
        {
            //https://developers.google.com/games/services/unity/unityplugin#displaying_leaderboards
            GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
        }
    }
}
