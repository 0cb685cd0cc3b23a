/// <summary>
/// A serializable class with no fields, so Unity stores an empty object for it.
/// </summary>
[System.Serializable]
public class SoundEffect
{
}
