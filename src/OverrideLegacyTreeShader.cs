/*
 * Swaps the shader of each active terrain's tree billboard material for replacementShader once at
 * startup. It reaches the material through a non-public TerrainData method found by reflection,
 * and it counts only the terrains where a material came back. For every terrain with data, it sets
 * treeDistance to zero and back, whether or not the swap happened.
 */
using UnityEngine;
using System.Reflection;

public class OverrideLegacyTreeShader : MonoBehaviour
{
    [Tooltip("Assign your Universal Render Pipeline Lit shader here.")]
    public Shader replacementShader;

    void Start()
    {
        if (replacementShader == null)
        {
            Debug.LogError("Replacement shader is not assigned!");
            return;
        }

        Terrain[] terrains = Terrain.activeTerrains;
        // Counts only the terrains whose billboard material was found and changed.
        int count = 0;
        foreach (Terrain terrain in terrains)
        {
            TerrainData td = terrain.terrainData;
            if (td == null)
                continue;

            // Use reflection to get the internal method "GetTreeBillboardMaterial".
            MethodInfo method = typeof(TerrainData).GetMethod("GetTreeBillboardMaterial",
                                    BindingFlags.Instance | BindingFlags.NonPublic);
            // When the method is missing or returns no material, only a warning is logged, and the
            // terrain still gets the tree-distance reset below.
            if (method != null)
            {
                // Invoke the internal method, which should return the billboard material.
                Material billboardMat = method.Invoke(td, null) as Material;
                if (billboardMat != null)
                {
                    Debug.Log("Found billboard material on terrain: " + terrain.name + " - replacing shader.");
                    billboardMat.shader = replacementShader;
                    count++;
                }
                else
                {
                    Debug.LogWarning("Billboard material is null for terrain: " + terrain.name);
                }
            }
            else
            {
                Debug.LogWarning("Could not find internal method GetTreeBillboardMaterial on TerrainData for terrain: " + terrain.name);
            }

            // Force Unity to update/rebake tree rendering.
            float td_treeDistance = terrain.treeDistance;
            terrain.treeDistance = 0;
            terrain.treeDistance = td_treeDistance;
        }

        Debug.Log("Replaced billboard shader on " + count + " terrain(s).");
    }
}
