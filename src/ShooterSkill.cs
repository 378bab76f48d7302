/*
 * Bullet moves straight up at a set speed, damages the first brick it hits or explodes on anything
 * else, and keeps a static count of live bullets. ShooterSkill attaches to the paddle body and
 * lasts for the upgrade's duration. While it lasts, shootOnTap fires a bullet from its position
 * whenever fewer than four bullets are alive.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	/// <summary>
	/// Raised in Start and lowered in OnDestroy; ShooterSkill reads it to cap the number of bullets
	/// in flight.
	/// </summary>
	public static int kBulletInstancesNum = 0;

	private float m_damage;
	private float m_speed;

	private void Start() {
		++kBulletInstancesNum;
	}

	private void Update() {
		// Once the level is gone, has ended, or is selecting balls, a bullet bursts as if it hit a
		// wall and removes itself.
		if (!Level.currentLevel || Level.currentLevel.isEndOfGame || Level.currentLevel.isSelectingBalls) {
			applyWallShootEffect();
			Destroy(gameObject);
		} else {
			Rigidbody2D rigidbody = gameObject.GetComponent<Rigidbody2D>();
			// Setting the velocity every frame keeps the bullet going straight up at m_speed,
			// whatever the physics did to it during the last step.
			rigidbody.velocity = (Vector2.up) * m_speed;
		}
	}
	
	private void OnDestroy() {
		--kBulletInstancesNum;
	}

	private void OnCollisionEnter2D(Collision2D collision) {
		GameObject contactObj = collision.collider.gameObject;
		
		Brick brick = contactObj.GetComponent<Brick>();
		if (!brick) {
			// Contacts without a Brick component are passed to JellyBrick to resolve into a brick.
			brick = JellyBrick.possibleJellyBrickColliderObj(contactObj);
		}
		if (null != brick) {
			brick.applyDamage(m_damage, this);
			applyBrickHitEffect(brick);
		} else {
			applyWallShootEffect();
		}
		// A bullet is destroyed on its first collision, whether it hit a brick or not.
		Destroy(gameObject);
	}

	private void applyBrickHitEffect(Brick brick) {
		ParticleEffect cartoonExplosionEffect = PrefabManager.sharedManager.particleEffects.cartoonExplosion;
		if (cartoonExplosionEffect) {
			cartoonExplosionEffect.onGameObject(gameObject);
			
			ExplosionShake.start();
		}
		
		SoundManager.sharedManager.playSound(
			PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode));
	}
	
	private void applyWallShootEffect() {
		ParticleEffect cartoonExplosionEffect = PrefabManager.sharedManager.particleEffects.cartoonExplosion;
		if (cartoonExplosionEffect) {
			cartoonExplosionEffect.onGameObject(gameObject);
			
			ExplosionShake.start();
		}
		
		SoundManager.sharedManager.playSound(
			PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode));
	}

	public float damage {
		get { return m_damage; }
		set { m_damage = value; }
	}

	public float speed {
		get { return m_speed; }
		set { m_speed = value; }
	}
}

public class ShooterSkill : Skill
{
	/// <summary>
	/// Set while a shooter skill exists, so SkillsController refuses to start another.
	/// </summary>
	public static ShooterSkill currentInstance = null;
	
	/// <summary>
	/// Used as the default bullet speed and as the damage divisor; at 1.0, bullet damage equals the
	/// upgrade's damage, for example 10 stays 10.
	/// </summary>
	private const float kRampFactor = 1.0f;
	
	[SerializeField]
	private GameObject m_bulletPrefab;

	private float m_life;
	
	[SerializeField]
	private float m_bulletSpeed = kRampFactor;

	public ShooterSkill() : base() {}

	public override void addToHierarchy(Transform parent) {
		// Ignores the given parent and rides on the paddle body, so bullets start wherever the
		// paddle is.
		transform.parent = Level.currentLevel.paddle.paddleBody.transform;
		transform.localScale = Vector3.one;
		transform.localPosition = Vector3.zero;
	}

	protected override void init() {
		currentInstance = this;
		m_life = skillUpgradeLevelMeta.duration;
	}

	protected override void update() {
		// Counts down with TimeManager.unityDeltaTime, unlike the bullets and the brick effects,
		// which use TimeManager.deltaTime.
		m_life -= TimeManager.unityDeltaTime;
		// The skill also ends early when the game ends or ball selection begins, matching the
		// conditions that make bullets burst.
		if (m_life <= 0.0f || Level.currentLevel.isEndOfGame || Level.currentLevel.isSelectingBalls) {
			Destroy(gameObject);
		} else if (!Level.currentLevel || Level.currentLevel.isEndOfGame || Level.currentLevel.isSelectingBalls) {
			return;
		}
	}
	
	protected override void destroy() {
		base.destroy();
		if (currentInstance == this) {
			currentInstance = null;
		}
	}
	
	private void instantiateBullet() {
		GameObject bulletObj = (GameObject)Instantiate(m_bulletPrefab);
		Helper.setGameObjectLayer(bulletObj, "Bullets");
		Helper.setGameObjectSortOrder(bulletObj, 3);
		// Bullets are parented to the level, not the paddle, so they do not follow the paddle
		// after being fired.
		bulletObj.transform.parent = Level.currentLevel.transform;
		bulletObj.transform.localScale = new Vector3(
			iPhoneXSupport.bulletsAdjustScaleFactor,
			iPhoneXSupport.bulletsAdjustScaleFactor,
			iPhoneXSupport.bulletsAdjustScaleFactor);
		bulletObj.transform.localPosition = transform.position;
		
		Bullet bullet = bulletObj.GetComponent<Bullet>();
		bullet.damage = skillUpgradeLevelMeta.damage / kRampFactor;
		bullet.speed = m_bulletSpeed;
		
		applyBulletShootEffect(bullet);
	}

	private void applyBulletShootEffect(Bullet bullet) {
		ParticleEffect shootingEffect = PrefabManager.sharedManager.particleEffects.fireGunEffect;
		if (shootingEffect) {
			ParticleEffect particleEffect = shootingEffect.onGameObject(bullet.gameObject);
			// Moves the muzzle effect 200 units lower on z and tilts it 90 degrees about x,
			// relative to where onGameObject placed it.
			particleEffect.transform.position = new Vector3(
				particleEffect.transform.position.x,
				particleEffect.transform.position.y,
				particleEffect.transform.position.z - 200.0f);
			particleEffect.transform.Rotate(new Vector3(90.0f, 0.0f, 0.0f));
		}
		
		SoundManager.sharedManager.playSound(
			PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.RocketShot));
	}

	public void shootOnTap() {
		// With four bullets alive, a tap does nothing.
		if (Bullet.kBulletInstancesNum < 4) {
			instantiateBullet();
		}
	}
}
