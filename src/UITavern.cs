/*
 * The tavern page. It switches the camera into the tavern, rebuilds one tier row per technology
 * tier on every activation, and sets up the bar, stool and table items once in Awake. Each frame
 * it writes resource, income and bribe text, types out a rotating review line, and updates the
 * bribe button with affordability. Purchases from items come through Purchase: bar entries go to
 * WTavern and tech items to the technology tree. BeginBribe asks for confirmation before
 * performing the bribe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITavern : UIPage
{
    public UITab TAB_Build, TAB_Upgrades;
    public UITavPrestige TAB_Prestige;

    public Button BTN_Close;
    public UIButton BTN_Bribe;
    public Image IMG_BribeCost;

    public DynamicTextSet DynamicText;

    public UITavernUTier TierPrefab;
    /// <summary>
    /// Set up in Awake as Bar, Stool and Table, in that order. Index i maps to enum value i + 1,
    /// because value 0 is None.
    /// </summary>
    public UITavernUItem[] barItems;

    private Camera activeCamera;
    /// <summary>
    /// Created in Update whenever IsValid is false, then filled from the game every frame.
    /// </summary>
    private DT_GameResource dtResources;

    public Game Game { get { return Game.Instance; } }
    public WTavern Tavern { get { return Game.Instance.Tavern; } }

    private List<UITavernUTier> tierItems = new List<UITavernUTier>();

    public void Awake()
    {
        base.Awake();
        DynamicText.Initialise();

        for (int i = 0; i < barItems.Length; i++)
            barItems[i].Initialise((UITavernUItem.BarItems)(i + 1));
    }

    public void RefreshList()
    {
        Game gs = Game.Instance;
        WTavern wt = gs.Tavern;

        // Hides the template so that only list entries appear.
        if (TierPrefab != null)
            TierPrefab.gameObject.SetActive(false);
        UIListItems.RefreshList(tierItems, wt.Technology.Tiers, TierPrefab);
    }

    public override void Activate()
    {
        SetActiveCamera(Tavern.Camera);
        RefreshList();
        base.Activate();
        Game.Coordinator.NotifyTavernVisit();
    }

    public override void Deactivate()
    {
        // Returns the build tab's manager to its entry state before the page closes.
        TAB_Build.Manager.RevertToEntry();
        SetActiveCamera(null);
        base.Deactivate();
    }

    /// <summary>
    /// Switching between two cameras pops the old one and pushes the new one with a 0.6 s blend.
    /// Entering or leaving, where one side is null, uses 0. Passing the camera already active does
    /// nothing, which is why Update can call this every frame.
    /// </summary>
    private void SetActiveCamera(Camera camera)
    {
        if (activeCamera == camera)
            return;
        bool tele = camera != null && activeCamera != null;

        if (activeCamera != null)
            Scene.Instance.CameraManager.PopCamera(activeCamera, tele ? 0.6f : 0, 0);

        activeCamera = camera;

        if (activeCamera != null)
            Scene.Instance.CameraManager.PushCamera(activeCamera, 0, tele ? 0.6f : 0);
    }

    public void Update()
    {
        float ips = Tavern.EstimateIncomePerSecond_Souls();
        Game gs = Game.Instance;
        WTavern wt = gs.Tavern;

        if (!dtResources.IsValid)
            dtResources = new DT_GameResource(DynamicText);

        dtResources.SetValues(Game);

        // Income per minute is the per-second estimate × 60.
        DynamicText.SetDynamic("R2IMin", UIGame.StringifyValue(ips * 60, true));
        ResourceSet gems = wt.GetBribeCost();
        DynamicText.SetDynamic("BribeGems", gems.ResourceId == Currency.Review ? "Free" :
            UIGame.StringifyValue(gems.Amount, false));
        DynamicText.SetDynamic("BribeSouls", UIGame.StringifyValue(wt.GetBribeIncome().Amount, false));

        if (IMG_BribeCost != null)
            IMG_BribeCost.sprite = Game.GetResourceIcon(gems);

        float time = Time.time - TimeSinceActivation;

        // The base is the number of whole 10 s cycles since TimeSinceActivation passed 1. It then
        // grows by (base + 1) for every 1/21 of time, wrapped by the review count. Example:
        // TimeSinceActivation 25 and time 1.0 give 2 + 21 × 3 = 65.
        int reviewIndex = Mathf.Max(Mathf.FloorToInt((TimeSinceActivation - 1) / 10), 0);
        reviewIndex += Mathf.FloorToInt(time * 21) * (reviewIndex + 1);
        string review = wt.Reviews[reviewIndex % wt.Reviews.Length];

        // Within each 10 s cycle the text types on at 30 characters per second and fades out
        // between 9 s and 10 s. Before the first second nothing shows.
        float review_dt = Mathf.Repeat(TimeSinceActivation - 1, 10);
        review = review.Substring(0, Mathf.FloorToInt(Mathf.Clamp(review_dt*30, 0, review.Length)));
        if (TimeSinceActivation - 1 < 0)
            review = string.Empty;
        DynamicText reviewText;
        reviewText = DynamicText.GetDynamic("Review");
        reviewText.SetValue(review);
        List<MaskableGraphic> items = reviewText.GetTextItems();
        for (int i = 0; i < items.Count; i++)
        {
            items[i].color = items[i].color.SetA(Mathf.InverseLerp(10, 9, review_dt));
        }

        DynamicText.Push();

        // Calling this every frame follows any change of Tavern.Camera.
        SetActiveCamera(Tavern.Camera);

        if (BTN_Bribe != null)
        {
            BTN_Bribe.SetState(true, Game.CanAfford(gems));
        }
    }

    public void UpgradeBar()
    {
        Tavern.UpgradeBar();
    }

    public void BuyStool()
    {
        Tavern.BuyStool();
    }

    public void BuyTable()
    {
        Tavern.BuyTable();
    }

    /// <summary>
    /// Affordability is checked before the dialog appears. The callback acts only on confirm,
    /// passing the rect of the first text item of the BribeSouls field to PerformBribe.
    /// </summary>
    public void BeginBribe()
    {
        ResourceSet rc = Tavern.GetBribeCost();
        if (!Game.CanAfford(rc))
        {
            Game.ShowMessage_InsufficientCost(rc, "你需要 " + UIGame.StringifyValue(rc.Amount, false) + "宝石贿赂!");
            return;
        }

        System.Action<bool> cb = (bool result) =>
        {
            if (!result)
                return;

            MaskableGraphic target = DynamicText.GetDynamic("BribeSouls").GetTextItems()[0];
            Tavern.PerformBribe(target.rectTransform);
        };


        Game.ShowConfirm("贿赂?",
            (rc.ResourceId == Currency.Review ? "回顾一下这个游戏" : "花费 " + rc.ToString()) +
            " 获得 " + Tavern.GetBribeIncome() + "?", cb);
    }

    public UITavernUItem GetItem(string name)
    {
        // The first tier holding a tech item with that name wins. Returns null when none match.
        for (int i = 0; i < tierItems.Count; i++)
        {
            UITavernUItem ti = tierItems[i].GetItem(name);
            if (ti != null)
                return ti;
        }
        return null;
    }

    public void NavigateToEarth()
    {
        // Does nothing while navigation is locked. Otherwise the close press is reported to the
        // coordinator after navigating.
        if (Game.IsNavLocked)
            return;

        Game.GameUI.NavigateToEarth();
        Game.Coordinator.NotifyButtonPressed(BTN_Close);
    }

    public void Purchase(UITavernUItem uiitem)
    {
        Game gs = Game.Instance;
        WTavern wt = gs.Tavern;
        // Items without a TechItem are the bar entries. A None bar entry falls through and does
        // nothing.
        if (uiitem.Item == null)
        {
            switch (uiitem.BarItem)
            {
                case UITavernUItem.BarItems.Stool:
                    BuyStool();
                    return;
                case UITavernUItem.BarItems.Table:
                    BuyTable();
                    return;
                case UITavernUItem.BarItems.Bar:
                    UpgradeBar();
                    return;
            }
            return;
        }
        else
        {
            // A failed technology purchase shows a message dialog. Bar purchases show nothing from
            // here.
            if (!wt.Technology.Purchase(uiitem.Item))
            {
                gs.ShowMessage("失败", "购买失败!", null, null, "好");
            }
        }
    }
}
