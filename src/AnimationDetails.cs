/// <summary>
/// An empty class: its instances carry no fields or behaviour of their own.
/// </summary>
public class AnimationDetails
{
}
