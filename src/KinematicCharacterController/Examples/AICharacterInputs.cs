/*
 * Holds an AI character's input as two Unity vectors: one to move along and one to look along.
 */
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public struct AICharacterInputs
    {
        public Vector3 MoveVector;
        public Vector3 LookVector;
    }
}
