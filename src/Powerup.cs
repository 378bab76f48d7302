/*
 * Drives a falling powerup pickup and its timed effect. A pickup is given a type, a meta and a
 * catch observer, and startFall pushes it. When it hits a paddle body, it plays the collect sound,
 * calls the observer and destroys itself. powerup_consumable_t then counts the meta's time down
 * through update and calls its observer once on expiry; resize restarts the count.
 */
using UnityEngine;

public class Powerup : MonoBehaviour {
	public delegate void CATCH_OBSERVER(Powerup powerup);
	
	public enum Type
	{
		SlowMo,
		ExtraBall,
		TimeBoost,
		DoubleResources,
		StickyBall,
		LineOfBounce,
		MultiBall,
		JumboBall, // Increase ball size.
		PaddleMaxLength,
		TimeReduction,
		PaddleMinLength,
		Vines,
		
		/// <summary>
		/// Count of real types; Unknown lies far past it as a sentinel.
		/// </summary>
		Max,
		
		Unknown = int.MaxValue
	};
	
	private CATCH_OBSERVER m_catchObserver;
	
	private Type m_type = Type.Unknown;
	
	private PowerupMeta m_powerupMeta;
	
	public class powerup_consumable_t
	{
		public delegate void CONSUME_OBSERVER(powerup_consumable_t consumable);
		
		private CONSUME_OBSERVER observer;
		
		public Powerup.Type powerupType = Type.Unknown;
		
		private float timer;
		
		public powerup_consumable_t(Powerup powerup)
		{
			timer = powerup.powerupMeta.time;
			powerupType = powerup.type;
		}
		
		public bool update(float dt)
		{
			// Example: timer 0.5 and dt 0.3 leave 0.2 and return true. The next 0.3 reaches -0.1,
			// fires the observer and returns false. Clearing the observer keeps later calls from
			// firing it again.
			if((timer -= dt) <= 0.0f)
			{
				if(observer != null)
				{
					observer(this);
					observer = null;
				}
				
				return false;
			}
			
			return true;
		}
		
		public void resize(Powerup powerup)
		{
			// Restarts from the full meta time rather than adding to what remains.
			timer = powerup.powerupMeta.time;
		}
		
		public void observe(CONSUME_OBSERVER _observer)
		{
			observer = _observer;
		}
	};
	
	public Type type {
		get {return m_type;}
		set {m_type = value;}
	}
	
	public CATCH_OBSERVER catchObserver {
		get {return m_catchObserver;}
		set {m_catchObserver = value;}
	}
	
	public PowerupMeta powerupMeta {
		get {return m_powerupMeta;} set {m_powerupMeta = value;}
	}
	
	public bool startFall(float fallingSpeed) {
		Rigidbody2D rigidbody2D = this.GetComponent<Rigidbody2D>();
		
		if(rigidbody2D) {
			// Applies one force along y of the given size; the method returns false when the
			// object has no Rigidbody2D.
			rigidbody2D.AddForce(new Vector2(0.0f, fallingSpeed));
			return true;
		}
		
		return false;
	}
	
	/*
	 * Methods.
	 */
	private void Start() {}
	
	void OnCollisionEnter2D(Collision2D collision) {
		// Outside active play, any collision removes the pickup. In play, hits on anything but a
		// paddle body are ignored.
		if(null == Level.currentLevel || Level.currentLevel.isSelectingBalls || Level.currentLevel.isEndOfGame) {
			Destroy(this.gameObject);
		}
		else {
			GameObject target = collision.collider.gameObject;
			
			if(target && target.GetComponent<PaddleBody>()) {
				SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.PowerupCollected, false), -1.0f);
				
				if(null != m_catchObserver) {
					m_catchObserver(this);
				}
				
				Destroy(this.gameObject);
			}
		}
	}
	
	void OnCollisionExit2D(Collision2D collision) {}
	
	private void Update() {
		// The pickup has fallen far below and is removed. When the level is gone or over, making
		// the body kinematic stops physics from moving it.
		if(this.transform.localPosition.y < -2200.0f) {
			Destroy(this.gameObject);
		}
		else if(!Level.currentLevel || Level.currentLevel.isEndOfGame) {
			Rigidbody2D rigidbody2D = this.GetComponent<Rigidbody2D>();
			rigidbody2D.isKinematic = true;
		}
	}
}
