/*
 * Plays background music as a shared instance that crossfades between clips. The play methods only
 * record the wanted clip. Update sees that it differs from the playing one, fades out at 2 per
 * second, swaps and starts the clip, then fades back in. The final volume is the fade factor times
 * dbFactor.
 */
using UnityEngine;

public class Music : MonoBehaviour
{
	public static Music sharedInstance = null;

	[SerializeField]
	private AudioSource m_audioSource;

	[SerializeField]
	private AudioClip[] m_mainThemeClips = new AudioClip[3];

	[SerializeField]
	private AudioClip[] m_ingameThemeClips = new AudioClip[3];
	
	/// <summary>
	/// Starts at 0, so the first requested clip passes the fade-out at once and starts within one
	/// frame.
	/// </summary>
	private float m_volumeFactor;
	private AudioClip m_audioClipToPlay;
	private AudioClip m_playingAudioClip;

	private int m_state;
	
	private bool m_playingIngameSound;

	public Music() : base() {}
	
	private void Awake() {
		sharedInstance = this;
		// This value lasts only until the next Update, which multiplies it by the fade factor.
		m_audioSource.volume = dbFactor;
	}

	private void Update() {
		switch (m_state) {
		case 0: {
			// This compares against the clip last started, so asking again for the playing clip
			// does nothing. A request made during the fade-in waits until the fade finishes.
			if (m_audioClipToPlay != m_playingAudioClip) {
				m_state = 1;
			}
		} break;
		case 1: {
			if ((m_volumeFactor -= 2.0f * TimeManager.deltaTime) <= 0.0f) {
				m_volumeFactor = 0.0f;

				// The clip taken here is the latest request, so several requests during one
				// fade-out end in the last one.
				m_playingAudioClip = m_audioClipToPlay;
				m_audioSource.clip = m_audioClipToPlay;
				m_audioSource.Play();
				
				m_state = 2;
			}
		} break;
		case 2: {
			if ((m_volumeFactor += 2.0f * TimeManager.deltaTime) >= 1.0f) {
				m_volumeFactor = 1.0f;
				
				m_state = 0;
			}
		} break;
		}
		
		m_audioSource.volume = m_volumeFactor * dbFactor;
	}
	
	private float dbFactor {
		get {
			if (!Settings.currentSettings.musicEnabled) {
				return 0.0f;
			}
			// The in-game flag changes when a clip is requested, so the level shifts to 0.25 or
			// 0.15 even while the old clip is still fading.
			return m_playingIngameSound ? 0.25f : 0.15f;
		}
		set {
			// should be readonly.
		}
	}

	public int mainThemeSongsNum {
		get { return m_mainThemeClips.Length; }
	}
	
	public int ingameThemeSongsNum {
		get { return m_ingameThemeClips.Length; }
	}

	public void playMainThemeSound(int index = 0) {
		// Clamps the index into the clip array; with three clips, 5 becomes 2 and -1 becomes 0.
		int correctIndex = Mathf.Max(0, Mathf.Min(index, mainThemeSongsNum - 1));
		m_playingIngameSound = false;
		m_audioClipToPlay = m_mainThemeClips[correctIndex];
	}
	
	public void playIngameThemeSound(int index) {
		int correctIndex = Mathf.Max(0, Mathf.Min(index, ingameThemeSongsNum - 1));
		m_playingIngameSound = true;
		m_audioClipToPlay = m_ingameThemeClips[correctIndex];
	}
}
