/*
 * Acts as an automatic limiter on the global AudioListener volume. Each frame Update measures the
 * loudest output sample over two channels, lowers the listener volume while that peak is at or
 * above Goal, and otherwise raises it again but never past Goal. Goal serves both as the sample
 * threshold and as the volume ceiling, and it comes from saved preferences in Start or from
 * ChangeVolume.
 */
using UnityEngine;

public class AudioLimit : MonoBehaviour
{
    public bool FindPeaks;

    public float urgency;

    public float Volume = 1f;

    public int Resolution = 2048; // for the sample array of the GetRMS method

    public float Goal = 0.1f;
    public float ReactSpeed = 2f;
    public float MaxVolume = 2f;

    float[] samples;
    float[] samples2;

    public float AverageVolume;
    public float CurrentVolume;
    public float Reduction;

    public AudioSource music;

    void Start()
    {
        if (BattleMenu.ArmiesToSpawn != null)
        {

            // Only when a battle is being set up are the stored preferences applied; the stored
            // value is already scaled by 0.8 in ChangeVolume, so nothing saved gives Goal 0.8.
            Goal = PlayerPrefs.GetFloat("vol", 0.8f);

            if (music)
            {
                music.volume = PlayerPrefs.GetFloat("vol2", 0.7f);
            }

        }
    }

    /// <summary>
    /// Saves the value already scaled, so Start can load it as Goal without scaling it again; a
    /// value of 1 gives Goal 0.8.
    /// </summary>
    public void ChangeVolume(float value)
    {
        PlayerPrefs.SetFloat("vol",value * 0.8f);
        Goal = value * 0.8f;
    }

    void Update()
    {
        AverageVolume = GetRMS();

        if (AverageVolume >= Goal)
        {
            // The drop is proportional to the current volume, so the volume falls geometrically.
            // For example, at volume 1 with ReactSpeed 2, urgency 3 or more (the factor is capped
            // at 4) and a 0.02 s frame, the volume falls by 0.16.
            AudioListener.volume -= ReactSpeed * AudioListener.volume * Mathf.Min(4f, urgency + 1f) * Time.deltaTime;
        }
        else
        {
            // Recovery is linear at ReactSpeed per second, then clamped to Goal.
            AudioListener.volume += ReactSpeed * Time.deltaTime;
            if (AudioListener.volume > Goal)
            {
                AudioListener.volume = Goal;
            }
        }

        CurrentVolume = AudioListener.volume;
        // Negative while the limiter holds the volume below Goal.
        Reduction = AudioListener.volume - Goal;

    }

    float GetRMS()
    {
        // Returns the largest absolute sample of either channel rather than an average. Each
        // sample at or above Goal adds 0.1 to urgency, so 30 such samples reach the cap of 4 that
        // Update applies.
        urgency = 0;
        samples = new float[Resolution];
        AudioListener.GetOutputData(samples, 0);

        float Peak = 0;

        for (int i = 0; i < samples.Length; i++)
        {
            float av = Mathf.Abs(samples[i]);
            if (av >= Goal)
            {
                urgency += 0.1f;
            }

            Peak = Mathf.Max(Peak, av);
        }

        AudioListener.GetOutputData(samples, 1);

        for (int i = 0; i < samples.Length; i++)
        {
            float av = Mathf.Abs(samples[i]);
            if (av >= Goal)
            {
                urgency += 0.1f;
            }

            Peak = Mathf.Max(Peak, av);
        }

        return Peak;
    }

    float GetPeak()
    {
        samples = new float[Resolution];
        AudioListener.GetOutputData(samples, 0);

        float max = 0;

        for (int i = 0; i < samples.Length; i++)
        {
            max = Mathf.Max(max, samples[i]);
        }


        samples2 = new float[Resolution];
        AudioListener.GetOutputData(samples2, 1);

        float max2 = 0;

        for (int i = 0; i < samples2.Length; i++)
        {
            max2 = Mathf.Max(max2, samples2[i]);
        }

        max = Mathf.Max(max, max2);

        return max;
    }
}
