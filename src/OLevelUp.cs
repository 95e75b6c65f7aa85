/*
 * Level-up overlay whose LateUpdate runs a fixed timeline from activation. The animated badge
 * tilts and settles, and the pulse and title pop in around 1.6 s. The level number changes partway
 * through the animator state. Deactivate leaves the object enabled so LateUpdate can play a 0.4 s
 * exit before calling Disable, and the overlay sends itself back after 4 s.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class OLevelUp : Overlay
{
    public MaskableGraphic TXT_Title;
    public SpriteRenderer IMG_Pulse;
    public DynamicTextSet DynamicText;
    public Animator Animator;
    public AudioSourceRandomizer Sound_Show;
    private Quaternion localRot;
    public override void Activate()
    {
        base.Activate();
        AudioSourceRandomizerExt.PlayOrNull(Sound_Show);
    }
    public override void Deactivate()
    {
        Deactivate_NoDisable();
    }
    public void Awake()
    {
        base.Awake();
        this.localRot = this.Animator.transform.localRotation;
        this.DynamicText.Initialise();
    }
    public void LateUpdate()
    {
        base.LateUpdate();
        if (!IsActive && TimeSinceDeactivation > 0.4f)
        {
            Disable();
            return;
        }
        // t spans the 4 s display; the rotations use InverseLerp(0, 1.1, t), so they ease over
        // about 4.4 s.
        float t = TimeSinceActivation / 4f;
        // exitProgress goes from 0 to 1 over the first 0.4 s after deactivation, shrinking the
        // badge and tipping it forward by up to 120 degrees.
        float exitProgress = (!IsActive) ? Mathf.InverseLerp(0f, 0.4f, TimeSinceDeactivation) : 0f;
        float x = TimeSinceActivation - 1.6f;
        TXT_Title.transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 5f, Mathf.InverseLerp(0f, 1f, x)) * ((!IsActive) ? Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(0.1f, 0.4f, TimeSinceDeactivation)) : 1f);
        Animator.transform.localScale = Vector3.one * ((!IsActive) ? Easing.PowerIn(1f, 0f, 2f, exitProgress) : Mathf.Lerp(1.1f, 1f, t));
        Animator.transform.localRotation = this.localRot * Quaternion.AngleAxis(Easing.PowerOut(-50f, 3f, 8f, Mathf.InverseLerp(0f, 1.1f, t)), Vector3.up) * Quaternion.AngleAxis(Easing.PowerOut(-10f, 0f, 3f, Mathf.InverseLerp(0f, 1.1f, t)) + Easing.PowerIn(0f, 120f, 2f, exitProgress), Vector3.right);
        var animatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
        DynamicText DynamicTextLevel = DynamicText.GetDynamic("Level");
        // The previous level shows until the animator state reaches 0.9 normalized time: with
        // CurrentLevel 5 the text reads 4 before that point and 5 after it.
        int shownLevel = Singleton<Game>.Instance.Rank.CurrentLevel + ((animatorStateInfo.normalizedTime < 0.9f) ? -1 : 0);
        DynamicTextLevel.SetValue(shownLevel.ToString());
        List<MaskableGraphic> textItems = DynamicTextLevel.GetTextItems();
        for (var i = 0; i < textItems.Count; i++)
        {
            var textItem = textItems[i];
            // The digits stay hidden until normalized time 0.38, then grow from half size over the
            // next 0.5 of normalized time.
            textItem.enabled = (animatorStateInfo.normalizedTime > 0.38f);
            textItem.transform.localScale = Vector3.one * Easing.PowerOut(0.5f, 1f, 6f, Mathf.InverseLerp(0f, 0.5f, animatorStateInfo.normalizedTime - 0.38f));
        }
        // Alpha ramps up from 1.2 s to 1.6 s after activation (x from -0.4 to 0), then is
        // multiplied by a falloff over the next 0.5 s while the pulse grows.
        float pulseAlpha = Mathf.InverseLerp(-0.4f, 0f, x) * Easing.PowerOut(1f, 0f, 3f, Mathf.InverseLerp(0f, 0.5f, x));
        IMG_Pulse.enabled = (pulseAlpha > float.Epsilon);
        IMG_Pulse.transform.localScale = Vector3.one * Easing.PowerOut(1f, 3f, 1.5f, Mathf.InverseLerp(0f, 0.7f, x));
        IMG_Pulse.color = IMG_Pulse.color.SetA(pulseAlpha);
        DynamicText.Push();
        if (IsActive && TimeSinceActivation > 4f)
        {
            SendBack();
        }
    }
}
