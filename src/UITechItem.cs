using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tech item in a UITTech list (upgrades, offers): shows its name, level and cost, buys it
/// through the tab, and takes the resources the purchase grants so they fly out of the item.
/// </summary>
public class UITechItem : MonoBehaviour, IUIItem<UITechItem, TechItem>, IUpgradeIntercept {

	public UITTech TechUI;

	public DynamicTextSet DynamicText;
	public Image ICO_Icon;
	public UINotificationIcon ICO_Notification;
	public UIButton BTN_Buy;
	public Graphic IMG_Flash;
	public TMP_Text TXT_Cost;
	public GameObject Selection;

	// Data ---
	/// <summary>
	/// Set in the scene for the items placed there, and by Initialise for the listed ones.
	/// </summary>
	public TechItem Item;
	[NonSerialized]
	private float flashTime = -1.0f;
	[NonSerialized]
	private bool lastSeenAvailable = false;

	public Game Game {
		get { return Game.Instance; }
	}

	TechItem IUIItem<UITechItem, TechItem>.Item {
		get { return Item; }
	}

	// Events
	public void Awake() {
		TechUI = GetComponentInParent<UITTech>();
		this.DynamicText.Initialise();
	}

	public void Initialise(TechItem item) {
		this.Item = item;
		this.lastSeenAvailable = false;
	}

	public UITechItem Create() {
		return UnityExt.Instantiate(this, transform.parent, true, true);
	}

	public void Flash(float delay) {
		this.flashTime = Time.time + delay;
	}

	public void LateUpdate() {
		if ( Item == null ) {
			return;
		}

		TechItem.LevelData data = Item.GetLevelData();
		bool complete = Item.IsComplete;

		if ( ICO_Icon != null ) {
			ICO_Icon.sprite = data.Icon;
		}
		DynamicText.SetDynamic("Name", data.Name);
		DynamicText.SetDynamic("Description", data.Description);
		// A fully bought item shows "最大" (max) instead of a cost.
		DynamicText.SetDynamic("Cost", complete ? "最大" : data.CostStr);
		DynamicText.SetDynamic("Level", Item.CurrentLevel);
		DynamicText.SetDynamic("MaxLevel", Item.MaxLevels);
		DynamicText.Push();

		if ( BTN_Buy != null ) {
			BTN_Buy.SetState(!complete && Game.IsAvailable(Item), Game.CanPurchase(Item));
		}
		if ( TXT_Cost != null && !data.IAP.IsValid ) {
			TXT_Cost.color = Game.GetResourceColour(data.Cost, Color.white);
		}

		// Flash: shown once Flash's delay has passed, fading out over the second after it.
		if ( this.IMG_Flash != null ) {
			float dt = Time.time - this.flashTime;
			if ( this.flashTime >= 0.0f && dt > 1.0f ) {
				this.flashTime = -1.0f;
			}
			IMG_Flash.gameObject.SetActive(this.flashTime >= 0.0f && dt >= 0.0f);
			if ( this.flashTime >= 0.0f && dt >= 0.0f ) {
				IMG_Flash.color = IMG_Flash.color.SetA(1.0f - dt);
			}
		}

		if ( Selection != null ) {
			Selection.SetActive(TechUI != null && TechUI.SelectedItem == this);
		}

		if ( ICO_Notification != null ) {
			ICO_Notification.gameObject.SetActive(GetIsNotable());
		}
	}

	/// <summary>
	/// Selecting an item shows its details in the tab; a second tap unselects it when the tab allows.
	/// </summary>
	public void Select() {
		TechUI.Select(this);
	}

	public void Purchase() {
		// Fully bought items ignore further presses.
		if ( Item == null || Item.IsComplete ) {
			return;
		}
		// As a shop item does: a cost the player can't meet opens the insufficient-funds dialog.
		ResourceSet cost = Item.GetLevelData().Cost;
		if ( !Game.CanAfford(cost) ) {
			Game.ShowMessage_InsufficientCost(cost, "研究需要更多资源.");
			return;
		}
		TechUI.Purchase(this);
		this.Game.Coordinator.NotifyButtonPressed(this);
	}

	public void ShowHelp() {
		this.Game.DialogBoxes.DLG_TechItem.InitialiseAndShow(this.Item);
	}

	/// <summary>
	/// Remembers whether the item could be bought when the player last saw it, so it is notable only
	/// once it becomes purchasable after that.
	/// </summary>
	public void NotifyShown() {
		this.lastSeenAvailable = Item != null && Game.CanPurchase(Item);
	}

	public bool GetIsNotable() {
		return TechUI.GetIsNotable(Item, lastSeenAvailable);
	}

	/// <summary>
	/// The resources an impulse upgrade of this item grants are delivered animated from the item.
	/// </summary>
	public void Intercept(ResourceSet set) {
		Game.Deliver(new Game.ResourceDelivery(set).MakeAnimated().SetSource(transform), true);
	}

	/// <summary>
	/// Display text for an upgrade field's value (Upgrade.UpgradeMeta): factors as "x1.5", chances
	/// as percentages, durations as times, counts and amounts as numbers. No field gives no text.
	/// </summary>
	public static string FormatField(string field, float value) {
		switch ( field ) {
			case null:
			case "":
				return string.Empty;
			case "StandardIncomeFactor":
			case "PremiumIncomeFactor":
			case "PremiumCostFactor":
			case "IdleIncomeFactor":
			case "BannerAdvertFactor":
			case "PrestigeDiamondFactor":
			case "AlchemyPower":
				return "x" + value.ToString("0.##");
			case "DailyBonusModifier":
			case "CrateDiamondChance":
			case "PhoenixChance":
			case "DoubleCrateChance":
				return (value * 100.0f).ToString("0.#") + "%";
			// Seconds
			case "BoxInterval":
			case "WheelDurationModifier":
				return UIGame.StringifyTime(TimeSpan.FromSeconds(value));
			// Minutes
			case "IdleCollectDuration":
				return UIGame.StringifyTime(TimeSpan.FromMinutes(value));
			default:
				return UIGame.StringifyValue(value, true);
		}
	}
}
