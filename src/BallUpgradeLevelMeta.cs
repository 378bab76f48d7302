/*
 * Holds the stats and requirements of one ball upgrade level: damage, damage radius, health, XP
 * and core level needed, and cost type and amount, each read from a Dictionary by deserialize. The
 * two-argument deserialize records the level's array slot first and is the form BallMeta calls;
 * index stays -1 when only the one-argument form is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallUpgradeLevelMeta : ISerializable
{
    public const string kDamage = "damage";
    public const string kDamageRadius = "damage_radius";
    public const string kHealth = "health";
    public const string kXpNeeded = "xp_needed";
    public const string kCoreLevelNeeded = "core_level_needed";
    public const string kCostType = "cost_type";
    public const string kCost = "cost";

    
    float m_damage;
    int m_damageRadius;
    float m_health;
    float m_xpNeeded;
    int m_coreLevelNeeded;
    int m_costType;
    float m_cost;
    /// <summary>
    /// -1 marks a level that was not loaded through the indexed overload.
    /// </summary>
    int m_index = -1;
	
    public int index { get { return m_index; } }
    public float damage { get { return m_damage; } }
    public int damageRadius { get { return m_damageRadius; } }
    public float health { get { return m_health; } }
    public float xpNeeded { get { return m_xpNeeded; } }
    public int coreLevelNeeded { get { return m_coreLevelNeeded; } }
    public int costType { get { return m_costType; } }
    public float cost { get { return m_cost; } }

    public BallUpgradeLevelMeta() {}
    
    public Dictionary serialize() { return null; }
    public void deserialize(Dictionary dict)
    {
        m_damage = dict.floatValueForKey(BallUpgradeLevelMeta.kDamage, 0);
        // The radius is read as a float with 1 as the default and cast to int, which drops the
        // fraction, so 2.9 becomes 2.
        m_damageRadius = (int)dict.floatValueForKey(BallUpgradeLevelMeta.kDamageRadius, 1);
        m_health = dict.floatValueForKey(BallUpgradeLevelMeta.kHealth, 0);
        m_xpNeeded = dict.floatValueForKey(BallUpgradeLevelMeta.kXpNeeded, 0);
        m_coreLevelNeeded = dict.intValueForKey(BallUpgradeLevelMeta.kCoreLevelNeeded, 0);
        m_costType = dict.intValueForKey(BallUpgradeLevelMeta.kCostType, 0);
        m_cost = dict.floatValueForKey(BallUpgradeLevelMeta.kCost, 0);
    }

    public void deserialize(int index, Dictionary dict)
    {
        m_index = index;
        deserialize(dict);
    }
}
