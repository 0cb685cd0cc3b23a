/*
 * Plays a keyed intro sequence with music in play mode and lets Space, or a repeat visit, jump
 * straight to its end. Each key enables and disables objects when it starts. While it runs, a key
 * moves its object and sweeps the "cutsweep" values of its material, and it advances once its own
 * timer reaches KeyTimeLength. Start must cache each key's material copy before Update drives it.
 * The static played flag makes the sequence skip after it has already run once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LogoCode : MonoBehaviour
{
    /// <summary>
    /// One step of the sequence: it is entered by StartFrame, then each frame it moves
    /// ObjectToEnable by MoveObject per second and shifts mt's cutsweep and cutsweepy by
    /// MoveObject.x and .y per second.
    /// </summary>
    [System.Serializable]
    public class AnimKey
    {
        public GameObject ObjectToEnable;
        public GameObject[] ObjectsToEnable;
        public GameObject[] ObjectsToDisable;
        public Renderer MatBurn;
        public Material mt;
        public Vector3 MoveObject;
        public float KeyTimeLength;
        public float KeyTimeStart;
        public Renderer[] RemoveBurn;
    }
    /// <summary>
    /// Static, so it outlasts this component across scene loads; Update sets it on every play-mode
    /// frame.
    /// </summary>
    public static bool played=false;
    public bool SkipIfPlayed=true;
    public AnimKey[] Keys;
    public float CurrentPlay;
    public bool PlayOnStart;
    public bool Playing;
    public int CurrentFrame;
    public AudioClip music;
    AudioSource source;
    // Start is called before the first frame update
    void Start()
    {
        source = gameObject.GetComponent<AudioSource>();
        if(Application.isPlaying)
        {
            for(int i=0;i<Keys.Length;i++)
            {
                if(Keys[i].MatBurn!=null)
                {
                    // Reading Renderer.material makes a per-renderer copy. Assigning it back and
                    // then caching sharedMaterial gives mt that copy, so the sweep changes stay
                    // off the shared asset.
                    Keys[i].MatBurn.material = Keys[i].MatBurn.material;
                    Keys[i].mt = Keys[i].MatBurn.sharedMaterial;
                }
            }
        }
    }

    float curftimer;
    // Update is called once per frame
    void Update()
    {
        if(Application.isPlaying)
        {
            bool skip = false;

            // Checked only on the first play-mode frame: if any LogoCode has already played, this
            // one jumps straight to its end.
            if(SkipIfPlayed)
            {
                SkipIfPlayed = false;
                if(played)
                {
                    skip = true;
                }
            }
            played = true;
            if(PlayOnStart)
            {
                PlayOnStart = false;
                StartPlay();
            }
            if(Input.GetKeyUp(KeyCode.Space) || skip)
            {
                // Jumping to the last key runs its enables and disables and sets cutsweep and
                // cutsweepy to 100 on its RemoveBurn shared materials. The timer is then set high,
                // so during playback the check below stops on this same frame.
                CurrentFrame = Keys.Length-1;
                StartFrame();
                for(int i=0;i< Keys[CurrentFrame].RemoveBurn.Length;i++)
                {
                    Keys[CurrentFrame].RemoveBurn[i].sharedMaterial.SetFloat("cutsweep", 100);
                    Keys[CurrentFrame].RemoveBurn[i].sharedMaterial.SetFloat("cutsweepy", 100);
                }
                curftimer = 99999f;
            }
            if (Playing)
            {
                curftimer += Time.deltaTime;
                CurrentPlay += Time.deltaTime;
                if (Keys[CurrentFrame].MoveObject.magnitude>0.01f && Keys[CurrentFrame].ObjectToEnable!=null)
                {
                    Keys[CurrentFrame].ObjectToEnable.transform.position += Keys[CurrentFrame].MoveObject* Time.deltaTime;
                }
                if(Keys[CurrentFrame].MatBurn!=null)
                {
                    if (Mathf.Abs(Keys[CurrentFrame].MoveObject.x) > 0)
                    {
                        float curcut = Keys[CurrentFrame].mt.GetFloat("cutsweep");
                        Keys[CurrentFrame].mt.SetFloat("cutsweep", curcut+ Keys[CurrentFrame].MoveObject.x * Time.deltaTime);
                    }
                    if (Mathf.Abs(Keys[CurrentFrame].MoveObject.y) > 0)
                    {
                        float curcut = Keys[CurrentFrame].mt.GetFloat("cutsweepy");
                        Keys[CurrentFrame].mt.SetFloat("cutsweepy", curcut + Keys[CurrentFrame].MoveObject.y * Time.deltaTime);
                    }
                }
                // Leftover time is dropped at each key change: with KeyTimeLength 2 and a frame
                // ending at 2.03 s, the next key's timer restarts at 0.
                if (curftimer >= Keys[CurrentFrame].KeyTimeLength)
                {
                    if (CurrentFrame < Keys.Length - 1)
                    {
                        CurrentFrame += 1;
                        StartFrame();
                    }
                    else
                    {
                        Playing = false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Needs the AudioSource fetched in Start; it restarts the music and timers and enters key 0.
    /// </summary>
    void StartPlay()
    {
        source.clip = music;
        source.Play();
        CurrentFrame = 0;
        curftimer = 0;
        CurrentPlay = 0;
        Playing = true;
        StartFrame();
    }
    void StartFrame()
    {
        curftimer = 0;
        if(Keys[CurrentFrame].ObjectToEnable!=null)
            Keys[CurrentFrame].ObjectToEnable.SetActive(true);
        for (int i = 0; i < Keys[CurrentFrame].ObjectsToEnable.Length; i++)
        {
            Keys[CurrentFrame].ObjectsToEnable[i].SetActive(true);
        }
        for (int i = 0; i < Keys[CurrentFrame].ObjectsToDisable.Length; i++)
        {
            Keys[CurrentFrame].ObjectsToDisable[i].SetActive(false);
        }
    }
}
