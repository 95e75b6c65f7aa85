/*
 * Builds a family of modal dialogs on top of UIPage. Each dialog opens through page navigation and
 * closes through SendBack, and plays its own open and close animation from TimeSinceActivation or
 * TimeSinceDeactivation in LateUpdate. Deactivate leaves the object enabled so the close animation
 * can run, and UpdateAnimation switches it off once its own close time has passed.
 * DialogBoxManager fades a shared dim layer while any dialog is active and sends the current
 * dialog back when the backdrop is clicked. Subclasses add callbacks (bool or enum results), text
 * baking through DynamicTextSet, and resource payouts that are held on screen and then released
 * when the dialog closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

#pragma warning disable 649

/// <summary>
/// A dialog box (centered on the self, with scaling animation).
/// </summary>
public class DialogBox : UIPage, IPointerClickHandler
{
    /// <summary>
    /// When false, clicks on the dialog are marked used in OnPointerClick; when true, that handler
    /// does nothing with the click.
    /// </summary>
    public bool TapToCancel;

    /// <summary>
    /// Navigate to this element if it is not already active.
    /// </summary>
    public virtual void Show()
    {
        if (!IsActive)
        {
            NavigateToSelf();
        }
    }

    /// <summary>
    /// Hide using the back one, but only if we are in the active state.
    /// </summary>
    public virtual void Hide()
    {
        if (IsActive)
        {
            SendBack();
        }
    }

    public override void Activate()
    {
        // Raises the scene's time-quality requirement while a dialog opens; Deactivate lowers it
        // to 0.4.
        Singleton<Scene>.Instance.TimeQuality.Require(0.5f);
        base.Activate();
    }

    public override void Deactivate()
    {
        // Uses the variant that keeps the GameObject enabled, so UpdateAnimation can still play
        // the close scale and disable the object itself after 0.3 seconds.
        Deactivate_NoDisable();
        Singleton<Scene>.Instance.TimeQuality.Require(0.4f);
    }

    public void LateUpdate()
    {
        UpdateAnimation();
    }

    /// <summary>
    /// Called during LateUpdate.
    /// </summary>
    public virtual void UpdateAnimation()
    {
        // Centered
        if (IsActive)
        {
            // Opening: the first term eases toward 1 and the second adds up to 0.05 over the first
            // 0.3 seconds, then PowerInOut eases that value to 1 between 0.3 and 0.65 seconds.
            transform.localScale = Vector3.one * Easing.PowerInOut(
                Easing.PowerOut(0f, 1f, 12f, Mathf2.Unlerp(0f, 0.3f, TimeSinceActivation)) + 
                Easing.PowerOut(0f, 0.05f, 2f, Mathf2.Unlerp(0f, 0.3f, TimeSinceActivation)), 1f, 2f, Mathf2.Unlerp(0.3f, 0.65f, TimeSinceActivation));
        }
        else
        {
            // Closing: the scale eases from 1 down to 0 over the first 0.25 seconds after
            // deactivation, finishing just before the 0.3-second switch-off below.
            transform.localScale = Vector3.one * Easing.PowerIn(1f, 0f, 3f, Mathf2.Unlerp(0f, 0.25f, TimeSinceDeactivation));
        }

        // When the close animation is complete...
        if (!IsActive && TimeSinceDeactivation > 0.3f)
        {
            // Runs only after the 0.25-second shrink, so the dialog is never cut off
            // mid-animation.
            gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!TapToCancel)
        {
            // Marks the click as used so it counts as handled on the dialog itself.
            eventData.Use();
            return;
        }
    }
}

/// <summary>
/// Owns the dim layer behind dialogs and handles clicks on the backdrop by sending the active
/// dialog back.
/// </summary>
public class DialogBoxManager : GUISubManager, IPointerClickHandler
{
    public ColourStack DimPanel;
    /// <summary>
    /// Created lazily the first time a dialog is active, then kept for good; only its alpha changes
    /// afterwards.
    /// </summary>
    private ColourStack.Instance dimInstance;

    public void LateUpdate()
    {
        if (DimPanel != null && Active != null && dimInstance == null)
        {
            // Starts fully transparent with an unbounded lifetime, so the alpha can fade in from 0
            // instead of popping.
            dimInstance = DimPanel.AddInstance(new Color(0f, 0f, 0f, 0f), 0f, float.MaxValue, 0f);
        }
        if (dimInstance != null)
        {
            // Moves alpha toward 0.7 while a dialog is active and toward 0 otherwise, at a rate of
            // deltaTime×4. At time zero after a level load the step is 1, so the dim is reached at
            // once.
            dimInstance.Tint.a = Easing.ConstantRate(dimInstance.Tint.a, Active != null ? 0.7f : 0f, Time.timeSinceLevelLoad != 0f ? Time.deltaTime * 4f : 1f);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Ignores backdrop clicks in the first 0.3 seconds, which matches the DialogBox opening
        // scale time, so the click that opened a dialog cannot close it at once.
        if (Active != null && Active.TimeSinceActivation < 0.3f)
        {
            return;
        }

        // Attempt to send the current leaf node to its parent
        SendBack();
    }
}

/// <summary>
/// Message box that points the player at a target, either a tech item or a UI page, and can jump to
/// it when the action button is pressed.
/// </summary>
public class DLG_ActionBox : DLG_MessageBox
{

#pragma warning disable 0649 // For unused variables
    
    public UnityEngine.UI.Text TXT_Cue;
    /// <summary>
    /// Set by Initialise and cleared once it has been acted on or dismissed. Whether it is still
    /// set when Hide runs decides between the accept and deny sounds.
    /// </summary>
    public UnityEngine.MonoBehaviour Target;
    public TMP_Text TMP_Title;
    public TMP_Text TMP_Text;
    public TMP_Text TMP_Cue;
    public UnityEngine.UI.Image IMG_Glow;
    public Gradient GRAD_Glow;
    public Transform RT_ActionBtn;
    public AnimationCurve BtnRotation;
    public AudioSourceRandomizer Sound_Deny;
    public AudioSourceRandomizer Sound_Accept;

#pragma warning restore 0649

    /// <summary>
    /// Fills both the legacy Text and TextMeshPro fields that are assigned, so one prefab can use
    /// either kind. The base call always uses the fixed button label given here.
    /// </summary>
    public void Initialise(string title, string text, string cue, MonoBehaviour target, Sprite icon = null)
    {
        Target = target;
        Debug.Log("DLG_ActionBox----title = "+title);
        Debug.Log("DLG_ActionBox----text = "+text);
        base.Initialise(title, text, icon, "好");
        if (TXT_Cue != null)
        {
            TXT_Cue.text = cue;
        }   

        if (TMP_Title != null)
        {
            TMP_Title.text = title;
        }
        if (TMP_Text != null)
        {
            TMP_Text.text = text;
        }
        if (TMP_Cue != null)
        {
            TMP_Cue.text = cue;
        }
    }

    public void Update()
    {
        if (IMG_Glow != null)
        {
            // Loops through the glow gradient once every 4 seconds of game time.
            IMG_Glow.color = GRAD_Glow.Evaluate((Time.time / 4f) % 1f);
        }

        // The rotation curve is sampled over a repeating 10-second cycle. RT_ActionBtn is used
        // without a null check, so it must be assigned.
        float t = Time.time % 10f;
        RT_ActionBtn.localRotation = Quaternion.AngleAxis(BtnRotation.Evaluate(t), Vector3.forward);
    }

    public void ShowAction()
    {
        // Navigates to the target first. Target is then cleared before Hide, so the Hide override
        // plays the accept sound instead of the deny sound.
        ShowAction(Target);

        if (Target != null)
        {
            Sound_Accept.PlayOrNull();
            Target = null;
        }

        Hide();
    }

    public override void Hide()
    {
        // Target is still set only when the box closes without ShowAction, and that path plays the
        // deny sound.
        base.Hide();
        if (Target != null)
        {
            Sound_Deny.PlayOrNull();
            Target = null;
        }
    }

    /// <summary>
    /// Static so other dialogs can jump to a target without an action box, as
    /// DLG_IdleIncome.OpenUpgrades does.
    /// </summary>
    public static void ShowAction(MonoBehaviour Target)
    {
        // For completed techs, open the upgrades screen
        Game Game = Singleton<Scene>.Instance.Game;
        UIGame UIGame = Game.GameUI;
        UIWorld UIWorld = UIGame.WorldUI;
        if (Target is TechItem)
        {
            TechItem Tech = (TechItem)Target;
            // The game UI must be active before one of its tabs can be navigated to.
            if (!UIGame.IsActive)
            {
                UIGame.NavigateToSelf();
            }
            UITTech UIOptions = null;
            UITechItem Item = null;
            // Looks in the Upgrades tab first and then the Offers tab, stopping at the first tab
            // that holds an item for this tech. If neither does, UIOptions is left on the Offers
            // tab and Item stays null.
            for (int i = 0; i < 2; i++)
            {
                UIOptions = (i == 0) ? UIWorld.TAB_Upgrades : UIWorld.TAB_Offers;
                Item = UIOptions.GetItem(Tech);
                if (Item != null)
                {
                    break;
                }
            }
            if (Item != null)
            {
                if (!UIOptions.IsActive)
                {
                    UIOptions.NavigateToSelf();
                }

                Item.Flash(1.3f);               
            }
            else
            {
                Debug.LogError("Unable to find item " + Tech);
            }
        }
        else if (Target is UIPage)
        {
            // Gathers the target and then every UIPage on its ancestors, from the nearest parent
            // outward. The loop starts at the parent, so the target is not added twice.
            List<UIPage> Pages = new List<UIPage>();
            Pages.Add((UIPage)Target);
            // Navigate to the target
            for (Transform T = Pages[0].transform.parent; T != null; T = T.transform.parent)
            {
                UIPage Page = T.GetComponent<UIPage>();
                if (Page != null)
                {
                    Pages.Add(Page);
                }
            }
            // Walks the list backwards, so the outermost page is navigated to first and each inner
            // page opens inside an already active parent.
            for (int i = Pages.Count - 1; i >= 0; --i)
            {
                UIPage Item = Pages[i];
                Item.AttemptNavigateToSelf();
            }
        }
        else
        {
            Debug.LogError("Unable to perform action " + Target);
        }
    }

    public override void UpdateAnimation()
    {
        // Kept at zero here; the subtraction below keeps the same shape as the delayed close in
        // DLG_IdleIncome.
        float secondsDelay = 0f;
        // Since this element is a child of (not the self), we can simply pivot it to animate
        RectTransform anchor = (RectTransform)transform;
        Vector2 anchorPivot = anchor.pivot;
        if (IsActive)
        {
            // Opening: the inner ease drops from 1.5 toward 0.3 over 0.6 seconds, and the outer
            // ease brings that offset to 0 over 1 second, so the box settles at a pivot of 0.5.
            anchorPivot.y = 0.5f + Easing.PowerOut(
                Easing.PowerOut(1.5f, 0.3f, 5f, Mathf2.Unlerp(0f, 0.6f, TimeSinceActivation)),
                0f, 10f, Mathf2.Unlerp(0f, 1f, TimeSinceActivation));
            // Dividing by a value that eases from 0.8 to 1 starts the box at 1.25 scale and
            // shrinks it to 1 over 0.6 seconds.
            anchor.localScale = Vector3.one / Easing.PowerOut(0.8f, 1f, 5f, Mathf2.Unlerp(0f, 0.6f, TimeSinceActivation));
        }
        else
        {
            // Closing: the two terms add up to 1.5 over 0.3 seconds, moving the pivot from 0.5
            // toward 2.0 while the scale grows toward 2 on the next line.
            anchorPivot.y = 0.5f + Easing.PowerIn(0f, 1f, 1.5f, Mathf2.Unlerp(0f, 0.3f, TimeSinceDeactivation - secondsDelay)) + Easing.PowerIn(0f, 0.5f, 2f, Mathf2.Unlerp(0f, 0.3f, TimeSinceDeactivation - secondsDelay));
            anchor.localScale = Vector3.one / Easing.PowerIn(1f, 0.5f, 1.5f, Mathf2.Unlerp(0f, 0.3f, TimeSinceDeactivation - secondsDelay));
        }
        anchor.pivot = anchorPivot;

        // When the close animation is complete...
        if (!IsActive && TimeSinceDeactivation > secondsDelay + 0.3f)
        {
            // Disable, not SetActive, ends this subclass's close animation once its 0.3 seconds
            // have passed.
            Disable();
        }
    }
}

/// <summary>
/// Asks the player to choose between local and cloud save metadata and reports the choice, or a
/// cancel, through a callback.
/// </summary>
public class DLG_CloudConflict : DialogBox
{
    public DynamicTextSet DynamicText;
    public UnityEngine.UI.Graphic IMG_CCorrupt;
    public UnityEngine.UI.Graphic IMG_LCorrupt;

    private GameMeta local, cloud; // The entire meta data sets
    /// <summary>
    /// Never cleared, so the same callback receives each later result from this dialog as well.
    /// </summary>
    public Action<Results> OnResult; // The delayed Call back

    public enum Results
    {
        Cancel,
        Local,
        Cloud,
    }

    public void InitialiseAndShow(GameMeta local, GameMeta cloud, Action<Results> onResult)
    {
        // Opens the dialog first; the callback is stored only at the end, through Show(onResult).
        Show();

        this.local = local;
        this.cloud = cloud;
        // Require and Push bracket the SetDynamic calls so the cloud and local values are baked
        // into the text in a single push.
        DynamicText.Require();
        // The prefixes give keys such as "CDevice" and "LStd", so one text set can hold both
        // columns.
        SetData(cloud, "C");
        SetData(local, "L");
        DynamicText.Push();

        if (IMG_CCorrupt != null)
        {
            // The warning image is shown for a save that is either corrupt or incompatible.
            IMG_CCorrupt.gameObject.SetActive(cloud.IsCorrupt || cloud.Incompatible);
        }

        if (IMG_LCorrupt != null)
        {
            IMG_LCorrupt.gameObject.SetActive(local.IsCorrupt || local.Incompatible);
        }

        Show(onResult);
    }

    private void SetData(GameMeta meta, string prefix)
    {
        DynamicText.SetDynamic(prefix + "Device", meta.DeviceName);
        DynamicText.SetDynamic(prefix + "Std", UIGame.StringifyValue(meta.Resource_Standard));
        DynamicText.SetDynamic(prefix + "Prem", UIGame.StringifyValue(meta.Resource_Premium));
        DynamicText.SetDynamic(prefix + "Pres", UIGame.StringifyValue(meta.Resource_Prestige));
        DynamicText.SetDynamic(prefix + "Time", UIGame.StringifyTime(meta.PlayTime));
        // Written as day/month/year with no zero padding.
        DynamicText.SetDynamic(prefix + "Date", meta.UpdateTime.Day + "/" + meta.UpdateTime.Month + "/" + meta.UpdateTime.Year);
    }

    /// <summary>
    /// Only stores the callback; this does not open the dialog, unlike the inherited parameterless
    /// Show.
    /// </summary>
    public void Show(Action<Results> onResult)
    {
        OnResult = onResult;
    }

    public override void Hide()
    {
        // Cancel
        if (OnResult != null)
        {
            // Every Hide through this override reports Cancel, including back navigation and
            // backdrop clicks.
            OnResult(Results.Cancel);
        }
        base.Hide();
    }


    public void ConfirmLocal()
    {
        // Ignores presses while inactive or in the first half second after opening, so a stray tap
        // during the open animation cannot pick a save.
        if (!IsActive || TimeSinceActivation < 0.5f)
        {
            return;
        }
        if (OnResult != null)
        {
            OnResult(Results.Local);
        }
        // Calls the base Hide directly to skip the override, which would also report Cancel after
        // Local.
        base.Hide();
    }


    public void ConfirmCloud()
    {
        if (!IsActive || TimeSinceActivation < 0.5f)
        {
            return;
        }
        if (OnResult != null)
        {
            OnResult(Results.Cloud);
        }
        // Calls the base Hide directly for the same reason, so only Cloud is reported.
        base.Hide();
    }
}

/// <summary>
/// Shows up to five code slots. A slot shows a code name only when its index is among the randomly
/// drawn codes.
/// </summary>
public class DLG_Codes : DialogBox
{
    public UICodeItem ItemPrefab;
    [NonSerialized]
    public UICodeItem[] CodeItems;

    public void Awake()
    {
        base.Awake();
        if (ItemPrefab != null)
        {
            // Hides the template so only the instantiated copies are seen.
            ItemPrefab.gameObject.SetActive(false);
        }
    }

    public override void Activate()
    {
        TechnologyGame Tech = Singleton<Game>.Instance.Technology;

        int UnlockedCodes = Tech.State.UnlockedCodes;
        // Caps the number of random draws at the five slots. With no unlocked codes, no draws
        // happen and every slot gets an empty name.
        int Count = Mathf.Min(5, UnlockedCodes);

        // Instantiate the code items
        if (CodeItems == null)
        {
            // The items are built once, on the first activation, and reused after that.
            CodeItems = new UICodeItem[5];
            for (int i = 0; i < CodeItems.Length; ++i)
            {
                CodeItems[i] = ItemPrefab.Instantiate(transform, true, true);
                // Places slots in the order 0, 2, 4, 1, 3 of a three-over-two grid. Row 0 holds
                // indices 0 to 2 at x = 340, 0 and -340 with y = 140; row 1 holds indices 3 and 4
                // at x = 170 and -170 with y = -300.
                int index = (i * 2) % 5;
                int row = index / 3;
                int col = index % 3;
                int countRow = row != 0 ? 2 : 3;
                CodeItems[i].transform.localPosition = new Vector3(-340f * (col - (float)(countRow - 1) / 2), row != 0 ? -300 : 140, 0f);
            }
        }
        // Shuffle in some random codes
        List<int> Ints = new List<int>();
        for (int i = 0; i < Count; ++i)
        {
            // The draws may repeat, in which case fewer slots get a name than Count.
            Ints.Add(Tech.GetRandomCode(i));
        }

        // Assign names to the codes
        for (int i = 0; i < CodeItems.Length; ++i)
        {
            // A slot gets its code name only if its index was drawn; the other slots are cleared
            // to an empty string.
            CodeItems[i].Initialise(Ints.Contains(i) ? Tech.GetCodeName(i) : string.Empty);
        }

        base.Activate();
    }
}

/// <summary>
/// Yes/no message box that reports true from Confirm and false from any other way of closing.
/// </summary>
public class DLG_Confirm : DLG_MessageBox
{
    public Action<bool> OnResult;

    public void Show(Action<bool> onResult)
    {
        OnResult = onResult;
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();

        // Method gets called at least once, regardless of the state transition
        if (OnResult != null)
        {
            // Reports false after the base close, on any close that does not come through Confirm.
            OnResult(false);
        }
    }

    public void Confirm()
    {
        if (OnResult != null)
        {
            // Reports true before closing. The close then calls the base Hide directly, so this
            // override's false report is skipped.
            OnResult(true);
        }
        base.Hide();
    }

    public void Cancel()
    {
        // Goes through the override so the false result is reported.
        Hide();
    }
}

/// <summary>
/// Welcome-back dialog that counts up the idle income earned while away, then pays it out from the
/// button that closed it, and can double it through a rewarded ad.
/// </summary>
public class DLG_IdleIncome : DLG_MessageBox
{
    private bool isIdle;
    private SimTime simTime;
    public TechItem IdleUpgrade; // Whatever idle upgrade affects our income
    public UnityEngine.UI.Button BTN_Claim; // This is used to calculated whether or not this is claim or not
    public UnityEngine.UI.Button BTN_Double;
    public UnityEngine.UI.Image IMG_ClaimFill;
    private Rect IMG_ClaimFillRect;
    public UnityEngine.UI.Image IMG_ClaimGlow;
    /// <summary>
    /// -1 means the double button has not been enabled yet. It becomes the time the rewarded ad was
    /// first seen ready, and it stays fixed after that.
    /// </summary>
    private float doubleTime = -1f;
    public UnityEngine.UI.Image IMG_DoubleGlow;
    public RectTransform RT_Gems; // The Claim rewards
    public RectTransform RT_Souls;
    public DynamicTextSet DynamicText; // To bake the values into the text
    private CameraManager.Modification camModification;
    /// <summary>
    /// A display hold on the standard resource. It exists only between Initialise, for a positive
    /// income, and the end of the modifier in Deactivate.
    /// </summary>
    private ResourceItem.Modifier scrapModif;
    /// <summary>
    /// Chooses which button the payout floats from and which glow stays lit while closing.
    /// </summary>
    private bool isDoubled;
    public AudioSourceRandomizer Sound_Tick;
    public AudioSourceRandomizer Sound_Claim;
    public AudioSourceRandomizer Sound_Double;
    public AudioSourceRandomizer Sound_Collect;

    public Game Game
    {
        get
        {
            return Singleton<Game>.Instance;
        }
    }

#pragma warning restore 0649

    public float TimeSinceDouble
    {
        get
        {
            return Time.time - doubleTime;
        }
    }

    public bool IsClaim
    {
        get
        {
            // The claim variant, known by an assigned claim button, holds its elements 0.4 seconds
            // longer when closing.
            return BTN_Claim != null;
        }
    }

    public void Awake()
    {
        base.Awake();
        if (IMG_ClaimFill != null)
        {
            // Keeps the original fill rect, so each frame's fill is computed from it and not from
            // the previous frame's shrunk rect.
            IMG_ClaimFillRect = IMG_ClaimFill.rectTransform.GetAnchorRect();
        }
    }

    public override void Activate()
    {
        // Zoom to the center
        camModification = Singleton<Scene>.Instance.CameraManager.BeginModification(new Vector3(0f, 0f, 0.2f), Quaternion.AngleAxis(1.5f, Vector3.right), 0f, float.MaxValue);
        isDoubled = false;
        base.Activate();
    }

    public override void Deactivate()
    {
        Singleton<Scene>.Instance.CameraManager.EndModification(ref camModification);
        // scrapModif exists only when Initialise found a positive amount. The payout, already
        // credited by Game.UpdateTimePassed, floats up from whichever button closed the dialog.
        if (scrapModif != null)
        {
            // Float up some cash 
            UnityEngine.UI.Button BTN_Target = !isDoubled ? BTN_Claim : BTN_Double;
            if (BTN_Target != null)
            {
                RectTransform RT_Target = (RectTransform)BTN_Target.transform;
                Game.Deliver(new Game.ResourceDelivery(
                    new ResourceSet(Currency.Standard, scrapModif.Amount), 1f)
                    .SetSource(RT_Target)
                    .SetSourceRadius(1f)
                    .SetSound(Sound_Collect), false);
            }

            EndModifier(ref scrapModif);
        }
        base.Deactivate();
    }

    public void Initialise(bool _isIdle, bool _isCapped, SimTime dt)
    {
        isIdle = _isIdle;
        simTime = dt;
        
        DynamicText.Require();

        if (RT_Gems != null && RT_Souls != null)
        {
            DynamicText.SetDynamic("Gems", UIGame.StringifyValue(dt.DeferredIncomePrem.Amount));
            DynamicText.SetDynamic("Souls", UIGame.StringifyValue(dt.DeferredIncomePrest.Amount));

            // Each reward row is shown only for a positive amount.
            RT_Gems.gameObject.SetActive(dt.DeferredIncomePrem.Amount > 0);
            RT_Souls.gameObject.SetActive(dt.DeferredIncomePrest.Amount > 0);

            bool bothShown = RT_Gems.gameObject.activeSelf && RT_Souls.gameObject.activeSelf;
            // When both rows are shown they sit at x = -250 and 250; a single row is centred at x
            // = 0.
            RT_Gems.localPosition = RT_Gems.localPosition.YZ().X(!bothShown ? 0 : -250);
            RT_Souls.localPosition = RT_Souls.localPosition.YZ().X(!bothShown ? 0 : 250);
        }

        // Lump idle and burst
        ResourceSet income = simTime.DeferredIncomeStd;

        // In case there's an idle upgrade to be purcahsed, maake the title indicate as such
        bool idleCap = IdleUpgrade.PurchaseCount == 0 || (!IdleUpgrade.IsComplete && Singleton<Game>.Instance.CanAfford(IdleUpgrade.GetLevelData().Cost));
        
        // If the idle upgrade has never been bought, this shows the welcome text. Otherwise it
        // shows the income text, plus the upgrade hint when income was capped and the upgrade can
        // still be bought.
        if (IdleUpgrade.PurchaseCount == 0)
        {
            base.Initialise("欢迎回来", "解锁碎片收集程序，在您外出时收集碎片!");
        }
        else
        {
            base.Initialise("闲置收入", "你离开的时候得到了 " + income + "!" +
                ((_isCapped && idleCap) ? "\n升级碎片收集器以获取更多" : string.Empty));

            AndroidJavaClass adTools = new AndroidJavaClass("com.quararix.toutiaoads.Ads");
            // Calls a static Java method through AndroidJavaClass, so this path runs only on
            // Android.
            adTools.CallStatic("ShowFullScreenVideo");
        }

        // Releases any hold left from an earlier showing before a new one is created.
        EndModifier(ref scrapModif);
        if (income.Amount > 0)
        {
            ResourceItem scraps = Game.GetResource(Currency.Standard);
            // The float.MaxValue delay holds the amount back until EndModifier restarts it; the
            // hold then ends at once and the delivery floating up from the button shows it.
            scrapModif = scraps.CreateDisplayModifier(income.Amount, 0f, float.MaxValue);
        }
    }

    public void LateUpdate()
    {
        base.LateUpdate();

        ResourceSet standardSet = simTime.DeferredIncomeStd;

        // The count-up progress: 0 until 0.8 seconds after opening and 1 at 2 seconds, with
        // Mathf.InverseLerp clamping outside that span.
        float count = Mathf.InverseLerp(0.8f, 2f, TimeSinceActivation);

        // The double button is enabled only once, the first time a rewarded ad is ready and there
        // is positive income.
        if(doubleTime == -1f && simTime.DeferredIncomeStd.Amount > 0f) 
        {
            // Watch the ad sweep in...
            if (Singleton<Scene>.Instance.AdvertManager.RewardReady)
            {
                doubleTime = Time.time;
            }
        }

        if (BTN_Double != null)
        {
            BTN_Double.interactable = doubleTime >= 0;
        }

        if (IMG_ClaimFill != null)
        {
            IMG_ClaimFill.rectTransform.SetAnchorRect(RectEx.MinMaxNormalised(IMG_ClaimFillRect, 0f, 0f, 1f, count));
        }

        // Some clicks mayb
        if (Sound_Tick != null && count > 0.0f && count < 1f && Sound_Tick.TimeSinceLastPlay > count * 0.15f)
        {
            Sound_Tick.PlayOrNull();
        }

        float val = standardSet.Amount;
        // Worked example for a value of 12345: firstSig is 4. At count 0.55 the factor is 0.75, so
        // presig is 3 and alpha is 0; x2 is max(45, 10) = 45 and the value shows as 12300. At
        // count 0.7 it shows as 12340, and at count 1 presig is 0 and the full 12345 shows.
        int firstSig = Mathf.FloorToInt(Mathf.Log10(val));
        int presig = Mathf.CeilToInt(firstSig * Mathf.InverseLerp(1f, 0.4f, count));
        if (presig > 0)
        {
            int powerDown = presig - 1;
            float alpha = firstSig * Mathf.InverseLerp(1f, 0.4f, count) % 1f;
            float x1 = Mathf.Max(val % Mathf.Pow(10f, presig), Mathf.Pow(10f, presig) / 10);
            float x2 = Mathf.Max(val % Mathf.Pow(10f, powerDown), Mathf.Pow(10f, powerDown) / 10);
            val -= Mathf.Lerp(x2, x1, alpha);
        }

        // Volatile formalisation
        val *= Easing.PowerIn(0f, 1f, 10f, Mathf.InverseLerp(0f, 0.4f, count));

        string final = UIGame.StringifyValueLarge(val);
        DynamicText.SetDynamic("Earned", final);
        DynamicText.Push();

        // The two glows
        float sinCount = Mathf.Sin(3.14f * TimeSinceActivation);
        float claimAlpha = 0.6f + 0.4f * sinCount;
        float doubleAlpha = (0.6f + 0.4f * sinCount) * Mathf.InverseLerp(0f, 0.5f, TimeSinceDouble);

        if (doubleTime < 0f)
        {
            doubleAlpha *= Mathf.InverseLerp(0f, 0.3f, Time.time - doubleTime);
        }

        // While closing, deactivation blends the glows over the first 0.1 seconds, and closing
        // then fades the chosen glow out between 0.1 and 0.8 seconds.
        float closing = !IsActive ? Mathf.InverseLerp(0.1f, 0.8f, TimeSinceDeactivation) : 0f;
        float deactivation = !IsActive ? Mathf.InverseLerp(0f, 0.1f, TimeSinceDeactivation) : 0f;

        // The glow of the button that was used keeps 1 - closing; the other glow goes to 0.
        claimAlpha = Mathf.Lerp(claimAlpha, !isDoubled ? 1f - closing : 0f, deactivation);
        doubleAlpha = Mathf.Lerp(doubleAlpha, !isDoubled ? 0f : 1f - closing, deactivation);

        // The chosen glow grows from 1 to 3 as it fades, and the other stays at scale 1.
        float scale = Easing.PowerOut(1f, 3f, 2f, closing);
        SetAScale(IMG_ClaimGlow, claimAlpha, !isDoubled ? scale : 1f);
        SetAScale(IMG_DoubleGlow, doubleAlpha, !isDoubled ? 1f : scale);
    }

    private void SetAScale(UnityEngine.UI.Image img, float alpha, float scale)
    {
        if (img == null)
        {
            return;
        }
        img.color = ColorExt.SetA(img.color, alpha);
        img.transform.localScale = Vector3.one * scale;
    }

    public override void UpdateAnimation()
    {
        // Custom implementation: claims hold the elements, otherwise close immediately
        float secondsDelay = IsClaim ? 0.4f : 0f;

        RectTransform anchor = (RectTransform)transform;
        Vector2 anchorPivot = anchor.pivot;
        // Closing moves the pivot from 0.5 to 2.5 over 0.4 seconds after the delay; while open the
        // pivot stays at 0.5.
        anchorPivot.y = 0.5f + (!IsActive ? Easing.PowerIn(0f, 2f, 3f, Mathf2.Unlerp(0f, 0.4f, TimeSinceDeactivation - secondsDelay)) : 0f);
        anchor.pivot = anchorPivot;

        // When the close animation is complete...
        if (!IsActive && TimeSinceDeactivation > secondsDelay + 0.4f)
        {
            // The claim variant disables after 0.8 seconds, the same time the closing glow fade
            // reaches 1.
            Disable();
        }
    }

    public void ClaimIncome()
    {
        if (!IsActive) return;

        // Sets this before Hide, because Deactivate reads it to pick the source button for the
        // payout.
        isDoubled = false;
        Hide();
        Sound_Claim.PlayOrNull();

        // Play a full-screen video ad.
        AndroidJavaClass adTools = new AndroidJavaClass("com.quararix.toutiaoads.Ads");
        adTools.CallStatic("ShowFullScreenVideo");
    }

    public void DoubleIncome()
    {
        if (!IsActive)
        {
            return;
        }

        isDoubled = true;
        Hide();
        Sound_Double.PlayOrNull();

        // The income is paid again from inside the ad callback, only for an ad watched to its end.
        Singleton<Scene>.Instance.AdvertManager.ShowRewardedAd((result) => 
        {
            if (!result)
                return;
            // Runs only when the ad reports success, and pays the same standard income a second
            // time.
            Game.Deliver(simTime.DeferredIncomeStd);
        });
    }

    public void OpenUpgrades()
    {
        if (!IsActive)
        {
            return;
        }

        // Treated as a plain claim, so the payout floats from the claim button before the jump to
        // the idle upgrade.
        isDoubled = false;
        Hide();

        DLG_ActionBox.ShowAction(Game.Action.Tech_IdleCollect);
    }

    private void EndModifier(ref ResourceItem.Modifier modif)
    {
        if (modif == null)
        {
            return;
        }
        // Restarting the modifier clock ends the hold, and clearing the reference makes a repeat
        // call do nothing.
        modif.StartTime = Time.time;
        modif = null;
    }
}

/// <summary>
/// Simple titled message with an icon and a close callback that fires exactly once per showing.
/// </summary>
public class DLG_Message : DialogBox
{
    public TMPro.TMP_Text Title, Claim, Message;
    public UnityEngine.UI.Image Icon;

    private System.Action OnClose;

    public void InitialiseAndShow(string title, string message, Sprite image, System.Action onClose, string claimTxt = "获取")
    {
        // Any callback from an earlier showing fires before it is replaced, so it cannot be lost.
        NotifyClose();

        Title.text = title;
        Claim.text = claimTxt;
        Message.text = message;
        Icon.sprite = image;
        OnClose = onClose;

        NavigateToSelf();
    }

    public override void Deactivate()
    {
        NotifyClose();
        base.Deactivate();
    }

    private void NotifyClose()
    {
        // Clears the field before invoking, so a callback that reopens or closes this dialog
        // cannot trigger itself again.
        var close = OnClose;
        OnClose = null;
        if (close != null)
        {
            close();
        }
    }
}

/// <summary>
/// Base message box with optional title, body, icon and button label. It plays an Animator when one
/// is assigned, and uses the inherited scale animation otherwise.
/// </summary>
public class DLG_MessageBox : DialogBox
{

#pragma warning disable 0649 // For unused variables

    public UnityEngine.UI.Text TXT_Title;
    public UnityEngine.UI.Text TXT_Text;
    public UnityEngine.UI.Image ICO_Icon;
    public UnityEngine.UI.Text TXT_OkButton;
    public Animator Animator;

#pragma warning restore 0649

    /// <summary>
    /// A null title or text leaves the previous text in place; a null icon hides the icon image.
    /// </summary>
    public virtual void Initialise(string title, string text, Sprite icon = null, string okBtnTxt = "好")
    {
        if (TXT_Title != null && title != null)
        {
            TXT_Title.text = title;
        }
        if (TXT_Text != null && text != null)
        {
            TXT_Text.text = text;
        }
        if(ICO_Icon != null)
        {
            ICO_Icon.enabled = icon != null;
            ICO_Icon.sprite = icon;
        }
        if (TXT_OkButton != null)
        {
            TXT_OkButton.text = okBtnTxt;
        }
    }

    public override void Activate()
    {
        base.Activate();
        if (Animator != null)
        {
            // At level-load time zero the "In" state starts at its end, so a dialog shown on load
            // appears without animating.
            Animator.Play("In", 0, Time.timeSinceLevelLoad > 0 ? 0 : 1);
        }
    }

    public override void Deactivate()
    {
        if (Animator != null)
        {
            Animator.Play("Out");
        }
        base.Deactivate();
    }

    public override void UpdateAnimation()
    {
        // Custom animator usage
        if (Animator != null)
        {
            // With an Animator, the object is switched off 0.2 seconds after closing, giving the
            // "Out" state that long to play.
            if (!IsActive && TimeSinceDeactivation > 0.2f)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            base.UpdateAnimation();
        }
    }
}

/// <summary>
/// Confirmation for prestige that shows the current standard resource and its gem conversion live,
/// then opens the prestige overlay on accept.
/// </summary>
public class DLG_Prestige : DLG_MessageBox
{
    public DynamicTextSet DynamicText;

    public void Awake()
    {
        base.Awake();
        DynamicText.Initialise();
    }

    public void Initialise()
    {
        base.Initialise("声望", "你会失去一切的！但要获得宝石.");
    }

    /// <summary>
    /// Recomputes both values every frame, so the text follows the resource while the dialog is
    /// open.
    /// </summary>
    public void Update()
    {
        Game Game = Singleton<Game>.Instance;
        ResourceItem Item = Game.GetResource(Currency.Standard);
        DynamicText.SetDynamic("Scraps", UIGame.StringifyValue(Item));
        DynamicText.SetDynamic("Gems", UIGame.StringifyValue(Singleton<Game>.Instance.GetPrestigeGemConversion(Item)));
        DynamicText.Push();
    }

    public override void UpdateAnimation()
    {
        RectTransform anchor = (RectTransform)transform;
        Vector2 anchorPivot = anchor.pivot;
        // Opening moves the pivot from 2.5 to 0.5 over 0.8 seconds; closing moves it back out to
        // 2.5 over 0.4 seconds.
        anchorPivot.y = 0.5f + (!IsActive ?

            Easing.PowerIn(0f, 2f, 3f, Mathf2.Unlerp(0f, 0.4f, TimeSinceDeactivation)) :

            Easing.PowerOut(2f, 0f, 8f, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)));

        anchor.pivot = anchorPivot;

        // When the close animation is complete...
        if (!IsActive && TimeSinceDeactivation > 0.4f)
        {
            Disable();
        }
    }

    public void Accept()
    {
        // This close path goes through the normal Hide before navigating to the prestige overlay.
        Hide();
        Game Game = Singleton<Game>.Instance;
        Game.Action.Overlay_Prestige.AttemptNavigateToSelf();
    }
}

/// <summary>
/// Confirm dialog with an extra character image that slides in ahead of the container's scale
/// animation.
/// </summary>
public class DLG_Review : DLG_Confirm
{
    public Image IMG_Ranger;
    public RectTransform RT_Container;
    public TMP_Text TMP_Title;
    public TMP_Text TMP_Text;

    /// <summary>
    /// The base fills the legacy Text fields; this override also fills the TextMeshPro fields that
    /// are assigned.
    /// </summary>
    public override void Initialise(string title, string text, Sprite icon = null, string okBtnTxt = "好")
    {
        base.Initialise(title, text, icon, okBtnTxt);
        if (TMP_Title != null)
        {
            TMP_Title.text = title;
        }
        if (TMP_Text != null)
        {
            TMP_Text.text = text;
        }
    }

    public override void UpdateAnimation()
    {
        float customDelay = 0.5f;
        // While opening, the container's clock runs 0.5 seconds behind activation, so the
        // character slides in before the container scales up. Closing uses no delay.
        float dt = !IsActive ? TimeSinceDeactivation : TimeSinceActivation - customDelay;
        RectTransform rt = IMG_Ranger.rectTransform;
        // The character's pivot moves from 1 to 0 over 0.7 seconds when opening, and back to 1
        // over 0.3 seconds when closing.
        rt.pivot = VectorExt.OY(rt.pivot, !IsActive ?

            Easing.PowerIn(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.3f, TimeSinceDeactivation)) :

            Easing.PowerOut(1f, 0f, 8f, Mathf.InverseLerp(0f, 0.7f, TimeSinceActivation)));

        // Centered
        RT_Container.localScale = Vector3.one * (!IsActive ?
            Easing.PowerIn(1f, 0f, 3f, Mathf2.Unlerp(0f, 0.25f, dt)) :

            Easing.PowerInOut(
            Easing.PowerOut(0f, 1f, 12f, Mathf2.Unlerp(0f, 0.3f, dt)) +
            Easing.PowerOut(0f, 0.05f, 2f, Mathf2.Unlerp(0f, 0.3f, dt)), 1f, 2f, Mathf2.Unlerp(0.3f, 0.65f, dt)));

        // When the close animation is complete...
        if (!IsActive && TimeSinceDeactivation > 0.3f)
        {
            // Uses the same 0.3-second switch-off as DialogBox, after the 0.25-second shrink of
            // the container.
            gameObject.SetActive(false);
        }
    }
}
