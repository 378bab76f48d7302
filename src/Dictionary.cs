global using Dictionary = System.Collections.Generic.Dictionary<string, object>;
global using List = System.Collections.Generic.List<object>;

using System.Globalization;

/// <summary>
/// Called by foreachKVP once per entry, with the value converted to T.
/// </summary>
public delegate void KVP_METHOD<T>(string key, T value);

/// <summary>
/// Typed reads of a Dictionary (what MiniJSON builds for a JSON object: long for whole numbers,
/// double for the others), and the commit queue of deltas waiting to be pushed to the server.
/// </summary>
public static class DictionaryExtensions
{
	// The queue lives inside the dictionary itself, so that it persists as plain JSON: the last
	// version given out, the deltas merged since the last push, and the push sent and not yet
	// confirmed with its version.
	private const string kCommitVersion = "version";
	private const string kCommitPending = "pending";
	private const string kCommitPush = "push";
	private const string kCommitPushVersion = "push_version";

	public static int intValueForKey(this Dictionary dict, string key, int defaultValue = 0)
	{
		double number;
		return numberValue(objectValue(dict, key), out number) ? (int)number : defaultValue;
	}

	public static long longValueForKey(this Dictionary dict, string key, long defaultValue = 0)
	{
		object value = objectValue(dict, key);
		if (value is long)
		{
			// Exact, where a double would round ids beyond 2^53.
			return (long)value;
		}
		double number;
		return numberValue(value, out number) ? (long)number : defaultValue;
	}

	public static float floatValueForKey(this Dictionary dict, string key, float defaultValue = 0f)
	{
		double number;
		return numberValue(objectValue(dict, key), out number) ? (float)number : defaultValue;
	}

	/// <summary>
	/// true or false, "true" or "false", or a number (or numeric string) that is true when not 0.
	/// </summary>
	public static bool boolValueForKey(this Dictionary dict, string key, bool defaultValue = false)
	{
		object value = objectValue(dict, key);
		bool flag;
		if (value is string && bool.TryParse((string)value, out flag))
		{
			return flag;
		}
		double number;
		return numberValue(value, out number) ? 0 != number : defaultValue;
	}

	/// <summary>
	/// A number reads as its text ("12", "0.5"); a nested object or list gives the default.
	/// </summary>
	public static string stringValueForKey(this Dictionary dict, string key, string defaultValue = null)
	{
		object value = objectValue(dict, key);
		if (value is string)
		{
			return (string)value;
		}
		return value is System.IConvertible ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
	}

	public static Dictionary dictionaryForKey(this Dictionary dict, string key, Dictionary defaultValue = null)
	{
		return objectValue(dict, key) as Dictionary ?? defaultValue;
	}

	public static List listForKey(this Dictionary dict, string key, List defaultValue = null)
	{
		return objectValue(dict, key) as List ?? defaultValue;
	}

	/// <summary>
	/// default(T) when the key is missing or its value is not a T.
	/// </summary>
	public static T objectForKey<T>(this Dictionary dict, string key)
	{
		object value = objectValue(dict, key);
		return value is T ? (T)value : default(T);
	}

	/// <summary>
	/// Values are converted to T, so JSON numbers (long) and numbers set in memory (int) read
	/// alike.
	/// </summary>
	public static void foreachKVP<T>(this Dictionary dict, KVP_METHOD<T> method)
	{
		foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in dict)
		{
			method(kvp.Key, kvp.Value is T ? (T)kvp.Value : (T)System.Convert.ChangeType(kvp.Value, typeof(T), CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Merges the commitable into the pending delta, under the next version.
	/// </summary>
	public static void commit(this Dictionary dict, ICommitable commitable)
	{
		Dictionary pending = dict.dictionaryForKey(kCommitPending);
		if (null == pending || 0 == pending.Count)
		{
			// The first delta (an empty one is none) is kept as it is, as Session keeps its first
			// pending status: merging it into a blank instance would clamp its negative values at 0.
			pending = commitable.serialize();
		}
		else
		{
			ICommitable merged = commitable.getNewInstance();
			merged.deserialize(pending);
			merged.merge(commitable);
			pending = merged.serialize();
		}

		dict[kCommitPending] = pending;
		dict[kCommitVersion] = dict.longValueForKey(kCommitVersion) + 1;
	}

	/// <summary>
	/// What to send: a push not yet confirmed goes again with its own version, so the server can
	/// match it; else the pending delta becomes the push. Null when nothing is pending.
	/// </summary>
	public static Dictionary getPush(this Dictionary dict, out string version)
	{
		Dictionary push = dict.dictionaryForKey(kCommitPush);
		if (null == push)
		{
			push = dict.dictionaryForKey(kCommitPending);
			if (null == push || 0 == push.Count)
			{
				version = null;
				return null;
			}

			dict.Remove(kCommitPending);
			dict[kCommitPush] = push;
			dict[kCommitPushVersion] = dict.longValueForKey(kCommitVersion);
		}

		version = dict.stringValueForKey(kCommitPushVersion);
		return push;
	}

	/// <summary>
	/// Drops the confirmed push; deltas committed since getPush stay pending.
	/// </summary>
	public static void markPushDone(this Dictionary dict)
	{
		dict.Remove(kCommitPush);
		dict.Remove(kCommitPushVersion);
	}

	/// <summary>
	/// A null dictionary reads as empty: callers pass a missing section on without checking it
	/// (PaddleMeta's upgrade levels, GlobalSettingsMeta's "general").
	/// </summary>
	private static object objectValue(Dictionary dict, string key)
	{
		object value;
		return null != dict && dict.TryGetValue(key, out value) ? value : null;
	}

	private static bool numberValue(object value, out double number)
	{
		if (value is string)
		{
			return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		}
		if (value is System.IConvertible)
		{
			// long, int, double, float, and bool as 1 or 0.
			number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			return true;
		}
		number = 0;
		return false;
	}
}

/// <summary>
/// The static form, Dictionary.foreachKVP(dict, method), kept apart from the instance one that it
/// calls.
/// </summary>
public static class DictionaryStaticExtensions
{
	extension(Dictionary)
	{
		/// <summary>
		/// Does nothing when dict is null, so a missing section reads as empty.
		/// </summary>
		public static void foreachKVP<T>(Dictionary dict, KVP_METHOD<T> method)
		{
			if (null != dict)
			{
				DictionaryExtensions.foreachKVP<T>(dict, method);
			}
		}
	}
}
