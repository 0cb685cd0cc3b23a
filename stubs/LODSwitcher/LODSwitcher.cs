// Stand-in for a third-party LOD switching component that the game only looks up and removes.
using UnityEngine;

public class LODSwitcher : MonoBehaviour
{
}
