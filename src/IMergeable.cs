/// <summary>
/// Adds another instance of the same type into this one.
/// </summary>
public interface IMergeable
{
	void merge(IMergeable other);
}
