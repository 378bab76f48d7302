/*
 * In-game heads-up display kept as one shared instance in sharedHud. prepareSharedHud creates it
 * from the Hud2 UI element, and destroySharedHud or its own OnDestroy clears it. Game code pushes
 * values in through writeTime, writeSilver and writeStarsProgress. The star or trophy bar is not
 * set directly: Update moves the current progress toward the target and widens a mask to show it.
 * Crossing a threshold plays a sound once per star and can spawn a particle effect at the last hit
 * brick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Hud2 : MonoBehaviour
{
	public static Hud2	sharedHud = null;
	
	[SerializeField]
	private GameObject m_standardComponentsTop = null;
	[SerializeField]
	private GameObject m_standardComponentsBtm = null;
    [SerializeField]
    private Button m_pauseButton = null;
    [SerializeField]
    private Text m_timeLabel = null;
    [SerializeField]
    private Text m_silverLabel = null;
	[SerializeField]
	private Transform m_starsT;
	[SerializeField]
	private Transform m_TrophyT;
	[SerializeField]
	private RectTransform m_starsMask;
	[SerializeField]
	private RectTransform m_trophyMask;
	[SerializeField]
	private Transform m_IconPanelT;

	private float m_time = 0;
	private float m_starsProgressTarget = 0;
	private float m_starsProgressCurrent = 0;
	private float[] m_starsProgressLimiths = null;
    private Int32 m_starFillMask = 0; // 3 bits to indicate stars progress
	[SerializeField]
	private HudBallSelector2 m_ballSelector = null;
	[SerializeField]
	private HudSkillBar2 m_skillBar = null;

	private Vector3 lastHitBrickPos;
	public GameObject standardComponentsTop { get { return m_standardComponentsTop; } set { } }
	public GameObject standardComponentsBottom { get { return m_standardComponentsBtm; } set { } }
	public HudBallSelector2 ballSelector { get { return m_ballSelector; } set { } }
	public HudSkillBar2 skillBar { get { return m_skillBar; } set { } }
	public Transform powerIconT
	{
		get { return m_IconPanelT; } 
		set { m_IconPanelT = value; } 
	}



	/// <summary>
	/// The HUD is created only on first use, but every call resets the skill bar to the startup
	/// skill power and resets the progress bar. The zero factor takes the reset path of
	/// writeStarsProgress, which shows stars for single player or the trophy for multiplayer.
	/// </summary>
	public static void prepareSharedHud(bool isMultiplayer)
	{
		if (null == sharedHud)
		{
			Hud2 hud = Helper.loadNativeUIElement("Hud2").GetComponent<Hud2>();
			sharedHud = hud;
		}
		
		sharedHud.skillBar.writeSkillPower((long)Session.sharedSession.globalSettings.skillPowerAtLevelStartup);
		sharedHud.writeStarsProgress(isMultiplayer, 0, null);
	}
	
	public static void destroySharedHud()
	{
		if (null != sharedHud)
		{
			Destroy(sharedHud.gameObject);
			sharedHud = null;
		}
	}

	public static void activateSharedHud(bool flag)
	{
		if (null != sharedHud)
		{
			sharedHud.gameObject.SetActive(flag);
		}
	}


	void Start()
	{
		if (null != m_pauseButton)
		{
            m_pauseButton.onClick.AddListener(delegate()
			{
				PopupPauseGame2.openSharedPopup();
			});
		}

		// Both bars start empty, because a mask width of zero hides the fill.
		m_starsMask.sizeDelta = new Vector2(0f,m_starsMask.sizeDelta.y);
		m_trophyMask.sizeDelta = new Vector2(0f,m_trophyMask.sizeDelta.y);
        m_silverLabel.text = "0";
	}




    void Update()
    {
 
		// Progress only rises here, at 2 units per second of TimeManager time, and stops once it
		// reaches the target set by writeStarsProgress.
		if ((m_starsProgressCurrent < m_starsProgressTarget) && m_starsProgressLimiths != null)
        {
            m_starsProgressCurrent = Mathf.Min(m_starsProgressCurrent + 2 * TimeManager.deltaTime, m_starsProgressTarget);

            // limithIndex counts the thresholds reached, scanning from the highest, which assumes
            // the three limits are ascending. A value of 0 means below the first limit, and 3
            // means past all of them.
            Int32 limithIndex = 0;
            for (Int32 i = 2; i >= 0; --i)
            {
				if (m_starsProgressCurrent >= (float)m_starsProgressLimiths[i])
                {
                    limithIndex = i + 1;
                    break;
                }
            }

			// Maps progress onto a 400-pixel bar in three segments of 114, 138 and 148 pixels, one
			// per star. With limits {1, 2, 4} and progress 3, the index is 2 and the width is 252
			// + 148 × (3 − 2) / (4 − 2) = 326. Past the last limit, the default of 400 stays.
			float pixelVal = 400;
            switch (limithIndex)
            {
                case 0: // 1 star icon
                    pixelVal = 114 * (m_starsProgressCurrent / (float)m_starsProgressLimiths[limithIndex]);
                    break;

                case 1: // 2 star icon
                    pixelVal = 114 + 138 * (m_starsProgressCurrent - m_starsProgressLimiths[limithIndex - 1]) / (float)(m_starsProgressLimiths[limithIndex ] - m_starsProgressLimiths[limithIndex - 1]);
                    break;

                case 2: // 3 star icon
                    pixelVal = 252 + 148 * (m_starsProgressCurrent - m_starsProgressLimiths[limithIndex - 1]) / (float)(m_starsProgressLimiths[limithIndex] - m_starsProgressLimiths[limithIndex - 1]);
                    break;

                default:
                    break;
            }

			// Whichever of the stars or trophy groups is active receives the width, and isTrophy
			// picks the matching particle effect below.
			bool isTrophy = false;
			if (m_starsT.gameObject.activeSelf)
			{
				m_starsMask.sizeDelta = new Vector2(pixelVal,m_starsMask.sizeDelta.y);
			}
			else
			{
				m_trophyMask.sizeDelta = new Vector2(pixelVal,m_trophyMask.sizeDelta.y);
				isTrophy = true;
			}

            // Only the highest threshold reached is checked. Its bit in m_starFillMask makes the
            // sound and effect play once per star until the mask is reset. Threshold 2 plays
            // COMBO_ORANGE, and lower thresholds play the sound types that follow it.
            for (Int32 i = 2; i >= 0; --i)
            {
				if (m_starsProgressCurrent >= (float)m_starsProgressLimiths[i])
                {


                    if (0 == (m_starFillMask & (1 << i)))
                    {
                        m_starFillMask |= (1 << i);
						SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.COMBO_ORANGE + (2 - i),false));
						// Effect.

						if (lastHitBrickPos != Vector3.zero)
						{
							ParticleEffect effectGO = (isTrophy == true) ? PrefabManager.sharedManager.particleEffects.trophys : PrefabManager.sharedManager.particleEffects.stars;
							
							var effect = effectGO.onGameObject(gameObject, true, false);
							
							effect.transform.position = lastHitBrickPos + new Vector3(0,0,-100);
						}

                    }

                    break;
                }

            }
        }
      
    }




	void OnDestroy()
	{
		if(this == sharedHud)
		{
			sharedHud = null;
		}
	}

	/// <summary>
	/// Unity calls this both on pause and on resume, and the pause popup opens in either case.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		PopupPauseGame2.openSharedPopup();
	}

	public void writeTime(float time)
	{
		// The label is rewritten only when the time has moved at least one second from the last
		// shown value, in either direction. For example, with 10 shown, 10.7 is ignored and 11.0
		// is written.
		if(Mathf.Abs(time - m_time) >= 1.0) // Write only if passed more than 1 sec
		{
			m_time = time;
			m_timeLabel.text = Helper.formatTime(m_time, false);
		}
	}

	public void writeStarsProgress(bool isMultiplayer, float factor, float[] limiths, Vector3 lastHitBrickPos = default(Vector3))
	{
		// A zero factor or null limits resets the mask, the progress and both bars, and picks
		// stars or trophy by mode.
		if (factor <= 0 || null == limiths)
		{
			m_starsT.gameObject.SetActive(!isMultiplayer);
			m_TrophyT.gameObject.SetActive(isMultiplayer);

			m_starFillMask = 0;
			m_starsProgressCurrent = m_starsProgressTarget = 0;
			m_starsMask.sizeDelta = new Vector2(0f,m_starsMask.sizeDelta.y);
			m_trophyMask.sizeDelta = new Vector2(0f,m_trophyMask.sizeDelta.y);
		}
		else
		{
			// Only the target and limits change here, and Update animates toward them. A target
			// below the current value leaves the bar where it is.
			m_starsProgressTarget = factor;
			m_starsProgressLimiths = limiths;
		}
		// This is stored on every call, so a call without a position turns off the effect for
		// later thresholds.
		this.lastHitBrickPos = lastHitBrickPos;
       
	}

    public void writeSilver(float silver)
    {
		m_silverLabel.text = silver.ToString();
    }
}
