/*
 * Shows a native Android alert through a Java class and delivers the tapped button back as an
 * Option. showAlertWithTitle creates a uniquely named GameObject that carries this component,
 * fills in its fields and keeps it across scene loads. Start then passes the object's name to the
 * native side as the alert id. onNativeAlertMessage turns the reply into an Option, and sendOption
 * runs the completion and destroys the object.
 */
using UnityEngine;

public class UIAlertView : MonoBehaviour 
{
	public enum Option : int {
		Ok = 0,
		Cancel = 1,
		Alt = 2,
	}
	
	public delegate void CompletionMethod(UIAlertView alertView, Option option);
	protected string m_title;
	protected string m_message;
	protected CompletionMethod m_completionBlock;
	protected string m_ok;
	protected string m_cancel;
	protected string m_alt;
	
	private static void _showAlertWithTitle (string alertId, string title, string message, string ok, string cancel, string alt) 
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.lanvedex.ctengine.AlertView"))
		{
			cls.CallStatic("showAlertWithId", new object[] { alertId, title, message, ok, cancel, alt });
		}
	}

	public static void showAlertWithTitle(string title, string message, string ok = "OK", string cancel = "Cancel", string alt = null, CompletionMethod completion = null) 
	{
		GameObject viewObj = new GameObject(string.Empty);
		// The instance id keeps names distinct between alerts shown at the same time, since the
		// name is the id handed to the native alert.
		viewObj.name = "UIAlertView_" + viewObj.GetInstanceID().ToString();
		UIAlertView view = viewObj.AddComponent<UIAlertView>();
		view.m_title = title;
		view.m_message = message;
		view.m_ok = ok;
		view.m_cancel = cancel;
		view.m_alt = alt;
		view.m_completionBlock = completion;
		
		DontDestroyOnLoad(viewObj);
	}
	
	public static void showErrorAlertWithMessage(string message, CompletionMethod completion = null)
	{
		showAlertWithTitle("Error", message, "Dismiss", null, null, completion);
	}
	
	public static void showErrorAlert(Error error, CompletionMethod completion = null)
	{
		showErrorAlertWithMessage(error.message, completion);
	}
	
	public static void showWIPAlert()
	{
		showAlertWithTitle("W.I.P.", "Work in progress...", "Dismiss", null, null, null);
	}

	private void Start()
	{
		// Runs after showAlertWithTitle has assigned the fields, because Unity calls Start only
		// after AddComponent has returned.
		_showAlertWithTitle(gameObject.name, m_title, m_message, m_ok, m_cancel, m_alt);
	}

	void sendOption(Option option)
	{
		if (null != m_completionBlock)
		{
			m_completionBlock(this, option);
		}

		Destroy(gameObject);
	}

	protected void onNativeAlertMessage(string message)
	{
		// The message must be the numeric option, so "1" becomes Cancel; a non-numeric string
		// makes int.Parse throw.
		Option option = (Option)(int.Parse(message));
		sendOption(option);
	}
}
