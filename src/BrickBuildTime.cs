/*
 * Counts down a brick's remaining build time, shows it as formatted text, and hides its GameObject
 * once the time reaches zero. Frame deltas are taken off one whole second at a time. Time spent
 * with the application paused is subtracted in one step when it resumes. For a core brick, each
 * frame's value is also pushed to the session, and when the time runs out the HUD's base level
 * text is refreshed.
 */
using UnityEngine;

public class BrickBuildTime : MonoBehaviour {

	[SerializeField] private UILabel m_timeLabel = null;
	
	
	
	private float m_buildTime = 0;
	private Brick m_brick = null;
	private bool m_isCoreBrick = false;
	/// <summary>
	/// -1 means nothing has been written yet, which forces the next writeBuildTime to update the
	/// label.
	/// </summary>
	private float m_prevBuildTime = -1;
    private bool m_isPaused = false;
    private float m_appPauseTime = -1;
    
    
	private float m_oneSecond = 0;
	//
	// MARK: - Initialize -
	//
	void Start () {
		gameObject.SetActive(m_buildTime > 0);
	}
	
	void Update() {
        if (!m_isPaused) {
            if (m_appPauseTime > 0) {
                // Pause length is measured in real time because frame deltas do not build up while
                // the app is paused; the per-second accumulator is cleared as well.
                m_buildTime -= Mathf.Abs(Time.realtimeSinceStartup - m_appPauseTime);
                m_appPauseTime = -1;
                m_oneSecond = 0;
            } else if((m_oneSecond += TimeManager.deltaTime) >= 1) {
                // Only whole seconds are taken off; the leftover fraction is dropped when the
                // accumulator resets.
                m_buildTime--;
                
                m_oneSecond = 0;
            }
            
            if (m_isCoreBrick) {
                Session.sharedSession.syncMyBaseBuildTimeExternal(m_buildTime);
                
                // Refresh to upgrade new houses level text after finish build time
                if (HudLevelEditor2.sharedHudLevelEditor && m_buildTime <= 0) {
                    HudLevelEditor2.sharedHudLevelEditor.baseLevelText = Session.sharedSession.myBaseUpgradeLevel.ToString();
                }
            }
            
            writeBuildTime();
            
            // Once the object is inactive Unity stops calling Update, so the countdown ends at
            // zero.
            gameObject.SetActive(m_buildTime > 0);		
        }
	}
    
    void OnApplicationPause(bool paused)
    {
        if (paused) {
            m_appPauseTime = Time.realtimeSinceStartup;
        }
        m_isPaused = paused;
    }
	
	public Brick brick {
		set {
			m_brick = value;
			// Core status is decided once here, and it controls whether Update syncs with the
			// session.
			m_isCoreBrick = value is CoreBrick;
		}
		get {
			return m_brick;
		}
	}
	
	public float buildTime {
		set {
			m_buildTime = Mathf.Max (0, value);
			// Reset so the new value is always written, since any value of 0 or more differs from
			// -1 by at least 1.
			m_prevBuildTime = -1;
			writeBuildTime();
			gameObject.SetActive (value > 0);		
		}
		get {
			return m_buildTime;
		}

	}
	
	public float prevBuildTime {
		set {
			
		}
		get {
			return m_prevBuildTime;
		}
	}
	
	public bool isValid() {
		return m_buildTime > 0;
	}
	
	public float progress() {
		// Fraction of the meta's total build time that has elapsed, never below 0. A total of 60
		// with 15 remaining gives 45/60 = 0.75.
		float diff = m_brick.brickUpgradeLevelMeta.buildTime - m_buildTime;
		if (diff < 0) {
			diff = 0;
		}
		return diff / (float)m_brick.brickUpgradeLevelMeta.buildTime;
	}
	
	private void writeBuildTime() {
        
		// The label is rewritten only when the value has moved at least one second from the last
		// written value.
		if (Mathf.Abs(m_prevBuildTime - m_buildTime) >= 1) {
			
			m_timeLabel.text = Helper.formatTime(m_buildTime, false /*autoFormat*/);
			m_prevBuildTime = m_buildTime;
		}
	}
}
