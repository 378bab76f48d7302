/*
 * Keeps one persistent instance as a shared singleton that maps a leaderboard enum to an id string
 * and exposes the shared GameCenter instance. Awake lets the first instance survive scene loads
 * and destroys the game object of any later one.
 */
using UnityEngine;

public class GameCenterManager : MonoBehaviour {
    
    public static GameCenterManager sharedManager = null;
    public enum LeaderboardType : int 
    {
        BestTrophys = 0
    }
    
    
    //==============================================================================
    
    void Awake () {
        // A duplicate destroys its whole game object, so any other components on it go too. The
        // return keeps it from taking the shared slot.
        if (null != sharedManager && this != sharedManager) {
            Debug.LogError ("Multiple SpotitSocial instance detected on " + gameObject.name + ", gameObject will be destroyed"); 
            Destroy (gameObject); 
            return; 
        }
         
        if (null == sharedManager) {
            sharedManager = this;
            DontDestroyOnLoad (gameObject);
        }
    }
    
    void Start () {
    }
    
    private static string[] kAchievementsIds = 
    {
    };
    //==============================================================================
    private static string[] kLeaderboardsIds = 
    {
        "LEADERBOARD_ID_PLACEHOLDER",
	};
    //==============================================================================
    private static long[] kAchievementsSteps =
	{
    };
    //==============================================================================
    public string leaderboardId (LeaderboardType leaderboardType) {
        // The enum value indexes the id array directly, so BestTrophys (0) maps to the first
        // entry. A new enum member needs an id at the same position.
        return (kLeaderboardsIds[(int)leaderboardType]);
    }
    //==============================================================================
    #region Generic Lave Scores
    public GameCenter gameCenter {
        get {
            return (GameCenter.sharedInstance);
        }
        set {
        }
    }

    #endregion
    #region Achievements
    #endregion //  Achievements
}
