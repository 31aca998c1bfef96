/// <summary>
/// Lets an object restart itself, with the flag choosing a hard or soft reset.
/// </summary>
public interface ILevelDynamic
{
    void Restart(bool isHardReset);
}
