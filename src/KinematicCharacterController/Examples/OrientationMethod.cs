/*
 * Offers two orientation choices: towards the camera or towards the movement.
 */
namespace KinematicCharacterController.Examples
{
    public enum OrientationMethod
    {
        TowardsCamera,
        TowardsMovement
    }
}
