/// <summary>
/// Objects kept in memory by key for the life of the session (profile photos by user or social
/// id); TempCache is the on-disk counterpart.
/// </summary>
public class MemoryCache
{
	private Dictionary m_objects = new Dictionary();

	/// <summary>
	/// Null when nothing is cached under the key.
	/// </summary>
	public object objectWithKey(string key)
	{
		object obj;
		return m_objects.TryGetValue(key, out obj) ? obj : null;
	}

	/// <summary>
	/// Replaces whatever was cached under the key.
	/// </summary>
	public void addObjectWithKey(object obj, string key)
	{
		m_objects[key] = obj;
	}
}
