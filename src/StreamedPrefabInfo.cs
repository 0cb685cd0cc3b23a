/*
 * Sets PrefabName to the GameObject's name when it is empty, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StreamedPrefabInfo : MonoBehaviour
{
    public string PrefabName;
    public bool StreamBundle;
    private void Awake()
    {
        if (PrefabName == "")
        {
            PrefabName = gameObject.name;
        }
    }
}
