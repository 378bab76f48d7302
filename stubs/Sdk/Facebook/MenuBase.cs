// Stand-in for the Facebook SDK for Unity's example menus (Facebook.Unity.Example.MenuBase): no GUI, nothing is pressed.
using UnityEngine;

namespace Facebook.Unity.Example
{
	public abstract class MenuBase : MonoBehaviour
	{
		protected abstract void GetGui();

		protected bool Button(string label)
		{
			return false;
		}

		protected void LabelAndTextField(string label, ref string text)
		{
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
