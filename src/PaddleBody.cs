/*
 * Shows the paddle body at one of three sizes, taking the sprite from a table indexed by the
 * owning paddle's upgrade level. After a sprite change it rebuilds the polygon collider so
 * collisions follow the new outline. A shooter target child is shown on each frame while a shooter
 * skill instance exists. The paddle must assign itself through the paddle property before bodySize
 * is first set.
 */
using UnityEngine;

public class PaddleBody : MonoBehaviour {
	public enum BodySize {
		Default = 0,
		ExtraSmall,
		ExtraLarge,
		/// <summary>
		/// The stored size starts here, so the first assignment of Default counts as a change and
		/// loads a sprite.
		/// </summary>
		Unknown = int.MaxValue
	}
	
	[System.Serializable]
	private class BodySprites {
		[SerializeField]
		public Sprite defaultSprite;
		
		[SerializeField]
		public Sprite extraSmall;
		
		[SerializeField]
		public Sprite extraLarge;
		
		[SerializeField]
		public string shape = string.Empty;
	}
	
	[SerializeField]
	private GameObject m_shooterTarget;
	
	private Paddle m_paddle;
	
	[SerializeField]
	private BodySprites[] m_bodySizeSprites = new BodySprites[0];
	
	private BodySize m_bodySize = BodySize.Unknown;
	
	/*
	 * Constructors.
	 */
	public PaddleBody() {}
	
	/*
	 * Methods.
	 */
	protected virtual void init() {
		m_shooterTarget.SetActive(false);
		transform.localScale = new Vector3(iPhoneXSupport.paddleAdjustScaleFactor, iPhoneXSupport.paddleAdjustScaleFactor, iPhoneXSupport.paddleAdjustScaleFactor);
		// Dividing the child's scale cancels the parent's new scale for the shooter target.
		m_shooterTarget.transform.localScale /= iPhoneXSupport.paddleAdjustScaleFactor;
		bodySize = BodySize.Default;
	}
	
	protected virtual void update() {
		shootTargetEnabled = (bool) ShooterSkill.currentInstance ? true : false;
	}
	
	private void Start() {
		init();
	}
	
	private void Update() {
		update();
	}
	
	private void computeCollider() {
		PolygonCollider2D polygonCollider2D = gameObject.GetComponent<PolygonCollider2D>();
		
		if(null != polygonCollider2D) {
			// Destroy takes effect later in the frame, so the new collider is added beside the old
			// one; a freshly added PolygonCollider2D traces its shape from the current sprite.
			Destroy(polygonCollider2D);
		}
		
		gameObject.AddComponent<PolygonCollider2D>();
	}
	
	private void computeBodySprite() {
		// Upgrade levels past the table's end reuse its last row; example: three rows and level
		// index 5 give row 2.
		int index = Mathf.Min(m_bodySizeSprites.Length - 1, m_paddle.paddleUpgradeLevelMeta.index);
		BodySprites bodySprites = m_bodySizeSprites[index];
		
		Sprite bodySprite = null;
		
		if(BodySize.Default == m_bodySize) {
			bodySprite = bodySprites.defaultSprite;
		}
		else if(BodySize.ExtraSmall == m_bodySize) {
			bodySprite = bodySprites.extraSmall;
		}
		else {
			bodySprite = bodySprites.extraLarge;
		}
		
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		
		if(spriteRenderer != bodySprite) {
			spriteRenderer.sprite = bodySprite;
			
			computeCollider();
		}
	}
	
	public Paddle paddle {
		get {return m_paddle;} set {m_paddle = value;}
	}
	
	public BodySize bodySize {
		get {return m_bodySize;}
		set {
			// Setting the same size again skips the sprite and collider rebuild.
			if(m_bodySize == value) {
				return;
			}
			
			m_bodySize = value;
			computeBodySprite();
		}
	}
	
	public bool shootTargetEnabled {
		get {return m_shooterTarget.activeSelf;} set {m_shooterTarget.SetActive(value);}
	}
}
