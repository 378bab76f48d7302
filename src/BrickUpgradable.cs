/*
 * Presents a brick's upgrade levels through IUpgradable. The current level comes from the
 * constructor rather than save data, and upgrade() is empty, so the level never changes through
 * this object. Instead of an icon resource, it builds a UI preview: it instantiates the brick
 * prefab, sets up its Brick component for the previous or next level, takes its uiObject and
 * destroys the instance. safeLevel clamps the next level to the last index so preview lookups stay
 * in range when the brick is fully upgraded.
 */
using UnityEngine;
using System;

public class BrickUpgradable:IUpgradable {
    #region Fields

    private BrickMeta m_brickMeta;
    /// <summary>
    /// The level the brick is at now. level derives the next index from it.
    /// </summary>
    private int m_currentLevel;
    #endregion

    #region Construction

    public BrickUpgradable(BrickMeta brickMeta, int currLevel) {
        m_brickMeta = brickMeta;
        m_currentLevel = currLevel;
    }

    #endregion

    #region IUpgradable Members

    public PrefabManager.IconResource icon(UpgradableIconType type) {
        return null;
    }

    public GameObject iconGameObject(UpgradableIconType iconType) {
        // Current, or any other type, uses level 0. Prev uses the index before safeLevel and Next
        // uses safeLevel. Example: with 5 levels and current 1, Next shows 2 and Prev shows 1.
        // With current 4 (maxed), safeLevel is 4, so Next shows 4 and Prev shows 3.
        int level = 0;
        if (iconType == UpgradableIconType.Prev) {
            level = safeLevel - 1;
        }
        else if (iconType == UpgradableIconType.Next) {
            level = safeLevel;
        }

        BrickUpgradeLevelMeta upgradeLevelMeta = m_brickMeta.upgradeLevels[level];
        // Core bricks first ask for core brick id -1 and, if that yields null, fall back to id 0.
        // Other bricks use their own metadata's resource.
        PrefabManager.BrickResource brickResource = m_brickMeta.core ? 
                                                            PrefabManager.sharedManager.coreBrickResourceForCoreBrickId(-1) :
                                                            PrefabManager.sharedManager.brickResourceForBrickMeta(m_brickMeta);

        if (m_brickMeta.core && brickResource == null) {
            brickResource = PrefabManager.sharedManager.coreBrickResourceForCoreBrickId(0);
        }
        
        // The instance exists only to produce the UI object. Meta, level and appearance are
        // assigned, preview mode is switched on, uiObject is read, and then the instance is
        // destroyed.
        GameObject brickThing = UnityEngine.Object.Instantiate(brickResource.brickPrefab);
        
        Brick brick = brickThing.GetComponent<Brick>();
        brick.brickMeta = m_brickMeta;
        brick.brickUpgradeLevelMeta = upgradeLevelMeta;
        brick.brickAppereance = brickResource.getBrickAppereance(m_brickMeta, upgradeLevelMeta, Session.sharedSession.globalSettings.stdBrickAppereance);

        brick.isInPreviewMode = true;
        GameObject img = brick.uiObject;
        MonoBehaviour.Destroy(brickThing);
        
        return img;
    }

    /// <summary>
    /// Gives the next level index, or the last index once fully upgraded. The setter discards
    /// values.
    /// </summary>
    private int safeLevel {
        get {
            int currLevel = level;
            if (currLevel < 0) {
                return (m_brickMeta.upgradeLevels.Length - 1);
            }
            return currLevel;
        }
        set { }
    }
    public int level {
        get {
            // Example: with 3 levels, current 0 gives 1, current 1 gives 2, and current 2 gives
            // -1.
            if (m_currentLevel >= m_brickMeta.upgradeLevels.Length - 1) {
                return -1;
            }
            return m_currentLevel + 1;
        }
    }

    public int coreLevelNeeded {
        get {
            int safeLevel = level;
            // When there is no next level, int.MaxValue is returned instead of indexing the array.
            return (level >= 0) ? m_brickMeta.upgradeLevels[safeLevel].coreLevelNeeded : int.MaxValue;
        }
    }

    public string prompt {
        get {
            int safeLevel = level;
            // The prompt is the rounded gain from level 0 to the next level, followed by X. It is
            // null when maxed.
            return (level >= 0) ? string.Format("{0}X", Helper.roundUp(m_brickMeta.diffBetweenUpgradeLevels(0, level))) : null;
        }
    }

    public string promptSubtitle {
        get { return "more\nstrength"; }
    }

    public float cost {
        get {
            int safeLevel = level;
            return (safeLevel >= 0) ? Helper.roundUp(m_brickMeta.upgradeLevels[safeLevel].cost) : float.MaxValue;
        }
    }

    /// <summary>
    /// Does nothing, so level, cost and prompt keep their values after an upgrade through this
    /// object.
    /// </summary>
    public void upgrade() {
    }

    public string trackingName {
        get { return m_brickMeta.name; }
    }
    
    public string smartAdPlace {
        // Core bricks report their own ad placement. Every other upgradable uses the shared one.
        get { return m_brickMeta.core ? "aob_upgradeCoreBrickPerformed" : "aob_upgradePerformed"; }
    }

    #endregion
}
