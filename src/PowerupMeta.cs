/*
 * Read-only powerup definition whose id, single-player flag, unlock level, time and count are
 * filled by deserialize, each falling back to zero when missing; serialize returns null.
 */
using UnityEngine;

public class PowerupMeta : ISerializable {
	
	public const string kId = "id"; 
	public const string kSinglePlayerOnly = "sp_only";
	public const string kUnlocksAtLevelIndex = "unlock_level";
	public const string kTime = "time";
	public const string kGenericCount = "generic_count";
	
	private int m_id;
	private bool m_spOnly;
	private int m_unlocksAtLevelIndex;
	private float m_time;
	private int m_genericCount;
	
	public PowerupMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_id = dict.intValueForKey(PowerupMeta.kId, 0);
		// The flag is true only when the stored value is exactly 1.
		m_spOnly = 1 == dict.intValueForKey(PowerupMeta.kSinglePlayerOnly, 0); 
		m_unlocksAtLevelIndex = dict.intValueForKey(PowerupMeta.kUnlocksAtLevelIndex, 0);
		m_time = dict.floatValueForKey(PowerupMeta.kTime, 0);
		m_genericCount = dict.intValueForKey(PowerupMeta.kGenericCount, 0);
	}
	
	public int id { get { return m_id; } }
	
	public bool singlePlayerOnly { get { return m_spOnly; } }
	
	public int unlocksAtLevelIndex { get { return m_unlocksAtLevelIndex; } }
	
	public float time { get { return m_time; } }
	
	public int genericCount { get { return m_genericCount; } }
}
