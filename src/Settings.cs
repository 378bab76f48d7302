/*
 * Holds three on/off options as a lazily loaded shared instance stored as JSON in PlayerPrefs.
 * Each setter writes to storage only when its value actually changes. A change to the
 * notifications option also posts a notification so other parts can react. All three options
 * default to on until stored values are loaded.
 */
using UnityEngine;

public class Settings : ISerializable
{
	public const string kSettingsDidChangeNotificationsOptionNotification = "kSettingsDidChangeNotificationsOptionNotification";
	public const string kSettingsDidSilentChangeNotificationsOptionNotification = "kSettingsDidSilentChangeNotificationsOptionNotification";

	private const string kSettingsCacheName = "com.aob.Settings";

	private static Settings s_currentSettings = null;

	private bool m_music = true;
	private bool m_sfx = true;
	private bool m_notifications = true;

	public Settings() {}

	public static Settings currentSettings {
		get {
			// The first access creates the instance and loads the stored values; later reads reuse
			// it.
			if (null == s_currentSettings) {
				s_currentSettings = new Settings();
				s_currentSettings.load();
			}
			return s_currentSettings;
		}

		set {
		}
	}
	
	public Dictionary serialize() {
		Dictionary dict = new Dictionary();
		dict.Add("music", m_music);
		dict.Add("sfx", m_sfx);
		dict.Add("notifications", m_notifications);
		return dict;
	}
	
	public void deserialize(Dictionary dict) {
		m_music = dict.boolValueForKey("music");
		m_sfx = dict.boolValueForKey("sfx");
		m_notifications = dict.boolValueForKey("notifications");
	}

	internal void load() {
		string jsonString = PlayerPrefs.GetString(kSettingsCacheName);
		// PlayerPrefs returns an empty string for a missing key, so a first run keeps the
		// defaults, all true.
		if (!string.IsNullOrEmpty(jsonString)) {
			deserialize((Dictionary)MiniJSON.Json.Deserialize(jsonString));
		}
	}
	
	private void save() {
		// Writes all three flags every time, not just the one that changed.
		string jsonString = MiniJSON.Json.Serialize(serialize());
		PlayerPrefs.SetString(kSettingsCacheName, jsonString);
	}

	public bool musicEnabled {
		get { return m_music; }
		set {
			// Assigning the current value again neither saves nor notifies.
			if (m_music != value) {
				m_music = value;
				save();
			}
		}
	}
	
	public bool sfxEnabled {
		get { return m_sfx; }
		set {
			if (m_sfx != value) {
				m_sfx = value;
				save();
			}
		}
	}
	
	public bool notificationsEnabled {
		get { return m_notifications; }
		set {
			if (m_notifications != value) {
				m_notifications = value;
				save();
				
				NotificationCenter.defaultCenter.postNotification(kSettingsDidChangeNotificationsOptionNotification, this);
			}
		}
	}
	
	/// <summary>
	/// Can only switch notifications off, never on. It posts a separate notification name, so
	/// listeners can tell this from a change made through the notificationsEnabled setter.
	/// </summary>
	public void silentResetNotificationsEnabledFlagIfMust(bool must) {
		if (must && m_notifications) {
			m_notifications = false;
			save();
			NotificationCenter.defaultCenter.postNotification(kSettingsDidSilentChangeNotificationsOptionNotification, this);
		}
	}
}
