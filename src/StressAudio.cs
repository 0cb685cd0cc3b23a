/*
 * Spawns StressCount looping audio sources in Start, each with a random clip from Audios, a pitch
 * between 0.4 and 1.2 and a volume of 0.1.
 */
using UnityEngine;

public class StressAudio : MonoBehaviour
{
    public int StressCount = 200;
    public AudioClip[] Audios;
    Transform[] srces;
    // Start is called before the first frame update
    void Start()
    {
        Vector3 original = transform.position;
        srces = new Transform[StressCount];
        for (int i = 0; i < StressCount; i++)
        {
            GameObject ns = new GameObject("Audio " + i);
            AudioSource source = ns.AddComponent<AudioSource>();
            source.clip = Audios[Random.Range(0, Audios.Length)];
            source.loop = true;
            source.pitch = Random.value * 0.8f + 0.4f;
            source.Play();
            source.volume = 0.1f;
            source.spread = 1;
            Transform cns = ns.transform;
            cns.position = original;
            // Each axis is offset by (random - 0.5) × 10, so sources land within 5 units of this
            // object on every axis.
            cns.position += new Vector3((Random.value - 0.5f) * 10, (Random.value - 0.5f) * 10, (Random.value - 0.5f) * 10);
            srces[i] = cns;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
