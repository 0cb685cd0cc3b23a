/*
 * Lists the five states a character can be in, with Default first at zero.
 */
namespace KinematicCharacterController.Examples
{
    public enum CharacterState
    {
        Default,
        Attack,
        ChargeAttack,
        Ragdoll,
        Dead
    }
}
