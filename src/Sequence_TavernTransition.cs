/*
 * Runs a timed page that sweeps panels across the screen, switches the game to a target world
 * halfway through and closes itself at the end. Initialise picks the world, Update handles the
 * switch and the closing, and LateUpdate animates the panels and the dim.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sequence_TavernTransition : UIPage
{
    public Image Dim;
    public RectTransform[] Panels;
    public World TargetWorld;

    public AudioSourceRandomizer Sound_Begin;

    /// <summary>
    /// The sequence lasts 0.8 s in total, and the world changes after 0.4 s.
    /// </summary>
    public const float TDur = 3200.0f / 4000.0f;
    public const float HDur = 1600.0f / 4000.0f;

    public void Initialise(World targetWorld)
    {
        if (targetWorld == null)
        {
            var game = Game.Instance;
            // With no target given, it toggles between Earth and Tavern.
            targetWorld = game.World == game.Earth ? (World)game.Tavern : (World)game.Earth;
        }

        TargetWorld = targetWorld;

        Sound_Begin.PlayOrNull();
    }
    public void Update()
    {
        Scene.Instance.TimeQuality.RequireFrame();

        var game = Game.Instance;
        if (TimeSinceActivation > HDur && game.World != TargetWorld)
        {
            game.SetWorld(TargetWorld);
        }

        if (TimeSinceActivation > TDur)
        {
            SendBack();
        }
    }
    public void LateUpdate()
    {
        float t = Mathf.InverseLerp(0, TDur, TimeSinceActivation);

        for (int i = 0; i < Panels.Length; i++)
        {
            var panel = Panels[i];

            var pivot = panel.pivot;
            // Panels slide as their pivot moves from 2.5 to -1.5 across the whole sequence.
            pivot.x = Mathf.Lerp(2.5f, -1.5f, t);
            panel.pivot = pivot;
        }

        // The dim peaks at alpha 0.5 at t = 0.5 and is zero at both ends.
        Dim.color = Dim.color.SetA(0.5f * t * (1.0f - t) / 0.25f);
    }
}
