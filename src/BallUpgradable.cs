/*
 * Adapts a ball's metadata and its save record to the IUpgradable interface used by upgrade code.
 * The constructor gets the save record from newBallData for the ball id. level, coreLevelNeeded,
 * cost and prompt all work from the index after the saved upgradeLevelIndex, so upgrade()
 * advancing that index moves every later answer on by one level. Every icon type returns the same
 * ball icon.
 */
using UnityEngine;

public class BallUpgradable:IUpgradable {
    #region Fields

    private BallMeta m_ballMeta;
    private SaveGame.ball_t m_saveData;

    #endregion
    
    #region Construction

    public BallUpgradable(BallMeta ballMeta) {
        m_ballMeta = ballMeta;
        m_saveData = Session.sharedSession.saveGame.newBallData(m_ballMeta.id);
    }
    #endregion
    
    #region IUpgradable Members

    public PrefabManager.IconResource icon(UpgradableIconType type) {
        PrefabManager.BallResource ballResource = PrefabManager.sharedManager.ballResourceForBallMeta(m_ballMeta);
        return ballResource.ballIconResource;
    }

    public GameObject iconGameObject(UpgradableIconType iconType) {
        return null;
    }

    public int level {
        get {
            // Returns the next level index, or -1 once the saved index has reached the last entry.
            // Example: with 4 levels, saved index 1 gives 2 and saved index 3 gives -1.
            if (m_saveData.upgradeLevelIndex >= m_ballMeta.upgradeLevels.Length - 1) {
                return -1;
            }
            return m_saveData.upgradeLevelIndex + 1;
        }
    }

    public int coreLevelNeeded {
        get {
            int safeLevel = level;
            // When there is no next level, int.MaxValue is returned instead of indexing the level
            // array.
            return (level >= 0) ? m_ballMeta.upgradeLevels[safeLevel].coreLevelNeeded : int.MaxValue;
        }
    }

    public string prompt {
        get {
            int safeLevel = level;
            // The prompt is the gain from level 0 to the next level, passed through Helper.roundUp
            // and followed by X. It is null when fully upgraded.
            return (level >= 0) ? string.Format("{0}X", Helper.roundUp(m_ballMeta.diffBetweenUpgradeLevels(0, level))) : null;
        }
    }

    public string promptSubtitle {
        get { return "more\nstrength"; }
    }

    public float cost {
        get {
            int safeLevel = level;
            // float.MaxValue is returned once fully upgraded, so no index past the array is read.
            return (safeLevel >= 0) ? Helper.roundUp(m_ballMeta.upgradeLevels[safeLevel].cost) : float.MaxValue;
        }
    }

    public void upgrade() {
        m_saveData.upgradeLevelIndex++;
    }

    public string trackingName {
        get { return m_ballMeta.name; }
    }

    public string smartAdPlace {
        get { return "aob_upgradePerformed"; }
    }

    #endregion
}
