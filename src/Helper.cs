using UnityEngine;
using System.Globalization;
using System.Text;

/// <summary>
/// Loading prefabs, layers and sort orders, number and time labels, and small value helpers.
/// </summary>
public static class Helper
{
	/// <summary>
	/// Instantiates the UI prefab. Without a parent it goes under the UI root that NewGuiManager
	/// marks (when the scene has one), so the fade and the tutorials block its input with the rest
	/// of the UI.
	/// </summary>
	public static GameObject loadNativeUIElement(string prefabName, GameObject parent = null)
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>(prefabName));
		if (null == parent && NewGuiManager.instance)
		{
			parent = NewGuiManager.instance.gameObject;
		}
		if (null != parent)
		{
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	public static GameObject loadGameObject(string resourcePath, GameObject parent, Vector3 localPosition, Vector3 localScale)
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>(resourcePath));
		if (null != parent)
		{
			go.transform.SetParent(parent.transform, false);
		}
		go.transform.localPosition = localPosition;
		go.transform.localScale = localScale;
		return go;
	}

	/// <summary>
	/// A world-space prefab under parent, at depth z; x and y stay the prefab's.
	/// </summary>
	public static GameObject loadGameElement(string name, GameObject parent, float z)
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>(name));
		if (null != parent)
		{
			go.transform.SetParent(parent.transform, false);
		}
		Vector3 position = go.transform.localPosition;
		go.transform.localPosition = new Vector3(position.x, position.y, z);
		return go;
	}

	/// <summary>
	/// Recursive unless told otherwise: a holder and the icon just parented under it move
	/// together.
	/// </summary>
	public static void setGameObjectLayer(GameObject go, string layerName, bool recursive = true)
	{
		setGameObjectLayer(go, LayerMask.NameToLayer(layerName), recursive);
	}

	public static void setGameObjectLayer(GameObject go, int layer, bool recursive = true)
	{
		go.layer = layer;
		if (recursive)
		{
			foreach (Transform child in go.transform)
			{
				setGameObjectLayer(child.gameObject, layer, true);
			}
		}
	}

	public static void setGameObjectSortOrder(GameObject go, int sortingOrder, bool recursive = false)
	{
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer)
		{
			renderer.sortingOrder = sortingOrder;
		}
		if (recursive)
		{
			foreach (Transform child in go.transform)
			{
				setGameObjectSortOrder(child.gameObject, sortingOrder, true);
			}
		}
	}

	/// <summary>
	/// Thousands grouped, up to two decimals: 1234567 gives "1,234,567", 1234.5f "1,234.5",
	/// -250 "-250". Callers that want no fraction cast to long first.
	/// </summary>
	public static string formatNumber(double value)
	{
		return value.ToString("#,0.##", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A countdown label, whole seconds rounded up: a clock "4:05", or "1:04:05" from an hour up;
	/// with autoFormat the two largest units, "1h 04m", "4m 05s", "5s".
	/// </summary>
	public static string formatTime(float seconds, bool autoFormat)
	{
		int total = (int)System.Math.Ceiling(Mathf.Max(0, seconds));
		int hours = total / 3600;
		int minutes = total / 60 % 60;
		int secs = total % 60;

		if (autoFormat)
		{
			if (hours > 0)
			{
				return string.Format("{0}h {1:00}m", hours, minutes);
			}
			return minutes > 0 ? string.Format("{0}m {1:00}s", minutes, secs) : string.Format("{0}s", secs);
		}
		return hours > 0 ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs) : string.Format("{0}:{1:00}", minutes, secs);
	}

	/// <summary>
	/// The ceiling: 150/40 = 3.75 gives 4.
	/// </summary>
	public static float roundUp(float value)
	{
		return (float)System.Math.Ceiling(value);
	}

	/// <summary>
	/// Moves current toward target by at most maxStep, stopping at target.
	/// </summary>
	public static float stepValue(float current, float target, float maxStep)
	{
		if (current < target)
		{
			return Mathf.Min(current + maxStep, target);
		}
		return Mathf.Max(current - maxStep, target);
	}

	public static float nonZeroValue(float value, float fallback)
	{
		return 0 != value ? value : fallback;
	}

	/// <summary>
	/// The whole texture, pivot at its centre.
	/// </summary>
	public static Sprite textureToSprite(Texture2D texture, float pixelsPerUnit = 100f)
	{
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
	}

	/// <summary>
	/// The dictionary as JSON, in Base64, escaped for the query string it is sent in: the URL is
	/// used as built, and a raw '+' would arrive as a space.
	/// </summary>
	public static string base64Encode(Dictionary dict)
	{
		return System.Uri.EscapeDataString(System.Convert.ToBase64String(Encoding.UTF8.GetBytes(MiniJSON.Json.Serialize(dict))));
	}

	/// <summary>
	/// Null becomes "".
	/// </summary>
	public static string safeString(string s)
	{
		return s ?? string.Empty;
	}

	public static string stringByEliminatingWhiteSpaces(string s)
	{
		StringBuilder result = new StringBuilder(s.Length);
		foreach (char c in s)
		{
			if (!char.IsWhiteSpace(c))
			{
				result.Append(c);
			}
		}
		return result.ToString();
	}
}
