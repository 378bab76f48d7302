/*
 * Read-only record of one multiplayer game log entry, filled only by deserialize; serialize
 * returns null. Top-level keys give id, creation timestamp, stars, trophies and the win flag.
 * Silver amounts come from a nested "data" dictionary and a user record from a nested "user"
 * dictionary, and each is left at its default when absent.
 */
using UnityEngine;

public class MultiplayerGameLogMeta : ISerializable {
	
	//root key	
	public const string kId = "id";
	public const string kTimestamp = "created_timestamp";
	
	public const string kStars = "stars";
	public const string kTrophyWon = "trophy_won";
	public const string kWin = "win";
	
	public const string kSilverWon = "silver_won";
	public const string kSilverSteal = "silver_steal";
	
	int m_id;
	long m_timeStamp;
	int m_stars;
	int m_trophys;
	bool m_win;
	float m_silverWon;
	float m_silverSteal;

	UserMeta m_attackerUserMeta;

	public MultiplayerGameLogMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_id = dict.intValueForKey(MultiplayerGameLogMeta.kId, 0);
		m_timeStamp = dict.longValueForKey(MultiplayerGameLogMeta.kTimestamp, 0);
		
		m_stars = dict.intValueForKey(MultiplayerGameLogMeta.kStars, 0);
		m_trophys = dict.intValueForKey(MultiplayerGameLogMeta.kTrophyWon, 0);
		// True only when the stored integer is exactly 1; 0, 2 or a missing key give false.
		m_win = dict.intValueForKey(MultiplayerGameLogMeta.kWin, 0) == 1 ? true : false;
		
		Dictionary dataDict = dict.dictionaryForKey("data", null);
		if(dataDict != null){
			m_silverWon = dataDict.floatValueForKey(MultiplayerGameLogMeta.kSilverWon, 0);
			m_silverSteal = dataDict.floatValueForKey(MultiplayerGameLogMeta.kSilverSteal, 0);
		}
		
		// Without a "user" entry the user meta stays null, so readers of the property need a null
		// check.
		Dictionary userDict = dict.dictionaryForKey("user", null);
		if(userDict != null){
			m_attackerUserMeta = new UserMeta();
			m_attackerUserMeta.deserialize(userDict);
		}
	}
	
	public int id { get { return m_id; } }
	
	public long timeStamp { get { return m_timeStamp; } }
	
	public int stars { get { return m_stars; } }
	
	public int trophys { get { return m_trophys; } }
	
	public bool win { get { return m_win; } }
	
	public float silverWon { get { return m_silverWon; } }
	
	public float silverSteal { get { return m_silverSteal; } }
	
	public UserMeta attackerUserMeta { get { return m_attackerUserMeta; } }
}
