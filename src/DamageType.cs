/// <summary>
/// Slash is the only named damage type, and its value is zero.
/// </summary>
public enum DamageType
{
    Slash
}
