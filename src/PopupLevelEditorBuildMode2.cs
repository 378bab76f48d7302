/*
 * Popup that lists up to six brick types for the level editor, each cell showing built/max counts
 * and a cost. Choosing an available brick charges the silver cost of its first upgrade level,
 * through a gold top-up popup when silver runs short. It then reports the brick to selectObserver
 * and closes. One shared instance exists at a time.
 */
using UnityEngine;
using UnityEngine.UI;



public class PopupLevelEditorBuildMode2 : Popup2
{
    public static PopupLevelEditorBuildMode2   sharedPopup        = null;

    [SerializeField] private GameObject         m_mainTitle       = null;

    /// <summary>
    /// A cell counts as available while builtNum &lt; maxNum.
    /// </summary>
    public class BrickStatus
    {
        public BrickMeta    brickMeta   = null;
        public int          builtNum    = 0;
        public int          maxNum      = 0;
    }
    private BrickStatus[]  m_bricksStatuses    = null;

    public delegate void SELECT_OBSERVER( BrickMeta brickMeta );
    private SELECT_OBSERVER     m_selectObserver    = null;

    [SerializeField] private SelectBrickCell2[]     m_brickCells      = new SelectBrickCell2[ 6 ];

    new public static PopupLevelEditorBuildMode2 openSharedPopup( BrickStatus[] bricksStatuses )
    {
        // Statuses apply only when the popup is created. Later calls return the existing popup
        // unchanged.
        if ( null == sharedPopup )
        {
            PopupLevelEditorBuildMode2 prefab = Helper.loadNativeUIElement("PopupLevelEditorBuildMode2",null).GetComponent< PopupLevelEditorBuildMode2 >();
 
            prefab.bricksStatuses = bricksStatuses;

            sharedPopup = prefab;
        }

        return sharedPopup;
    }

    new public static void destroySharedPopup()
    {
        if ( null != sharedPopup )
        {
            Destroy( sharedPopup.gameObject );

            sharedPopup         = null;
        }
    }

    protected BrickStatus[] bricksStatuses
    {
        get { return m_bricksStatuses; }
        set { m_bricksStatuses = value; }
    }

    public SELECT_OBSERVER selectObserver
    {
        get { return m_selectObserver; }
        set { m_selectObserver = value; }
    }

    protected override void init()
    {
        base.init();

        // Extra statuses are ignored, and surplus cells are left unconfigured.
        int num = Mathf.Min(bricksStatuses.Length, m_brickCells.Length);
        for ( int i = 0; i < num; ++i )
        {
            BrickStatus brickStatus = bricksStatuses[i];
            SelectBrickCell2 brickCell = m_brickCells[i];

            // Must come before writeInfo, which reads the cost from brickMeta.
            brickCell.brickMeta     = brickStatus.brickMeta;
            brickCell.writeInfo( brickStatus.builtNum, brickStatus.maxNum );

            brickCell.selectObserver   = delegate (SelectBrickCell2 sender, bool available, int maxAllowed) {
                if ( !available )
                {
                    // maxAllowed 0 means the type is not allowed at all; otherwise its limit is
                    // reached.
                    UIAlertView.showAlertWithTitle( maxAllowed == 0 ? "You are not allowed to add bricks of this type." : "You cannot add more bricks of this type.", "Play more, gain experience and then try again!", "Close", null, null, null );
                    return;
                }

                BrickMeta   brickMeta   = sender.brickMeta;
                float       silverCost  = brickMeta.upgradeLevels[0].cost;
                if ( Session.sharedSession.userStatus.silver < silverCost )
                {
                    // The callback commits the spent gold and the full silver cost as negative
                    // deltas, reports the brick, then closes.
                    PopupNotEnoughSilverToUpgrade2.openSharedPopup(silverCost, brickMeta.name, delegate (float spentGold) {
                        UserStatusMeta userStatuseMeta1 = new UserStatusMeta();
                        
                        userStatuseMeta1.gold   = -spentGold;
                        userStatuseMeta1.silver = -silverCost;

                        Session.sharedSession.commitUserStatusMeta( userStatuseMeta1, true );

                        if ( selectObserver != null )
                        {
                            selectObserver(sender.brickMeta);
                        }

                        onBack();
                    });
                }
                else
                {
                    UserStatusMeta userStatuseMeta2 = new UserStatusMeta();

                    userStatuseMeta2.silver = -silverCost;

                    Session.sharedSession.commitUserStatusMeta( userStatuseMeta2, true );

                    if ( selectObserver != null )
                    {
                        selectObserver(sender.brickMeta);
                    }

                    // onBack closes the popup once the choice is reported.
                    onBack();
                }
            };
        }
    }

    protected override void update()
    {
        base.update();
    }

    protected override void destroy()
    {
        base.destroy();
    }

    public void hideMainTitle()
    {
        m_mainTitle.SetActive(false);
    }
}
