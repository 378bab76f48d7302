/*
 * Runs one level of a brick-breaking game as a Unity component. Start registers the level as the
 * static currentLevel, prepares the shared HUD, skills, powerups, tutorial and tracking, and
 * subscribes to rewarded-ad notifications. Each frame, Update steps the slow-motion time scale,
 * keeps the paddle active, opens ball selection when no ball is alive, and counts the timer down.
 * Bricks and balls report back through the listeners set in listenBrick and listenBall, which add
 * silver, skill power and star progress and decide victory or failure. The star maximum is counted
 * in the bricks setter from the heavy-ball flag and the online opponent, so the ball set and
 * opponent need to be set before the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Analytics;
using UnityEngine;

public class Level : UnityEngine.MonoBehaviour
{
    public Level()
    {
    }
    /// <summary>
    /// Tears down the active level and the shared HUD, and does nothing when no level is current;
    /// currentLevel itself is cleared later, in OnDestroy.
    /// </summary>
    public static void destroyCurrentLevel()
    {
        if(null != Level.currentLevel) {
            Hud2.destroySharedHud();
            // Destroyed at the end of the frame: inactive until then, it runs no further frame without its HUD.
            Level.currentLevel.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(Level.currentLevel.gameObject);
        }
    }

    /// <summary>
    /// Pauses or resumes the current level; a no-op when none is set.
    /// </summary>
    public static void pauseCurrentLevel(bool pause)
    {
        if(null != Level.currentLevel)
        {
            Level.currentLevel.pause(pause);
        }
    }

    /// <summary>
    /// The shared HUD is prepared before setupSkills and setupTutorial, which both write to
    /// Hud2.sharedHud. The HUD mode depends on whether an online opponent was assigned before Start
    /// ran.
    /// </summary>
    private void Start()
    { 
        Level.currentLevel = this;

        Hud2.prepareSharedHud(null == m_onlineVictimUserMeta ? false : true);
        // Skill power starts from the global setting at each level start rather than carrying
        // over.
        m_skillPower = Session.sharedSession.globalSettings.skillPowerAtLevelStartup;

        this.setupSkills();
        this.setupPowerups();
        this.setupTutorial();
        this.trackLevel();

        Music.sharedInstance.playIngameThemeSound(this.levelMeta.ingameSoundIndex);

        // The handler captures the level as weakSelf and tests it with Unity's bool conversion, so
        // a destroyed level ignores the notification; OnDestroy also removes the observer.
        Level weakSelf = this;
        NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd", delegate(Notification aNotification) {
            Dictionary d = aNotification.userInfo;
            string place = d.stringValueForKey("place", null);
            // A notification that lacks "place" gives null, which matches no place.
            if ("aob_rewardBall".Equals(place) && weakSelf  && weakSelf.m_ballSetNodeForAdReward != (Level.BallSetNode)null) {
                int _amount = d.intValueForKey("reward", 0);
                // A zero or missing reward adds nothing, but the pending node is still cleared
                // below, so a later ad cannot credit it.
                if (0 < _amount)
                {
                    Level.BallSetNode node = weakSelf.m_ballSetNodeForAdReward;
                    weakSelf.addBallToSet(node.ballResource, node.ballMeta, node.ballUpgradeLevelMeta, _amount);
                    Hud2.sharedHud.ballSelector.ballAddedViaReward(node.ballMeta, _amount);

                    UIAlertView.showAlertWithTitle("Reward", string.Format("You have just received {0} x {1} ball.", _amount, node.ballMeta.name), "OK");
                }
                weakSelf.m_ballSetNodeForAdReward = null;
            }
        });
    }

    #region Update
    /// <summary>
    /// While a tutorial holds the level nothing runs: no slow motion, no ball spawning and no
    /// timer.
    /// </summary>
    void Update()
    {
        if (m_updateLockedByTutorial)
            return;

        this.updateSlowMo();
        
        // Once the level is won or failed, the paddle stays as deactivateObjects left it.
        if(!m_isVictory && !m_isFail)
        {
            this.paddleController.gameObject.SetActive(true);
            this.paddleController.paddle.gameObject.SetActive(true);
        }
        // Balls are handled before the timer, so a level that runs out of balls fails without the
        // time-ended flag even if the clock reaches zero in the same frame.
        this.updateBalls();
        this.updateTimer();
        
        // GetKeyUp fires once per release, so the pause popup opens once per press, and only
        // outside fades and running tutorials.
        if(!FadeTransition.sharedTransition.isRunning &&
           !TutorialManager.sharedManager.isHavingRunningTutorial &&
            Input.GetKeyUp(KeyCode.Escape))
            PopupPauseGame2.openSharedPopup();
    }

    /// <summary>
    /// The identity check stops a level that is destroyed after a newer one started from clearing
    /// the newer currentLevel and resetting its time scale.
    /// </summary>
    void OnDestroy()
    {
        NotificationCenter.defaultCenter.removeObserver(this);
        if(this == Level.currentLevel)
        {
            Level.currentLevel = null;

            TimeManager.unityTimeScale = 1; // Reset time scale in case of exit during effect
            AdManager.sharedManager.requestAllRewardVideosNeeded();
        }
    }

    /// <summary>
    /// Both slow-motion values are stepped toward their targets with a step factor of twice the
    /// frame delta, and at end of game they are set back to 1 first. Only the critical value drives
    /// the engine time scale; listenBall hands the powerup value to balls as their velocity factor.
    /// </summary>
    void updateSlowMo()
    {
        if (m_isEndOfGame)
        {
            m_criticalSlowMoValue = 1;
            m_powerupSlowMoValue = 1;
        }
        // While paused the values stay frozen, keeping the time scale that pause applied.
        if (!m_isPaused)
        {
            float stepFactor = 2 * TimeManager.deltaTime;
            m_criticalSlowMoValue = Helper.stepValue(m_criticalSlowMoValue, m_criticalSlowMoTarget, stepFactor); 
            m_powerupSlowMoValue = Helper.stepValue(m_powerupSlowMoValue, m_powerupSlowMoTarget, stepFactor);

            TimeManager.unityTimeScale = m_criticalSlowMoValue;
        }
    }

    /// <summary>
    /// Creates a child object holding the controller on first access and returns the same one
    /// afterwards; the setter ignores assignments.
    /// </summary>
    PaddleController paddleController
    {
        get { 
            if(null == m_paddleController)
            {
                m_paddleController = new GameObject("paddle_controller(RT Instance)").AddComponent<PaddleController>();
                m_paddleController.transform.parent = this.transform;
            }
            return m_paddleController;
        } 
        set{}
    }

    /// <summary>
    /// Built lazily the same way; the first access, in setupSkills, creates it.
    /// </summary>
    SkillsController skillsController
    {
        get { 
            if(null == m_skillsController)
            {
                m_skillsController = new GameObject("skills_controller(RT Instance)").AddComponent<SkillsController>();
                m_skillsController.transform.parent = this.transform;
            }
            return m_skillsController;
        } 
        set{}
    }

    PowerupsController powerupsController
    {
        get { 
            if(null == m_powerupsController)
            {
                m_powerupsController = new GameObject("powerups_controller(RT Instance)").AddComponent<PowerupsController>(); 
                m_powerupsController.transform.parent = this.transform;
            }
            return m_powerupsController;
        } 
        set{}
    }

    private float m_resourcesExtraMultiplier = 1;
    public float resourcesExtraMultiplier
    {
        get { return m_resourcesExtraMultiplier;}
        set { m_resourcesExtraMultiplier = value;}
    }

    /// <summary>
    /// The stored scale is multiplied by the ball adjust scale factor on read, so a set value comes
    /// back scaled: setting 1 with a factor of 0.9 reads 0.9.
    /// </summary>
    private float m_ballsGlobalScale = 1;
    public float ballsGlobalScale
    {
        get { return m_ballsGlobalScale * iPhoneXSupport.ballAdjustScaleFactor;}
        set { m_ballsGlobalScale = value;}
    }

    /// <summary>
    /// Powerup slow motion halves ball speed: true targets 0.5, and any target below 1 reads as
    /// active.
    /// </summary>
    public bool ballsInSlowMoPowerup
    {
        get {
            return m_powerupSlowMoTarget < 1;
        }
        set
        {
            m_powerupSlowMoTarget = value ? 0.5f : 1;
        }
    }

    /// <summary>
    /// Critical slow motion targets the global auto-pause time factor, which updateSlowMo turns
    /// into the engine time scale.
    /// </summary>
    public bool ballsInCriticalSlowMo
    {
        get {
            return m_criticalSlowMoTarget < 1;
        }
        set
        {
            m_criticalSlowMoTarget = value ? Session.sharedSession.globalSettings.autoPauseTimeFactor : 1;
        }
    }

    public bool isEndOfGame { get { return m_isEndOfGame;} set {} }
    #endregion


    #region Logic
    /// <summary>
    /// Single-player levels report the chapter name with the level name, and are skipped when the
    /// chapter or its name is missing; online matches report only a multiplayer flag.
    /// </summary>
    private void trackLevel()
    { 
        if(m_onlineVictimUserMeta == null)
        {
            ChapterMeta chapter = Session.sharedSession.chapterMetaWithChapterId(this.levelMeta.idChapter);
            if(null != chapter && null != chapter.name)
            {
                MetricsTracker track = new MetricsTracker("Level");
                track.trackEventWithParam(chapter.name, this.levelMeta.name);
            }
        }else{
            MetricsTracker track = new MetricsTracker("Level");
            track.trackEventWithParam("multiplayer", "true");
        }
    }

    /// <summary>
    /// The skill bar pulls power and button state through skillStatusFeed, with buttons disabled
    /// while the paddle is being controlled; pressing a skill hands its type and cost to the skills
    /// controller.
    /// </summary>
    private void setupSkills()
    {
        this.skillsController.level = this;
        
        Hud2.sharedHud.skillBar.observer = (Skill.Type skillType, float powerCost) => {
            this.skillsController.setSkillTypeToExecute(skillType, powerCost); 
        };
        
        Hud2.sharedHud.skillBar.skillStatusFeed = (out float power, out bool buttonsEnabled) => {
            power = m_skillPower;
            buttonsEnabled = !paddleController.isControlling;
        };
    }

    /// <summary>
    /// Spends power only when enough is available: with 30 power a cost of 25 leaves 5 and returns
    /// true, while a cost of 40 returns false and leaves 30. A successful spend also ends critical
    /// slow motion, and the HUD shows the power truncated to a whole number.
    /// </summary>
    public bool executeSkillWithCost(float powerCost)
    {
        if(m_skillPower >= powerCost)
        {
            m_skillPower -= powerCost;
            this.ballsInCriticalSlowMo = false;
            
            Hud2.sharedHud.skillBar.writeSkillPower((long)m_skillPower);
            return true;    
        }
        return false;
    }

    private void setupPowerups()
    {
        this.powerupsController.level = this;
    }

    /// <summary>
    /// One entry of the player's ball set: a ball kind with its resource, upgrade level and how
    /// many balls remain.
    /// </summary>
    public class BallSetNode
    {
        public PrefabManager.BallResource ballResource;
        public BallMeta ballMeta;
        public BallUpgradeLevelMeta ballUpgradeLevelMeta;
        public int numberOfBalls;
        
        public BallSetNode() {}
        
        public static void addBallToSet(PrefabManager.BallResource ballResource,
                                        BallMeta ballMeta,
                                        BallUpgradeLevelMeta ballUpgradeLevelMeta,
                                        int numberOfBalls,
                                        List<BallSetNode> ballSet )
        {
            // Nodes are keyed by ball meta id, so adding the same ball twice merges the counts:
            // adding 3 and then 2 of one id gives a single node of 5. The resource and upgrade
            // level from the first add are kept.
            BallSetNode node = ballSet.Find (x => x.ballMeta.id == ballMeta.id);
            if( null != node) {
                node.numberOfBalls += numberOfBalls;
            } else {
                BallSetNode newNode       = new BallSetNode();
                newNode.ballResource      = ballResource;
                newNode.ballMeta          = ballMeta;
                newNode.ballUpgradeLevelMeta = ballUpgradeLevelMeta;
                newNode.numberOfBalls     = numberOfBalls;

                ballSet.Add(newNode);
            }
        }

        /// <summary>
        /// Copies the node's values into ballSet rather than inserting the node itself, so ballSet
        /// never shares a node with the source list.
        /// </summary>
        public static void addBallToSet(BallSetNode node, List<BallSetNode> ballSet)
        {
            addBallToSet(node.ballResource, node.ballMeta, node.ballUpgradeLevelMeta, node.numberOfBalls, ballSet);
        }
    }
    
    List<BallSetNode> m_ballSet = new List<BallSetNode>();
    /// <summary>
    /// Copy of the ball set as it stood when selection first ran, built once in selectBall and
    /// exposed through ballSetSnapshoot.
    /// </summary>
    List<BallSetNode> m_ballSetSnapshoot = null;
    List<SniperBrick> m_sniperBricksList = new List<SniperBrick>();
    /// <summary>
    /// Node waiting for a rewarded-ad result; set in showRewardBallAd and cleared by the
    /// notification handler in Start.
    /// </summary>
    private BallSetNode m_ballSetNodeForAdReward = null;
    private UserMeta m_onlineVictimUserMeta;
    private bool m_selectingBalls = false;
    private bool m_isVictory = false;
    private bool m_isFail = false;
    private bool m_isPaused = false;
    private bool m_isEndOfGame = false;
    /// <summary>
    /// Set while the welcome tutorial chain runs; Update returns early until the chain's last step
    /// clears it.
    /// </summary>
    private bool m_updateLockedByTutorial = false;
    private bool m_canShowSkillTutorial = false;
    private float m_criticalSlowMoTarget = 1;
    private float m_criticalSlowMoValue = 1;
    private float m_powerupSlowMoTarget = 1;
    private float m_powerupSlowMoValue = 1;
    /// <summary>
    /// Becomes true once any ball in the set has a HeavyBall component and is never reset; it
    /// changes how the bricks setter counts the star maximum.
    /// </summary>
    private bool m_isHavingHeavyBalls = false;

    private List<Ball> m_aliveBalls = new List<Ball>();

    private PaddleController m_paddleController = null;
    private SkillsController m_skillsController = null;
    private PowerupsController m_powerupsController = null;

    private float m_totalSilver = 0;
    private float m_timer = 0;
    private float m_skillPower = 0;
    /// <summary>
    /// The maximum is counted from bricks when the grid is set; the current value grows as bricks
    /// are destroyed, and their ratio gives totalStars.
    /// </summary>
    private float m_maximumPointsFor3Stars = 0;
    private float m_currentPointsFor3Stars = 0;

    /// <summary>
    /// Set in Start and cleared in OnDestroy only while it still points to this level.
    /// </summary>
    public static Level currentLevel = null;

    /// <summary>
    /// Thresholds handed to the HUD progress bar; they hold the same values as the three constants
    /// below.
    /// </summary>
    static float[] k123StarsLimiths = { 0.50f, 0.75f, 0.98f };
    const float k1StarRaport = 0.50f;
    const float k2StarRaport = 0.75f;
    const float k3StarRaport = 0.98f;


    /// <summary>
    /// Returns true while a selection is open or was just opened, and false when the game has ended
    /// or no ball is left, which updateBalls treats as failure. The HUD selector gets two
    /// callbacks: the first builds the chosen ball or offers an ad for an empty kind, the second
    /// spends one ball and releases the paddle.
    /// </summary>
    private bool selectBall()
    {
        if (this.m_isEndOfGame)
            return false;

        // updateBalls calls this every frame while no ball is alive, so an open selection must not
        // be reopened.
        if (true == m_selectingBalls)
            return true;

        // The snapshot is taken only on the first call, so it keeps the counts from before any
        // ball was spent.
        if (null == m_ballSetSnapshoot)
        {
            m_ballSetSnapshoot = new List<BallSetNode>();
            foreach(BallSetNode node in m_ballSet)
               BallSetNode.addBallToSet(node, m_ballSetSnapshoot);
        }

        bool haveSomethingToSelect = false;
        foreach(BallSetNode node in m_ballSet)
        {
            // Only the presence of balls is checked here; nodes with zero balls are still passed
            // to the selector and can lead to a reward ad.
            if(node.numberOfBalls > 0) { haveSomethingToSelect = true; break; }

        }
        if (!haveSomethingToSelect) return false;

        Hud2.sharedHud.ballSelector.selectBalls(m_ballSet.ToArray(), (ballMeta) => { 
            foreach(BallSetNode node in m_ballSet) {
                if(node.ballMeta == ballMeta) { 
                    // Picking again replaces the single waiting ball, so the previous pick is
                    // detached and destroyed.
                    if(m_aliveBalls.Count == 1) {
                        Ball currentBall = m_aliveBalls[0];
                        this.paddleController.paddle.removeBall(currentBall);
                        m_aliveBalls.RemoveAt(0);
                        UnityEngine.Object.Destroy(currentBall.gameObject);
                    }
                    // For an empty kind with an available ad, the ad plays instead of building a
                    // ball; the reward later adds balls to the set through the notification
                    // handler.
                    if(node.numberOfBalls <= 0 && AdManager.sharedManager.haveRewardVideo("aob_rewardBall"))
                    {
                        this.showRewardBallAd(node);
                        return ;
                    }
                    Ball ball = GameObject.Instantiate<GameObject>(node.ballResource.ballPrefab).GetComponent<Ball>();
                    ball.ballMeta = node.ballMeta;
                    ball.ballUpgradeLevelMeta = node.ballUpgradeLevelMeta;
                    ball.transform.parent = this.transform;
                    // A new ball starts at the adjust scale factor; listenBall switches it to
                    // ballsGlobalScale once it is launched.
                    ball.transform.localScale = new Vector3(iPhoneXSupport.ballAdjustScaleFactor, iPhoneXSupport.ballAdjustScaleFactor, iPhoneXSupport.ballAdjustScaleFactor);
                    this.addAliveBall(ball, true);
                    break;
                }
            }
        }, () => {
            
            // On confirm, one ball of the alive ball's kind is spent unless the selector has
            // infinite balls. This reads m_aliveBalls[0], so a ball has to exist by the time the
            // player confirms.
            foreach(BallSetNode node in m_ballSet) {
                if(node.ballMeta == m_aliveBalls[0].ballMeta && !Hud2.sharedHud.ballSelector.hasInfiniteBalls) {
                    node.numberOfBalls--;
                    break;
                }
            }
            m_selectingBalls = false;
            this.paddleController.inputLocked = false;
            
            this.spawnSkillsTutorial();
        });
        // The paddle stays centred and locked for the whole selection; the confirm callback
        // unlocks it.
        this.paddleController.centerPaddle();
        this.paddleController.inputLocked = true;
        return m_selectingBalls = true;
    }

    /// <summary>
    /// Alive balls plus every count left in the set: one alive ball with nodes of 2 and 0 gives 3.
    /// </summary>
    private int remainedBallsNum
    {
        get {
            int result = m_aliveBalls.Count;
            foreach(BallSetNode node in m_ballSet)
            {
                result += node.numberOfBalls;
            }
            
            return result;
        }
    }

    public bool hasAliveLaunchedBalls
    {
        get {
            for(int i = 0; i < m_aliveBalls.Count; i++)
            {
                if(m_aliveBalls[i].isLaunched)
                    return true;
            }
            
            return false;
        }
    }
    
    public bool isSelectingBalls
    {
        get {   return m_selectingBalls;    }
    }
    
    public List<BallSetNode> ballSetSnapshoot
    {   get { return m_ballSetSnapshoot;    } }
    
    
    /// <summary>
    /// Only BrickWasDestroyed is acted on. Each destruction adds silver, skill power and one star
    /// point for non-core bricks, applies bomb damage to neighbours, and removes the brick from the
    /// grid before the victory check.
    /// </summary>
    void listenBrick( Brick _brick )
    {
        if( !_brick )   return;
        _brick.messageListener = (brick, message, arg ) => {
            switch (message)
            {
                case Brick.Message.BrickWasDamaged:
                   break;
                case Brick.Message.BrickWasDestroyed:
                    // Silver is scaled by the resources multiplier: a reward of 10 with a
                    // multiplier of 1.5 adds 15.
                    m_totalSilver += brick.brickUpgradeLevelMeta.rewardSilver * m_resourcesExtraMultiplier;
                    m_skillPower += brick.brickMeta.core ? 0 : Session.sharedSession.globalSettings.skillPowerPerDestroyedBrick;
                    Hud2.sharedHud.skillBar.writeSkillPower((long)m_skillPower);
                    Hud2.sharedHud.writeSilver(m_totalSilver);
                    this.handleBombBrick(brick);
                    this.removeBrick(brick);
                    this.addStarsProgress(brick.brickMeta.core ? 0 : 1, brick);
                    // On victory, input is locked for half a second before the victory popup
                    // opens. Otherwise the brick's powerup drops at its position, and the field is
                    // cleared so it cannot drop twice.
                    if(this.checkForVictory())
                    {
                        this.endTutorial();
                        InputManager.sharedManager.lockInput(true);
                        Engine.sharedEngine.dispatchAfter(0.5f, () => {
                            InputManager.sharedManager.lockInput(false);
                            this.gotoGameOverWithVictory();
                        });
                    }else
                    {
                        this.powerupsController.spawnFallingPowerupFromPowerupMeta(brick.containedPowerupMeta, brick.transform.localPosition);
                        brick.containedPowerupMeta = null;
                    }
                    break;
            }
            return;
        };
    }

    /// <summary>
    /// Lost and dead balls are destroyed and removed from the alive list, while trapped balls only
    /// leave the list and the paddle and keep their objects. Once the list is empty, updateBalls
    /// opens a new selection on the next frame.
    /// </summary>
    void listenBall( Ball _ball )
    {
        if( !_ball )   return;
        _ball.messageListener = (ball, message, arg ) => {
            switch (message) {
                case Ball.Message.BallDidLaunch:
                    break;
                case Ball.Message.BallDidStopLaunch:
                    break;
                case Ball.Message.BallDidLost:
                case Ball.Message.BallDidDie:
                    UnityEngine.Object.Destroy(ball.gameObject);
                    m_aliveBalls.Remove(ball);
                    this.paddle.detachBall(ball);
                    SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BallLost), -1);
                    break;
                case Ball.Message.BallDidHitBrick:
                    break;
                case Ball.Message.BallWasTrapped:
                    m_aliveBalls.Remove(ball);
                    this.paddle.detachBall(ball);
                    SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BallLost), -1);
                    break;
                // The influence messages pass an object for the level to fill in: velocity follows
                // powerup slow motion, and scale becomes the global scale once the ball is
                // launched.
                case Ball.Message.BallNeedsVelocityInfluence:
                        (arg as Ball.influence_t).velocityFactor = m_powerupSlowMoValue;
                    break;
                case Ball.Message.BallNeedsTargetScaleInfluence:
                        (arg as Ball.influence_t).targetScale =  ball.isLaunched ? this.ballsGlobalScale : iPhoneXSupport.ballAdjustScaleFactor;
                    break;
            }
            return ;
        };
    }

    /// <summary>
    /// Merges the balls into the set and records whether the added prefab is a heavy ball; this has
    /// to happen before bricks is assigned for the star count to see it.
    /// </summary>
    public void addBallToSet( PrefabManager.BallResource ballResource,
                              BallMeta ballMeta,
                              BallUpgradeLevelMeta ballUpgradeLevelMeta,
                              int numberOfBalls )
    {
        BallSetNode.addBallToSet(ballResource, ballMeta, ballUpgradeLevelMeta, numberOfBalls, m_ballSet);
        if (!m_isHavingHeavyBalls && ballResource.ballPrefab.GetComponent<HeavyBall>()) m_isHavingHeavyBalls = true;
    }
    

    /// <summary>
    /// Takes the given list itself as the set, so count changes made during play also appear in the
    /// caller's list.
    /// </summary>
    public void usetBallsFromSet(List<BallSetNode> ballSet)
    {
        m_ballSet = ballSet;
        foreach(BallSetNode node in ballSet)
        {
            if (!m_isHavingHeavyBalls && node.ballResource.ballPrefab.GetComponent<HeavyBall>()) m_isHavingHeavyBalls = true;
        }
    }

    /// <summary>
    /// Tracks the ball, attaches it to the paddle, hooks its messages and moves its object onto the
    /// Balls layer.
    /// </summary>
    internal void addAliveBall(Ball aliveBall, bool allignWithPadleBody)
    {
        m_aliveBalls.Add(aliveBall);
        this.paddle.attachNewBall(aliveBall, allignWithPadleBody);
        this.listenBall(aliveBall);
        Helper.setGameObjectLayer(aliveBall.gameObject, "Balls", true);
    }

    internal void addTimeBoost(float seconds)
    {
        m_timer += seconds;
        Hud2.sharedHud.writeTime(m_timer);
    }

    public UserMeta onlineVictimUserMeta {
        get { return m_onlineVictimUserMeta; }
        set { m_onlineVictimUserMeta = value; }
    }

    /// <summary>
    /// The bool test skips balls whose objects were already destroyed.
    /// </summary>
    public void deactivateObjects()
    {
        foreach(Ball aliveBall in m_aliveBalls)
        {
            if(aliveBall)
                aliveBall.gameObject.SetActive(false);
        }
        this.paddleController.paddle.gameObject.SetActive(false);
    }
    #endregion


    #region Properties
    private LevelMeta m_levelMeta;
    /// <summary>
    /// Setting the meta also resets the timer, and a zero or negative time falls back to 90
    /// seconds.
    /// </summary>
    public LevelMeta levelMeta {
        get{ return m_levelMeta; }
        set{
            m_levelMeta = value;
            m_timer = m_levelMeta.time;
            if(m_timer <= 0)
                m_timer = 90;
        }
    }
    /// <summary>
    /// The paddle can be set only once; later assignments are ignored.
    /// </summary>
    public Paddle paddle {
        get { return this.paddleController.paddle; }
        set {
            if(null == this.paddleController.paddle)
            {
                this.paddleController.paddle = value;
            }
        }
    }

    /// <summary>
    /// aliveBalls returns a copy, while aliveBallsList exposes the live list that the level
    /// modifies.
    /// </summary>
    public Ball[] aliveBalls { get { return m_aliveBalls.ToArray(); } }
    public List<Ball> aliveBallsList { get { return m_aliveBalls; } }

    private Brick[,] m_bricks;
    /// <summary>
    /// Walks the whole kLinesNum by kRowsNum grid, so the array must be at least that size. Each
    /// non-core brick adds a star point, except trap bricks in a single-player level without heavy
    /// balls: 20 non-core bricks with 4 traps give 16 there and 20 otherwise. The count adds to any
    /// earlier total. Sniper bricks are collected for updateBalls, and every cell gets the level's
    /// listener.
    /// </summary>
    public Brick[,] bricks {
    get { return m_bricks; }
    set { 
            m_bricks = value;
            
            for(int i = 0; i < LevelMeta.kLinesNum; i++) {
                for(int j = 0; j < LevelMeta.kRowsNum; j++) {
                    
                    Brick brick = m_bricks[i,j];
                    
                    if (null != brick && !brick.brickMeta.core) {

                        if (m_isHavingHeavyBalls || m_onlineVictimUserMeta != null)
                        {
                            m_maximumPointsFor3Stars += 1;
                        }
                        else if (m_isHavingHeavyBalls || !(brick as TrapBrick)) m_maximumPointsFor3Stars += 1;
                    }
                    
                    if (brick as SniperBrick) {
                        m_sniperBricksList.Add(brick as SniperBrick);
                    }
                    this.listenBrick(brick);
                }
            }
            
        }
    }

    /// <summary>
    /// Returns the first core brick found scanning line by line, cast to CoreBrick, or null when
    /// there is none.
    /// </summary>
    public CoreBrick coreBrick
    {
        get {
            for(int i = 0; i < LevelMeta.kLinesNum; i++) {
                for(int j = 0; j < LevelMeta.kRowsNum; j++) {
                    if(null != m_bricks[i,j] && m_bricks[i,j].brickMeta.core)
                        return m_bricks[i,j] as CoreBrick;
                }
            }
            return null;
        }
        set{}
    }
    #endregion


    #region Decorator : Middle Man functions
    /// <summary>
    /// Compares current against maximum points: 12 of 16 gives 0.75, which is two stars, and 15.7
    /// of 16 gives about 0.981, which is three. With a zero maximum the current value is clamped to
    /// 0, the ratio is NaN, every comparison fails and the result is 0.
    /// </summary>
    public int totalStars
    {
        get {
            float ratio = m_currentPointsFor3Stars / m_maximumPointsFor3Stars;

            if (ratio >= k3StarRaport) return 3;
            if (ratio >= k2StarRaport) return 2;
            if (ratio >= k1StarRaport) return 1;
            return 0;
        }
        set{}
    }

    /// <summary>
    /// Lifts the result to at least one star, for the victory case.
    /// </summary>
    public int totalStarsSafeForVictory
    {
        get {
            int _totalStars = totalStars;
            return (int)Mathf.Max(1,_totalStars);
        }
        set{}
    }
    
    public float totalSilver
    {
        get { return m_totalSilver; }
        set{}
    }

    /// <summary>
    /// Clears the brick's cell while counting the other bricks that remain, and returns true when
    /// none are left. Bricks whose erasesOnDestroy is false stay in the grid.
    /// </summary>
    bool removeBrick( Brick brick )
    {
        if (!brick.erasesOnDestroy) return false;

        if( null != brick )
        {
            int noOfRemainedBricks   = 0;
            
            for (int i = 0; i < LevelMeta.kLinesNum; i++) {
                for (int j = 0; j < LevelMeta.kRowsNum; j++) {
                    if( null != m_bricks[i,j] && m_bricks[i,j] == brick) {
                        m_bricks[i,j] = null;
                    } else if(null != m_bricks[i,j]) {
                        ++noOfRemainedBricks;
                    }
                }
            }
            if(brick as SniperBrick) {
                m_sniperBricksList.Remove(brick as SniperBrick);
            }
            return 0 == noOfRemainedBricks;
        }
        
        return false;
    }
    #endregion


    #region Contoller functions
    /// <summary>
    /// Chains three welcome tutorials, each shown from the end callback of the one before. When the
    /// first is shown, Update is frozen, the ball selector is hidden and given infinite balls, and
    /// the last step unfreezes and shows it again. Otherwise the skills tutorial is allowed after
    /// ball selection.
    /// </summary>
    void setupTutorial()
    {
        TutorialRunner welcomeTutorialRunner = TutorialManager.sharedManager.showTutorial(
        Tutorial.Type.WelcomeLevel1,
        (welcomeRunner) => {
            welcomeRunner.end(false, ( _welcomeRunner ) => {
                TutorialRunner paddleTutorialRunner = TutorialManager.sharedManager.showTutorial(
                Tutorial.Type.WelcomeLevel1_Paddle,
                (paddleRunner) => {
                    paddleRunner.end(false, ( _paddleRunner ) => {
                        TutorialRunner coreTutorialRunner = TutorialManager.sharedManager.showTutorial(
                        Tutorial.Type.WelcomeLevel1_CoreAndPickBall,
                        (coreRunner) => {
                            coreRunner.end(false, ( _coreRunner ) => {
                                m_updateLockedByTutorial = false;
                                Hud2.sharedHud.ballSelector.gameObject.SetActive(true);
                                TutorialManager.sharedManager.cascadeRelease();
                            });
                        });
                    });
                });
                // Each runner that is followed by another is flagged to continue; the last runner
                // keeps its default.
                paddleTutorialRunner.willContinueWithAnotherTutorial = true;
            });
        });

        if(welcomeTutorialRunner)
        {
            // This cascadeRetain pairs with the cascadeRelease in the chain's last step.
            TutorialManager.sharedManager.cascadeRetain();
            m_updateLockedByTutorial = true;
            m_canShowSkillTutorial = false;
            
            welcomeTutorialRunner.willContinueWithAnotherTutorial = true;
            Hud2.sharedHud.ballSelector.hasInfiniteBalls = true;
            Hud2.sharedHud.ballSelector.gameObject.SetActive(false);
        }else
        {
            m_canShowSkillTutorial = true;
        }

    }

    /// <summary>
    /// Uses infinite balls as the sign that the welcome tutorial is running, and marks that
    /// tutorial completed when the level is won.
    /// </summary>
    void endTutorial()
    {
        if(true == Hud2.sharedHud.ballSelector.hasInfiniteBalls)
            TutorialManager.sharedManager.findTutorialWithType(Tutorial.Type.WelcomeLevel1).state = Tutorial.State.Completed;
    }

    /// <summary>
    /// Runs after each ball confirmation, but shows only when setupTutorial allowed it, the
    /// tutorial is not yet completed and the safety wire skill is unlocked. Ending it executes that
    /// skill at its power cost.
    /// </summary>
    void spawnSkillsTutorial()
    {
        if(!m_canShowSkillTutorial || TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockSkill))
            return;

        PrefabManager.SkillResource skillRes = PrefabManager.sharedManager.skillResourceForSkillType (Skill.Type.SafetyWire);
        SkillMeta skillMeta = Session.sharedSession.skillMetaWithSkillId(skillRes.skillMetaId);
        if(null == skillMeta)
            return;
        if(!Session.sharedSession.isSkillUnlocked(skillMeta))
            return;

        TutorialManager.sharedManager.showTutorial(
            Tutorial.Type.UnlockSkill,
            (sender) => {
                sender.end(true, ( _sender ) => {
                    this.skillsController.setSkillTypeToExecute(skillRes.skillType, skillMeta.costPower);
                });
            });
    }

    /// <summary>
    /// Remembers the node so the rewarded-ad notification knows which ball kind to credit.
    /// </summary>
    void showRewardBallAd(BallSetNode node)
    {
        m_ballSetNodeForAdReward = node;
        AdManager.sharedManager.showRewardVideo("aob_rewardBall", true);
    }
    #endregion


    #region Game logic
    /// <summary>
    /// With no alive ball and no outcome yet, a failed selection stops the balls and ends the level
    /// as a loss, not as a timeout. Otherwise every sniper brick is given the alive balls each
    /// frame.
    /// </summary>
    void updateBalls()
    {
        if(m_aliveBalls.Count == 0) {
            if( false == m_isVictory && false == m_isFail && false == this.selectBall())
            {
                this.stopBallsAtEndOfGame();
                this.gotoGameOverWithFail(false);
            }
        }else {
            for( int i = 0; i < m_sniperBricksList.Count; ++i) {
                m_sniperBricksList[i].shootBalls(m_aliveBalls);
            }                            
        }
    }
    
    /// <summary>
    /// Damage falls off with distance as half the bomb damage divided by dist: a bomb damage of 10
    /// gives 5 at distance 1 and 2.5 at distance 2.
    /// </summary>
    void handleBombBrick(Brick brick)
    {
        if(brick as BombBrick)
        {
            BombBrick bombBrick = (BombBrick)brick;
            if ( !bombBrick.canAffectOtherBricks ) return;
            
            Brick.foreachNeighborBrick(m_bricks, bombBrick, bombBrick.brickUpgradeLevelMeta.bombRadius, (neighbor, dist) => {
                float damage = 0.5f * (bombBrick.brickUpgradeLevelMeta.bombDamage / dist);
                neighbor.applyDamage(damage, this);
            });
        }
    }
    
    /// <summary>
    /// Points are weighted by the level's starsWeightFactor and capped at the maximum, so a weight
    /// of 1.5 turns one point into 1.5. The HUD gets the ratio capped at 1, together with the
    /// thresholds.
    /// </summary>
    void addStarsProgress(float points, Brick currentBrick, bool didPlayerWin = false)
    {
        m_currentPointsFor3Stars += this.levelMeta.starsWeightFactor * points;
        
        if(didPlayerWin && m_currentPointsFor3Stars < k1StarRaport) m_currentPointsFor3Stars = k1StarRaport;
        
        m_currentPointsFor3Stars = Mathf.Min(m_currentPointsFor3Stars, m_maximumPointsFor3Stars);
        
        Hud2.sharedHud.writeStarsProgress(null == m_onlineVictimUserMeta ? false : true, Mathf.Min(1, m_currentPointsFor3Stars / m_maximumPointsFor3Stars), k123StarsLimiths, currentBrick.transform.position);
    }
    
    /// <summary>
    /// The clock stops during ball selection, while paused and after an outcome, but the HUD is
    /// still written every frame. Reaching zero fails the level with the time-ended flag.
    /// </summary>
    void updateTimer()
    {
        if(!m_selectingBalls && !m_isPaused && !m_isVictory && !m_isFail)
            m_timer -= TimeManager.unityDeltaTime;
        
        Hud2.sharedHud.writeTime(m_timer);
        
        if(m_timer <= 0 && !m_isVictory && !m_isFail)
            this.gotoGameOverWithFail(true);
    }
    
    /// <summary>
    /// Setting end of game makes selectBall refuse and updateSlowMo reset its values to 1.
    /// </summary>
    void stopBallsAtEndOfGame()
    {
        m_isEndOfGame = true;
        foreach(Ball aliveBall in m_aliveBalls)
        {
            aliveBall.stopAtEndOfGame();
        }
    }
    
    /// <summary>
    /// The first core brick in scan order decides: if it is destroyed the level is won. A grid with
    /// no core brick counts as won at the first destroyed brick, since this runs only from the
    /// destroy listener. Both winning paths stop the balls.
    /// </summary>
    bool checkForVictory()
    {
        if( m_isFail )
            return false;
        if( m_isVictory )
            return m_isVictory;
        
        for (int i = 0; i < LevelMeta.kLinesNum; i++) {
            for (int j = 0; j < LevelMeta.kRowsNum; j++) {
                
                Brick brick = m_bricks[i,j];
                if( brick && brick.brickMeta.core) {
                    // Assigns and tests in one step, recording the core brick's state in
                    // m_isVictory.
                    if( m_isVictory = m_bricks[i,j].isDestroyed ) {
                        this.stopBallsAtEndOfGame();
                        return m_isVictory;
                    }else
                        return false;
                }
            }
        }
        
        this.stopBallsAtEndOfGame();
        return m_isVictory = true;
    }
    
    /// <summary>
    /// Opens the victory popup, hides the HUD and deactivates the balls and the paddle.
    /// </summary>
    void gotoGameOverWithVictory()
    {
        if(null == m_onlineVictimUserMeta) {
            PopupGameOverVictory2.openSharedPopup();
        }else {
            PopupGameOverVictory2.openSharedPopup();
        }
        Hud2.activateSharedHud(false);
        this.deactivateObjects();
    }

    /// <summary>
    /// Puts every brick in preview mode and zooms the level toward the core brick. Scale grows by
    /// delta times deceleration while deceleration falls by delta, so starting from 1 the scale
    /// gains about 0.5 in one second and both limits are reached at about the same time.
    /// </summary>
    private IEnumerator _gotoGameOverWithVictory() {

        for (int i = 0; i < LevelMeta.kLinesNum; i++) {
            for (int j = 0; j < LevelMeta.kRowsNum; j++) {
                Brick brick = m_bricks[i,j];
                if( brick )
                    brick.isInPreviewMode = true;
            }
        }
        this.endTutorial();
        
        InputManager.sharedManager.lockInput(true);
        
        Vector3 pos = coreBrick.transform.position;
        float scale = 1.0f;
        float maxScale = 1.5f;
        float deceleration = 1.0f;
        
        while(deceleration > 0 && scale < maxScale)
        {
            if((scale += TimeManager.deltaTime * deceleration) > maxScale)
                scale = maxScale;
            if((deceleration -= TimeManager.deltaTime) < 0)
                deceleration = 0;
            
            
            
            // Offsetting by pos minus pos times scale keeps the core brick's point in place while
            // the level grows.
            this.transform.localPosition = pos - pos * scale;
            this.transform.localScale = new Vector3(scale, scale, 1.0f);
            
            yield return null;
        }
    }

    /// <summary>
    /// Waits half a second, then starts the core brick's explosion; input is unlocked and the
    /// victory popup opened from its completion callback.
    /// </summary>
    private IEnumerator _startRandomExplosion() {

        yield return new WaitForSeconds(0.5f);
        
        coreBrick.startRandomExplosion(()=>{
            InputManager.sharedManager.lockInput(false);
            this.gotoGameOverWithVictory();
        });       
    
    }
    
    /// <summary>
    /// The fail popup and HUD change happen only on the first call, while deactivation runs on
    /// every call.
    /// </summary>
    void gotoGameOverWithFail( bool didTimeEnded )
    {
        if( false == m_isFail ) {
            m_isFail = true;
            Hud2.activateSharedHud(false);
            PopupGameOverFail2.openSharedPopup();
        }
        
        this.deactivateObjects();
    }

    /// <summary>
    /// Pausing turns on critical slow motion and applies its target at once instead of stepping
    /// toward it. Unpausing resumes the balls but leaves the critical slow-motion target as it is.
    /// </summary>
    public void pause(bool flag)
    {
        m_isPaused = flag;

        if(flag)
        {
            foreach(Ball ball in m_aliveBalls)
            {
                ball.pause(flag);
            }
            this.ballsInCriticalSlowMo = true;
            TimeManager.unityTimeScale = m_criticalSlowMoValue = m_criticalSlowMoTarget;
        }else
        {
            foreach(Ball ball in m_aliveBalls)
            {
                ball.pause(flag);
            }
        }
    }
    #endregion
}
