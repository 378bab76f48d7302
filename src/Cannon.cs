/*
 * Fires bullets at intervals toward launched balls while a level is in play, alternating between
 * two mirrored barrels. Update builds up a timer, and each time it passes the frequency it fires
 * only if an alive ball lies within range. Each bullet is spawned under the level, put on the
 * bullet layer and launched down and to the left or right. The owning brick sets speed, frequency,
 * damage and appearance through the setters, which replace non-positive values with defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cannon : MonoBehaviour
{    
    [SerializeField] private CannonBullet m_cannonBulletPrefab = null;
    [SerializeField] private SpriteRenderer m_shapeSpriteRenderer = null;

    private Color m_bulletColor = Color.white;
    private bool m_previewMode = false;
    private float m_shootSpeed = 0;
    private float m_freq = 0;
    private float m_damage = 0;
    
    private float m_timer = 0;
    private bool m_shootBarrelFlag = false;

    [SerializeField] private Vector3 m_spawnBulletKeyPos = new Vector3(0.5f, 0, 0);
    [SerializeField] private float m_bulletDirKeyAngle = 45f;

    [SerializeField] private float m_cannonRange = 500;

    //
    // MARK: - Initialize -
    //

    void Start()
    {
        
    }


    bool checkIfBallInRange(){
        List<Ball> balls = Level.currentLevel.aliveBallsList;
        Vector3 pos = this.transform.position;
        // Range is given in hundredths of a world unit and compared squared: 500 becomes 5 units,
        // or 25 squared.
        float squaredRange = m_cannonRange / 100 * (m_cannonRange / 100);

        for (var i = 0; i < balls.Count; i++) {
            
            // The Vector2 cast drops z, so only the x/y distance counts.
            var squaredDistance = ((Vector2) (balls [i].transform.localPosition - pos)  ).sqrMagnitude;

            if(squaredDistance <= squaredRange){
                return true;
            }
        }

        return false;
    }


    void Update()
    {
        // No firing in preview mode, outside a level, without launched balls, after the game ends,
        // or while balls are being chosen.
        if (!m_previewMode && Level.currentLevel && Level.currentLevel.hasAliveLaunchedBalls && !Level.currentLevel.isEndOfGame && !Level.currentLevel.isSelectingBalls)
        {        
            if((m_timer += TimeManager.unityDeltaTime) >= m_freq)
            {
                // The timer resets even when no ball is in range, so the next attempt waits a full
                // period.
                m_timer = 0;

                if (!checkIfBallInRange()) {
                    return;
                }

                // The flag flips on every shot: true uses the offset as it is and false mirrors
                // it, so shots alternate sides.
                Vector3 spawnBulletPos = transform.position + ((m_shootBarrelFlag = !m_shootBarrelFlag) ? m_spawnBulletKeyPos : (m_spawnBulletKeyPos * - 1));

                GameObject cannonBulletObj = (GameObject)GameObject.Instantiate(m_cannonBulletPrefab.gameObject);

                cannonBulletObj.transform.parent = Level.currentLevel.gameObject.transform;
                cannonBulletObj.transform.localPosition = spawnBulletPos;
                cannonBulletObj.transform.localScale = new Vector3(iPhoneXSupport.bulletsAdjustScaleFactor, iPhoneXSupport.bulletsAdjustScaleFactor, iPhoneXSupport.bulletsAdjustScaleFactor);
                
                Helper.setGameObjectLayer(cannonBulletObj, "BulletsHitBall", false);

                var radian = m_bulletDirKeyAngle * Mathf.Deg2Rad;
                var cannonBullet = cannonBulletObj.GetComponent<CannonBullet>();
                // The x direction follows the barrel side and y always points downward; at 45
                // degrees the direction is about (±0.707, -0.707) times the speed.
                var bulletVelocity = new Vector3((m_shootBarrelFlag ? 1 : -1) * Mathf.Cos(radian), - Mathf.Abs(Mathf.Sin(radian)), 0) * m_shootSpeed;
                cannonBullet.shoot(bulletVelocity, m_damage, m_bulletColor);
                
                applyCannonShootEffect(cannonBullet, bulletVelocity);
            }
        }
    }

	private void applyCannonShootEffect(CannonBullet bullet, Vector3 bulletVelocity) {

        var prefabParticleEffect = (ParticleEffect)PrefabManager.sharedManager.particleEffects.fireGunEffect;
		if (prefabParticleEffect) {
			var particleEffect = prefabParticleEffect.onGameObject(bullet.gameObject);
			// Turns the effect toward a point behind the bullet, against its direction of travel.
			particleEffect.transform.LookAt(bullet.transform.position - bulletVelocity);
		}
		
		SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.CannonShot));
	}
    
    
    
    //
    // MARK: - Interface -
    //
    public void showShape(PrefabManager.BrickAppereance brickAppereance) {
        // The first extra sprite, if there is one, becomes the cannon's shape. Bullet colour
        // follows the wood, stone, metal key order, and an unmatched key keeps the previous
        // colour, which starts as white.
        if (brickAppereance != null && (brickAppereance.extraShapeSprites.Length > 0)) {
            m_shapeSpriteRenderer.sprite = brickAppereance.extraShapeSprites[0];
        }

        if (brickAppereance != null) {
            if (brickAppereance.key.Contains("wood")) {
                m_bulletColor = new Color(0.5215687f, 0.345098f, 0.2078431f, 1);
                
            } else if (brickAppereance.key.Contains("stone")) {
                m_bulletColor = new Color(0.454902f, 0.6509804f, 0.8f, 1);
                
            } else if (brickAppereance.key.Contains("metal")) {
                m_bulletColor = new Color(0.4980392f, 0.07843137f, 0.07843137f, 1);
            }
        }
    }  
    
    public bool previewMode {
        set {
            m_previewMode = value;
        }
        get {
            return m_previewMode;
        }
    }
    
    public float shootSpeed {
        set {
            // Stored times 100, with 100 used when the value is not positive; CannonBullet divides
            // its velocity by 100 when it applies force.
            m_shootSpeed = (value > 0) ? value*100 : 100;
        }
        get {
            return m_shootSpeed;
        }
    }
    
    public float frequency {
        set {
            m_freq = (value > 0) ? value : 2;
            // The timer starts at a random value between -freq and freq, which delays the first
            // shot by anything from 0 to twice the period, so cannons set up together fire out of
            // step.
            m_timer = UnityEngine.Random.Range(-m_freq, m_freq);
        }
        get {
            return m_freq;
        }
    }
    
    public float damage {
        set {
            // Non-positive damage falls back to 1.
            m_damage = (value > 0) ? value : 1;
        }
        get {
            return m_damage;
        }
    }
    
    public SpriteRenderer shapeSpriteRenderer {
        set {
        }
        get {
            return m_shapeSpriteRenderer;
        }
    }
}
