/// <summary>
/// Base for phase 1 boss states; it casts the boss controller to the phase 1 type on every access.
/// </summary>
public abstract class NumeroBossPhase1State : NumeroBossState
{
    protected NumeroBossControllerPhase1 _NumeroBossPhaseController
    {
        get
        {
            return (NumeroBossControllerPhase1)_NumeroBossController;
        }
    }

    public NumeroBossPhase1State(ACharacterController targetController) : base(targetController)
    {
    }
}
