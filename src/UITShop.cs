/*
 * Shop tab that lists tower types in the order given by TowerTypeIterator, up to MaxTowerLevel + 1
 * entries. List items are built lazily: Update adds at most one per frame, while GetItem fills the
 * whole list first. Purchase finds the tower's stage and checks for a slot or free space, and only
 * then consumes the cost and creates the tower. The notification count covers towers that are
 * available but not yet unlocked.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITShop : UITab
{
    [HideInInspector]
    public UIWorld GameUI;
    public UIShopItem ItemPrefab;
    public DynamicTextSet DynamicText;
    public AnimationCurve BuyScale;
    private bool skipPrePurchaseWarning;
    public ParticleSystem PART_Charge;
    public AudioSourceRandomizer Sound_TowerUnlock;
    public UnityEngine.UI.Toggle TGL_SpawnCrates;
    private static TowerType[] _items;
    public int AutoRefreshListMask = 0xFF;
    protected List<UIShopItem> items = new List<UIShopItem>();

    public Game Game { get { return Scene.Instance.Game; } }

    public void Awake()
    {
        // The prefab sits in the scene as a template; it is hidden before base.Awake runs.
        if (ItemPrefab != null)
            ItemPrefab.gameObject.SetActive(false);

        base.Awake();

        DynamicText.Initialise();

        if (GameUI == null)
            GameUI = GetComponentInParent<UIWorld>();
    }

    public override void Activate()
    {
        base.Activate();
        if (TGL_SpawnCrates != null)
            TGL_SpawnCrates.gameObject.SetActive(Game.Technology.State.BoxInterval > 0 && Game.Technology.State.BoxInterval < 3);
    }

    public override void Deactivate()
    {
        // Leaving the tab marks every built item as shown.
        for (int i = 0; i < items.Count; i++)
            items[i].NotifyShown();

        base.Deactivate();
    }

    private void UpdateList()
    {
        // Each pass adds at most one item; 100 passes caps the loop.
        for (int i = 0; i < 100; i++)
        {
            if (!RefreshList_Item())
                break;
        }
    }

    /// <summary>
    /// Restarts the iterator on every call. It creates the item for the first index past the built
    /// list and returns true. It returns false when Earth is null, the list already covers
    /// maxIndex, or the iterator runs out. Example: with 2 items built and MaxTowerLevel 4,
    /// maxIndex is 5 and the call builds the third tower's item.
    /// </summary>
    private bool RefreshList_Item()
    {
        WEarth wearth = Game.Earth;
        if (wearth == null)
            return false;

        TowerTypeIterator ttiter = new TowerTypeIterator(Game.Earth);
        int maxIndex = Game.Stats.MaxTowerLevel + 1;
        for (int i = 0; i < maxIndex; i++)
        {
            TowerType tower = ttiter.Next();
            if (tower == null)
                break;

            if (i >= items.Count)
            {
                UIShopItem uiItem = ItemPrefab.Create();
                uiItem.Initialise(tower);
                items.Add(uiItem);
                return true;
            }
        }

        return false;
    }

    public void Update()
    {
        RefreshList_Item();
        base.Update();
    }

    public UIShopItem GetItem(int id)
    {
        UpdateList();

        // Ids are list positions, which follow iterator order.
        if (id < items.Count)
            return items[id];

        Debug.LogError("Failed to find item " + id + " in " + items.Count);

        return null;
    }

    public UIShopItem GetItem(TowerType item)
    {
        UpdateList();

        for (int i = 0; i < items.Count; i++)
            if (items[i].Item == item)
                return items[i];

        Debug.LogError("Failed to find item " + item);
        return null;
    }

    public override int GetNotificationCount()
    {
        int count = 0;

        TowerTypeIterator ttiter = new TowerTypeIterator(Game.Earth);
        int maxIndex = Game.Stats.MaxTowerLevel + 1;

        for (int i = 0; i < maxIndex; i++)
        {
            TowerType towerType = ttiter.Next();

            // The item is purchaseable
            if (towerType != null && GetIsNotable(towerType))
                count++;
        }

        return count;
    }

    /// <summary>
    /// Returns null without consuming anything when the stage, slot or space check fails, or when
    /// Consume fails.
    /// </summary>
    public ETower Purchase(UIShopItem item, ResourceSet cost)
    {
        WEarth we = Game.Earth;
        Stage stage;
        we.GetTowerTypeId(item.Item, out stage);
        if (stage == null)
        {
            Debug.LogError("Unable to find stage for T" + item.Item);
            return null;
        }
        we.SetActiveStage(stage, false);

        bool free = cost.IsFree;
        ESlot slot = null;
        // Slotted stages take a random free slot. If none is free and the purchase is free, the
        // slot chosen by GetWorthlessSlot is emptied, its tower destroyed, and the slot reused.
        if (stage is SSlotted)
        {
            SSlotted pw = (SSlotted)stage;
            slot = pw.TryGetSlotRandomAvailable();
            if (slot == null && free)
            {
                // Collapse a still not maxed stage for a free one
                var worthless = pw.GetWorthlessSlot();
                if (worthless != null)
                {
                    var worthlessEnt = worthless.BoundItem;
                    worthless.Bind(null);
                    worthlessEnt.Destroy();
                }
                slot = worthless;
            }

            if (slot == null)
            {
                Game.ShowMessage("没有插槽!", "在建造这座塔之前合并一些塔", null, null, "好");
                return null;
            }
        }
        else if (!stage.HasTowerSpace() && !free)
        {
            // Non-slotted stages without tower space refuse paid purchases; free ones go ahead
            // regardless.
            Game.ShowMessage("没有空间!", "在建造这辆车之前合并一些车辆", null, null, "好");
            return null;
        }

        // The cost is taken only after placement is known to be possible.
        if (!Game.Consume(cost))
            return null;

        var tower = stage.CreateTower(item.Item, cost.ResourceId);
        if (slot != null)
            slot.Bind(tower);

        return tower;
    }

    /// <summary>
    /// The warning stays on until stats record any premium purchase, or MarkPremiumPurchased sets
    /// the flag on this instance.
    /// </summary>
    public bool ShouldShowPremiumWarning(TowerType tower)
    {
        if (skipPrePurchaseWarning)
            return false;

        for (int i = 0; i < Game.Stats.Towers.Length; i++)
            if (Game.Stats.Towers[i].BuyCount_PremiumTotal > 0)
                return false;

        return true;
    }

    public void MarkPremiumPurchased(TowerType item)
    {
        skipPrePurchaseWarning = true;
    }

    public bool GetIsNotable(TowerType item)
    {
        // A tower is notable when it is not flagged NotNotable, is still locked, and is available.
        if (item.NotNotable)
            return false;

        // The item is purchaseable
        return !Game.Stats.GetTowerUnlocked(item) && Game.IsAvailable(item);
    }
}
