/*
 * Fades this object's audio out after any scene finishes loading, then deactivates the object.
 * Each load sets fade, and the volume then drops by 0.2 per second, so from 1 it reaches 0.01 in
 * about five seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicFade : MonoBehaviour
{
    bool fade;
    AudioSource source;
    // Start is called before the first frame update
    void Start()
    {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    // Update is called once per frame
    void Update()
    {
        if(fade)
        {
            source.volume-= Time.deltaTime*0.2f;
            if(source.volume<=0.01f)
            {
                gameObject.SetActive(false);
            }
        }
    }
    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("Level Loaded");
        source = gameObject.GetComponent<AudioSource>();
        fade = true;
        Debug.Log(scene.name);
        Debug.Log(mode);
    }
}
