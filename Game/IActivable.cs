/// <summary>
/// Contract for objects that report a boolean status through GetStatus.
/// </summary>
public interface IActivable
{
    bool GetStatus();
}
