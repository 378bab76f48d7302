/// <summary>
/// A delta that Dictionary.commit can queue: it makes a blank instance of its type, which is
/// deserialized from the queued delta and merged with the new one.
/// </summary>
public interface ICommitable : ISerializable, IMergeable
{
	ICommitable getNewInstance();
}
