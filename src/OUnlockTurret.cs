/*
 * Overlay that shows off a newly unlocked tower. Initialise records the tower, plus a target stage
 * to switch to when the tower is not on its WEarth's active stage. LateUpdate hides the real
 * tower, spawns a copy of its type's prefab animator under Pivot, and eases that copy into a
 * show-off pose while the title, name, income and Animatables animate in. On deactivation the
 * foreground flashes. After 0.2 s the dim is removed, the copy is destroyed and the real tower is
 * re-enabled, and after 1 s the overlay disables itself.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class OUnlockTurret : Overlay
{
    /// <summary>
    /// Seconds after activation before the copy starts animating and the title begins to appear.
    /// </summary>
    public const float UIDelay = 0.8f;
    /// <summary>
    /// Normalized time at which the copy's animation is frozen.
    /// </summary>
    public const float PauseNTime = 0.99f;
    public MeshRenderer IMG_Glow;
    public UnityEngine.UI.Graphic TXT_Title;
    public Transform Pivot;
    public MeshRenderer Foreground;
    public UnityEngine.UI.Graphic[] Animatables;
    private Animator towerInstance;
    private Vector3 pivotScale;
    private ETower Tower;
    private Stage TargetStage;
    public AudioSourceRandomizer Sound;
    [HideInInspector]
    public TowerType TowerType;
    public DynamicTextSet DynamicText;
    public void Awake()
    {
        base.Awake();
        this.pivotScale = this.Pivot.localScale;
        this.DynamicText.Initialise();
    }
    public void Initialise(ETower tower)
    {
        DestroyTowerInstance();
        this.Tower = tower;
        this.TowerType = tower.Type;
        WEarth wearth = (this.Tower.Stage.World as WEarth);
        // TargetStage stays null when the tower's stage is already active, so Activate adds no
        // delay and no stage switch happens.
        this.TargetStage = (wearth.Stage != this.Tower.Stage) ? this.Tower.Stage : null;
    }
    public override void Disable()
    {
        DestroyTowerInstance();
        base.Disable();
    }
    public override void Activate()
    {
        base.Activate();

        if (this.TargetStage != null)
        {
            this.Delay(1f);
        }
    }
    public override void Deactivate()
    {
        Deactivate_NoDisable();
    }
    private void DestroyTowerInstance()
    {
        if (this.towerInstance != null)
        {
            // Re-enable the original tower
            if (Tower != null && Tower.Animator != null)
                Tower.Animator.gameObject.SetActive(true);
            UnityEngine.Object.Destroy(this.towerInstance.gameObject);
            this.towerInstance = null;
        }
    }

    public void LateUpdate()
    {
        base.LateUpdate();
        if (!this.IsActive && this.TimeSinceDeactivation > 1f)
        {
            this.Disable();
            return;
        }
        Material material = this.Foreground.material;
        // The foreground stays clear while active. After deactivation it rises over 0.2 s and
        // falls back to clear by 1 s: at 0.6 s the alpha is 1 × (0.6-1)/(0.2-1) = 0.5.
        Color color = material.color.SetA((!this.IsActive) ? (Mathf.InverseLerp(0f, 0.2f, this.TimeSinceDeactivation) * Mathf.InverseLerp(1f, 0.2f, this.TimeSinceDeactivation)) : 0f);
        material.color = color;
        this.Foreground.enabled = (color.a > 0f);

        // From 0.2 s after deactivation these calls repeat every frame; both return early once
        // their instance is null.
        bool towerTransitionDone = !this.IsActive && this.TimeSinceDeactivation > 0.2f;
        if (towerTransitionDone)
        {
            this.RemoveDim();
            this.DestroyTowerInstance();
        }
        this.IMG_Glow.enabled = !towerTransitionDone;
        Material glowMaterial = this.IMG_Glow.material;
        glowMaterial.color = glowMaterial.color.SetA(Mathf.InverseLerp(0f, 0.5f, this.TimeSinceActivation));

        float moveOffset = 0.0f;
        if (this.TargetStage != null)
        {
            WEarth wearth = (this.TargetStage.World as WEarth);
            // The stage switch fires once TimeSinceActivation reaches -UIDelay, which is 0.8 s
            // before the copy appears at zero.
            if (wearth.Stage != this.TargetStage && this.TimeSinceActivation >= -OUnlockTurret.UIDelay)
            {
                wearth.SetActiveStage(this.TargetStage, true);
            }
        }

        bool towerShown = this.TimeSinceActivation - moveOffset >= 0f;
        if (this.IsActive)
        {
            // The copy is created once per activation, inactive and at speed 0 so it holds its
            // first pose; the block below activates it in the same frame.
            if (towerShown && this.Tower.Animator != null && this.towerInstance == null)
            {
                Tower.SetVisible(true);
                this.towerInstance = this.Tower.Type.Prefab.Animator.Instantiate(this.Pivot, true, true);
                this.towerInstance.gameObject.SetActive(false);
                this.towerInstance.speed = 0f;
                this.Sound.PlayOrNull();
                Singleton<Scene>.Instance.AudioManager.BeginSilence(4.5f, 0.3f, 1.5f);
            }
        }
        if (this.towerInstance != null)
        {
            this.towerInstance.gameObject.SetActive(towerShown);
            if (this.Tower != null && this.Tower.Animator != null)
            {
                // Only one of the real tower and the copy is visible at any time.
                this.Tower.Animator.gameObject.SetActive(!towerShown);
            }
            if (towerShown)
            {
                AnimatorStateInfo currentAnimatorStateInfo = this.towerInstance.GetCurrentAnimatorStateInfo(0);
                // Pinning the state at 0.99 and stopping it keeps the copy on its final pose
                // instead of letting it reach the clip's end.
                if (currentAnimatorStateInfo.normalizedTime >= OUnlockTurret.PauseNTime)
                {
                    this.towerInstance.Play(currentAnimatorStateInfo.shortNameHash, 0, OUnlockTurret.PauseNTime);
                    this.towerInstance.speed = 0f;
                }
                else if (this.TimeSinceActivation - moveOffset > OUnlockTurret.UIDelay)
                {
                    this.towerInstance.speed = 0.5f;
                }
            }
        }

        // Text timing starts UIDelay after activation: the title bubble-eases in over 1 s and
        // shrinks within 0.2 s of deactivation.
        var timeSinceActivate = this.TimeSinceActivation - OUnlockTurret.UIDelay - moveOffset;

        this.TXT_Title.transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 5f, Mathf.InverseLerp(0f, 1f, timeSinceActivate)) * ((!this.IsActive) ? Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(0f, 0.2f, this.TimeSinceDeactivation)) : 1f);
        var towerName = this.DynamicText.GetDynamic("Tower");
        towerName.SetValue(TowerType.Display.Name);
        var income = this.DynamicText.GetDynamic("Income");
        income.SetValue(UIGame.StringifyValue(Singleton<Game>.Instance.EstimateIncomePerSecond(this.TowerType), true));
        
        for (int i = 0; i < this.Animatables.Length; i++)
        {
            // Each Animatable starts 0.25 s after the previous one, giving delays of 0.25, 0.5 and
            // 0.75 s for the first three.
            this.AnimateIn(Animatables[i], 0.25f * (1 + i));
        }

        CameraManager cameraManager = Singleton<Scene>.Instance.CameraManager;
        Camera mainCamera = cameraManager.MainCamera;
        Camera overlayCamera = cameraManager.OverlayCamera;
        if (this.towerInstance != null)
        {
            Transform towerTransform = this.Tower.Animator.transform;
            Transform pivotTransform = this.towerInstance.transform;
            // Pivot is reset to its Awake scale every frame before the copy's pose is recomputed.
            this.Pivot.localScale = this.pivotScale;
            mainCamera.Transform(this.Tower.transform, overlayCamera, pivotTransform);

            // poseBlend goes from 0 to 1 over the first 0.4 s. At 0 the copy keeps the pose from
            // mainCamera.Transform, apart from the ShowoffScale and ShowOffRotation factors. At 1
            // it has the tower's scale times ShowoffScale, ShowOffOffset as its position, and
            // ShowOffRotation times the tower's rotation.
            float poseBlend = Easing.PowerIn(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.4f, this.TimeSinceActivation - moveOffset));
            pivotTransform.localScale = (Tower.Type.ShowoffScale * Vector3.Lerp(pivotTransform.localScale, Tower.Animator.transform.localScale, poseBlend));
            pivotTransform.localPosition = (Vector3.Lerp(pivotTransform.localPosition, this.Tower.Type.ShowOffOffset, poseBlend));
            pivotTransform.localRotation = (Tower.Type.ShowOffRotation * towerTransform.localRotation * Quaternion.Lerp(Quaternion.Inverse(towerTransform.localRotation) * pivotTransform.localRotation, Quaternion.identity, poseBlend));

            float pulseProgress = Mathf.InverseLerp(0.4f, 1.4f, this.TimeSinceActivation - moveOffset);
            // The bounce runs from 0.4 s to 1.4 s with amplitude 0.2 × 0.001^p, which is about
            // 0.006 at p = 0.5.
            pivotTransform.localScale *= (1f + 0.2f * Mathf.Sin(pulseProgress * 50f) * Mathf.Pow(0.001f, pulseProgress)) * 1f;
        }

        this.DynamicText.Push();

        if (this.IsActive && this.TimeSinceActivation - moveOffset > 4f)
        {
            this.SendBack();
        }
    }

    /// <summary>
    /// Staggers each text item of a DynamicText by a further 0.05 s.
    /// </summary>
    private void AnimateIn(DynamicText texts, float delay)
    {
        List<UnityEngine.UI.MaskableGraphic> textItems = texts.GetTextItems();
        for(int i = 0; i < textItems.Count; i++)
        {
            AnimateIn(textItems[i], delay + 0.05f * i);
        }
    }

    private void AnimateIn(UnityEngine.UI.Graphic text, float delay)
    {
        text.transform.localScale = Vector3.one * Easing.PowerIn(0f, 1f, 2f, GetActivation(0.3f, 0.2f, OUnlockTurret.UIDelay + delay, delay / 2f));
    }
}
