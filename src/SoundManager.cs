/*
 * Keeps one persistent SoundManager that owns a fixed pool of AudioSource components and plays
 * each clip on whichever source is idle. Awake enforces the single instance and keeps it across
 * scene loads. Start builds the pool on a hidden child object, and playSound scans the pool in
 * order for a source that is not playing. Volume is set on each play from
 * Settings.currentSettings.sfxEnabled, so muting applies only to sounds started afterwards.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
#region AUDIO_SOURCE_EXT
	class AudioSourceExt
	{
		public AudioSource audioSource;

		/// <summary>
		/// A source counts as free whenever it is not playing; the setter ignores its value.
		/// </summary>
		public bool isAvailable
		{
			get
			{
				return !audioSource.isPlaying;
			}

			set
			{
			}
		}

		public void update()
		{
		}
	}
#endregion

	public static SoundManager sharedManager = null;

	AudioSourceExt[] m_audioSources;

	[SerializeField]
	int m_maxNumberOfAudioSources = 10;

	void Awake()
	{
		if (null != sharedManager && this != sharedManager)
		{
			Debug.LogError("Multiple SoundManager instance detected on "+gameObject.name+", gameObject will be destroyed");
			Destroy(gameObject);
		}
		else if (null == sharedManager)
		{
			sharedManager = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	// Use this for initialization
	private void Start () 
	{
		if (null == m_audioSources)
		{
			GameObject subObj = new GameObject("AudioSourceExt");
			subObj.transform.parent = transform;
			subObj.transform.localScale = Vector3.zero;
			subObj.transform.localPosition = Vector3.zero;

			// Pool size is fixed here from the serialized count; Update and playSound loop over
			// that same count, so they expect Start to have run.
			m_audioSources = new AudioSourceExt[m_maxNumberOfAudioSources];
			for(int i=0;i<m_maxNumberOfAudioSources;i++)
			{
				AudioSourceExt asExt = new AudioSourceExt();
				asExt.audioSource = subObj.AddComponent<AudioSource>();
				m_audioSources[i] = asExt;
			}
		}
	}
	
	// Update is called once per frame
	private void Update () 
	{
		for(int i=0;i<m_maxNumberOfAudioSources;i++)
		{
			m_audioSources[i].update();
		}
	}

	public bool playSound(AudioClip clip, float delay = -1)
	{
		if (clip)
		{
			for(int i=0;i<m_maxNumberOfAudioSources;i++)
			{
				AudioSourceExt asExt = m_audioSources[i];
				
				if (asExt.isAvailable)
				{
					asExt.audioSource.volume = (Settings.currentSettings.sfxEnabled ? 1 : 0);
					
					if (delay > 0)
					{
						asExt.audioSource.clip = clip;
						asExt.audioSource.PlayDelayed(delay);
					}
					else
					{
						asExt.audioSource.PlayOneShot(clip);
					}
					
					return true;
				}
			}
		}

		// Returned for a null clip or when every pooled source is busy; the sound is then dropped,
		// not queued.
		return false;
	}
}
