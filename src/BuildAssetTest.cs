using UnityEngine;

/// <summary>
/// Runs in the editor so BuildNow can be toggled without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class BuildAssetTest : MonoBehaviour
{
    public bool BuildNow;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
