/// <summary>
/// Declares AmmoType with no named values; only its default, zero, exists.
/// </summary>
public enum AmmoType
{
}
