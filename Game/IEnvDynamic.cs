/// <summary>
/// Lets an object take in a new EnvPack when the environment changes.
/// </summary>
public interface IEnvDynamic
{
    void OnEnvUpdate(EnvPack newPack);
}
