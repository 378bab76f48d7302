/*
 * Positions a paddle made of a root, a body and a position indicator, and keeps a list of balls
 * resting on it. A controller calls updatePosition with a bit mask that chooses which parts move.
 * When the body moves, each unlaunched ball is shifted by the same x delta so it rides along, and
 * the clamped delta is stored as friction. Balls enter the list through attachNewBall and leave
 * through removeBall or detachBall. launchAttachedBalls releases them by marking them launched.
 */
using UnityEngine;
using System.Collections.Generic;

public class Paddle : MonoBehaviour {
	/// <summary>
	/// Bits for the mask of updatePosition; combine them with | to move several parts in one call.
	/// </summary>
	public const int kPaddlePosMaskRoot = 0x1;
	public const int kPaddlePosMaskBody = 0x2;
	public const int kPaddlePosMaskIndicator = 0x4;
	
	[SerializeField]
	private PaddleBody m_paddleBody;
	
	[SerializeField]
	private GameObject m_positionIndicator;
	
	private PaddleMeta m_paddleMeta;
	private PaddleUpgradeLevelMeta m_paddleUpgradeLevelMeta;
	
	[SerializeField]
	private float m_yOrigin = -5.7f;
	
	private bool m_sticksBalls;
	/// <summary>
	/// Signed x change of the body in its last move, clamped to [-1, 1].
	/// </summary>
	private float m_friction;
	
	private List<Ball> m_balls = new List<Ball>();
	
	/*
	 * Constructors.
	 */
	public Paddle() {}
	
	/*
	 * Methods.
	 */
	protected virtual void init() {
		// The body gets its back reference before the size setter runs, because the body's sprite
		// choice reads this paddle's upgrade level meta.
		m_paddleBody.paddle = this;
		m_paddleBody.bodySize = PaddleBody.BodySize.Default;
	}
	
	protected virtual void update() {
		// While sticky, every ball still resting on the paddle has its direction setter enabled
		// again on each frame.
		if(m_sticksBalls) {
			for(int i = 0; i < m_balls.Count; ++i) {
				Ball ball = m_balls[i];

				if(!ball.isLaunched) {
					ball.enableBallDirSetter();
				}
			}
		}
	}
	
	private void Start() {
		init();
	}
	
	private void Update() {
		update();
	}
	
	public void updatePosition(Vector3 pos, int mask) {
		if(0x1 == (0x1 & mask)) {
			// The root keeps x at 0, so horizontal motion is applied only to the body and the
			// indicator.
			transform.localPosition = new Vector3(0.0f, pos.y + m_yOrigin, pos.z);
		}
		
		if(0x2 == (0x2 & mask)) {
			foreach(Ball ball in m_balls) {
				if(!ball.isLaunched) {
					Vector3 ballPos = ball.transform.localPosition;
					// The shift is the body's x delta, read before the body moves below; moving
					// the body first would make this delta zero.
					ballPos.x += pos.x - m_paddleBody.transform.localPosition.x;
					ball.transform.localPosition = ballPos;
				}
			}
			
			// Example: a body at x 0.4 moving to 2.0 gives 1.6, which is clamped to 1.0; a move
			// from 0.4 to 0.1 gives -0.3, which is kept.
			float friction = pos.x - m_paddleBody.transform.localPosition.x;
			
			if(friction < -1.0f) {
				friction = -1.0f;
			}
			else if(friction > 1.0f) {
				friction = 1.0f;
			}
			
			m_friction = friction;
			
			m_paddleBody.transform.localPosition = new Vector3(pos.x, m_paddleBody.transform.localPosition.y, m_paddleBody.transform.localPosition.z);
		}
		
		if(0x4 == (0x4 & mask)) {
			m_positionIndicator.transform.localPosition = new Vector3(pos.x, m_positionIndicator.transform.localPosition.y, m_positionIndicator.transform.localPosition.z);
		}
	}
	
	public PaddleMeta paddleMeta {
		get {return m_paddleMeta;} set {m_paddleMeta = value;}
	}
	
	public PaddleUpgradeLevelMeta paddleUpgradeLevelMeta {
		get {return m_paddleUpgradeLevelMeta;} set {m_paddleUpgradeLevelMeta = value;}
	}
	
	public bool isAlligned {
		// Remember readonly.
		get {return (m_paddleBody.transform.localPosition.x == m_positionIndicator.transform.localPosition.x);} set {}
	}
	
	public bool sticksBalls {
		get {return m_sticksBalls;} set {m_sticksBalls = value;}
	}
	
	public PaddleBody paddleBody {
		get {return m_paddleBody;}
	}
	
	public float friction {
		get {return m_friction;}
	}
	
	public void removeBall(Ball ball) {
		foreach(Ball theBall in m_balls) {
			if(theBall == ball) {
				// Exits right after removing, because the list must not change while the foreach
				// goes on.
				m_balls.Remove(ball);
				break;
			}
		}
	}
	
	public void attachNewBall(Ball ball, bool allignWithPadleBody) {
		m_balls.Add(ball);
		
		ball.isLaunched = false;
		
		if(allignWithPadleBody) {
			// Places the ball on top of the body at z -100, using the body's world position raised
			// by the ball radius.
			ball.transform.localPosition = new Vector3(m_paddleBody.transform.position.x, m_paddleBody.transform.position.y + ball.radius, -100.0f);
		}
	}
	
	public bool stickBall(Ball ball, Collision2D collision) {
		// Only a ball in flight is caught. It is placed at the first contact point, raised by its
		// radius, and the return value tells whether it was caught.
		if(m_sticksBalls && ball.isLaunched) {
			ball.isLaunched = false;
			ball.transform.localPosition = new Vector3(collision.contacts[0].point.x, collision.contacts[0].point.y + ball.radius, -100.0f);
			return true;
		}
		
		return false;
	}
	
	public void detachBall(Ball ball) {
		m_balls.Remove(ball);
	}
	
	public bool launchAttachedBalls() {
		bool ballsLaunched = false;
				
		foreach(Ball ball in m_balls) {
			if(!ball.isLaunched) {
				// Collision with the paddle is turned off for each ball as it leaves; the result
				// tells whether any ball was resting here.
				ball.enableCollisionWithPaddle(false);
				ball.isLaunched = true;
				
				ballsLaunched = true;
			}
		}
		
		return ballsLaunched;
	}
}
