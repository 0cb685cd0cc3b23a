/// <summary>
/// Four loop modes; None is zero, so it is the default value.
/// </summary>
public enum LoopType
{
    None,
    Loop,
    Lerp,
    Random
}
