/// <summary>
/// Lists the character state values, with Default as the zero value.
/// </summary>
public enum CharacterStateEnum
{
    Default,
    Grounded,
    Airborne,
    Frozen
}
