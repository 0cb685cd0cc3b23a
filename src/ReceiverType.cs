// Values as the fireTypes tooltip in Weapon.cs names them.
public enum ReceiverType
{
    Automatic,
    SemiAutomatic,
    BoltAction
}
