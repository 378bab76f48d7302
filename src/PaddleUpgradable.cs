/*
 * Exposes a paddle's saved upgrade progress through IUpgradable. level is the index after the
 * saved upgradeLevelIndex, or -1 once the last level is reached, and upgrade() advances the saved
 * index. Unlike the ball and skill upgradables, it picks a per-level icon from the paddle's icon
 * array. Its prompt is also a fixed text chosen by the next level index.
 */
using UnityEngine;

public class PaddleUpgradable:IUpgradable {
    #region Fields

    private PaddleMeta m_paddleMeta;
    private SaveGame.paddle_t m_saveData;

    #endregion

    #region Construction

    public PaddleUpgradable(PaddleMeta paddleMeta) {
        m_paddleMeta = paddleMeta;
        m_saveData = Session.sharedSession.saveGame.newPaddleData(m_paddleMeta.id);
    }

    #endregion

    #region IUpgradable Members

    public PrefabManager.IconResource icon(UpgradableIconType type) {
        // Current uses the saved index directly. Prev and Next go through safeLevel so they stay
        // in range when maxed. Example: with 3 levels and saved index 0, Current is 0, Prev 0,
        // Next 1. With saved index 2, Current is 2, Prev 1, Next 2. Any other type uses index 0.
        int level = 0;
        if (type == UpgradableIconType.Current) {
            level = m_saveData.upgradeLevelIndex;
        }
        else if (type == UpgradableIconType.Prev) {
            level = safeLevel - 1;
        }
        else if (type == UpgradableIconType.Next) {
            level = safeLevel;
        }
        return PrefabManager.sharedManager.paddleResourceForPaddleMeta(m_paddleMeta).paddleIconResource[level];
    }

    public GameObject iconGameObject(UpgradableIconType iconType) {
        return null;
    }

    /// <summary>
    /// Gives the next level index, or the last index once fully upgraded. The setter discards
    /// values.
    /// </summary>
    private int safeLevel {
        get {
            int currLevel = level;
            if (currLevel < 0) {
                return (m_paddleMeta.upgradeLevels.Length - 1);
            }
            return currLevel;
        }
        set { }
    }

    public int level {
        get {
            // Example: with 3 levels, saved index 1 gives 2 and saved index 2 gives -1.
            if (m_saveData.upgradeLevelIndex >= m_paddleMeta.upgradeLevels.Length - 1) {
                return -1;
            }
            return m_saveData.upgradeLevelIndex + 1;
        }
    }

    public int coreLevelNeeded {
        get {
            int safeLevel = level;
            return (level >= 0) ? m_paddleMeta.upgradeLevels[safeLevel].coreLevelNeeded : int.MaxValue;
        }
    }

    public string prompt {
        get {
            // Depends only on the next level index: 1 gives "+2", 2 gives "+3", and 0, -1 or any
            // higher index gives null.
            switch (level) {
                case 0:
                    return null;
                case 1:
                    return "+2";
                case 2:
                    return "+3";
            }
            return null;
        }
    }

    public string promptSubtitle {
        get { return "increased\nsize"; }
    }

    public float cost {
        get {
            int safeLevel = level;
            // float.MaxValue is returned once fully upgraded, so no index past the level array is
            // read.
            return (safeLevel >= 0) ? Helper.roundUp(m_paddleMeta.upgradeLevels[safeLevel].cost) : float.MaxValue;
        }
    }

    public void upgrade() {
        m_saveData.upgradeLevelIndex++;
    }

    public string trackingName {
        get { return m_paddleMeta.name; }
    }

    public string smartAdPlace {
        get { return "aob_upgradePerformed"; }
    }

    #endregion
}
