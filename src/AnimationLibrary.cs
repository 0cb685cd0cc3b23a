/*
 * A MonoBehaviour whose Start and Update are empty.
 */
using UnityEngine;

public class AnimationLibrary : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
