/*
 * Holds one brick upgrade level: health, build time, XP and core level needed, cost, silver
 * reward, grid height, two nested Dictionaries of allowed counts, and bomb, cannon and sniper
 * weapon values. deserialize copies each value from the given Dictionary by its key. The indexed
 * overload stores the level's slot in BrickMeta's array before doing so. Read-only properties
 * expose the fields, with the bomb values published as bombDamage and bombRadius.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrickUpgradeLevelMeta : ISerializable
{
    public const string kHealth = "health";
    public const string kBuildTime = "build_time";
    public const string kXpNeeded = "xp_needed";
    public const string kCoreLevelNeeded = "core_level_needed";
    public const string kCostType = "cost_type";
    public const string kCost = "cost";
    public const string kRewardSilver = "reward_silver";
    public const string kGridHeight = "grid_height";
    public const string kAllowedBuildBricksNum = "allowed_build_bricks_num";
    public const string kAllowedMultiplayerBallsNum = "allowed_multiplayer_balls_num";

    /// <summary>
    /// The bomb keys are the plain "radius" and "damage", while cannon and sniper keys carry a
    /// suffix, so a source entry named damage fills bombDamage.
    /// </summary>
    public const string kBombRadius = "radius";
    public const string kBombDamage = "damage";
    public const string kCannonDamage = "hit_cannon";
    public const string kCannonFreq = "freq_cannon";
    public const string kCannonBulletSpeed = "bullet_speed_cannon";
    public const string kSniperDamage = "hit_sniper";
    public const string kSniperFreq = "freq_sniper";
    public const string kSniperBulletSpeed = "bullet_speed_sniper";
    
    float m_health;
    float m_buildTime;
    float m_xpNeeded;
    int m_coreLevelNeeded;
    int m_costType;
    float m_cost;
    /// <summary>
    /// Backs bombDamage; m_radius backs bombRadius.
    /// </summary>
    float m_damage;
    int m_radius;
    float m_cannonDamage;
    float m_cannonFreq;
    float m_cannonBulletSpeed;
    float m_sniperDamage;
    float m_sniperFreq;
    float m_sniperBulletSpeed;
    float m_rewardSilver;
    int m_gridHeight;
    /// <summary>
    /// Both are kept as the sub-dictionaries read from the source, and their contents are not read
    /// or checked in this class.
    /// </summary>
    Dictionary m_allowedBuildBricksNum;
    Dictionary m_allowedMultiplayerBallsNum;
    /// <summary>
    /// Stays -1 unless the indexed deserialize is used.
    /// </summary>
    int m_index = -1;
	
    public int index { get { return m_index; } }
    public float health { get { return m_health; } }
    public float buildTime { get { return m_buildTime; } }
    public float xpNeeded { get { return m_xpNeeded; } }
    public int coreLevelNeeded { get { return m_coreLevelNeeded; } }
    public int costType { get { return m_costType; } }
    public float cost { get { return m_cost; } }
    public float rewardSilver { get { return m_rewardSilver; } }
    public int gridHeight { get { return m_gridHeight; } }
    public Dictionary allowedBuildBricksNum { get { return m_allowedBuildBricksNum; } }
    public Dictionary allowedMultiplayerBallsNum { get { return m_allowedMultiplayerBallsNum; } }

    public float bombDamage { get { return m_damage; } }
    public int bombRadius { get { return m_radius; } }
    public float cannonFreq { get { return m_cannonFreq; } }
    public float cannonDamage { get { return m_cannonDamage; } }
    public float cannonBulletSpeed { get { return m_cannonBulletSpeed; } }
    public float sniperFreq { get { return m_sniperFreq; } }
    public float sniperDamage { get { return m_sniperDamage; } }
    public float sniperBulletSpeed { get { return m_sniperBulletSpeed; } }

    public BrickUpgradeLevelMeta() {}
    
    public Dictionary serialize() { return null; }
    public void deserialize(Dictionary dict)
    {
        m_health = dict.floatValueForKey(BrickUpgradeLevelMeta.kHealth, 0);
        m_buildTime = dict.floatValueForKey(BrickUpgradeLevelMeta.kBuildTime, 0);
        m_xpNeeded = dict.floatValueForKey(BrickUpgradeLevelMeta.kXpNeeded, 0);
        m_coreLevelNeeded = dict.intValueForKey(BrickUpgradeLevelMeta.kCoreLevelNeeded, 0);
        m_costType = dict.intValueForKey(BrickUpgradeLevelMeta.kCostType, 0);
        // Cost is read with intValueForKey, so it holds a whole number in a float field, unlike
        // the float read in BallUpgradeLevelMeta.
        m_cost = dict.intValueForKey(BrickUpgradeLevelMeta.kCost, 0);
        m_rewardSilver = dict.floatValueForKey(BrickUpgradeLevelMeta.kRewardSilver, 0);
        m_gridHeight = dict.intValueForKey(BrickUpgradeLevelMeta.kGridHeight, 0);
        m_allowedBuildBricksNum = dict.dictionaryForKey(BrickUpgradeLevelMeta.kAllowedBuildBricksNum, null);
        m_allowedMultiplayerBallsNum = dict.dictionaryForKey(BrickUpgradeLevelMeta.kAllowedMultiplayerBallsNum, null);

        m_damage = dict.floatValueForKey(BrickUpgradeLevelMeta.kBombDamage, 0);
        // The bomb radius is read directly as an int, whereas the ball level reads its radius as a
        // float and truncates it.
        m_radius = dict.intValueForKey(BrickUpgradeLevelMeta.kBombRadius, 0);

        m_cannonDamage = dict.floatValueForKey(BrickUpgradeLevelMeta.kCannonDamage, 0);
        m_cannonFreq = dict.floatValueForKey(BrickUpgradeLevelMeta.kCannonFreq, 0);
        m_cannonBulletSpeed = dict.floatValueForKey(BrickUpgradeLevelMeta.kCannonBulletSpeed, 0);
        m_sniperDamage = dict.floatValueForKey(BrickUpgradeLevelMeta.kSniperDamage, 0);
        m_sniperFreq = dict.floatValueForKey(BrickUpgradeLevelMeta.kSniperFreq, 0);
        m_sniperBulletSpeed = dict.floatValueForKey(BrickUpgradeLevelMeta.kSniperBulletSpeed, 0);
    }

    /// <summary>
    /// BrickMeta passes the array slot here, not the level number.
    /// </summary>
    public void deserialize(int index, Dictionary dict)
    {
        m_index = index;
        deserialize(dict);
    }
}
