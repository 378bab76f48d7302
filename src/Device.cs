using UnityEngine;

/// <summary>
/// The device the game runs on.
/// </summary>
public class Device
{
	private const string kIdentifierKey = "com.aob.Device.identifier";

	private static Device ms_currentDevice;

	private string m_customUniqueIdentifierExtension = string.Empty;

	public static Device currentDevice
	{
		get
		{
			if (null == ms_currentDevice)
			{
				ms_currentDevice = new Device();
			}
			return ms_currentDevice;
		}
	}

	/// <summary>
	/// The device's id, made once and kept in the prefs, followed by the custom extension (Session
	/// sets the install timestamp there, so a fresh install signs up as a new device).
	/// </summary>
	public string uniqueIdentifierEXT
	{
		get
		{
			if (!PlayerPrefs.HasKey(kIdentifierKey))
			{
				PlayerPrefs.SetString(kIdentifierKey, System.Guid.NewGuid().ToString("N"));
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetString(kIdentifierKey) + m_customUniqueIdentifierExtension;
		}
	}

	public string customUniqueIdentifierExtension
	{
		set { m_customUniqueIdentifierExtension = value; }
	}

	/// <summary>
	/// No notched screen here.
	/// </summary>
	public bool iphoneX
	{
		get { return false; }
	}
}
