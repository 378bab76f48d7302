/*
 * Wraps a skill's metadata and its save record, obtained from newSkillData by skill id, as an
 * IUpgradable. The next level index is derived from the saved upgradeLevelIndex and drives
 * coreLevelNeeded, cost and the prompt. upgrade() advances the saved index, so all of those move
 * to the following level. Every icon type returns the same skill icon.
 */
using UnityEngine;

public class SkillUpgradable:IUpgradable {
    #region Fields

    private SkillMeta m_skillMeta;
    private SaveGame.skill_t m_saveData;

    #endregion

	#region Construction

    public SkillUpgradable(SkillMeta skillMeta) {
        m_skillMeta = skillMeta;
        m_saveData = Session.sharedSession.saveGame.newSkillData(m_skillMeta.id);
    }

    #endregion
    
    #region IUpgradable Members

    public PrefabManager.IconResource icon(UpgradableIconType type) {
        PrefabManager.SkillResource skillResource = PrefabManager.sharedManager.skillResourceForSkillMeta(m_skillMeta);
        return skillResource.skillIconResource;
    }

    public GameObject iconGameObject(UpgradableIconType iconType) {
        return null;
    }

    public int level {
        get {
            // Example: with 3 levels, saved index 0 gives 1, saved index 1 gives 2, and saved
            // index 2 gives -1 (fully upgraded).
            if (m_saveData.upgradeLevelIndex >= m_skillMeta.upgradeLevels.Length - 1) {
                return -1;
            }
            return m_saveData.upgradeLevelIndex + 1;
        }
    }

    public int coreLevelNeeded {
        get {
            int safeLevel = level;
            // When there is no next level, int.MaxValue is returned instead of reading the level
            // array.
            return (level >= 0) ? m_skillMeta.upgradeLevels[safeLevel].coreLevelNeeded : int.MaxValue;
        }
    }

    public string prompt {
        get {
            int safeLevel = level;
            // The prompt is the gain from level 0 to the next level, passed through Helper.roundUp
            // and followed by X. It is null when maxed.
            return (level >= 0) ? string.Format("{0}X", Helper.roundUp(m_skillMeta.diffBetweenUpgradeLevels(0, level))) : null;
        }
    }

    public string promptSubtitle {
        get { return "more\nstrength"; }
    }

    public float cost {
        get {
            int safeLevel = level;
            // float.MaxValue is returned once fully upgraded, so no index past the array is read.
            return (safeLevel >= 0) ? Helper.roundUp(m_skillMeta.upgradeLevels[safeLevel].cost) : float.MaxValue;
        }
    }

    public void upgrade() {
        m_saveData.upgradeLevelIndex++;
    }

    public string trackingName {
        get { return m_skillMeta.name; }
    }

    public string smartAdPlace {
        get { return "aob_upgradePerformed"; }
    }

    #endregion
}
