/// <summary>
/// Gun_Handgun is the only named hand prefab, and its value is zero.
/// </summary>
public enum HandPrefab
{
    Gun_Handgun
}
