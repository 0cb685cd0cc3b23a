// Stand-in for part of the game engine (UnityEngine): cloth simulation component (data only, no simulation).
namespace UnityEngine
{
    public class Cloth : Component
    {
    }
}
