/// <summary>
/// Lets an object respond to a bullet raycast hit and report whether it is activated.
/// </summary>
public interface IBulletActivable
{
    void BulletActivation(RayCastCollisionCustom colli);
    bool GetBulletActivatedState();
}
