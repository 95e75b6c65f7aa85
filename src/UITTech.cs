/*
 * Tech tab with two item lists. fixedItems are pre-placed in the hierarchy and collected once by
 * Require. items are generated from Technology by UpdateList, filtered by mask and availability,
 * and sorted. Update pushes the selected item's texts into DynamicText every frame.
 * GetNotificationCount adds up notable items, building a temporary list if none have been
 * generated yet. CheckCodeField reacts to typed codes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITTech : UITab
{
    [HideInInspector]
    public UIWorld GameUI;
    public UITechItem ItemPrefab;
    public DynamicTextSet DynamicText;
    private UITechItem selectedItem;
    public ParticleSystem PART_Charge;
    public UIRouletteWheel RouletteUI;
    public InputField CodeField;
    private bool required;
    /// <summary>
    /// A static scratch list shared by all instances; UpdateList and GetNotificationCount fill it
    /// and clear it again.
    /// </summary>
    private static List<TechItem> _items = new List<TechItem>();
    protected List<UITechItem> fixedItems = new List<UITechItem>();
    protected List<UITechItem> items = new List<UITechItem>();
    public int AutoRefreshListMask = 0xFF;
    public bool AllowUnselect = true;

    public Game Game { get { return Scene.Instance.Game; } }

    public virtual Technology Technology { get { return Game.Technology; } }

    public UITechItem SelectedItem { get { return selectedItem; } }

    protected static TIComparer comparer = new TIComparer();

    /// <summary>
    /// Orders by OrderId, then by position in the hierarchy. Going from the item up to the root,
    /// each level divides the running value by 100 and adds its sibling index, so the root-most
    /// index dominates. Example: root 1, child 2, item 3 gives 1 + 0.02 + 0.0003 = 1.0203. This
    /// ordering holds while sibling indices stay below 100.
    /// </summary>
    public class TIComparer : Comparer<TechItem>
    {
        public override int Compare(TechItem x, TechItem y)
        {
            if (x.OrderId != y.OrderId)
                return x.OrderId - y.OrderId;

            float ordX = 0;
            float ordY = 0;
            for (Transform lvl = x.transform; lvl != null; lvl = lvl.parent)
                ordX = ordX / 100f + lvl.GetSiblingIndex();
            for (Transform lvl = y.transform; lvl != null; lvl = lvl.parent)
                ordY = ordY / 100f + lvl.GetSiblingIndex();

            return ordX.CompareTo(ordY);
        }
    }

    public void Awake()
    {
        if (ItemPrefab != null)
            ItemPrefab.gameObject.SetActive(false);

        base.Awake();

        DynamicText.Initialise();

        if (GameUI == null)
            GameUI = GetComponentInParent<UIWorld>();
    }

    public void Initialise(UIWorld gameUI)
    {
        this.GameUI = gameUI;
        UpdateList();
    }

    /// <summary>
    /// Runs once. It includes children under inactive parents, but only items that have an Item and
    /// are themselves active at that first call.
    /// </summary>
    private void Require()
    {
        if (required)
            return;

        required = true;

        UITechItem[] items = GetComponentsInChildren<UITechItem>(true);
        for (int i = 0; i < items.Length; i++)
            if (items[i].Item != null && items[i].gameObject.activeSelf)
                fixedItems.Add(items[i]);

        for (int i = 0; i < fixedItems.Count; i++)
            fixedItems[i].NotifyShown();
    }

    public override void Activate()
    {
        base.Activate();
        UpdateList();
    }

    public override void Deactivate()
    {
        for (int i = 0; i < fixedItems.Count; i++)
            fixedItems[i].NotifyShown();

        for (int i = 0; i < items.Count; i++)
            items[i].NotifyShown();

        base.Deactivate();
    }

    private void UpdateList()
    {
        Require();

        var tech = Technology;
        if (tech != null && AutoRefreshListMask != 0)
        {
            tech.GetItems(true, _items);
            FilterItems(_items);

            // If any listed item has a valid IAP, PurchaseManager starts loading.
            bool requiresIap = false;
            for (int i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                var levelData = item.GetLevelData();
                if (levelData.IAP.IsValid)
                {
                    requiresIap = true;
                    break;
                }
            }

            if (requiresIap)
                PurchaseManager.Instance.BeginLoading();

            // Syncs the UI items with the data list using the prefab, then empties the shared
            // scratch list.
            UIListItems.RefreshList(items, _items, ItemPrefab);
            _items.Clear();
        }
    }

    protected virtual void FilterItems(List<TechItem> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // Removes in place. The i-- rechecks the index that the next element shifts into.
            if ((AutoRefreshListMask & item.MaskId) == 0 || !IsUpgradeAvailable(item))
                items.RemoveAt(i--);
        }

        items.Sort(comparer);
    }

    public void Update()
    {
        // With no selection the default LevelData clears every text field.
        TechItem.LevelData info = selectedItem == null ? default(TechItem.LevelData) : selectedItem.Item.GetLevelData();

        DynamicText.SetDynamic("ItemName", info.Name);
        DynamicText.SetDynamic("ItemDescription", info.Description);
        DynamicText.SetDynamic("ItemCost", info.CostStr);
        DynamicText.SetDynamic("ItemUpgrade", info.Upgrade + "");

        if (RouletteUI != null)
            RouletteUI.PushText(DynamicText);

        DynamicText.Push();

        base.Update();
    }

    public UITechItem GetItem(TechItem item)
    {
        Require();
        for (int i = 0; i < fixedItems.Count; i++)
            if (fixedItems[i].Item == item)
                return fixedItems[i];

        UpdateList();

        for (int i = 0; i < items.Count; i++)
            if (items[i].Item == item)
                return items[i];

        Debug.LogError("Failed to find item " + item);
        return null;
    }

    public bool IsUpgradeAvailable(TechItem item)
    {
        // Reads as (HideWhenMaxed and complete) or disabled. Requirements come from level 0 data.
        if (item.HideWhenMaxed && item.IsComplete || !item.enabled)
            return false;

        TechItem.LevelData info = item.GetLevelData(0);
        return Game.RequirementsMet(info.Requirements);
    }

    public void Select(UITechItem item)
    {
        // Selecting the selected item again clears the selection when AllowUnselect is set.
        if (AllowUnselect && selectedItem == item)
            selectedItem = null;
        else
            selectedItem = item;
    }

    public void BuySelected()
    {
        selectedItem.Purchase();
    }

    public void ShowRoulette()
    {
        RouletteUI.NavigateToSelf();
    }

    public void RestorePurchases()
    {
        if (!PurchaseManager.Instance.RestorePurchases())
            Game.Instance.ShowMessage("恢复失败", "目前无法恢复购买，请检查您的互联网连接并稍后重试.", null, null, "好");
    }

    public override int GetNotificationCount()
    {
        int count = 0;

        for (int i = 0; i < fixedItems.Count; i++)
            if (fixedItems[i].GetIsNotable())
                count++;

        // Before any items have been built, a filtered list is built from Technology and each item
        // is counted with lastSeenAvailable false.
        if (items.Count > 0)
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].GetIsNotable())
                    count++;
        }
        else
        {
            var tech = Technology;
            if (tech != null && AutoRefreshListMask != 0)
            {
                tech.GetItems(true, _items);
                FilterItems(_items);

                for (int i = 0; i < _items.Count; i++)
                {
                    var item = _items[i];
                    if (GetIsNotable(item, false))
                        count++;
                }

                _items.Clear();
            }
        }

        return count;
    }

    public bool GetIsNotable(TechItem item, bool lastSeenAvailable)
    {
        TechItem.LevelData levelInfo = item.GetLevelData();
        // IAP items are never notable, and free items always are.
        if (levelInfo.IAP.IsValid)
            return false;

        else if (levelInfo.Cost.IsFree)
            return true;

        // The item is purchasable
        return Game.CanPurchase(item) && !lastSeenAvailable;
    }

    public virtual void Purchase(UITechItem item)
    {
        Technology.Purchase(item.Item, item);
    }

    public void Input_CheckCode(string value)
    {
        // The field is cleared only when the code was recognised.
        if (CheckCodeField(value, CodeField.transform))
            CodeField.text = string.Empty;
    }

    /// <summary>
    /// Matches the upper-cased value against three built-in codes first, then the cheat table.
    /// Prestige income is refused until PrestigeCount is above 0. UseCheatCode returning false
    /// reports the code as already used. The method returns false only for an unmatched code.
    /// </summary>
    public static bool CheckCodeField(string value, Transform source = null)
    {
        Game game = Game.Instance;
        value = value.ToUpperInvariant();

        bool unknownCode = false;
        switch (value)
        {
            case "DVLMD":
                Scene.Instance.Settings.SetDeveloperMode(true);
                break;
            case "CHAID":
                Game.Instance.ShowMessage("Device Id", Persistence.ChannelId);
                break;
            case "ADTEST":
                AdvertManager.ToggleTestMode();
                game.ShowMessage("AdTest", "Test mode set to " + AdvertManager.GetTestMode());
                break;
            default:
                TechnologyGame.CheatItem[] allActions = TechnologyGame.Cheats;
                int actionIndex = TechnologyGame.GetCheatIndex(value);
                if (actionIndex >= 0)
                {
                    ResourceSet income = allActions[actionIndex].Income;
                    if (income.ResourceId == Currency.Prestige && game.Stats.PrestigeCount <= 0)
                    {
                        game.ShowMessage("CODE INACTIVE", "You need to unlock the tavern before using this code.");
                    }
                    else if (game.Technology.UseCheatCode(actionIndex))
                    {
                        game.Deliver(new Game.ResourceDelivery(income, 0.5f, 0.3f)
                            .MakeAnimated(1, -1)
                            .SetSource(source),
                            true);
                        game.ShowMessage("CODE REDEEMED", "You got " + income + "!");
                    }
                    else
                        game.ShowMessage("CODE EXPIRED", "This code has already been used!");
                }
                else
                    unknownCode = true;

                break;
        }

        return !unknownCode;
    }
}
