/*
 * Plays the AudioSources found on this object and its children in round-robin order. Each play can
 * be blocked by a cooldown and can get a new pitch from one of three cases: a rising pitch for
 * quick replays, a random range, or a fixed value. Awake must run before any Play, because it
 * fills Sources. PlayDelayed waits in a coroutine before playing, and the extension methods skip
 * the call when the component is null.
 */
using System.Collections;
using UnityEngine;

public class AudioSourceRandomizer : MonoBehaviour
{
    #region Data

    [HideInInspector]
    public AudioSource[] Sources;

    private float lastPlayTime;

    #endregion

    #region Inspector

    // Set this to block replays for the set time
    public float Cooldown = -1;

    public float PitchFrom = 1;
    public float PitchTo = 1;

    public float PitchUpMaxDelay;
    public float PitchUpAmount;
   
    #endregion

    #region Properties

    public float TimeSinceLastPlay { get { return Time.time - lastPlayTime; } }

    #endregion
    #region Monobehaviour

    private int lastPlayId;

    public void Awake()
    {
        Sources = GetComponentsInChildren<AudioSource>();
    }

    public void Play()
    {
        Play(Vector3.zero);
    }

    public void Play(Vector3 pos, float pitchShift = 0)
    {
        // With the default Cooldown of -1 this never returns, since elapsed time is never
        // negative; a Cooldown of 0.2 drops any call made within 0.2 s of the last play.
        if (TimeSinceLastPlay <= Cooldown)
            return;

        if (Sources.Length == 0)
            return;

        AudioSource played = null;

        var previousPlayId = lastPlayId;
        // The counter is pre-incremented, so with 3 sources the first play uses index 1 and then
        // 2, 0, 1 and so on; with one source it is always index 0.
        played = Sources[(++lastPlayId)  % Sources.Length];

        // Quick replays climb in pitch: the new source takes the previous source's pitch plus
        // PitchUpAmount, clamped to 0–1.6, and pitchShift is ignored in this branch.
        if (PitchUpAmount != 0 && TimeSinceLastPlay < PitchUpMaxDelay)
        {
            var previousSource = Sources[(previousPlayId ) % Sources.Length];
            played.pitch = Mathf.Clamp(previousSource.pitch + PitchUpAmount, 0f, 1.6f);
        }
        else if (PitchFrom != PitchTo)
        {
            played.pitch = Random.Range(PitchFrom, PitchTo) + pitchShift;
        }
        else if (PitchUpAmount != 0 || PitchFrom != 1)
        {
            // A fixed pitch is written only when a pitch-up is set up or PitchFrom differs from 1,
            // which resets a climbed pitch; with the default settings each source keeps its own
            // pitch.
            played.pitch = PitchFrom + pitchShift;
        }

        played.Play();

        lastPlayTime = Time.time;
    }

    public void PlayDelayed(float delay)
    {
        if (delay > 0)
            StartCoroutine(_PlayDelayed(delay));
        else
            Play();
    }

    private IEnumerator _PlayDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        Play();
    }

    #endregion
}

public static class AudioSourceRandomizerExt
{
    public static void PlayOrNull(this AudioSourceRandomizer item)
    {
        if (item != null)
            item.Play();
    }

    public static void PlayOrNull(this AudioSourceRandomizer item, Vector3 pos, float pitchShift = 0f)
    {
        if (item != null)
            item.Play(pos, pitchShift);
    }
}
