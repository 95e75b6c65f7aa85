/*
 * One purchasable row in the tavern. It holds either a technology item, given by Initialise with
 * TechItem from a tier list, or a bar entry, given by Initialise with BarItems from UITavern. Each
 * frame it reads the cost, level and cap from whichever source applies, writes them to its text,
 * and sets the buy button's interactable and affordable state. Purchase passes the row to
 * UITavern.Purchase and reports the press to the coordinator.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITavernUItem : MonoBehaviour, IUIItem<UITavernUItem, TechItem>
{
    public enum BarItems
    {
        /// <summary>
        /// None marks a row with no bar role. UITavern assigns the other values by array position
        /// (index i → value i + 1), so their order matters.
        /// </summary>
        None, Bar, Stool, Table
    }

    public UITavern TavernUI;
    public UITavernUTier TierUI;
    [System.NonSerialized]
    public BarItems BarItem;
    public DynamicTextSet DynamicText;
    public UIButton BuyButton;
    public Image IMG_CostIcon;

    public TechItem Item { get; private set; }

    public void Awake()
    {
        TavernUI = GetComponentInParent<UITavern>();
        TierUI = GetComponentInParent<UITavernUTier>();

        DynamicText.Initialise();
        // A row with neither a TechItem nor a bar role hides itself. Either Initialise shows it
        // again.
        if (Item == null && BarItem == BarItems.None)
            gameObject.SetActive(false);
    }

    public void Initialise(TechItem item)
    {
        Item = item;
        gameObject.SetActive(true);
    }

    public void Initialise(BarItems item)
    {
        BarItem = item;
        gameObject.SetActive(true);
    }

    public Game Game { get { return Game.Instance; } }

    public void Update()
    {
        Game gs = Game.Instance;
        WTavern wt = gs.Tavern;
        ResourceSet cost = ResourceSet.Zero;

        // Rows inside a tier can only be bought while that tier is available. Rows outside any
        // tier start as buyable.
        bool buyable = TierUI == null || TierUI.IsAvailable;
        int level = 0, levelMax = 0;

        if (Item != null)
        {
            TechItem.LevelData data = Item.GetLevelData();
            cost = data.Cost;
            DynamicText.SetDynamic("Name", data.Name);
            DynamicText.SetDynamic("Description", data.Description);

            level = Item.PurchaseCount;
            levelMax = Item.MaxLevels;

            buyable &= gs.IsAvailable(Item);
        }
        else
        {
            switch (BarItem)
            {
                case BarItems.Stool:
                    cost = wt.GetStoolCost();
                    level = wt.Technology.Stools;
                    levelMax = wt.GetStoolCapacity();
                    break;
                // The bar has no cap here, so levelMax stays 0 and only the cost returned by
                // GetBarUpCost decides whether it can be bought.
                case BarItems.Bar:
                    cost = wt.GetBarUpCost();
                    level = wt.Technology.Bar;
                    break;
                case BarItems.Table:
                    cost = wt.GetTableCost();
                    level = wt.Technology.Tables;
                    levelMax = wt.GetTableCapacity();
                    break;
            }
            // At capacity the cost becomes ResourceSet.Zero. The label, the icon and the buyable
            // flag then follow cost.IsNone. Example: 6 stools at a capacity of 6.
            if (levelMax > 0 && level >= levelMax)
                cost = ResourceSet.Zero;
            buyable &= !cost.IsNone;
        }

        DynamicText.SetDynamic("Cost", cost.IsNone ? "最大" : UIGame.StringifyValue(cost.Amount, false));
        DynamicText.SetDynamic("Level", level);
        DynamicText.SetDynamic("MaxLevel", levelMax);
        DynamicText.Push();

        if (IMG_CostIcon != null)
        {
            IMG_CostIcon.enabled = !cost.IsNone;
            IMG_CostIcon.sprite = Game.GetResourceIcon(cost);
        }

        if (BuyButton != null)
        {
            BuyButton.interactable = buyable;
            // interactable blocks clicks when the row is not buyable. SetState also receives
            // affordability.
            BuyButton.SetState(buyable, gs.CanAfford(cost));
        }
    }

    public void Purchase()
    {
        // Completed tech items ignore presses. Bar entries always go through to UITavern.
        if (Item != null && Item.IsComplete)
            return;
        TavernUI.Purchase(this);
        Game.Coordinator.NotifyButtonPressed(this);
    }

    public UITavernUItem Create()
    {
        return UnityExt.Instantiate(this, transform.parent, false, true);
    }
}
