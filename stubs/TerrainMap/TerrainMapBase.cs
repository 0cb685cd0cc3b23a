// Stand-in for a third-party terrain map package: the base class the game's terrain map derives from.
using UnityEngine;

public class TerrainMapBase : MonoBehaviour
{
}
