/*
 * Holds one brick type's settings from a Dictionary: id, name, color, code and core flag, plus an
 * array of BrickUpgradeLevelMeta for levels f_levels through l_levels. deserialize reads each
 * level from the sub-dictionary under upgrade_levels, keyed by its level number as text, and
 * stores it at index level minus f_levels. serialize returns null, and diffBetweenUpgradeLevels
 * works on the filled array.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrickMeta : ISerializable
{
    public const string kId = "id";
    public const string kName = "name";
    public const string kColor = "color";
    public const string kCode = "code";
    public const string kCore = "core";
    public const string kFirstUpgradeLevel = "f_levels";
    public const string kLastUpgradeLevel = "l_levels";
    public const string kUpgradeLevels = "upgrade_levels";

    
    int m_id;
    string m_name = string.Empty;
    string m_color = string.Empty;
    string m_code = string.Empty;
    bool m_core;
    int m_firstUpgradeLevel;
    int m_lastUpgradeLevel;
    /// <summary>
    /// Null unless deserialize loads levels; index 0 holds level f_levels.
    /// </summary>
    BrickUpgradeLevelMeta[] m_upgradeLevels;
	
    public int id { get { return m_id;} }
    public string name { get { return m_name;} }
    public string color { get { return m_color; } }
    public string code { get { return m_code; } }
    public bool core { get { return m_core; } }
    public int firstUpgradeLevel { get { return m_firstUpgradeLevel; } }
    public int lastUpgradeLevel { get { return m_lastUpgradeLevel; } }
    public BrickUpgradeLevelMeta[] upgradeLevels { get { return m_upgradeLevels; } }
    
    
    public BrickMeta() {}
    
    public Dictionary serialize() { return null; }
    public void deserialize(Dictionary dict)
    {
        m_id = dict.intValueForKey(kId, 0);
        m_name = dict.stringValueForKey(kName, null);
        m_color = dict.stringValueForKey(kColor, null);
        m_code = dict.stringValueForKey(kCode, null);
        // Any nonzero integer under core makes this true.
        m_core = 0 == dict.intValueForKey(kCore, 0) ? false : true;
        
        m_firstUpgradeLevel = dict.intValueForKey(kFirstUpgradeLevel, 0);
        m_lastUpgradeLevel = dict.intValueForKey(kLastUpgradeLevel, 0);
        // With f_levels equal to l_levels, or l_levels at 0 or below, no levels load and
        // upgradeLevels stays null.
        if(m_lastUpgradeLevel > m_firstUpgradeLevel && m_lastUpgradeLevel > 0)
        {
            Dictionary dictLevels = dict.dictionaryForKey(kUpgradeLevels, null);
            // The sub-dictionary needs exactly one entry per level; for example, f_levels 1 and
            // l_levels 4 need 4 entries. On a mismatch the error is logged and deserialize returns
            // with upgradeLevels null, after the other fields have already been set.
            if(dictLevels.Count != m_lastUpgradeLevel - m_firstUpgradeLevel + 1)
            {
                Debug.LogError("BrickMeta error: upgrade levels metaDict count != levels from first to last: " +
                               "" + dictLevels.Count + " != " + (m_lastUpgradeLevel - m_firstUpgradeLevel + 1));
                return;
            }

            m_upgradeLevels = new BrickUpgradeLevelMeta[m_lastUpgradeLevel - m_firstUpgradeLevel + 1];
            for(int i = 0, j = m_firstUpgradeLevel; j <= m_lastUpgradeLevel; ++i, ++j)
            {
                BrickUpgradeLevelMeta level = new BrickUpgradeLevelMeta();
                // The level receives i, its slot in the array, as its index, while j only builds
                // the lookup key.
                level.deserialize(i, dictLevels.dictionaryForKey(j.ToString(), null));
                m_upgradeLevels[i] = level;
            }
        }
    }
    
    /// <summary>
    /// a and b are array indices. A level's score sums bomb damage and radius, sniper damage,
    /// bullet speed and frequency, and health; cannon values are not counted. The result is B's
    /// score divided by A's, with percents that ratio in percent.
    /// </summary>
    public float diffBetweenUpgradeLevels(int a, int b, bool percents = false)
    {
        BrickUpgradeLevelMeta levelA = upgradeLevels[a];
        BrickUpgradeLevelMeta levelB = upgradeLevels[b];

        float avgA =  (levelA.bombDamage +  levelA.bombRadius + levelA.sniperDamage +
                       levelA.sniperBulletSpeed + levelA.sniperFreq + levelA.health);
        float avgB =  (levelB.bombDamage +  levelB.bombRadius + levelB.sniperDamage +
                       levelB.sniperBulletSpeed + levelB.sniperFreq + levelB.health);
        
        if(percents)
        {
            return ((avgB / avgA)*100.0f);
        }
        
        return (avgB/avgA);
    }
}
