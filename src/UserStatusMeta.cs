/*
 * Stores a user's counters (lives, matches won and lost, trophies, xp, gold and silver) and moves
 * them to and from a dictionary. merge adds another instance's values as deltas and clamps each
 * sum at zero. getNewInstance gives a fresh zeroed instance. The static NULL is one shared object
 * used as an empty status.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserStatusMeta : ICommitable, ISerializable, IMergeable {
	/// <summary>
	/// A plain mutable instance; its setters change it for every user of NULL.
	/// </summary>
	public static UserStatusMeta NULL = new UserStatusMeta();
	
	private const string kLifesNum = "lifes_num";
	private const string kLifesTime = "lifes_time";
	private const string kMatchesWon = "matches_won";
	private const string kMatchesLost = "matches_lost";
	private const string kTrophyCount = "trophy_count";
	private const string kXp = "xp";
	private const string kGold = "gold";
	private const string kSilver = "silver";
	
	private int m_lifesNum;
	private float m_lifesTime;
	private int m_matchesWon;
	private int m_matchesLost;
	private int m_trophyCount;
	
	private float m_xp;
	private float m_gold;
	private float m_silver;
	
	public UserStatusMeta() {}
	
	public void deserialize(Dictionary dict) {
		// Missing keys read as zero.
		m_lifesNum = dict.intValueForKey(kLifesNum, 0);
		m_lifesTime = dict.floatValueForKey(kLifesTime, 0.0f);
		m_matchesWon = dict.intValueForKey(kMatchesWon, 0);
		m_matchesLost = dict.intValueForKey(kMatchesLost, 0);
		m_trophyCount = dict.intValueForKey(kTrophyCount, 0);
		
		m_xp = dict.floatValueForKey(kXp, 0.0f);
		m_gold = dict.floatValueForKey(kGold, 0.0f);
		m_silver = dict.floatValueForKey(kSilver, 0.0f);
	}
	
	public Dictionary serialize() {
		Dictionary serializedData = new Dictionary();
		
		// Only non-zero fields are written, so an all-zero status serializes to an empty
		// dictionary, and deserialize reads the absent keys back as zero.
		if(0 != m_lifesNum) {
			serializedData.Add(kLifesNum, m_lifesNum);
		}
		
		if(0 != m_matchesWon) {
			serializedData.Add(kMatchesWon, m_matchesWon);
		}
		
		if(0 != m_matchesLost) {
			serializedData.Add(kMatchesLost, m_matchesLost);
		}
		
		if(0 != m_trophyCount) {
			serializedData.Add(kTrophyCount, m_trophyCount);
		}
		
		if(0 != m_xp) {
			serializedData.Add(kXp, m_xp);
		}
		
		if(0 != m_gold) {
			serializedData.Add(kGold, m_gold);
		}
			
		if(0 != m_silver) {
			serializedData.Add(kSilver, m_silver);
		}
		
		return serializedData;
	}
	
	public void merge(IMergeable other) {
		// Throws InvalidCastException when other is not a UserStatusMeta; lives time is not
		// merged.
		UserStatusMeta userStatusMetaOther = (UserStatusMeta) other;
		
		// Each counter adds the other's value and is floored at zero, so a negative delta cannot
		// push it below 0.
		if((m_lifesNum += userStatusMetaOther.lifesNum) < 0) {
			m_lifesNum = 0;
		}
		
		if((m_matchesWon += userStatusMetaOther.m_matchesWon) < 0) {
			m_matchesWon = 0;
		}
			
		if((m_matchesLost += userStatusMetaOther.m_matchesLost) < 0) {
			m_matchesLost = 0;
		}
			
		if((m_trophyCount += userStatusMetaOther.m_trophyCount) < 0) {
			m_trophyCount = 0;
		}
		
		if((m_xp += userStatusMetaOther.xp) < 0.0f) {
			m_xp = 0.0f;
		}
			
		// Example: gold 5 merged with gold -8 gives -3, which is clamped to 0; merged with 3 it
		// gives 8.
		if((m_gold += userStatusMetaOther.gold) < 0.0f) {
			m_gold = 0.0f;
		}
			
		if((m_silver += userStatusMetaOther.silver) < 0.0f) {
			m_silver = 0.0f;
		}
	}
	
	public ICommitable getNewInstance() {
		// Returns a zeroed instance that does not depend on this one's values.
		return new UserStatusMeta();
	}
	
	public int lifesNum {
		get {return m_lifesNum;} set {m_lifesNum = value;}
	}
	
	public float lifesTime {
		get {return m_lifesTime;} set {m_lifesTime = value;}
	}
	
	public int matchesWon {
		get {return m_matchesWon;} set {m_matchesWon = value;}
	}
	
	public int matchesLost {
		get {return m_matchesLost;} set {m_matchesLost = value;}
	}
	
	public int trophyCount {
		// Remember readonly.
		get {return m_trophyCount;} set {}
	}
	
	public float xp {
		get {return m_xp;} set {m_xp = value;}
	}
	
	public float gold {
		get {return m_gold;} set {m_gold = value;}
	}
	
	public float silver {
		get {return m_silver;} set {m_silver = value;}
	}
}
