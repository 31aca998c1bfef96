/*
 * Three empty subclasses give the invoking behaviour three separate types, so GetState can fetch a
 * distinct instance for each health round of phase one.
 */
using UnityEngine;

public class NumeroBossInvoking1State : NumeroBossInvokingState
{
    public NumeroBossInvoking1State(ACharacterController targetController) : base(targetController)
    {
    }
}

public class NumeroBossInvoking2State : NumeroBossInvokingState
{
    public NumeroBossInvoking2State(ACharacterController targetController) : base(targetController)
    {
    }
}

public class NumeroBossInvoking3State : NumeroBossInvokingState
{
    public NumeroBossInvoking3State(ACharacterController targetController) : base(targetController)
    {
    }
}
