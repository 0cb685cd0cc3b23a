/// <summary>
/// An enum with no named members, so its only default value is zero.
/// </summary>
public enum ProjectilePhysics
{
}
