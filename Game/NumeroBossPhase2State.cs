/// <summary>
/// Base for phase 2 boss states; it casts the boss controller to the phase 2 type on every access.
/// </summary>
public class NumeroBossPhase2State : NumeroBossState
{
    protected NumeroBossControllerPhase2 _NumeroBossPhaseController
    {
        get
        {
            return (NumeroBossControllerPhase2)_NumeroBossController;
        }
    }

    public NumeroBossPhase2State(ACharacterController targetController) : base(targetController)
    {
    }
}
