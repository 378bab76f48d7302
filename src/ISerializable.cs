/// <summary>
/// A meta that reads itself from, and writes itself to, a Dictionary (the JSON the server and the
/// caches hold). Read-only metas may return null from serialize.
/// </summary>
public interface ISerializable
{
	Dictionary serialize();
	void deserialize(Dictionary dict);
}
