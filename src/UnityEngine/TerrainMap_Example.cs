/*
 * Adds an empty TerrainMapBase subclass to the MyTerrain menu, also active in edit mode.
 */
using UnityEngine;

namespace UnityEngine
{
    [AddComponentMenu("MyTerrain/Example", 160)]
    [ExecuteInEditMode]
    public class TerrainMap_Example : TerrainMapBase
    {
    }
}
