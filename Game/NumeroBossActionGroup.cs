/*
 * Holds a serialized set of actions that the action state runs together as one batch.
 */
using UnityEngine;

public class NumeroBossActionGroup : MonoBehaviour
{
    #region Fields
    public NumeroBossAction[] actions;
    #endregion
}
