/*
 * Paddle definition with per-level upgrade entries, decoded only (serialize returns null). The
 * upgrade_levels dictionary is walked by numeric string keys. Each nested entry is handed with its
 * 0-based index to PaddleUpgradeLevelMeta, which reads size, xp, core level and cost fields with
 * zero fallbacks.
 */
using UnityEngine;

public class PaddleMeta : ISerializable {
	
	private const string kId = "id"; 
	private const string kName = "name";
	private const string kUpgradeLevels = "upgrade_levels";
	
	private int m_id;
	private string m_name = string.Empty;
	private PaddleUpgradeLevelMeta[] m_upgradeLevels; 
	
	public PaddleMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_id = dict.intValueForKey(PaddleMeta.kId, 0);
		m_name = dict.stringValueForKey(PaddleMeta.kName, null);
		Dictionary upgradeLevelsDict = dict.dictionaryForKey(PaddleMeta.kUpgradeLevels, null);
		// Without upgrade levels the array stays null.
		if(upgradeLevelsDict != null && upgradeLevelsDict.Count > 0){
			m_upgradeLevels = new PaddleUpgradeLevelMeta[ upgradeLevelsDict.Count ];
			for(int i=0;i<upgradeLevelsDict.Count;++i){
				PaddleUpgradeLevelMeta uLMeta = new PaddleUpgradeLevelMeta();
				// Keys are read as "1" through Count, so they must be contiguous: with keys 1, 2
				// and 4 the loop asks for 1, 2 and 3 and passes null for 3.
				uLMeta.deserialize( i, upgradeLevelsDict.dictionaryForKey( (i+1).ToString(), null ) );
				m_upgradeLevels[i] = uLMeta;
			}
		}
	}
	
	public int id { get { return m_id; } set { } }
	
	public string name { get { return m_name; } set { } }
	
	public PaddleUpgradeLevelMeta[] upgradeLevels { get { return m_upgradeLevels; } set { } }
}

public class PaddleUpgradeLevelMeta : ISerializable {
	
	public const string kSize = "paddle_size";
	public const string kXpNeeded = "xp_needed";
	public const string kCoreLevelNeeded = "core_level_needed";	
	public const string kCostType = "cost_type";
	public const string kCost = "cost";
	
	/// <summary>
	/// Stays -1 unless the indexed overload is used.
	/// </summary>
	private int m_index = -1;
	private int m_size;
	private float m_xpNeeded;
	private int m_coreLevelNeeded;
	private int m_costType;
	private float m_cost;
	
	public PaddleUpgradeLevelMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_size = dict.intValueForKey(PaddleUpgradeLevelMeta.kSize, 0);
		m_xpNeeded = dict.floatValueForKey(PaddleUpgradeLevelMeta.kXpNeeded, 0);
		m_coreLevelNeeded = dict.intValueForKey(PaddleUpgradeLevelMeta.kCoreLevelNeeded, 0);
		m_costType = dict.intValueForKey(PaddleUpgradeLevelMeta.kCostType, 0);
		m_cost = dict.floatValueForKey(PaddleUpgradeLevelMeta.kCost, 0);
	}
	
	public void deserialize(int index, Dictionary dict) {
		m_index = index;
		deserialize (dict);
	}
	
	public int index  { get { return m_index; } }
	
	public int size { get { return m_size; } }

	public float xpNeeded { get { return m_xpNeeded; } }
	
	public int coreLevelNeeded { get { return m_coreLevelNeeded; } }
	
	public int costType { get { return m_costType; } }
	
	public float cost { get { return m_cost; } }
}
