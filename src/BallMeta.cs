/*
 * Holds one ball type's settings read from a key-value Dictionary. deserialize copies the id,
 * name, multiplayer cost and two trap flags, then builds an array of BallUpgradeLevelMeta for the
 * levels from f_levels to l_levels. Each level is read from a sub-dictionary keyed by its level
 * number as text and stored at index level minus f_levels, so array indices and level numbers
 * differ by that offset. serialize is a stub returning null, and diffBetweenUpgradeLevels compares
 * two entries of the array once it has been built.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallMeta : ISerializable
{
    /// <summary>
    /// f_levels and l_levels hold the first and last level numbers, while upgrade_levels holds the
    /// per-level sub-dictionaries.
    /// </summary>
    public const string kId = "id";
    public const string kName = "name";
    public const string kFirstUpgradeLevel = "f_levels";
    public const string kLastUpgradeLevel = "l_levels";
    public const string kUpgradeLevels = "upgrade_levels";
    public const string kCostForMultiplayer = "cost_for_multiplayer";
    public const string kAffectedByTrap = "affected_by_trap";
    public const string kAffectsTrap = "affects_trap";

    
    int m_id;
    string m_name = string.Empty;
    int m_firstUpgradeLevel;
    int m_lastUpgradeLevel;
    float m_costForMultiplayer;
    bool m_isAffeectedByTrap;
    bool m_affectsTrap;
    /// <summary>
    /// Null until deserialize loads levels, and stays null when l_levels is not above f_levels or
    /// the entry count does not match.
    /// </summary>
    BallUpgradeLevelMeta[] m_upgradeLevels;
	
    /// <summary>
    /// True only for the ball whose id is 4.
    /// </summary>
    public bool isDefaultBall { get { return 4 == m_id; } }
    public int id { get { return m_id; } }
    public string name { get { return m_name;} }
    public int firstUpgradeLevel { get { return m_firstUpgradeLevel; } }
    public int lastUpgradeLevel { get { return m_lastUpgradeLevel; } }
    public BallUpgradeLevelMeta[] upgradeLevels { get { return m_upgradeLevels; } }
    public float costForMultiplayer { get { return m_costForMultiplayer; } }
    public bool isAffectedByTrap { get { return m_isAffeectedByTrap; } }
    public bool affectsTrap { get { return m_affectsTrap; } }
    
    
    public BallMeta() {}
    
    public Dictionary serialize() { return null; }
    public void deserialize(Dictionary dict)
    {
        m_id = dict.intValueForKey(kId, 0);
        m_name = dict.stringValueForKey(kName, null);
        // The cost read from the source is passed to Helper.nonZeroValue together with 5, and the
        // float read itself gives no explicit default.
        m_costForMultiplayer = Helper.nonZeroValue(dict.floatValueForKey(kCostForMultiplayer), 5);
        // Any nonzero integer under the key makes the flag true; zero or the 0 default makes it
        // false.
        m_isAffeectedByTrap = 0 == dict.intValueForKey(kAffectedByTrap, 0) ? false : true;
        m_affectsTrap = 0 == dict.intValueForKey(kAffectsTrap, 0) ? false : true;
        
        m_firstUpgradeLevel = dict.intValueForKey(kFirstUpgradeLevel, 0);
        m_lastUpgradeLevel = dict.intValueForKey(kLastUpgradeLevel, 0);
        // Levels load only when l_levels is above f_levels and positive, so a single level with
        // first equal to last leaves upgradeLevels null.
        if(m_lastUpgradeLevel > m_firstUpgradeLevel && m_lastUpgradeLevel > 0)
        {
            Dictionary dictLevels = dict.dictionaryForKey(kUpgradeLevels, null);
            // The level dictionary must hold one entry for each level from f_levels to l_levels; on
            // a mismatch the error is logged and upgradeLevels stays null.
            if(dictLevels.Count != m_lastUpgradeLevel - m_firstUpgradeLevel + 1)
            {
                Debug.LogError("BallMeta error: upgrade levels metaDict count != levels from first to last: " +
                               "" + dictLevels.Count + " != " + (m_lastUpgradeLevel - m_firstUpgradeLevel + 1));
                return;
            }

            // Example: f_levels 2 and l_levels 5 give an array of 4, filled from keys "2" to "5"
            // into indices 0 to 3; i tracks the array slot and j the level number.
            m_upgradeLevels = new BallUpgradeLevelMeta[m_lastUpgradeLevel - m_firstUpgradeLevel + 1];
            for(int i = 0, j = m_firstUpgradeLevel; j <= m_lastUpgradeLevel; ++i, ++j)
            {
                BallUpgradeLevelMeta level = new BallUpgradeLevelMeta();
                // Each level receives its array slot i as its index, not its level number j.
                level.deserialize(i, dictLevels.dictionaryForKey(j.ToString(), null));
                m_upgradeLevels[i] = level;
            }
        }
    }
    
    /// <summary>
    /// a and b are array indices, not level numbers. Each level is scored as damage + damageRadius
    /// + health; without percents the result is B's score divided by A's, with percents that ratio
    /// in percent.
    /// </summary>
    public float diffBetweenUpgradeLevels(int a, int b, bool percents = false)
    {
        BallUpgradeLevelMeta levelA = upgradeLevels[a];
        BallUpgradeLevelMeta levelB = upgradeLevels[b];

        float avgA =  (levelA.damage +  levelA.damageRadius + levelA.health);
        float avgB =  (levelB.damage +  levelB.damageRadius + levelB.health);
        
        if(percents)
        {
            return ((avgB / avgA)*100.0f);
        }
        
        return (avgB/avgA);
    }
}
