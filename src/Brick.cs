/*
 * Brick is a damageable block placed on a grid, and its sprite follows its remaining health.
 * Health comes from the upgrade-level meta and looks come from the appearance object. applyDamage
 * sends each hit through an optional bubble, then optional ice, then the brick's own health, and
 * reports results to one listener delegate. Sounds and particles depend on whether the appearance
 * key contains wood, stone or metal. Subclasses change behaviour by overriding init, update,
 * computeCurrentShape, the effect methods and erasesOnDestroy, while a static helper visits bricks
 * of a grid matrix within a radius.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Brick : MonoBehaviour {

    [SerializeField] private SpriteRenderer m_shadowSpriteRenderer = null;

    private BrickMeta m_brickMeta = null;
	protected BrickUpgradeLevelMeta m_brickUpgradeLevelMeta = null;
	private PrefabManager.BrickAppereance m_brickAppereance = null;
	private Rigidbody2D m_rigidBody = null;
    private Collider2D m_collider = null;
    private PowerupMeta m_containedPowerupMeta = null;
	/// <summary>
	/// Single receiver for damage and destruction messages; assigning a new one replaces the
	/// previous listener.
	/// </summary>
	private Brick.METHOD m_messageListener = null;
	protected bool m_isInPreviewMode = false;
	/// <summary>
	/// Grid coordinates used by foreachNeighborBrick; they are set from outside and are not derived
	/// from the transform.
	/// </summary>
	private int m_x = 0;
	private int m_y = 0;
	/// <summary>
	/// Both values are reset to the upgrade meta's health whenever brickUpgradeLevelMeta is
	/// assigned; their ratio drives the sprite choice and the fade fallback in showShape.
	/// </summary>
	protected float m_currentHealth = 0;
	protected float m_maximumHealth = 0;
	protected bool m_isDestroyed = false;
	private Ice m_ice = null;
	private Magnet m_magnet = null;
	private Bubble m_bubble = null;
	private GameObject m_moveArrows = null;
	
	
	
	//
	// MARK: - Delegate -
	//
	public delegate void METHOD(Brick brick, Message message, System.Object arg);
	public delegate void NEIGHBOR_FUNC(Brick neighbor, float dist);
	public enum Message {
		BrickWasDamaged,
		BrickWasDestroyed,
		BrickExploded,
	};






	//
	// MARK: - Static Interface -
	//
	public static void foreachNeighborBrick(Brick[,] mtx, Brick keyBrick,  int radius, Brick.NEIGHBOR_FUNC neighbor) {
		// Scans the whole kLinesNum by kRowsNum matrix, skipping empty cells and keyBrick itself,
		// and compares squared grid distances so no root is taken per cell; the callback gets the
		// real distance. With radius 1 only the four orthogonal neighbours pass, since a diagonal
		// has squared distance 2. Radius 2 adds the diagonals, passed as about 1.414, and cells
		// two steps away in a straight line.
		int sqrRadius = radius*radius;
		for(int x = 0; x < LevelMeta.kLinesNum; x++) {
			for(int y = 0; y < LevelMeta.kRowsNum; y++) {
				Brick brick = mtx[x, y];
				if(brick && (brick != keyBrick)) {
					int dy = (keyBrick.y - brick.y);
					int dx = (keyBrick.x - brick.x);
					int sqrDist = dx*dx + dy*dy;
					
					// Is in radius?
					if(sqrDist <= sqrRadius) {
						neighbor(brick, Mathf.Sqrt((float)sqrDist));
					}
				} 
			}
		}
	}
	
	





	//
	// MARK: - Initialize -
	//
	void Start() {
		init();
	}
	
	//
	// MARK: - Update -
	//
	void Update() {
		update();
	}
	
	

	
	
	
	
	
	
	//
	// MARK: - Overridables -
	//
	protected virtual void init() {
		// Components are cached here, and showShape then applies the sprite for whatever health
		// was set before Start.
		m_rigidBody = gameObject.GetComponent<Rigidbody2D>();
        m_collider = gameObject.GetComponent<Collider2D>();
		showShape();
	}
	
	protected virtual void update() {
		
	}
	
	
	protected virtual Sprite computeCurrentShape() {
        if(m_brickAppereance != null) {
			int a = m_brickAppereance.shapeSprites.Length;
			// Picks a sprite from the health ratio, rounded to nearest and clamped to the array,
			// so full health maps to the first sprite and lower health to later ones. With 4
			// sprites, 100/100 gives v 4, clamped to 3, which is index 0; 50/100 gives v 2, index
			// 1; 0 health gives v 0, index 3.
			int v = (int)(0.5f + (a*m_currentHealth)/m_maximumHealth); 
			if(v < 0) {v = 0;}
			else if(v >= a) {v = a-1;}
			
			return m_brickAppereance.shapeSprites[m_brickAppereance.shapeSprites.Length - 1 - Mathf.Min(v, m_brickAppereance.shapeSprites.Length-1)];
		}
		// Without an appearance no sprite is returned, and showShape then fades the existing
		// sprite instead.
		return null;
	}
	
	//
	// MARK: - Public -
	//
	
	public virtual SpriteRenderer showShape() {
		
		SpriteRenderer spriteR = gameObject.GetComponent<SpriteRenderer>();
		if(null != spriteR) {
			// Can set the sprite?
			Sprite sprite = computeCurrentShape();
			if(null != sprite) {
                spriteR.sprite = sprite;

                if (null != m_shadowSpriteRenderer) {
                    // The shadow gets the same sprite, so it matches the damage state.
                    m_shadowSpriteRenderer.sprite = sprite;
                }
			}
			else {
				// Fallback when there is no sprite: alpha becomes the health fraction, so a brick
				// at 30 of 100 health is drawn at 0.3 opacity.
				spriteR.color = new Color(spriteR.color.r, spriteR.color.g, spriteR.color.b, (m_currentHealth/m_maximumHealth));
			}
		}
		return spriteR;
	}
    
    public virtual BrickMeta brickMeta {
        
        set {
            m_brickMeta = value;
        }
        get {
            return m_brickMeta;
        }
    }
    
	public virtual BrickUpgradeLevelMeta brickUpgradeLevelMeta {
		set {
			m_brickUpgradeLevelMeta = value;
			// Assigning this restores full health, so reassigning it mid-game wipes any damage
			// already taken.
			m_currentHealth = m_brickUpgradeLevelMeta.health;
			m_maximumHealth = m_brickUpgradeLevelMeta.health;
		}
		get {
			return m_brickUpgradeLevelMeta;
		}
	}
	
	public virtual PrefabManager.BrickAppereance brickAppereance {
		set {
			m_brickAppereance = value;
		}
		get {
			return m_brickAppereance;
		}
	}
    
    public PrefabManager.BrickResource brickResource {
        get {
            // Looked up from the shared prefab manager on every access, keyed by the current brick
            // meta.
            return PrefabManager.sharedManager.brickResourceForBrickMeta(m_brickMeta);
        }
    }
	
	public GameObject moveArrows {
		set {
			m_moveArrows = value;
		}
		get {
			return m_moveArrows;
		}
	}
	
	public bool isDestroyed {
		set {
		}
		get {
			return m_isDestroyed;
		}
	}
	
	public virtual bool isInPreviewMode {
		set {
			m_isInPreviewMode = value;
		}
		get {
			return m_isInPreviewMode;
		}
	}
	
	public virtual bool erasesOnDestroy {
		set {
		}
		get {
			return true;
		}
	}
	
	public Rigidbody2D rigidBody {
		set {
		}
		get {
			return m_rigidBody;
		}
	}

    public Collider2D brickCollider {
        set {
        }

        get {

            // Fetched lazily so that reads made before init has cached the collider still get it.
            if (!m_collider)
            {
                m_collider = GetComponent<Collider2D>();
            }

            return m_collider;
        }
    }
	
	public int x {
		set {
			m_x = value;
		}
		get {
			return m_x;
		}
	}
	
	public int y {
		set {
			m_y = value;
		}
		get {
			return m_y;
		}
	}
    
    public PowerupMeta containedPowerupMeta {
        set {
            m_containedPowerupMeta = value;
        }
        get {
            return m_containedPowerupMeta;
        }
    }
	
	public METHOD messageListener {
		set {
			m_messageListener = value;
		}
		get {
			return m_messageListener;
		}
	}
	
	public Ice ice {
		set {
			m_ice = value;
		}
		get {
			// A destroyed Unity object compares as false while the C# reference is still set; this
			// turns such a reference into a real null for callers.
			if(!m_ice) {
				m_ice = null;
			}
			return m_ice;
		}
	}
	
	public Magnet magnet {
		set {
			m_magnet = value;
		}
		get {
			// Same destroyed-object normalisation as ice.
			if(!m_magnet) {
				m_magnet = null;
			}
			return m_magnet;
		}
	}
	
	public Bubble bubble {
		set {
			m_bubble = value;
		}
		get {
			// Same destroyed-object normalisation as ice.
			if(!m_bubble) {
				m_bubble = null;
			}
			return m_bubble;
		}
	}
	
	public virtual GameObject uiObject {
		set {
		}
		get {
			
			// Duplicate Shape
			var srcSprite = showShape().sprite;
			
			var destObj = new GameObject(gameObject.name);
			Image destImage = destObj.AddComponent<Image>();
			destImage.sprite = srcSprite;
			
			// The local position is scaled by 100 into UI units, and the image then takes the
			// sprite's native size.
			destImage.rectTransform.localPosition = transform.localPosition*100;
			destImage.rectTransform.localScale = transform.localScale;
			destImage.SetNativeSize();
			
            if(brickMeta.core)
            {
                RectTransform rectTransform = destImage.rectTransform;
                // Core bricks are moved up by half of their scaled image height.
                rectTransform.localPosition = rectTransform.localPosition + new Vector3(0, transform.localScale.y*destImage.rectTransform.sizeDelta.y/2, 0);
            }

			return destObj;
		}
	}
	
	
	//
	// MARK: - Interface -
	//
	
	
	protected void showDamageInfo(float damage) {
		
		// Without a current level there is no parent for the popup, so nothing is shown.
		if(!Level.currentLevel) {
			return;
		}
		
		GameObject gameObj = (GameObject)GameObject.Instantiate(PrefabManager.sharedManager.brickDamageInfoPrefab);
		
		gameObj.transform.SetParent(Level.currentLevel.transform, false);
		// The popup is parented with worldPositionStays false, shrunk to 0.01 scale and placed at
		// the brick's local position with z set to -1.
		gameObj.transform.localScale = new Vector3(0.01f, 0.01f, 1);
		gameObj.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -1f);
		
		BrickDamageInfo brickDamageInfo = gameObj.GetComponent<BrickDamageInfo>();
		brickDamageInfo.writeDamage(damage);
	}
	
	public virtual bool applyDamage(float damage, System.Object damager) {
		
		// Can damage ?
		if(!m_isDestroyed) {

			// The hit sound and the damage popup come before the bubble and ice checks, so even
			// absorbed hits show the full damage number.
			playHitSound(damager);
			
			showDamageInfo(damage);
			
			if(bubble) {
				// A bubble absorbs the whole hit and the brick takes nothing. The bubble loses one
				// point per hit whatever the damage, and at zero it is destroyed and the reference
				// is cleared.
				int bubbleHealth = --bubble.health;
				if(bubbleHealth <= 0) {
					applyBubbleDestroyEffect(bubble);
					GameObject.Destroy(bubble.gameObject);
					bubble = null;
				}
				return false;
			}
			
			if(ice) {
				// Ice takes the damage, and the brick still takes it as well. Once ice health
				// reaches zero, the brick's health is forced to 0 so the check below destroys it.
				// Example: ice 3 and damage 4 give ice -1; brick health becomes 0, then -4, and
				// the brick is destroyed.
				float currentIceHealth = ice.health-damage;
				ice.health = currentIceHealth;
				if(currentIceHealth <= 0) {
					m_currentHealth = 0;
				}
			}
			
			// Brick was destroyed?
			if((m_currentHealth -= damage) <= 0) {
				// Marked destroyed before the listener is notified; later applyDamage calls then
				// do nothing and return false.
				m_isDestroyed = true;
				if(null != m_messageListener) {
					m_messageListener(this, Message.BrickWasDestroyed, damager);
				}
				
				// Destroy ice
				if(ice) {
					GameObject.Destroy(ice.gameObject);
					ice = null;
				}
				
                // Effects run after the listener, and the object itself is erased last, only when
                // erasesOnDestroy is true.
                createDebrisSplashes();
                applyBrickDamageEffect(damager);
				applyBrickDestroyEffect(damager);
                
				if(erasesOnDestroy) {
					// Destroy brick
					GameObject.Destroy (gameObject);
				}
				// True only on the hit that destroys the brick.
				return true;
			}		
				
			// Show shape
			showShape();
			
			// A surviving brick has already refreshed its sprite for the new health; the listener
			// then gets BrickWasDamaged.
			applyBrickDamageEffect(damager);
			
			if(null != m_messageListener) {
				m_messageListener(this, Message.BrickWasDamaged, damager);
			}
		}
		return false;
	}
    
    protected virtual void createDebrisSplashes() {
        // Debris is spawned under this brick's parent at its position, using the appearance's
        // splash colours.
        brickResource.createDebrisSplashes(transform.parent, transform.position, brickAppereance.deprisSplashColors, 2, 3);
     }
    
    public virtual void playHitSound(System.Object hiter) {
        
		// Only Ball hitters make a sound. The key is checked for wood, then stone, then metal, and
		// a key matching none of them stays silent.
		if (hiter as Ball) {
			
			var audioClip = (AudioClip)null;
			if (m_brickAppereance.key.Contains("wood")) {
				audioClip = PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.WoodHit);
				
			} else if (m_brickAppereance.key.Contains("stone")) {
				audioClip = PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.StoneHit);
				
			} else if (m_brickAppereance.key.Contains("metal")) {
				audioClip = PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.MetalHit);
			}
			
			if (audioClip) {
				SoundManager.sharedManager.playSound(audioClip);		
			}
		}
	}
	
	protected virtual void applyBrickDestroyEffect(System.Object damager) {
		
		var prefabParticleEffect = (ParticleEffect)null;
		// Same key order as playHitSound; the matching death effect is spawned on this brick, and
		// other keys get no effect.
		if (m_brickAppereance.key.Contains("wood")) {
			
			prefabParticleEffect = PrefabManager.sharedManager.particleEffects.woodBrickDie;
			
		} else if (m_brickAppereance.key.Contains("stone")) {
			
			prefabParticleEffect = PrefabManager.sharedManager.particleEffects.stoneBrickDie;
			
		} else if (m_brickAppereance.key.Contains("metal")) {
			
			prefabParticleEffect = PrefabManager.sharedManager.particleEffects.metalBrickDie;
		}
		
		if (prefabParticleEffect) {
			prefabParticleEffect.onGameObject(gameObject);	
		}
	}
	
    protected virtual void applyBubbleDestroyEffect(Bubble bubble) {

		var prefabParticleEffect = (ParticleEffect)PrefabManager.sharedManager.particleEffects.bubble;
		if (prefabParticleEffect) {
			var particleEffect = prefabParticleEffect.onGameObject(gameObject);
			// The spawned effect is moved 200 units along negative z from where it was placed.
			particleEffect.transform.position = new Vector3(particleEffect.transform.position.x, particleEffect.transform.position.y, particleEffect.transform.position.z - 200);
		}

        SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.Balloon));
	}
	
	protected virtual void applyBrickDamageEffect(System.Object damager) {
		
		// Only ball hits get an effect, and it is spawned on the ball rather than on the brick.
		if (damager as Ball) {
			
			var prefabParticleEffect = (ParticleEffect)null;
			if (m_brickAppereance.key.Contains("wood")) {
                prefabParticleEffect = PrefabManager.sharedManager.particleEffects.ballHitWoodEffect;
				
			} else if (m_brickAppereance.key.Contains("stone")) {
                prefabParticleEffect = PrefabManager.sharedManager.particleEffects.ballHitStoneEffect;
				
			} else if (m_brickAppereance.key.Contains("metal")) {
                prefabParticleEffect = PrefabManager.sharedManager.particleEffects.ballHitMetalEffect;
			}
			
			if (prefabParticleEffect) {
				var ball = (Ball)damager;
				prefabParticleEffect.onGameObject(ball.gameObject);
			}
		}
	}
}
