/*
 * Runs only in the editor and disables itself in play mode. On each editor update it sets every
 * sound library's Index to that library's position in AllSoundLibraries.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DisplayIndex : MonoBehaviour
{
    ThreadManager sm;
    // Use this for initialization
    void OnEnable()
    {

        sm = gameObject.GetComponent<ThreadManager>();
        if (Application.isPlaying == true) { this.enabled = false; }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < gameObject.GetComponent<ThreadManager>().SoundLibraryRef.AllSoundLibraries.Length; i++)
        {
            gameObject.GetComponent<ThreadManager>().SoundLibraryRef.AllSoundLibraries[i].Index = i;
        }
    }
}
