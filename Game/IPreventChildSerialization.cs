/// <summary>
/// Marker for objects whose children the level map leaves out when it serializes a level.
/// </summary>
public interface IPreventChildSerialization
{
}
