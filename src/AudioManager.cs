/*
 * Sets the game's audio state each frame from its UI. It picks a mixer snapshot, crossfades two
 * ambient sources to the clip of the current world stage or tavern, and lowers the music while any
 * silence started through BeginSilence is active. Silences are SilenceInstance objects that
 * callers keep and may end early with EndSilence. Update drops each silence once its out-fade has
 * finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioMixer Mixer;

    [Header("Snapshots")]
    public AudioMixerSnapshot UISnapshot;
    public AudioMixerSnapshot GameSnapshot;

    [Header("Audio")]
    public AudioSource MusicSource;
    /// <summary>
    /// Update reads indexes 0 and 1 directly when choosing a source, so this array needs at least
    /// two entries.
    /// </summary>
    public AudioSource[] AmbientSources = new AudioSource[2];

    [Header("Test")]
    public AudioSourceRandomizer DLGBeep;
    public AudioSourceRandomizer DLGShow;
    public AudioSourceRandomizer DLGHide;
    public AudioSourceRandomizer GenericConfirm;
    public AudioSourceRandomizer GenericCancel;
    public AudioSourceRandomizer GenericError;
    public AudioSourceRandomizer PurchaseItem;
    public AudioSourceRandomizer ResourceCollect;
    public AudioSourceRandomizer TechBuy;
    public AudioSourceRandomizer Achievement;
    public AudioSourceRandomizer AchievementBling;

    /// <summary>
    /// Null until the first SetSnapshot call, so that first call always starts a transition.
    /// </summary>
    private AudioMixerSnapshot snapshot;

    /// <summary>
    /// InFade is how long the music takes to fall. EndTime is when the silence stops holding.
    /// OutFade is how long the music takes to come back after EndTime.
    /// </summary>
    public class SilenceInstance
    {
        public float InFade;
        public float OutFade;
        public float EndTime;
    }

    private List<SilenceInstance> instances = new List<SilenceInstance>();

    public void SetSnapshot(AudioMixerSnapshot _snapshot)
    {
        if(snapshot != _snapshot) {
            snapshot = _snapshot;
            snapshot.TransitionTo(0.2f);
        }
    }

    /// <summary>
    /// Example: BeginSilence(2) fades the music out over 0.5 s and holds it silent until 2 s. It
    /// then brings the music back over the next 1 s, and the instance is removed at 3 s.
    /// </summary>
    public SilenceInstance BeginSilence(float duration, float inFade = 0.5f, float outFade = 1.0f)
    {
        SilenceInstance instance = new SilenceInstance()
        {
            EndTime = Time.time + duration,
            InFade = inFade,
            OutFade = outFade
        };

        instances.Add(instance);

        return instance;
    }

    /// <summary>
    /// Ends the hold now. A negative outFade keeps the instance's own value, and the music then
    /// returns over OutFade seconds.
    /// </summary>
    public void EndSilence(SilenceInstance instance, float outFade = -1f)
    {
        if(outFade >= 0) {
            instance.OutFade = outFade;
        }

        instance.EndTime = Time.time;
    }

    public void NotifySceneLoaded()
    {
        if(MusicSource != null) {
            MusicSource.Play();
        }
    }

    public void Update()
    {
        Game game = Singleton<Scene>.Instance.Game;
        CameraManager camera = Singleton<Scene>.Instance.CameraManager;
        // The game snapshot applies only when no tabs are opaque, the game UI is active and the
        // camera has no overlays. In every other case the UI snapshot is used.
        SetSnapshot(GUITabManager.OpaqueCount <= 0 && game.GameUI.IsActive && !camera.HasOverlays ? GameSnapshot : UISnapshot);

        // Handle ambient source
        AudioClip ambientClip = null;
        if (game.GameUI.WorldUI.IsActive)
        {
            var stage = game.Earth.Stage;
            ambientClip = stage == null ? null : stage.Sound_Ambient;
        }
        else if (game.GameUI.TavernUI.IsActive)
        {
            var tavern = game.Tavern.Tavern;
            ambientClip = tavern == null ? null : tavern.Sound_Ambient;
        }

        int ambientActive = -1;
        // With no clip, ambientActive stays -1 and every source fades out.
        if (ambientClip != null)
        {
            // Find a playing source with this clip
            ambientActive = AmbientSources.Length - 1;
            for (; ambientActive >= 0; ambientActive--)
            {
                if (AmbientSources[ambientActive].clip == ambientClip)
                {
                    break;
                }
            }

            // We might only just have begun fading in this clip; make sure there's at least 1 source
            // using it to play.
            if(ambientActive == -1) {
                // The quieter source takes the new clip, with ties going to source 1. The louder
                // source keeps fading out its old clip instead of cutting off.
                ambientActive = AmbientSources[0].volume < AmbientSources[1].volume ? 0 : 1;
                AmbientSources[ambientActive].clip = ambientClip;
            }
        }

        for (int i = 0; i < AmbientSources.Length; i++)
        {
            var src = AmbientSources[i];
            if (i == ambientActive)
            {
                if (!src.isPlaying && src.clip != null)
                {
                    src.Play();
                }
                // Volume moves by Time.deltaTime each frame, so a full fade in or out takes one
                // second.
                src.volume = Mathf.Clamp01(src.volume + Time.deltaTime);
            }
            else if (src.volume > 0f)
            {
                src.volume = Mathf.Clamp01(src.volume - Time.deltaTime);
                if (src.volume <= 0f)
                {
                    src.Stop();
                }
            }
        }

        // Handle silence instances
        if (MusicSource != null)
        {
            // inFade collects the shortest InFade of the silences still holding, and outFade the
            // longest OutFade of those fading back. The starting extremes mean that none were
            // seen.
            float inFade = float.MaxValue, outFade = float.MinValue;
            for (int i = 0; i < instances.Count; i++)
            {
                SilenceInstance instance = instances[i];
                // Remove
                if(Time.time >= instance.EndTime + instance.OutFade) {
                    // i-- keeps the loop from skipping the item that shifts into this slot.
                    instances.RemoveAt(i--);
                }
                // Fade in
                else if(Time.time <= instance.EndTime) {
                    inFade = Mathf.Min(inFade, instance.InFade);
                }
                // Fade out
                else {
                    outFade = Mathf.Max(outFade, instance.OutFade);
                }
            }

            // Any silence that is still holding wins over those fading back. A fade time of 0 uses
            // a step of 10, which the clamp turns into an instant jump.
            if (inFade < float.MaxValue)
            {
                MusicSource.volume = Mathf.Clamp01(MusicSource.volume - (inFade > 0 ? Time.deltaTime / inFade : 10f));
            }
            else
            {
                // With no silences at all, outFade stays at float.MinValue, so the music snaps
                // straight back to full volume.
                MusicSource.volume = Mathf.Clamp01(MusicSource.volume + (outFade > 0 ? Time.deltaTime / outFade : 10f));
            }
        }
    }
}
