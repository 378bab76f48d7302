using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hole that swallows balls and shrinks toward its lowest upgrade level as health drops.
/// </summary>
public class TrapBrick : Brick {
    // balls trapped by this brick
    private List<Ball> m_trappedBallsList = new List<Ball>();
    private int m_startupgradeLevelIndex = -1;

    //==================================================

    /// <summary>
    /// Make hole smaller by decreasing its scale until scale is 0 then destroy brick.
    /// </summary>
    private void decreaseHoleSize() {
        if (m_brickUpgradeLevelMeta == null) {
            return;
        }
        // The upgrade index at the first hit is kept as the full size.
        if (m_startupgradeLevelIndex < 0) {
            m_startupgradeLevelIndex = (int)m_brickUpgradeLevelMeta.index;
        }
        // Size index scales with health fraction; e.g. start index 4 at half health gives 2.
        var indexOfLevel = (int)(m_startupgradeLevelIndex * (m_currentHealth / m_maximumHealth));
        if (indexOfLevel < 0) {
            indexOfLevel = 0;
        } else if (indexOfLevel > m_startupgradeLevelIndex) {
            indexOfLevel = m_startupgradeLevelIndex;
        }
        if (indexOfLevel != m_brickUpgradeLevelMeta.index) {
            m_brickUpgradeLevelMeta = brickMeta.upgradeLevels[indexOfLevel];
            brickAppereance = brickResource.getBrickAppereance(brickMeta, brickUpgradeLevelMeta,
                Session.sharedSession.globalSettings.stdBrickAppereance
            );
            this.showShape();
        } else if (indexOfLevel == 0 && !m_isDestroyed) {
            // At the smallest size the trap goes with health left; its listeners hear of it as
            // when health runs out.
            m_currentHealth = 0.0f;
            m_isDestroyed = true;
            if (messageListener != null) {
                messageListener(this, Message.BrickWasDestroyed, null);
            }
        }
    }

    //==================================================

    protected override void init() {
        base.init();
        // A trigger collider lets balls pass in to be caught instead of bouncing.
        brickCollider.isTrigger = true;
    }

    protected override void update() {
        base.update();
    }

    //==================================================

    /// <summary>
    /// Method is called when trap BrickDeath catches a ball
    /// </summary>
    /// <param name="ball">Ball.</param>
    private void applyCathBallEffect(Ball ball) {
        PrefabManager.sharedManager.particleEffects.trapDebris.onObject(this, false);
    }
    /// <summary>
    /// Option to let TrapBrick know that it is in effect of a ball
    /// </summary>
    /// <param name="ball">Ball.</param>
    public bool catchBall(Ball ball) {
        BallMeta ballMeta = ball.ballMeta;
        // Frozen, bubbled or destroyed traps catch nothing.
        if (ball != null && ice == null && bubble == null && m_isDestroyed == false) {
            if (ballMeta.isAffectedByTrap == true || ballMeta.affectsTrap == true) {

                bool spikyBallButNotBomb = (ball.isJumboScale && ballMeta.isDefaultBall);
                applyCathBallEffect(ball);

                // Balls that affect traps, and jumbo default balls, remove all health plus one, so
                // the trap always dies.
                m_currentHealth -= (ballMeta.affectsTrap == true || spikyBallButNotBomb) ? m_currentHealth + 1.0f : ball.ballUpgradeLevelMeta.damage;
                if (m_currentHealth <= 0.0f) {
                    m_isDestroyed = true;

                    if (messageListener != null) {
                        messageListener(this, Message.BrickWasDestroyed, ball);
                    }
                }

                decreaseHoleSize();

                // Trapped balls are parked behind the brick, listed and hidden.
                if ((ballMeta.isAffectedByTrap == true) && !spikyBallButNotBomb) {

                    // move ball which is trapped below (behind) brick gameobject
                    ball.transform.localPosition = new Vector3(this.transform.localPosition.x,
                                                               this.transform.localPosition.y,
                                                               this.transform.localPosition.z - 1.0f);

                    // add ball to trapped balls list
                    m_trappedBallsList.Add(ball);

                    // ball is trapped
                    ball.eventsOnCatchedByBrick(this);

                    // but it is invisible
                    ball.gameObject.SetActive(false);
                }

                if (m_isDestroyed) {
                    UnityEngine.Object.Destroy(gameObject);
                }
                // True means the ball was swallowed; killer balls are not.
                return (!ballMeta.affectsTrap && !spikyBallButNotBomb);
            }
        }
        return (false);
    }

    /// <summary>
    /// Normal damage is ignored; health falls only through caught balls.
    /// </summary>
    public override bool applyDamage(float damage, System.Object damager){
        return false;
    }

    public override void playHitSound(System.Object hiter) {}

    private void OnDestroy() {
        for (int i = 0; i < m_trappedBallsList.Count; i++) {
            var trappedBall = m_trappedBallsList[i];
            if (trappedBall) {
                UnityEngine.Object.Destroy(trappedBall.gameObject);
            }
        }
        m_trappedBallsList.Clear();
    }
}
