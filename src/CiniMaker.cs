/*
 * Plays a scripted camera sequence when Space is released: it turns off the FlyCam on the same
 * object, optionally starts Song, plays CamAnimation and marks the sequence started. From then on
 * every frame applies TimeScale to both Time.timeScale and the audio pitch. After TimeDelay
 * seconds it also moves Pec1 and Pec2 in a five-phase cycle tracked by pturn and pectimer. Start
 * must run first, since it caches the components and the starting local positions the offsets are
 * added to.
 */
using UnityEngine;

public class CiniMaker : MonoBehaviour
{
    public bool PlaySong = true;
    public float TimeScale = 1;
    public float TimeDelay = 0.1f;
    public AudioClip Song;
    public float CurrentTime;
    private AudioSource src;
    public Animation anim;
    public AnimationClip CamAnimation;
    bool started;

    public Vector3 PecMove, PecMove2;
    public float PecTiming = 1;
    float pectimer;
    public float PecInc = 0.2f;
    public Vector3 PecOffset;
    Vector3 PecStart;
    public Vector3 PecOffset2;
    Vector3 PecStart2;

    public Transform Pec1;
    public Transform Pec2;
    int pturn;
    void Start()
    {
        src = gameObject.GetComponent<AudioSource>();
        anim = gameObject.GetComponent<Animation>();
        // pturn cycles through 0 to 4 and starts at 1, so the first phase moves only Pec2.
        pturn = 1;

        pectimer = PecTiming;
        if (Pec1 != null)
        {
            PecStart = Pec1.localPosition;
            PecStart2 = Pec2.localPosition;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Space))
        {
            gameObject.GetComponent<FlyCam>().enabled = false;
            if (PlaySong)
            {
                src.clip = Song;
                src.Play();

            }
            anim.clip = CamAnimation;
            anim.Play();
            started = true;
        }
        if (started)
        {

            Time.timeScale = TimeScale;
            src.pitch = TimeScale;
            CurrentTime += Time.deltaTime;
            float inc = 1;
            if (pturn == 4)
            {
                inc = 1.5f;
            }
            if (Pec1 != null)
            {
                if (CurrentTime >= TimeDelay)
                {
                    pectimer -= Time.deltaTime;
                    // Offsets grow only during the last PecInc seconds of each PecTiming phase and
                    // ease back otherwise; with PecTiming 1 and PecInc 0.2, each phase pushes for
                    // about 0.2 s and relaxes for 0.8 s.
                    if (pectimer <= PecInc)
                    {
                        // This test sees pturn before it may advance below, while the Pec2 test
                        // sees it after; Pec1 moves on phases 0, 2 and 4, Pec2 on 1, 3 and 4, and
                        // phase 4 moves both at 1.5 times the rate.
                        if (pturn == 0 || pturn == 2 || pturn == 4)
                        {
                            PecOffset += PecMove * inc * Time.deltaTime;
                        }
                    }
                    else
                    {
                        // A lerp factor of 10 times deltaTime removes about a sixth of the
                        // remaining offset per frame at 60 fps.
                        PecOffset = Vector3.Lerp(PecOffset, Vector3.zero, 10 * Time.deltaTime);
                    }
                    if (pectimer <= 0)
                    {
                        pectimer = PecTiming;
                        pturn++;
                        if (pturn > 4)
                        {
                            pturn = 0;
                        }
                    }
                    if (pectimer <= PecInc)
                    {
                        if (pturn == 1 || pturn == 3 || pturn == 4)
                        {
                            PecOffset2 += PecMove2 * inc * Time.deltaTime;
                        }
                    }
                    else
                    {
                        PecOffset2 = Vector3.Lerp(PecOffset2, Vector3.zero, 10 * Time.deltaTime);
                    }
                    Pec1.localPosition = PecStart + PecOffset;
                    Pec2.localPosition = PecStart2 + PecOffset2;
                }
            }
        }
    }
}
