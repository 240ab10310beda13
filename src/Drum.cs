/*
 * Plays one drum clip through a pool of AudioSources on the same object, scheduled on the audio
 * clock. Awake loads the clip into every source, NextSource hands them out in turn so up to one
 * hit per source can overlap, and PlayScheduled shifts each hit for swing and humanise and varies
 * its pitch. StopNow halts the whole pool.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class Drum : MonoBehaviour
{
    public AudioClip drumSound;

    [Header("Humanise Volume")]
    [Range(0f, 0.03f)]
    public float drumVolume = 0.02f;

    [Range(0.5f, 1.5f)]
    public float pitch = 1f;

    [Header("Timing")]
    [Range(0f, 1f)]
    public float swing = 0f;
    [Range(0f, 2f)]
    public float humanise = 0f;

    [Header("Humanise Tuning")]
    [Range(0f, 0.03f)]
    public float humaniseMaxSeconds = 0.02f; // 0..30ms maps to humanise 0..1

    [Range(0f, 0.06f)]
    public float pitchHumaniseRange = 0.03f;  // max +/- pitch offset at humanise 1

    private AudioSource[] sources;
    /// <summary>
    /// Index of the source NextSource returns next; it wraps to 0 after the last one.
    /// </summary>
    private int currentSource;

    public Toggle[] drums;

    /// <summary>
    /// Stops every AudioSource in the pool, so no scheduled hit plays after it.
    /// </summary>
    public void StopNow()
    {
        foreach (AudioSource src in sources)
        {
            if (src != null)
            {
                src.Stop();
            }
        }
    }

    private void Awake()
    {
        sources = GetComponents<AudioSource>();

        if (sources == null || sources.Length == 0)
        {
            Debug.LogWarning(name + ": No AudioSources found.");
            return;
        }

        for (int i = 0; i < sources.Length; i++)
        {
            if (sources[i] == null) continue;

            sources[i].clip = drumSound;
            sources[i].playOnAwake = false;
            sources[i].loop = false;
        }
    }

    private void Start()
    {
        // Replaces any toggles set in the Inspector with every child toggle, including inactive
        // ones.
        drums = GetComponentsInChildren<Toggle>(true);
    }

    private AudioSource NextSource()
    {
        if (sources == null || sources.Length == 0)
            return null;

        // Round-robin: with 3 sources, successive calls return sources 0, 1, 2, 0.
        AudioSource s = sources[currentSource];
        currentSource++;

        if (currentSource >= sources.Length)
            currentSource = 0;

        return s;
    }

    public void PlayScheduled(double scheduledTime)
    {
        // A stepIndex of -1 turns swing off, so only humanise can shift this hit.
        PlayScheduled(scheduledTime, -1, 0.0);
    }

    public void PlayScheduled(double scheduledTime, int stepIndex, double stepInterval)
    {
        AudioSource src = NextSource();
        if (src == null || src.clip == null)
            return;

        double t = scheduledTime;

        // Apply Swing on the offbeats only when swing > 0
        if (stepIndex >= 0 && stepInterval > 0.0 && swing > 0.0f)
        {
            // Odd step indices (1, 3, 5, ...) count as offbeats.
            bool isOffbeat = (stepIndex & 1) == 1;
            if (isOffbeat)
            {
                // E.g. stepInterval 0.25 s and swing 0.5 delay an offbeat by 0.25 × 0.5 × 0.5 =
                // 0.0625 s.
                t += stepInterval * 0.5 * swing;
            }
        }

        // Apply Humanise timing ONLY when humanise > 0
        if (humanise > 0.0f && humaniseMaxSeconds > 0.0f)
        {
            double maxDelay = humaniseMaxSeconds * Mathf.Clamp01(humanise);
            // E.g. humaniseMaxSeconds 0.02 and humanise 1.5 (clamped to 1) move the hit by up to
            // ±0.02 s, so it can land before scheduledTime.
            t += Random.Range((float)-maxDelay, (float)maxDelay);
        }

        // Pitch humanise ONLY when humanise > 0
        float finalPitch = pitch;
        if (humanise > 0.0f && pitchHumaniseRange > 0.0f)
        {
            // E.g. range 0.03 at humanise 0.5 gives a pitch offset of up to ±0.015.
            float range = pitchHumaniseRange * Mathf.Clamp01(humanise);
            finalPitch += Random.Range(-range, range);
        }

        src.pitch = finalPitch;
        src.PlayScheduled(t);
    }
}
