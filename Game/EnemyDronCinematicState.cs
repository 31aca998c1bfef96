/// <summary>
/// Drone state that adds nothing to the shared drone-state behaviour.
/// </summary>
public class EnemyDronCinematicState : EnemyDronState {
    public EnemyDronCinematicState(ACharacterController targetController) : base(targetController) {
    }
}
