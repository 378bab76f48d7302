/*
 * Turns touch input on a box collider into paddle movement, ball launches, tap shots and slow
 * motion. A touch sets a target x, and the position indicator jumps there at once. On each frame
 * animTrackPaddle then moves the paddle toward the target at a set speed and snaps it there on
 * arrival. Lifting the finger launches any resting balls. When no ball was resting, slow motion
 * starts at once. Otherwise it starts 0.125 real seconds later, unless a new touch, a pause popup
 * or existing slow motion cancels the wait. The paddle property must be set before input arrives.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class PaddleController : HybridInput
{
	private Paddle m_paddle;
	private Vector3 m_paddlePos = new Vector3(0.0f, 0.0f, -70.0f);
	
	private float m_trackDirX = 0.0f;
	private float m_trackTargetX = 0.0f;
	/// <summary>
	/// 0 means idle and 1 means tracking toward m_trackTargetX; in mode 2, computeMovement sets x
	/// directly instead.
	/// </summary>
	private int m_trackMode = 0;

	private bool m_inputLocked = false;
	private bool m_isControlling;
	private bool m_inputOverlapsWithHudPauseButton;
	
	private bool m_tapStarted = false;
	private Vector2 m_tapStartPos = Vector3.zero;
	
	private bool m_needsSlowMoTutorial = true;
	
	/// <summary>
	/// Real time of the last launch, or -1 when no slow-motion start is pending.
	/// </summary>
	private float m_timeSinceLastLaunchedBall = -1.0f;

	/*
	 * Constructors.
	 */
	public PaddleController() {}
	
	/*
	 * Methods.
	 */
	
	protected override void init() {
		base.init();
		
		// Positioning.
		transform.localPosition = new Vector3(0.0f, -IxraNiaConstants.kPaddleControllerBoxColliderSize.y, -200.0f);
		transform.localScale = Vector3.one;
		Helper.setGameObjectLayer(gameObject, "Default", true);
		
		// Setup collider size.
		gameObject.GetComponent<BoxCollider2D>().size = IxraNiaConstants.kPaddleControllerBoxColliderSize;
		
		isFocusable = true;
		// Touch moves keep arriving after focus is lost.
		isReceivingTouchMoveOnLosedFocus = true;
	}
	
	protected bool animTrackPaddle() {
		Vector3 paddlePos = m_paddlePos;
		// Example: direction 1, a speed setting of 10 and dt 0.02 move x by 0.2 on this frame.
		paddlePos.x += m_trackDirX * Session.sharedSession.globalSettings.paddleTrackMovementOffset * TimeManager.deltaTime;

		// Overshooting the target in the direction of travel snaps x to the target. With direction
		// 0, the start state, x never changes.
		if(m_trackDirX < 0.0f && paddlePos.x < m_trackTargetX || m_trackDirX > 0.0f && paddlePos.x > m_trackTargetX) {
			paddlePos.x = m_trackTargetX;
			this.paddlePos = paddlePos;
			
			return true;
		}
		else {
			this.paddlePos = paddlePos;
			
			return false;
		}
	}
	
	protected override void update() {
		if(null == m_paddle) {
			return;
		}
		
		animTrackPaddle();
		
		// Slow-mo.
		if(null != Level.currentLevel && m_timeSinceLastLaunchedBall > 0.0f) {
			if(Level.currentLevel.ballsInCriticalSlowMo || PopupPauseGame2.sharedPopup) {
				m_timeSinceLastLaunchedBall = -1.0f;
			}
			else {
				// Real time is used so the 0.125 second wait does not depend on any time scale.
				if(Time.realtimeSinceStartup - m_timeSinceLastLaunchedBall >= 0.125f) {
					m_timeSinceLastLaunchedBall = -1.0f;
					
					Level.currentLevel.ballsInCriticalSlowMo = true;
				}
			}
		}
	}
	
	public Paddle paddle {
		get {return m_paddle;}
		set {
			m_paddle = value;
			// Moves all three parts to the stored position so a newly assigned paddle matches the
			// controller's state.
			m_paddle.updatePosition(m_paddlePos, Paddle.kPaddlePosMaskRoot | Paddle.kPaddlePosMaskBody | Paddle.kPaddlePosMaskIndicator);
		}
	}
	
	public Vector3 paddlePos {
		get {return m_paddlePos;}
		set {
			m_paddlePos = value;
			
			if(null != m_paddle) {
				// Only the body follows; the root and the indicator are left alone.
				m_paddle.updatePosition(m_paddlePos, Paddle.kPaddlePosMaskBody);
			}
		}
	}
	
	public bool inputLocked {
		get {return m_inputLocked;}
		set {
			m_inputLocked = value;
			
			// Unlocking also ends any control that was in progress.
			if(!value) {
				m_isControlling = false;
			}
		}
	}
	
	public bool isControlling {
		// Remember readonly.
		get {return m_isControlling;} set {}
	}
	
	public void centerPaddle() {
		m_trackMode = 0;
		// Resetting to idle first means the zero target is tracked rather than set directly, so
		// the paddle glides back to x 0.
		computeMovement(Vector3.zero);
	}
	
	private void computeInputOverlapsWithHudPauseButton(Vector2 pos) {
		// The circle is tested only while idle. A touch that starts in the bottom strip returns
		// before computeMovement, so the mode stays 0, and later moves and the release keep
		// testing the circle of radius 0.8 around (5.01, -9.44).
		if(0 == m_trackMode) {
	        float dist_x = pos.x - 5.01f;
	        float dist_y = pos.y + 9.44f;
	        float rad = 0.8f;
	 
	        m_inputOverlapsWithHudPauseButton = dist_x * dist_x + dist_y * dist_y <= rad * rad;
		}
		else {
			m_inputOverlapsWithHudPauseButton = false;
		}
	}
	
	private void computeMovement(Vector2 pos) {
		Vector3 paddlePos = m_paddlePos;
		
		if(2 == m_trackMode) {
			paddlePos.x = pos.x;
			this.paddlePos = paddlePos;
		}
		else {
			m_trackTargetX = paddlePos.x = pos.x;
			// Example: a paddle at x 1 and a touch at x -2 give target -2 and direction -1. Equal
			// x gives direction 1, and the paddle snaps to the target on the next frame.
			m_trackDirX = (pos.x - m_paddlePos.x) < 0.0f ? -1.0f : 1.0f;
			m_trackMode = 1;
		}
		
		// The indicator takes the target x at once, ahead of the body.
		m_paddle.updatePosition(paddlePos, Paddle.kPaddlePosMaskIndicator);
	}
	
	private void computeTap(Vector2 pos, bool ended = false) {
		// The first call of a touch stores its start point; later calls without ended do nothing.
		if(!m_tapStarted) {
			m_tapStarted = true;
			m_tapStartPos = pos;
		}
		else if(ended && m_tapStarted) {
			m_tapStarted = false;
			
			float sqrMag = (pos - m_tapStartPos).sqrMagnitude;
			
			// A squared distance of 0.0036 is a travel of 0.06 units. A tap only shoots while a
			// shooter skill instance exists.
			if(sqrMag <= 0.0036f && ShooterSkill.currentInstance) {
				ShooterSkill.currentInstance.shootOnTap();
			}
		}
	}
	
	public override void onTouchBegan(Vector2 pos) {
		if(!m_inputLocked) {
			computeInputOverlapsWithHudPauseButton(pos);
			
			// Touches below y -8.5 neither move the paddle nor start a tap, and they leave slow
			// motion untouched because the method returns here.
			if(pos.y < -8.5f) {
				return;
			}
			
			computeMovement(pos);
			computeTap(pos);
			
			m_isControlling = true;
		}
		else {
			m_inputOverlapsWithHudPauseButton = false;
		}
		
		m_timeSinceLastLaunchedBall = -1.0f;
		// Any accepted touch cancels a pending slow-motion start and ends slow motion.
		Level.currentLevel.ballsInCriticalSlowMo = false;
	}
	
	public override void onTouchStay(Vector2 pos) {
		// A finger held still also keeps the pending slow motion from starting.
		m_timeSinceLastLaunchedBall = -1.0f;
	}
	
	public override void onTouchMoved(Vector2 pos) {
		computeInputOverlapsWithHudPauseButton(pos);
		
		if(!m_inputLocked && !m_inputOverlapsWithHudPauseButton) {
			computeMovement(pos);
			computeTap(pos);
			m_isControlling = true;
		}
		
		m_timeSinceLastLaunchedBall = -1.0f;
		Level.currentLevel.ballsInCriticalSlowMo = false;
	}
	
	public override void onTouchMovedNoFocus(Vector2 pos) {
		// Nothing to do.
	}
	
	public override void onTouchEnded(Vector2 pos) {
		computeInputOverlapsWithHudPauseButton(pos);

		if(!m_inputLocked && !m_inputOverlapsWithHudPauseButton) {
			m_trackMode = 0;
			
			if(null != m_paddle) {
				// A false result means no ball was resting on the paddle. Slow motion then starts
				// at once, and the release can count as a tap.
				if(!m_paddle.launchAttachedBalls()) {
					m_timeSinceLastLaunchedBall = -1.0f;
					Level.currentLevel.ballsInCriticalSlowMo = true;
					
					computeTap(pos, true);
					
					showSlowMoTutorialIfMust();
				}
				else {
					// A launch arms the delayed slow motion that update applies after 0.125 real
					// seconds.
					m_timeSinceLastLaunchedBall = Time.realtimeSinceStartup;
					Level.currentLevel.ballsInCriticalSlowMo = false;
				}
			}
		}

		m_isControlling = false;
		// Cleared in every case so that no tap start outlives the touch.
		m_tapStarted = false;
	}
	
	public override void onTouchCancelled() {
		if(!m_inputLocked) {
			m_trackMode = 0;
		}
		
		m_isControlling = false;
	}
	
	public override void onGainFocus() {
		base.onGainFocus();

		// Resume from time scale free to time scale based game.
		m_timeSinceLastLaunchedBall = -1.0f;
		Level.currentLevel.ballsInCriticalSlowMo = false;
	}
	
	public override void onLooseFocus() {
		base.onLooseFocus();
		
		// A finger leaving over the pause button keeps the current tracking mode.
		if(!m_inputLocked && !m_inputOverlapsWithHudPauseButton) {
			m_trackMode = 0;
		}
	}
	
	private void showSlowMoTutorialIfMust() {
		// Shown at most once per controller, and only while a launched ball is alive, the game is
		// running and no other tutorial is running.
		if(m_needsSlowMoTutorial && Level.currentLevel.hasAliveLaunchedBalls && !Level.currentLevel.isEndOfGame && !TutorialManager.sharedManager.isHavingRunningTutorialExt) {
			TutorialRunner tr = TutorialManager.sharedManager.showTutorial(Tutorial.Type.SlowMoBall, delegate(TutorialRunner sender) {
				sender.end(true, delegate(TutorialRunner sender_) {
				});
			}, null, default(Vector3)
			);
			
			if(null != tr) {
				Ball[] balls = Level.currentLevel.aliveBalls;
			
				// The tutorial follows the first launched ball among the alive balls.
				foreach(Ball ball in balls) {
					if(ball.isLaunched) {
						tr.trackObject = ball.gameObject;
						break;
					}
				}
			}

			m_needsSlowMoTutorial = false;
		}
	}
}
