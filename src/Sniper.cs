// ==================================================

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Turret that fires a SniperBullet at its tracked ball every frequency seconds while launched
/// balls are alive. shootBalls chooses the target, and Update drops it once it leaves range.
/// </summary>
public class Sniper : MonoBehaviour {
    [SerializeField]
    private SniperBullet m_sniperBulletPrefab;
    [SerializeField]
    private SpriteRenderer m_shapeSpriteRenderer;
    [SerializeField]
    private Transform m_laserLineTr;
    [SerializeField]
    private float m_outerRadius = 400.0f;
    [SerializeField]
    private float m_innerRadius = 100.0f;
    [SerializeField]
    private SpriteRenderer m_rangeMarker;
    private bool m_previewMode;
    private float m_shootSpeed;
    private float m_freq;
    private float m_damage;
    private float m_timer;
    private Ball m_closestBall;

    // ==================================================

    private void Start() {
        if(null != m_rangeMarker) {
        }
        // Radii are authored at 100 times world scale, so 400 and 100 become 4 and 1 world units
        // before any range check.
        m_outerRadius /= 100.0f;
        m_innerRadius /= 100.0f;
        m_laserLineTr.gameObject.SetActive(false);
    }

    // ==================================================

    private void Update() {
        // The shot timer is frozen too while previewing, with no launched balls alive, during ball
        // selection or at end of game.
        if(this.m_previewMode
           || null == Level.currentLevel || !Level.currentLevel.hasAliveLaunchedBalls
           || Level.currentLevel.isEndOfGame || Level.currentLevel.isSelectingBalls) {
            return;
        }
        // The timer ticks and resets even without a target, so a tick that falls while no ball is
        // tracked fires nothing.
        bool isTargetRefreshed = this.updateShootFrequency();
        if(null == m_closestBall) {
            m_closestBall = null;
            return;
        }
        if(!this.checkIfBallInRange(this.m_closestBall)) {
            m_closestBall = null;
            return;
        }
        if(isTargetRefreshed) {
            Vector3 shootPosition = transform.position;
            Vector2 shootDir = (m_closestBall.transform.localPosition - shootPosition).normalized;
            var bulletGO = Instantiate(this.m_sniperBulletPrefab.gameObject) as GameObject;
            bulletGO.transform.parent = Level.currentLevel.gameObject.transform;
            // The bullet is parented to the level and placed at the turret position as a local
            // position, in the same space the ball positions are read from.
            bulletGO.transform.localPosition = shootPosition;
            bulletGO.transform.localScale = new Vector3(iPhoneXSupport.bulletsAdjustScaleFactor,
                iPhoneXSupport.bulletsAdjustScaleFactor, iPhoneXSupport.bulletsAdjustScaleFactor);
            // Setting the up axis to the shot direction turns the bullet sprite toward the ball.
            bulletGO.transform.up = shootDir;
            Helper.setGameObjectLayer(bulletGO, "BulletsHitBall", false);
            var bullet = bulletGO.GetComponent<SniperBullet>();
            // shootSpeed is stored at 100 times scale; SniperBullet divides the velocity by 100
            // every frame.
            bullet.shoot(shootDir * m_shootSpeed, m_damage);
            this.applySniperShootEffect(bullet);
        }
    }

    // ==================================================

    public void showShape(PrefabManager.BrickAppereance brickAppereance) {
        if(null != brickAppereance) {
            if(brickAppereance.extraShapeSprites.Length > 0) {
                this.m_shapeSpriteRenderer.sprite = brickAppereance.extraShapeSprites[0];
            }
        }
    }

    // ==================================================

    private bool updateShootFrequency() {
        // With frequency 0.5 at 60 fps, the timer passes 0.5 after about 30 frames, fires, and
        // restarts at zero, dropping any overshoot.
        if((m_timer += TimeManager.unityDeltaTime) >= m_freq) {
            m_timer = 0.0f;
            return true;
        }
        return false;
    }

    private void applySniperShootEffect(SniperBullet bullet) {
        AudioClip gunFireAudioClip = PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.LaserFire);
        SoundManager.sharedManager.playSound(gunFireAudioClip);
    }

    // ==================================================

    public SpriteRenderer shapeSpriteRenderer {
        get {
            return this.m_shapeSpriteRenderer;
        }
        set {
        }
    }

    public bool previewMode {
        get {
            return this.m_previewMode;
        }
        set {
            this.m_previewMode = value;
        }
    }

    public float shootSpeed {
        get {
            return this.m_shootSpeed;
        }
        set {
            // Positive input is scaled by 100, so 15 becomes 1500, while zero or negative input
            // falls back to 2000.
            m_shootSpeed = value > 0.0f ? value * 100.0f : 2000.0f;
        }
    }

    public float frequency {
        get {
            return m_freq;
        }
        set {
            // Non-positive values fall back to 0.5 seconds here and to 1 damage in the damage
            // setter.
            m_freq = value > 0.0f ? value : 0.5f;
        }
    }

    public float damage {
        get {
            return m_damage;
        }
        set {
            m_damage = value > 0.0f ? value : 1.0f;
        }
    }

    // ==================================================

    public void shootBalls(List<Ball> ballsList) {
        // Picks the in-range ball nearest by squared distance. When none is in range, the previous
        // target stays set until Update finds it out of range.
        Ball closestBall = null;
        float closestDist = float.MaxValue;
        for(int i = 0; i < ballsList.Count; i++) {
            Ball ball = ballsList[i];
            if(checkIfBallInRange(ball)) {
                float curDist = ((Vector2)ball.transform.localPosition - (Vector2)transform.position).sqrMagnitude;
                if(null == closestBall || closestDist > curDist) {
                    closestDist = curDist;
                    closestBall = ball;
                }
            }
        }
        if(closestBall != null) {
            this.m_closestBall = closestBall;
        }
    }

    private bool checkIfBallInRange(Ball ball) {
        if(!ball.isLaunched) {
            return false;
        }

        Vector2 sniperPos = transform.position;
        
        if(ball.transform.localPosition.y > sniperPos.y) { // Ball is above the Laser Turret.
            return false;
        }

        Vector2 distance = ball.transform.localPosition - (Vector3)sniperPos;
        
        // Range is the outer circle cut down to a vertical band of half-width innerRadius. With
        // radii 4 and 1, a ball 3 below and 0.5 aside (squared distance 9.25) counts, but one 2
        // aside does not.
        if(distance.sqrMagnitude <= (m_outerRadius * m_outerRadius) && Mathf.Abs(distance.x) <= m_innerRadius) {
            return true;
        }

        return false;
    }
}
