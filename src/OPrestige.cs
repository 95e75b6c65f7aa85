/*
 * Prestige overlay that steps through stages on its own timeline while steering the camera from a
 * stage view to a snow globe and back. Update moves stage from 0 to 4 at timeline marks. At 2 s it
 * requests the end conversation, at 4 s it calls Game.Prestige, and at 7 s it reaches stage 3 and
 * announces the game start in the same frame. The timeline only advances while no conversation is
 * waiting. The camera modification, conversation and globe are set up in Activate and released in
 * Deactivate.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class OPrestige : Overlay
{
    public DynamicTextSet DynamicText;
    public CanvasGroup Group;
    public Image IMG_Overlay;
    [NonSerialized]
    public Transform SlowGlobe;
    public Transform PreBackground;
    public Camera GlobeCam;
    /// <summary>
    /// Stays true until stage 4, that is, until NotifyGameBegin has been sent.
    /// </summary>
    public bool IsBlocking
    {
        get
        {
            return this.stage <= 3;
        }
    }
    public float Timeline { get { return this.timeSinceActivate; } }
    private int stage;

    private CameraManager.Modification camModification;
    private Coordinator.ConversationExecution conversation;

    private float timeSinceActivate;

    public void Awake()
    {
        base.Awake();
        this.DynamicText.Initialise();
    }

    public override void Activate()
    {
        base.Activate();
        this.DynamicText.SetDynamic("PrestigeId", (Singleton<Game>.Instance.Stats.PrestigeCount + 1).ToString());
        this.DynamicText.Push();
        this.camModification = Singleton<Scene>.Instance.CameraManager.BeginModification();
        this.stage = 0;
        this.Group.alpha = 0f;
        this.timeSinceActivate = 0f;
        this.conversation = Singleton<Game>.Instance.Coordinator.NotifyPrestigeBegin();
        SR_SnowGlobe.Require();
    }

    public override void Deactivate()
    {
        Singleton<Scene>.Instance.CameraManager.EndModification(ref this.camModification, 0f);
        if (this.SlowGlobe != null)
        {
            this.SlowGlobe.gameObject.SetActive(false);
        }
        this.PreBackground.gameObject.SetActive(true);
        this.EndConversation();
        base.Deactivate();
    }

    public void Update()
    {
        var game = Singleton<Scene>.Instance.Game;
        var earth = game.Earth;
        var redStage = earth.Stages[0];
        var orangeStage = earth.Stages[3];
        if (stage == 0 && timeSinceActivate > 2f)
        {
            conversation = Singleton<Game>.Instance.Coordinator.NotifyPrestigeEnd();
            // If an end conversation was returned, the timeline is set back to exactly 2 s and
            // held there until the conversation stops waiting.
            if (conversation != null)
                this.timeSinceActivate = 2f;
            this.stage++;
        }
        if (stage == 1 && Timeline > 4f)
        {
            Singleton<Game>.Instance.Prestige();
            stage++;
        }
        if (stage == 2 && Timeline > 7f)
        {
            stage++;
        }
        // Stage 2 turns into 3 and then 4 in the same Update, because these checks run in order.
        if (stage == 3)
        {
            Singleton<Game>.Instance.Coordinator.NotifyGameBegin();
            stage++;
        }

        bool showConversation = false;
        if (conversation != null)
        {
            if (conversation.IsWaiting(false))
            {
                showConversation = true;
            }
            else
            {
                this.EndConversation();
            }
        }

        // The content fades in over 1.2–2 s and out over 2.7–3.3 s; at Timeline 3.0 the second
        // factor is (3.0-3.3)/(2.7-3.3) = 0.5.
        this.Group.alpha = Mathf.InverseLerp(1.2f, 2f, Timeline) * Mathf.InverseLerp(3.3f, 2.7f, Timeline);

        if (this.camModification != null)
        {
            // Offset and rotation are rebuilt from zero every frame, so the easing terms below set
            // the pose rather than add to it.
            camModification.Offset = Vector3.zero;
            camModification.Rotation = Quaternion.identity;
            // Up to the prestige call, the camera moves from the orange stage camera (Stages[3])
            // toward GlobeCam. From 3 s to 4 s it pushes 30 units forward while the white overlay
            // rises as fadeValue squared.
            if (stage <= 1)
            {
                Transform globeTransform = GlobeCam.transform;
                Transform stageTransform = orangeStage.Camera.transform;

                float zoomValue = Mathf.InverseLerp(0f, 2.2f, Timeline);
                float followValue = Mathf.InverseLerp(2f, 4f, Timeline);
                float fadeValue = Mathf.InverseLerp(3f, 4f, Timeline);

                camModification.Offset += (globeTransform.position - stageTransform.position) * Easing.PowerInOut(0f, 1f, 3f, zoomValue);

                float rotationValue = Easing.PowerInOut(0f, 1f, 3f, zoomValue);
                camModification.Rotation = Quaternion.Lerp(camModification.Rotation, globeTransform.rotation * Quaternion.Inverse(stageTransform.rotation), rotationValue);

                camModification.Offset += Vector3.forward * Easing.PowerIn(0f, 30f, 3f, fadeValue);

                SetColor(IMG_Overlay, Color.white * Mathf.Pow(Mathf.InverseLerp(0f, 1f, fadeValue), 2f));
            }
            else
            {
                // After prestige, the camera starts 15 units back and pitched by -45 degrees. Both
                // ease back to neutral by 6 s, while the white overlay clears between 5 s and 7 s.
                float moveValue = Mathf.InverseLerp(5f, 6f, Timeline);
                float followValue = Mathf.InverseLerp(4.3f, 6f, Timeline);
                float fadeValue = Mathf.InverseLerp(5f, 7f, Timeline);

                camModification.Offset += Vector3.forward * Easing.PowerOut(-15f, 0f, 3f, moveValue);
                camModification.Rotation *= Quaternion.AngleAxis(-45f, Vector3.right);
                camModification.Rotation *= Quaternion.AngleAxis(Easing.PowerInOut(0f, 45f, 3f, followValue), Vector3.right);

                SetColor(IMG_Overlay, Color.white * Mathf.Pow(Easing.PowerInOut(1f, 0f, 2f, fadeValue), 4f));
            }
        }

        // The globe is looked up every frame until found, because Activate only calls
        // SR_SnowGlobe.Require and GetInstance can still return null.
        if (SlowGlobe == null)
        {
            SR_SnowGlobe globe = SR_SnowGlobe.GetInstance();
            if (globe != null)
                SlowGlobe = globe.transform;
        }

        if (SlowGlobe != null)
        {
            SlowGlobe.localScale = Vector3.one * Easing.PowerOut(1.5f, 1f, 2f, Mathf.InverseLerp(0.3f, 0.7f, Timeline));
            // The globe replaces PreBackground 0.3 s in, and both are hidden once stage passes 1.
            SlowGlobe.gameObject.SetActive(Timeline > 0.3f && stage <= 1);
            PreBackground.gameObject.SetActive(Timeline < 0.3f && stage <= 1);
        }

        // While a conversation is waiting, the timeline freezes and the overlay does not send
        // itself back.
        if (!showConversation)
        {
            if (stage == 4 && IsActive)
            {
                SendBack();
                return;
            }
            this.timeSinceActivate += Time.deltaTime;
        }
    }

    private void SetColor(Image img, Color color)
    {
        img.enabled = color.a > 0f;
        img.color = color;
    }

    private void EndConversation()
    {
        if (conversation != null)
        {
            conversation.Dispose();
            conversation = null;
        }
    }
}
