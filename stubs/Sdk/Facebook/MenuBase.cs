// Stand-in for the Facebook SDK for Unity's example menus (Facebook.Unity.Example.MenuBase): the menu is laid out
// each frame with the engine stand-in's GUILayout (nothing drawn; the host types text and presses buttons).
using UnityEngine;

namespace Facebook.Unity.Example
{
	public abstract class MenuBase : MonoBehaviour
	{
		protected abstract void GetGui();

		private void OnGUI()
		{
			GetGui();
		}

		protected bool Button(string label)
		{
			return GUILayout.Button(label);
		}

		protected void LabelAndTextField(string label, ref string text)
		{
			text = GUILayout.TextField(text);
		}

		protected void HandleResult(IResult result)
		{
			if (result.Error != null)
			{
				Debug.Log("Error Response: " + result.Error);
			}
			else if (result.Cancelled)
			{
				Debug.Log("Cancelled Response: " + result.RawResult);
			}
			else
			{
				Debug.Log("Success Response: " + result.RawResult);
			}
		}
	}
}
