/*
 * In edit mode, ticking CopyNow overwrites this object's shared-mesh bone weights with those of
 * Copyfrom, index by index, and then clears the flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class bonecopy : MonoBehaviour
{
    public SkinnedMeshRenderer Copyfrom;
    public bool CopyNow;
    void Update()
    {
        transform.position = transform.position;
        if(CopyNow)
        {
            CopyNow = false;
            SkinnedMeshRenderer instance = gameObject.GetComponent<SkinnedMeshRenderer>();
            BoneWeight[] weights = instance.sharedMesh.boneWeights;
            BoneWeight[] source = Copyfrom.sharedMesh.boneWeights;
            for (int i = 0; i < weights.Length; i++)
            {
                // Extra vertices on this mesh keep their old weights, and any surplus source
                // weights are dropped.
                if (i < source.Length)
                {
                    weights[i] = source[i];
                }
            }
            instance.sharedMesh.boneWeights = weights;
        }
    }
}
