/*
 * Wraps a TextMeshPro component and keeps the full assigned string in m_text, while the mesh may
 * show a shortened copy. Setting text updates the mesh. When m_maxTextWidth is positive, it then
 * drops trailing characters until the rendered width fits and appends an ellipsis.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
[RequireComponent (typeof(TextMeshPro))]
public class UILabel : MonoBehaviour 
{
	[SerializeField]
	int m_maxTextWidth;

	string m_text;

	void formatTextForDisplay()
	{
		if (m_maxTextWidth > 0 && textMesh.text.Length > 0)
		{
			// decrease to m_maxTextWidth
			bool formatted = false;
			// ForceMeshUpdate after each cut refreshes the bounds that textSize reads, so each
			// loop test sees the new width.
			while (textSize.x > m_maxTextWidth)
			{
				textMesh.text = textMesh.text.Substring(0, textMesh.text.Length - 1);
				textMesh.ForceMeshUpdate();

				formatted = true;
			}

			// add trailing ... if done with decreasing
			if (formatted)
			{
				textMesh.text += "...";
				textMesh.ForceMeshUpdate();
			}
		}
	}

	public string text
	{
		get
		{
			return m_text;
		}

		set
		{
			m_text = value;
			textMesh.text = value;
			textMesh.ForceMeshUpdate();

			formatTextForDisplay();
		}
	}

	public Vector2 textSize
	{
		get
		{
			return textMesh.bounds.size;
		}

		set
		{
		}
	}

	public TextMeshPro textMesh
	{
		get
		{
			return gameObject.GetComponent<TextMeshPro>();
		}
	}

	void Awake()
	{
		textMesh.isOrthographic = true;
	}

	void Start () 
	{
		// Text set before Start is kept; otherwise the mesh's existing text becomes the stored
		// value.
		if (null == m_text)
		{	// not synced yet
			m_text = textMesh.text;
		}
	}
}
