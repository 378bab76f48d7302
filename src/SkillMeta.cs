/*
 * Skill definition with per-level upgrade stats, decoded only. deserialize reads upgrade_levels by
 * keys "1" through Count into SkillUpgradeLevelMeta entries tagged with their 0-based index.
 * diffBetweenUpgradeLevels then compares two such entries by a weighted sum of their stats.
 */
using UnityEngine;

public class SkillMeta : ISerializable {
	
	public const string kId = "id"; 
	public const string kName = "name";
	public const string kCostPower = "cost_power";
	public const string kUpgradeLevels = "upgrade_levels";
	
	private int m_id;
	private string m_name = string.Empty;
	private float m_costPower; //power cost
	private SkillUpgradeLevelMeta[] m_upgradeLevels; //upgrade levels
	
	public SkillMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_id = dict.intValueForKey(SkillMeta.kId, 0);
		m_name = dict.stringValueForKey(SkillMeta.kName, null);
		m_costPower = dict.floatValueForKey(SkillMeta.kCostPower, 0);
		Dictionary upgradeLevelsDict = dict.dictionaryForKey(SkillMeta.kUpgradeLevels, null);
		// No upgrade_levels entry leaves the array null; a gap in the key numbering passes null
		// for the missing key.
		if(upgradeLevelsDict != null && upgradeLevelsDict.Count > 0){
			m_upgradeLevels = new SkillUpgradeLevelMeta[ upgradeLevelsDict.Count ];
			for(int i=0;i<upgradeLevelsDict.Count;++i){
				SkillUpgradeLevelMeta uLMeta = new SkillUpgradeLevelMeta();
				uLMeta.deserialize( i, upgradeLevelsDict.dictionaryForKey( (i+1).ToString(), null ) );
				m_upgradeLevels[i] = uLMeta;
			}
		}
	}
	
	public int id { get { return m_id; } }
	
	public string name { get { return m_name; } }
	
	public float costPower { get { return m_costPower; } }
	
	public SkillUpgradeLevelMeta[] upgradeLevels { get { return m_upgradeLevels; } } 

	/// <summary>
	/// a and b are 0-based upgrade indices and must be in range. Damage counts twice, and size,
	/// duration and frequency count by absolute value. Example: A sums to 10 and B to 15, so the
	/// plain ratio is 1.5 and the percents branch gives 15/10*100 = 150.
	/// </summary>
	public float diffBetweenUpgradeLevels(int a, int b, bool percents = false){
		// Indices outside the array throw IndexOutOfRangeException, and a skill with no upgrade
		// levels has a null array here.
		SkillUpgradeLevelMeta metaA = upgradeLevels[a];
		SkillUpgradeLevelMeta metaB = upgradeLevels[b];
		
		//evaluate linear sum: factors with 0 and different values from 0.
		
		//damage factor is twice;
		float linearA = metaA.damage + metaA.damage + metaA.health + Mathf.Abs((float)metaA.sizeRadius) + Mathf.Abs(metaA.duration) + Mathf.Abs(metaA.frequency);
		float linearB = metaB.damage + metaB.damage + metaB.health + Mathf.Abs((float)metaB.sizeRadius) + Mathf.Abs(metaB.duration) + Mathf.Abs(metaB.frequency);
		
		// By float division, a zero sum for a gives Infinity when b's sum is positive and NaN when
		// both are zero.
		if(!percents)
			return linearB / linearA;
		else
			return linearB / linearA * 100;
	}
}

public class SkillUpgradeLevelMeta : ISerializable {
	
	public const string kXpNeeded = "xp_needed";
	public const string kCoreLevelNeeded = "core_level_needed";	
	public const string kCostType = "cost_type";
	public const string kCost = "cost";
	
	public const string kHealth = "starting_health";
	public const string kDamage = "starting_dmg";
	public const string kSize = "starting_size";
	public const string kDuration = "starting_time";
	public const string kFrequency = "frequency";
	
	/// <summary>
	/// Stays -1 unless the indexed overload sets it.
	/// </summary>
	private int m_index = -1;
	private float m_xpNeeded;
	private int m_coreLevelNeeded;
	private int m_costType;
	private float m_cost;
	
	private float m_health;	
	private float m_damage;
	private int m_sizeRadius;
	private float m_duration;
	private float m_frequency;
	
	public SkillUpgradeLevelMeta(){}
	
	public Dictionary serialize() {
		return null;
	}
	
	public void deserialize(Dictionary dict) {
		m_xpNeeded = dict.floatValueForKey(SkillUpgradeLevelMeta.kXpNeeded, 0);
		m_coreLevelNeeded = dict.intValueForKey(SkillUpgradeLevelMeta.kCoreLevelNeeded, 0);
		m_costType = dict.intValueForKey(SkillUpgradeLevelMeta.kCostType, 0);
		m_cost = dict.intValueForKey(SkillUpgradeLevelMeta.kCost, 0);
		m_health = dict.floatValueForKey(SkillUpgradeLevelMeta.kHealth, 0);
		m_damage = dict.floatValueForKey(SkillUpgradeLevelMeta.kDamage, 0);
		m_duration = dict.floatValueForKey(SkillUpgradeLevelMeta.kDuration, 0);
		m_frequency = dict.floatValueForKey(SkillUpgradeLevelMeta.kFrequency, 0);
		// Read as a float; the cast truncates toward zero, so 2.7 becomes 2 and -1.5 becomes -1.
		m_sizeRadius = (int)dict.floatValueForKey(SkillUpgradeLevelMeta.kSize, 0);
	}
	
	public void deserialize(int index, Dictionary dict) {
		m_index = index;
		deserialize (dict);
	}
	
	public int index  { get { return m_index; } }
	
	public float xpNeeded { get { return m_xpNeeded; } }
	
	public int coreLevelNeeded { get { return m_coreLevelNeeded; } }
	
	public int costType { get { return m_costType; } }
	
	public float cost { get { return m_cost; } }
	
	public float health { get { return m_health; } }
	
	public float damage { get { return m_damage; } }
	
	public float duration { get { return m_duration; } }
	
	public int sizeRadius { get { return m_sizeRadius; } }
	
	public float frequency { get { return m_frequency; } }
}
