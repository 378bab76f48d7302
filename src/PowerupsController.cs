/*
 * Places hidden powerups in bricks when a level starts, then applies a powerup's effect when a
 * falling powerup is caught. Start assigns random PowerupMeta values to non-core bricks through
 * the level grid, so the level property must be set before Start runs.
 * spawnFallingPowerupFromPowerupMeta builds the falling pickup, and its catch callback leads to
 * executePowerup. executePowerup changes level, ball or paddle state and shows a PowerupInfo
 * label. Timed effects live in m_consumables; Update advances them each frame and drops each one
 * whose update returns false.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerupsController : MonoBehaviour
{
    [SerializeField]
    private GameObject m_powerupInfoPrefab;
    [SerializeField]
    private GameObject m_bubblePowerupPrefab;
    private Level m_level;
    /// <summary>
    /// Holds the active timed effects, one entry per powerup type. A second pickup of the same type
    /// resizes the existing entry instead of adding a new one.
    /// </summary>
    private List<Powerup.powerup_consumable_t> m_consumables = new List<Powerup.powerup_consumable_t>();

    /// <summary>
    /// Collects every occupied, non-core cell of the bricks grid, indexed [line, row]. Start uses
    /// it to place powerups and the Vines effect uses it to place bubbles; null cells are empty
    /// slots.
    /// </summary>
    private List<Brick> getPossiblePowerupBricks()
    {
        List<Brick> possibleBricks = new List<Brick>();
        Brick[,] bricks = level.bricks;
        for (int i = 0; i < LevelMeta.kLinesNum; ++i)
        {
            for (int j = 0; j < LevelMeta.kRowsNum; ++j)
            {
                Brick brick = bricks[i, j];
                if (null != brick && !brick.brickMeta.core)
                {
                    possibleBricks.Add(brick);
                }
            }
        }

        return possibleBricks;
    }

    // Use this for initialization
    void Start()
    {
        Level currLevel = Level.currentLevel;
        bool online = null != currLevel.onlineVictimUserMeta;
        PowerupMeta[] possiblePowerups = Session.sharedSession.getAvailablePowerups(online);
        if (possiblePowerups != null && possiblePowerups.Length > 0)
        {
            List<Brick> possibleBricks = getPossiblePowerupBricks();
            // Online levels use the global base-level percentage, offline levels use the level's
            // own. For example, 40 candidate bricks at 25 percent gives (int)(40 * 25 / 100f) = 10
            // powerups, and the result is truncated.
            int powerupsToCreate = (int)(possibleBricks.Count * (online ? Session.sharedSession.globalSettings.powerupsPercentageBaseLevel : currLevel.levelMeta.powerupsPercentage) / 100.0f);
            
            //create powerups
            for (int i = 0; i < powerupsToCreate && possibleBricks.Count > 0; ++i)
            {
                // The float overload of Random.Range can return its maximum, so the cast can equal
                // Length; the modulo then wraps that case to index 0.
                int powerMetaIndex = (int)Random.Range(0, (float)possiblePowerups.Length);
                if (powerMetaIndex >= possiblePowerups.Length)
                {
                    powerMetaIndex = powerMetaIndex % possiblePowerups.Length;
                }
                int brickIndex = (int)Random.Range(0, (float)possibleBricks.Count);
                if (brickIndex >= possibleBricks.Count)
                {
                    brickIndex = brickIndex % possibleBricks.Count;
                }
                possibleBricks[brickIndex].containedPowerupMeta = possiblePowerups[powerMetaIndex];
                // Removing the chosen brick means no brick receives two powerups, and the loop
                // condition stops early if the bricks run out.
                possibleBricks.RemoveAt(brickIndex);
            }
        }

        // These loads run after placement and replace whatever prefabs were assigned in the
        // inspector. createPowerupInfo and the Vines effect rely on Start having run first.
        m_bubblePowerupPrefab = (GameObject)Resources.Load("Powerup/bubble");
        m_powerupInfoPrefab = (GameObject)Resources.Load("Powerup/info");
    }
    
    // Update is called once per frame
    void Update()
    {
        float deltaTime = Time.deltaTime;
        // The index advances only when nothing is removed, so removing an entry does not skip the
        // element that moves into its slot.
        for (int i = 0; i < m_consumables.Count; )
        {
            if (!m_consumables[i].update(deltaTime))
            {
                m_consumables.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    public Level level
    {
        set
        {
            m_level = value;
        }
        get
        {
            return m_level;
        }
    }

    /// <summary>
    /// Spawns a falling pickup under this controller's transform at pos. A null meta, an unknown
    /// resource or a resource with no sprite each leave nothing spawned and play no sound.
    /// </summary>
    public void spawnFallingPowerupFromPowerupMeta(PowerupMeta powerupMeta, Vector3 pos)
    {
        if (null != powerupMeta)
        {
            PrefabManager.PowerupResource powerupResource = PrefabManager.sharedManager.powerupResourceForPowerupMeta(powerupMeta);
            if (null != powerupResource)
            {
                Debug.Log("Generating falling powerup: " + powerupResource.localIdentifier);
                Powerup fallingPowerup = powerupResource.toFallingPowerup(transform, pos);
                if (fallingPowerup)
                {
                    fallingPowerup.powerupMeta = powerupMeta;
                    fallingPowerup.startFall(Session.sharedSession.globalSettings.powerupsFallingSpeed);

                    // Capturing the GameObject lets the callback check whether this controller was
                    // destroyed before the catch, and ignore the catch if it was.
                    GameObject weakSelf = gameObject;
                    fallingPowerup.catchObserver = delegate (Powerup powerup_) {
                        if (weakSelf)
                        {
                            executePowerup(powerup_);
                        }
                    };
                    SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.PowerupGenerated, false), -1f);
                }
            }
        }
    }

    /// <summary>
    /// Passing false to SetParent keeps pos as a position local to the level. The label is scaled
    /// down to 0.01 in x and y.
    /// </summary>
    void createPowerupInfo(Vector3 pos, string text)
    {
        GameObject powerupInfoGO = (GameObject)Instantiate(m_powerupInfoPrefab);
        powerupInfoGO.transform.SetParent(m_level.transform, false);
        powerupInfoGO.transform.localPosition = pos;
        powerupInfoGO.transform.localScale = new Vector3(0.01f, 0.01f, 1);
        powerupInfoGO.GetComponent<PowerupInfo>().text = text;
    }

    /// <summary>
    /// Returns true only when a new consumable was created. In that case the caller switches the
    /// effect on and registers the observer that reverts it. On a repeat pickup the existing entry
    /// is resized and returned, and the effect stays as it is.
    /// </summary>
    bool createOrResizeConsumable(Powerup powerup, out Powerup.powerup_consumable_t consumable)
    {
        consumable = m_consumables.Find(delegate(Powerup.powerup_consumable_t x) { return x.powerupType == powerup.type; });
        if (consumable != null)
        {
            consumable.resize(powerup);
            return false;
        }
        consumable = new Powerup.powerup_consumable_t(powerup);
        m_consumables.Add(consumable);
        return true;
    }

    /// <summary>
    /// Drops the first consumable of the given type from the list, so Update no longer advances it.
    /// This method calls nothing on the removed entry.
    /// </summary>
    void removeConsumableForPowerupType(Powerup.Type powerupType)
    {
        int index = m_consumables.FindIndex(delegate (Powerup.powerup_consumable_t x) { return x.powerupType == powerupType; });
        if (index >= 0)
        {
            m_consumables.RemoveAt(index);
        }
    }

    /// <summary>
    /// Applies one caught powerup by its type and shows a label at the powerup's position. Effects
    /// with a duration go through consumables, and their observers restore the default value.
    /// Instant effects change the level directly.
    /// </summary>
    void executePowerup(Powerup powerup)
    {
        PowerupMeta powerupMeta = powerup.powerupMeta;
        Powerup.powerup_consumable_t consumable = null;
        switch (powerup.type)
        {
            case Powerup.Type.SlowMo:
                // The first pickup enables slow motion and registers the reset; a later pickup of
                // the same type only extends the existing consumable.
                if (createOrResizeConsumable(powerup, out consumable))
                {
                    consumable.observe(delegate(Powerup.powerup_consumable_t consumable_) {
                        m_level.ballsInSlowMoPowerup = false;
                    });
                    m_level.ballsInSlowMoPowerup = true;
                }
                createPowerupInfo(powerup.transform.localPosition, "Slow Balls");
                break;

            case Powerup.Type.ExtraBall:
                BallMeta ballMeta = Session.sharedSession.ballMetaWithBallId(4);
                PrefabManager.BallResource ballResource = PrefabManager.sharedManager.ballResourceForBallMeta(ballMeta);
                SaveGame.ball_t ballData = Session.sharedSession.saveGame.ballData(ballMeta.id);
                if (null == ballData)
                {
                    ballData = Session.sharedSession.saveGame.newBallData(ballMeta.id);
                }
                // Clamps the saved upgrade index to the last defined upgrade level. For example,
                // index 5 with three levels selects upgradeLevels[2]. genericCount is passed as
                // the amount to add.
                m_level.addBallToSet(ballResource, ballMeta, ballMeta.upgradeLevels[System.Math.Min(ballData.upgradeLevelIndex, ballMeta.upgradeLevels.Length - 1)], powerupMeta.genericCount);
                createPowerupInfo(powerup.transform.localPosition, "+1 Extra Ball");
                break;

            case Powerup.Type.TimeBoost:
                m_level.addTimeBoost(powerupMeta.time);
                createPowerupInfo(powerup.transform.localPosition, "Time boost");
                break;

            case Powerup.Type.DoubleResources:
                if (createOrResizeConsumable(powerup, out consumable))
                {
                    consumable.observe(delegate(Powerup.powerup_consumable_t consumable_) {
                        m_level.resourcesExtraMultiplier = 1;
                    });
                    // The multiplier comes from genericCount, not a fixed 2, and the observer
                    // resets it to 1.
                    m_level.resourcesExtraMultiplier = powerup.powerupMeta.genericCount;
                }
                createPowerupInfo(powerup.transform.localPosition, "x2 Resources");
                break;

            case Powerup.Type.StickyBall:
                if (createOrResizeConsumable(powerup, out consumable))
                {
                    consumable.observe(delegate(Powerup.powerup_consumable_t consumable_) {
                        m_level.paddle.sticksBalls = false;
                    });
                    m_level.paddle.sticksBalls = true;
                }
                createPowerupInfo(powerup.transform.localPosition, "Sticky Ball");
                break;

            case Powerup.Type.LineOfBounce:
                createPowerupInfo(powerup.transform.localPosition, "WORK IN PROGRESS!");
                break;

            case Powerup.Type.MultiBall:
                Ball[] aliveBalls = m_level.aliveBalls;
                float[] addBallsX = {20, 160, 340, 200};
                // At most four extra balls per existing ball, because only four angles are listed.
                // For example, genericCount 2 with three alive balls spawns six balls launched at
                // 20° and 160°.
                int ballsToAdd = Mathf.Min(addBallsX.Length, powerupMeta.genericCount);
                foreach (Ball ball in aliveBalls)
                {
                    for (int i = 0; i < ballsToAdd; ++i)
                    {
                        PrefabManager.BallResource newBallResource = PrefabManager.sharedManager.ballResourceForBallMeta(ball.ballMeta);
                        GameObject newBallGO = (GameObject)GameObject.Instantiate(newBallResource.ballPrefab);
                        Ball newBall = newBallGO.GetComponent<Ball>();
                        newBall.ballMeta = ball.ballMeta;
                        newBall.ballUpgradeLevelMeta = ball.ballUpgradeLevelMeta;
                        newBall.transform.parent = ball.transform.parent;
                        newBall.transform.localPosition = ball.transform.localPosition;
                        newBall.transform.localScale = Vector3.one;
                        m_level.addAliveBall(newBall, false);
                        // Converts the angle from degrees to a unit direction vector. For example,
                        // 160° gives roughly (-0.94, 0.34).
                        newBall.launchInDirection(new Vector2(Mathf.Cos(Mathf.PI / 180 * addBallsX[i]), Mathf.Sin(Mathf.PI / 180 * addBallsX[i])));
                    }
                }
                // The label shows the count added per existing ball, not the total number spawned.
                createPowerupInfo(powerup.transform.localPosition, string.Format("x{0} Balls", ballsToAdd));
                break;

            case Powerup.Type.JumboBall:
                if (createOrResizeConsumable(powerup, out consumable))
                {
                    consumable.observe(delegate(Powerup.powerup_consumable_t consumable_) {
                        m_level.ballsGlobalScale = 1;
                    });
                    m_level.ballsGlobalScale = 2;
                }
                createPowerupInfo(powerup.transform.localPosition, "Jumbo Balls");
                break;

            case Powerup.Type.PaddleMaxLength:
                // The opposite paddle-size consumable is dropped first, so only one paddle-size
                // effect is tracked and updated at a time; the new size is then set below.
                removeConsumableForPowerupType(Powerup.Type.PaddleMinLength);
                if (createOrResizeConsumable(powerup, out consumable))
                {
                    consumable.observe(delegate (Powerup.powerup_consumable_t consumable_) {
                        m_level.paddle.paddleBody.bodySize = PaddleBody.BodySize.Default;
                    });
                    m_level.paddle.paddleBody.bodySize = PaddleBody.BodySize.ExtraLarge;
                }
                createPowerupInfo(powerup.transform.localPosition, "Extra Large Paddle");
                break;

            case Powerup.Type.TimeReduction:
                m_level.addTimeBoost(-powerupMeta.time);
                createPowerupInfo(powerup.transform.localPosition, "Time reduced");
                break;

            case Powerup.Type.PaddleMinLength:
                removeConsumableForPowerupType(Powerup.Type.PaddleMaxLength);
                if (createOrResizeConsumable(powerup, out consumable))
                {
                    consumable.observe(delegate (Powerup.powerup_consumable_t consumable_) {
                        m_level.paddle.paddleBody.bodySize = PaddleBody.BodySize.Default;
                    });
                    m_level.paddle.paddleBody.bodySize = PaddleBody.BodySize.ExtraSmall;
                }
                createPowerupInfo(powerup.transform.localPosition, "Small Paddle");
                break;

            case Powerup.Type.Vines:
                {
                    List<Brick> possibleBricks = getPossiblePowerupBricks();

                    // An even random value in [100, 200) uses genericCount and an odd one uses
                    // genericCount - 1, with a floor of 1. For example, genericCount 3 bubbles
                    // either 3 or 2 bricks.
                    int vinesPerRandomCall = (0 == (1 & Random.Range(100, 200))) ? powerupMeta.genericCount : powerupMeta.genericCount - 1;
                    int bricksToProcess = Mathf.Max(1, vinesPerRandomCall);
                    while (bricksToProcess > 0 && possibleBricks.Count > 0)
                    {
                        int brickIndex = Random.Range(0, possibleBricks.Count);
                        if (brickIndex >= possibleBricks.Count)
                        {
                            brickIndex %= possibleBricks.Count;
                        }
                        Brick brick = possibleBricks[brickIndex];

                        // A brick that already has a bubble gains one health. Otherwise a new
                        // bubble with health 1 is attached as a child at z -2. Each brick is
                        // removed from the candidates after use, so it is picked at most once per
                        // pickup.
                        if (brick.bubble)
                        {
                            brick.bubble.health += 1;
                        }
                        else
                        {
                            GameObject bubbleGO = (GameObject)GameObject.Instantiate(m_bubblePowerupPrefab);
                            bubbleGO.transform.parent = brick.transform;
                            bubbleGO.transform.localScale = Vector3.one;
                            bubbleGO.transform.localPosition = new Vector3(0, 0, -2);
                            Bubble bubble = bubbleGO.GetComponent<Bubble>();
                            bubble.health = 1;
                            brick.bubble = bubble;
                        }

                        --bricksToProcess;
                        possibleBricks.RemoveAt(brickIndex);
                    }

                    createPowerupInfo(powerup.transform.localPosition, "Bubles on Bricks");
                }
                break;
        }
    }
}
