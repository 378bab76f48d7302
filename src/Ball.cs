/*
 * Drives one breakout ball, which stays kinematic until launched. After launch, each frame resets
 * its speed to the global ball speed times an influence factor and steps its scale toward a
 * target. Collisions are handled by what was hit: bricks take damage, the paddle may stick the
 * ball and take it off the paddle layer, and walls and the safety wire play sounds and effects. On
 * leaving the paddle or a side wall, the direction is reshaped to avoid near-horizontal paths.
 * Every event and influence request goes through the single messageListener delegate, and
 * subclasses hook the virtual hit, catch and effect methods.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
	/// <summary>
	/// The three Special values are requests rather than reports: the listener gets the shared
	/// influence_t as arg and may write into it before the ball reads it back.
	/// </summary>
	public enum Message
	{
	    BallDidLaunch,
	    BallDidStopLaunch,
	    BallDidLost,
	    BallDidDie,
	    BallDidHitBrick,
	    BallWasTrapped,

	    // Special
	    BallNeedsVelocityInfluence,
	    BallNeedsClosestMagnetInfluence,
	    BallNeedsTargetScaleInfluence
	}

	/// <summary>
	/// Defaults of 1 mean no change. The same instance is reused every frame and never reset, so a
	/// value the listener writes stays until it writes another.
	/// </summary>
	public class influence_t
	{
		public float targetScale = 1f;
		public float velocityFactor = 1f;
	}

	/// <summary>
	/// The arg is the Brick for BallDidHitBrick, the influence_t for the Special messages, and null
	/// otherwise.
	/// </summary>
	public delegate void METHOD(Ball ball, Message message, object arg);

	[SerializeField]
	private ParticleSystem m_trailEmitter;

	private BallMeta m_ballMeta;
	private BallUpgradeLevelMeta m_ballUpgradeLevelMeta;
	private BallDirSetter m_dirSetter;
	private METHOD m_messageListener;
	private bool m_isLaunched = false;
	private bool m_isTrapped = false;
	/// <summary>
	/// Once set, update stops loss detection and speed control; nothing in this class clears it.
	/// </summary>
	private bool m_isStopedByEndOfGame = false;
	/// <summary>
	/// Set on launch and on paddle contact, and cleared by a brick hit or a side-wall exit. It
	/// selects which side-wall exit rule applies.
	/// </summary>
	private bool m_isAffectedByPaddle = false;
	private Rigidbody2D m_rigidBody;
	
	protected float m_health;
	
	/// <summary>
	/// Guards against damaging the same brick on back-to-back contacts. It is cleared by the
	/// paddle, walls, the wire and launch.
	/// </summary>
	private Brick m_lastCollidedBrick;
	/// <summary>
	/// Copied from the paddle on contact and used when the ball leaves it.
	/// </summary>
	private float m_paddleFriction;
	private influence_t m_influences = new influence_t();

	/// <summary>
	/// Mirrors the layer chosen in enableCollisionWithPaddle and also gates the restart push in
	/// _keepConstantSpeed.
	/// </summary>
	private bool m_collisionWIthPaddleEnabled = true;
	private Vector2 m_velocityBeforePause = Vector2.zero;

	private void Start()
	{
		init();
	}

	private void Update()
	{
		update();
	}

	private void OnDestroy()
	{

	}

	/// <summary>
	/// Contacts before launch are ignored.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D collision)
	{
		GameObject collisionObj = collision.collider.gameObject;
		PaddleBody paddleBody = null;
		SafetyWireSkill safetyWire = null;

		if (m_isLaunched)
		{
			// Brick collision
			Brick brick = collisionObj.GetComponent<Brick>();
			if (!brick)
			{
				// Collider objects without a Brick component may still belong to a jelly brick.
				brick = JellyBrick.possibleJellyBrickColliderObj(collisionObj);
			}
			
			if (brick)
			{
				// A repeat contact with the same brick returns before any message, damage or
				// paddle re-enable.
				if (m_lastCollidedBrick == brick)
				{
					return;
				}
				// The listener hears of the hit before the brick takes damage.
				if (messageListener != null)
					messageListener(this, Message.BallDidHitBrick, brick);
				brick.applyDamage(m_ballUpgradeLevelMeta.damage, this);
				// Touching anything but the paddle puts the ball back on the layer that collides
				// with the paddle.
				enableCollisionWithPaddle(true);
				eventsOnHitBrick(brick);
				m_lastCollidedBrick = brick;
				m_isAffectedByPaddle = false;
			}

			// Paddle Body
			else if ((paddleBody = collisionObj.GetComponent<PaddleBody>()) != null)
			{
				if (paddleBody.paddle.stickBall(this, collision))
				{
					enableCollisionWithPaddle(false);
				}
				SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.PaddleHit, false));
				applyPaddleHitEffect(paddleBody, collision);
				m_lastCollidedBrick = null;

				m_isAffectedByPaddle = true;

				m_paddleFriction = paddleBody.paddle.friction;
			}

			// Wirework
			else if ((safetyWire = collisionObj.GetComponent<SafetyWireSkill>()) != null)
			{
				SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.WallHit, false));
				enableCollisionWithPaddle(true);
				applySafetyWireHitEffect(collision);

				if (safetyWire)
				{
					m_lastCollidedBrick = null;
				}
			}

			// Wall
			else
			{
				SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.WallHit, false));
				enableCollisionWithPaddle(true);
				applyWallHitEffect(collision);
				m_lastCollidedBrick = null;
			}
		}
	}

	/// <summary>
	/// Speeds below sqrt(0.001), about 0.032, are left alone, which also keeps the division below
	/// away from near zero.
	/// </summary>
	private void OnCollisionExit2D(Collision2D collision)
	{
		GameObject collisionObj = collision.collider.gameObject;

		float velocitySqrMag = rigidBody.velocity.sqrMagnitude;
		if (velocitySqrMag < 0.001f)
		{
			return;
		}

        PaddleBody paddleBody = collisionObj.GetComponent<PaddleBody>();
		if (paddleBody)
		{
			float velocityMag = Mathf.Sqrt(velocitySqrMag);
			Vector3 velocityDir = rigidBody.velocity / velocityMag;
			
			// On a frictionless paddle, an exit with |y| below 0.42 gets y = 1, which always
			// points it up. For example, (0.95, 0.31) becomes about (0.69, 0.73) at the same
			// speed.
			if (Mathf.Abs(m_paddleFriction) < 0.1f)
			{
				if (Mathf.Abs(velocityDir.y) < 0.42f)
				{
					velocityDir.y = 1f;
					rigidBody.velocity = velocityDir.normalized * velocityMag;
				}
				return;
			}

			// The unit direction keeps its x, y is forced to ±1 and the paddle's friction is added
			// to x before renormalising, so the exit angle follows both the approach and the paddle.
			velocityDir.y = velocityDir.y < 0f? -1f: 1f;
			// With friction 0.3 and direction (0.6, 0.8), this gives (0.9, 1), which normalises to
			// about (0.67, 0.74).
			velocityDir.x += m_paddleFriction;
			rigidBody.velocity = velocityDir.normalized * velocityMag;
			return;
		}

		Wall wall = collisionObj.GetComponent<Wall>();
		if (wall)
		{
			if (wall.wallType == Wall.WallType.Left ||
			    wall.wallType == Wall.WallType.Right)
			{
				float velocityMag = Mathf.Sqrt(velocitySqrMag);
				Vector3 velocityDir = rigidBody.velocity / velocityMag;
				// After paddle contact, a side-wall exit always gets y = +0.34. Otherwise only
				// nearly horizontal paths (|y| < 0.1) are bent, keeping their sign: (−0.995, 0.05)
				// becomes about (−0.95, 0.32).
				if (m_isAffectedByPaddle)
				{
					velocityDir.y = (0.34f);
                    rigidBody.velocity = velocityDir.normalized * velocityMag;
				}
				else if (Mathf.Abs(velocityDir.y) < 0.1f)
				{
					velocityDir.y = velocityDir.y < 0f? (-0.34f): (0.34f);
					rigidBody.velocity = velocityDir.normalized * velocityMag;
				}
				m_isAffectedByPaddle = false;
			}
		}
	}

	/// <summary>
	/// A trapped ball turns kinematic and update skips its speed and scale control. Nothing here
	/// clears m_isTrapped.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collider)
	{
		if (!m_isTrapped)
		{
			var trapBrick = collider.gameObject.GetComponent<TrapBrick>();
			if (trapBrick && trapBrick.catchBall(this))
			{
				rigidBody.isKinematic = true;
				rigidBody.interpolation = RigidbodyInterpolation2D.None;
				m_isTrapped = true;
				if (messageListener != null)
					messageListener(this, Message.BallWasTrapped, null);
			}
		}
	}

	/// <summary>
	/// An unlaunched ball is kinematic without interpolation so it can be placed freely, and its
	/// trail stays off.
	/// </summary>
	protected virtual void init()
	{
		if (!m_isLaunched)
		{
			rigidBody.isKinematic = true;
			rigidBody.interpolation = RigidbodyInterpolation2D.None;
		}

		if (m_trailEmitter)
		{
			m_trailEmitter.enableEmission = m_isLaunched;
		}
	}

	/// <summary>
	/// Only the direction survives from physics; the magnitude is forced to ballSpeed ×
	/// velocityFactor. With speed 10 and factor 1.5, the ball moves at 15 and its gravity scale is
	/// 0.125 × 1.5 = 0.1875.
	/// </summary>
	private void _keepConstantSpeed()
	{
		// Keep ball in constant speed
		Vector2 v = rigidBody.velocity;
		
		if ((v.x == 0f) && (v.y == 0f) && m_collisionWIthPaddleEnabled)
		{
			rigidBody.AddForce(Vector2.up * Session.sharedSession.globalSettings.ballSpeed * 100f);
		}

		if (messageListener != null)
			messageListener(this, Message.BallNeedsVelocityInfluence, m_influences);
		rigidBody.gravityScale = gravityScale * m_influences.velocityFactor;
		rigidBody.velocity = v.normalized * Session.sharedSession.globalSettings.ballSpeed * m_influences.velocityFactor;
	}

	/// <summary>
	/// Calls the listener without a null check, relying on update having checked it. Only x is
	/// read, and x and y are set together.
	/// </summary>
	private void _influenceScale()
	{
		float scale = transform.localScale.x;
		messageListener(this, Message.BallNeedsTargetScaleInfluence, m_influences);
		if (scale != m_influences.targetScale)
		{
			scale = Helper.stepValue(scale, m_influences.targetScale, TimeManager.deltaTime * 2);
			transform.localScale = new Vector3(scale, scale, 1f);
		}
	}

	/// <summary>
	/// Loss and speed control run only with a listener attached.
	/// </summary>
	protected virtual void update()
	{
		if (!m_isStopedByEndOfGame && isLaunched && messageListener != null)
		{
			// Lost ball
			if ((transform.localPosition.y + radius) < (-10))
			{
				messageListener(this, Message.BallDidLost, null);
			}

			// Update if not trapped
			else if (!m_isTrapped)
			{
				_keepConstantSpeed();
				_influenceScale();
			}
		}

		if (m_trailEmitter)
		{
			m_trailEmitter.enableEmission = (isLaunched && !m_isTrapped && !m_isStopedByEndOfGame);
		}
	}

	protected virtual void destroy()
	{

	}

	/// <summary>
	/// The arrow is created once as a child at z −1 and afterwards only re-shown. Launch hides it.
	/// </summary>
	public void enableBallDirSetter()
	{
		if (m_dirSetter == null)
		{
			var go = (GameObject)Instantiate(PrefabManager.sharedManager.ballDirSetterPrefab);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(0, 0, -1);
			go.transform.localScale = Vector3.one;
			m_dirSetter = go.GetComponent<BallDirSetter>();
		}
		else
		{
			m_dirSetter.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets m_isLaunched itself, so calling it directly skips the canBeLaunched check in the
	/// isLaunched setter. Marking the ball as paddle-affected makes the first side-wall exit head
	/// upward.
	/// </summary>
	public void launchInDirection(Vector2 direction)
	{
		if (!m_isLaunched)
		{
			m_isLaunched = true;
			m_isAffectedByPaddle = true;
			m_lastCollidedBrick = null;
			Vector2 force = direction * Session.sharedSession.globalSettings.ballSpeed * 100f;
			rigidBody.isKinematic = false;
			rigidBody.interpolation = RigidbodyInterpolation2D.Interpolate;
			rigidBody.gravityScale = gravityScale;
			rigidBody.mass = desiredMass;
			rigidBody.freezeRotation = true;
			rigidBody.AddForce(force);
			if (messageListener != null)
				messageListener(this, Message.BallDidLaunch, null);
			if (m_dirSetter)
			{
				m_dirSetter.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// 8 × 1/64 = 0.125; _keepConstantSpeed scales this base by velocityFactor each frame.
	/// </summary>
	protected virtual float gravityScale
	{
		get
		{
			return 8f * 1f/64f;
		}
	}

	protected virtual float desiredMass
	{
		get
		{
			return 1f;
		}
	}

	/// <summary>
	/// Fetched once and cached; the setter discards its value.
	/// </summary>
	protected Rigidbody2D rigidBody
	{
		get
		{
			if (null == m_rigidBody)
			{
				m_rigidBody = gameObject.GetComponent<Rigidbody2D>();
			}
			return m_rigidBody;
		}
		set
		{
			
		}
	}

	public BallMeta ballMeta
	{
		get
		{
			return m_ballMeta;
		}
		set
		{
			m_ballMeta = value;
		}
	}

	/// <summary>
	/// Each assignment also resets health, so the value must be non-null.
	/// </summary>
	public virtual BallUpgradeLevelMeta ballUpgradeLevelMeta
	{
		get
		{
			return m_ballUpgradeLevelMeta;
		}
		set
		{
			m_ballUpgradeLevelMeta = value;
			m_health = (float)value.health;
		}
	}

	public METHOD messageListener
	{
		get
		{
			return m_messageListener;
		}
		set
		{
			m_messageListener = value;
		}
	}

	public PrefabManager.BallResource ballResource
	{
		get
		{
			return PrefabManager.sharedManager.ballResourceForBallMeta(m_ballMeta);
		}
	}

	/// <summary>
	/// Only a launched, untrapped ball is affected. Resuming just writes the stored velocity back,
	/// which is zero if no pause was recorded.
	/// </summary>
	public void pause(bool flag)
	{
		if (isLaunched && !m_isTrapped)
		{
			if (flag)
			{
				m_velocityBeforePause = rigidBody.velocity;
			}
			else
			{
				rigidBody.velocity = m_velocityBeforePause;
			}
		}
	}

	/// <summary>
	/// The ball's horizontal extent must overlap the range kLevelInnerMargins.x to .y. With margins
	/// (−5, 5) and radius 0.5, x = 5.4 passes (4.9 &lt; 5) but x = 5.6 fails (5.1).
	/// </summary>
	private bool canBeLaunched()
	{
		float x = transform.position.x;
		if (((x + this.radius) > IxraNiaConstants.kLevelInnerMargins.x) && ((x - this.radius) < IxraNiaConstants.kLevelInnerMargins.y))
		{
			return true;
		}
		return false;
	}

	public bool isLaunched
	{
		get
		{
			return m_isLaunched;
		}
		// Setting true launches along the arrow if it is active, else straight up. Setting false
		// freezes the ball and reports BallDidStopLaunch.
		set
		{
			if (m_isLaunched != value)
			{
				if (value && !canBeLaunched())
				{
					return;
				}

				if (value)
				{
					launchInDirection(m_dirSetter && m_dirSetter.gameObject.activeSelf? m_dirSetter.direction: Vector2.up);
				}
				else
				{
					rigidBody.isKinematic = true;
					rigidBody.interpolation = RigidbodyInterpolation2D.None;
					rigidBody.velocity = Vector3.zero;

					if (messageListener != null)
						messageListener(this, Message.BallDidStopLaunch, null);
				}
				m_isLaunched = value;
			}
		}
	}

	/// <summary>
	/// Half the sprite's bounds height plus 1%, read from the SpriteRenderer on every call. It
	/// follows the current scale, and the setter is ignored.
	/// </summary>
	public float radius
	{
		get
		{
			return 1.01f * gameObject.GetComponent<SpriteRenderer>().bounds.size.y * 0.5f;
		}
		set
		{
			
		}
	}

	/// <summary>
	/// True while the requested target scale, not the current one, exceeds 1.
	/// </summary>
	public bool isJumboScale
	{
		get
		{
			return m_influences.targetScale > 1f;
		}
		set
		{
			
		}
	}

	/// <summary>
	/// Physics stops moving the ball, but its velocity is not cleared here.
	/// </summary>
	public void stopAtEndOfGame()
	{
		m_isStopedByEndOfGame = true;
		rigidBody.isKinematic = true;
	}

	public void enableCollisionWithPaddle(bool flag)
	{
		m_collisionWIthPaddleEnabled = flag;
		Helper.setGameObjectLayer(gameObject, LayerMask.NameToLayer(flag? "Balls": "NoPaddleCollision"));
	}

	protected virtual void eventsOnHitBrick(Brick brick)
	{

	}

	public virtual void eventsOnCatchedByBrick(Brick brick)
	{

	}

	/// <summary>
	/// Every call that leaves health at or below zero plays the die effect and reports BallDidDie
	/// again.
	/// </summary>
	public void applyDamage(float damage)
	{
		if ((m_health -= damage) <= 0f)
		{
			applyBallDieEffect();
			if (messageListener != null)
				messageListener(this, Message.BallDidDie, null);
		}
	}

	protected virtual void applyPaddleHitEffect(PaddleBody paddleBody, Collision2D collision)
	{
		ParticleEffect effect = PrefabManager.sharedManager.particleEffects.ballHitWoodEffect;
		if (effect)
		{
			effect.onGameObject(gameObject, false, false);
		}
	}

	protected virtual void applySafetyWireHitEffect(Collision2D collision)
	{
		ParticleEffect effect = PrefabManager.sharedManager.particleEffects.ballHitWoodEffect;
		if (effect)
		{
			effect.onGameObject(gameObject, false, false);
		}
	}

	protected virtual void applyWallHitEffect(Collision2D collision)
	{
		// The wall effect comes from the per-ball resource, while the paddle and wire effects are
		// shared.
		ParticleSystem emitter = ballResource.ballHitWallEffectEmitter;
		if (emitter)
		{
			ParticleEffect effect = emitter.GetComponent<ParticleEffect>();
			effect.onGameObject(gameObject, false, false);
		}
	}

	protected virtual void applyBallDieEffect()
	{
		ParticleEffect effect = PrefabManager.sharedManager.particleEffects.cartoonExplosion;
		if (effect)
		{
			effect.onGameObject(gameObject, false, true);
		}
		SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode, false));
	}
}
