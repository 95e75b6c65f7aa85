/*
 * Drives one tower entry in the shop. Each LateUpdate reads the standard and premium costs,
 * availability and unlock state from Game, then redraws the text, lock animation, flash, buy
 * buttons, advert button and notification icon. unlockTime anchors the unlock timeline: the lock
 * shakes until UL_Pulse, then the buttons grow and the lock fades until UL_End. Clicks go through
 * Unlock and BeginPurchase, which end in PerformPurchase via ShopUI.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIShopItem : MonoBehaviour, IUIItem<UIShopItem, TowerType> {

	private const float UL_Pulse = 0.4f;
	private const float UL_End = 0.7f;

	public UITShop ShopUI;

	public DynamicTextSet DynamicText;
	public Image ICO_Icon;
	public UINotificationIcon ICO_Notification;
	public UIButton BTN_BuyStandard;
	public UIButton BTN_BuyPremium;
	public GameObject BTN_BuyAdvert;
	public Graphic IMG_Flash;
	public TMP_Text TXT_Cost;
	public TMP_Text TXT_CostP;
	public Image IMG_Locked;
	public Sprite SPR_Locked;
	public Sprite SPR_Unlocked;
	public Image IMG_Background;
	public Sprite SPR_BGGray;
	public Sprite SPR_BGColor;

	public Color AvailableColor = Color.blue;
	public Color AvailableColorP = Color.blue;
	public Color UnavailableColor = Color.red;
	public ColorItems[] StateItems;

	// Data ---
	public TowerType Item;
	[NonSerialized]
	private float flashTime = -1.0f;
	/// <summary>
	/// -1 means not unlocked, and -100 marks an earlier unlock whose animation reads as finished.
	/// Any other value is the time of the unlock click.
	/// </summary>
	private float unlockTime = -1.0f;
	private float purchaseTime = -1.0f;
	private float initTime = -1.0f;
	[NonSerialized]
	private bool lastSeenAvailable = false;
	private ResourceSet lastPurchase;

	public Game Game {
		get { return Singleton<Scene>.Instance.Game; }
	}

	TowerType IUIItem<UIShopItem, TowerType>.Item {
		get { return Item; }
	}

	public float TimeSinceUnlock {
		get { return unlockTime != -1.0f ? Time.time - unlockTime : -1.0f; }
	}

	public float TimeSincePurchase {
		get { return purchaseTime != -1.0f ? Time.time - purchaseTime : -1.0f; }
	}

	public float TimeSinceInit {
		get { return Time.time - initTime; }
	}

	// Events
	public void Awake() {
		ShopUI = GetComponentInParent<UITShop>();
		this.DynamicText.Initialise();
		// Setup colours
		if ( this.TXT_Cost != null ) {
			this.AvailableColor = TXT_Cost.color;
		}
		if ( this.TXT_CostP != null ) {
			this.AvailableColorP = TXT_CostP.color;
		}
	}

	public void Initialise(TowerType upgrade) {
		this.Item = upgrade;

		if ( GetIsAvailable() ) {
			this.lastSeenAvailable = false;
		}

		this.initTime = Time.time;
	}

	public void Flash(float delay) {
		this.flashTime = Time.time + delay;
	}

	private ResourceSet GetStandardCost() {
		// The cost depends on how many times this tower was bought in that currency, read from the
		// stats by tower id.
		GameStats.TowerData stat = Game.Stats.Towers[Game.GetTowerId(Item)];
		return Item.GetStandardCost(stat.BuyCount_Standard);
	}

	private ResourceSet GetPremiumCost() {
		GameStats.TowerData stat = Game.Stats.Towers[Game.GetTowerId(Item)];
		return Item.GetPremiumCost(stat.BuyCount_Premium);
	}

	public void LateUpdate() {
		// Data
		if ( Item == null ) {
			return;
		}

		TowerType.DisplayData display = Item.Display;
		ResourceSet cost = GetStandardCost();
		ResourceSet costP = GetPremiumCost();

		bool avail = this.Game.IsAvailable(Item);
		bool affordable = this.Game.CanAfford(cost);
		bool affordableP = this.Game.CanAfford(costP);

		// Unlock Calc
		if ( this.Game.Stats.GetTowerUnlocked(Item) && avail ) {
			// An unlocked, available tower still at -1 jumps to -100 and shows its end state
			// without animating. Losing either condition resets it to -1.
			if ( unlockTime == -1.0f ) {
				unlockTime = -100.0f;
			}
		} else {
			unlockTime = -1.0f;
		}

		float t = TimeSinceUnlock;

		string costText = !avail ? "???" : UIGame.StringifyValue(cost.Amount, false);
		string costTextP = !avail ? "???" : UIGame.StringifyValue(costP.Amount, false);

		if ( ICO_Icon != null ) {
			ICO_Icon.sprite = display.Icon;
		}
		DynamicText.SetDynamic("Name", Item.name);
		DynamicText.SetDynamic("Title", display.Name);
		DynamicText.SetDynamic("Description", display.Description);
		DynamicText.SetDynamic("CostS", costText);
		DynamicText.SetDynamic("CostP", costTextP);
		DynamicText.SetDynamic("DPS", UIGame.StringifyValue(Item.DPS, false));
		DynamicText.SetDynamic("IncomePerSecond", UIGame.StringifyValue(Game.EstimateIncomePerSecond(Item), true));
		// While locked, this shows one of two labels chosen by availability; once the unlock
		// timeline has started it is empty.
		DynamicText.SetDynamic("UnlockLevel", t < 0.0f ? (!avail ? "锁定" : "已解锁") : string.Empty);
		DynamicText.Push();

		// Flash
		if ( this.IMG_Flash != null ) {
			float dt = Time.time - this.flashTime;
			if ( this.flashTime >= 0.0f && dt > 1.0f ) {
				this.flashTime = -1.0f;
			}
			IMG_Flash.gameObject.SetActive(this.flashTime >= 0.0f);
			if ( this.flashTime >= 0.0f ) {
				// Before the peak, dt is negative. Within the last second before the peak, alpha
				// pulses as (0.2 + (-dt mod 0.5)) / 0.7, so dt = -0.3 gives about 0.71; earlier
				// than that it is 0. After the peak it fades linearly over 1 s, so dt = 0.25 gives
				// 0.75.
				float t2 = dt <= 0.0f ? dt <= -1.0f ? 0.0f : (0.2f + -dt % 0.5f) / UL_End : 1.0f - Mathf.InverseLerp(0.0f, 1.0f, dt);
				IMG_Flash.color = IMG_Flash.color.SetA(t2);
			}
		}

		// Lock Image
		if ( IMG_Locked != null && IMG_Locked.gameObject.activeSelf ) {
			// Only updated while its object is active; once t reaches UL_End it is switched off
			// and this block stops running for it. The shake grows with t2 squared up to UL_Pulse,
			// then the scale follows the inverse of an ease from 1 to 0.5 while alpha falls to 0.
			IMG_Locked.gameObject.SetActive(t < UL_End);
			this.IMG_Locked.sprite = !avail ? SPR_Locked : SPR_Unlocked;
			RectTransform rt = IMG_Locked.rectTransform;
			rt.localScale = Vector3.one / Easing.PowerOut(1.0f, 0.5f, 2.0f, Mathf.InverseLerp(UL_Pulse, UL_End, t));
			float t2 = Mathf.InverseLerp(0.0f, UL_Pulse, t);
			float t4 = t2 * t2;
			rt.localRotation = Quaternion.AngleAxis(10.0f * Mathf.Sin(t2 * 13.0f + Mathf.Sin(t2 * 13.0f * 3) / 3) * t4, Vector3.forward);
			rt.pivot = new Vector2(0.5f + t4 * 0.040f * Mathf.Sin(t2 * 30.0f), 0.5f + t4 * 0.020f * Mathf.Sin(t2 * 40.0f));

			this.IMG_Locked.color = this.IMG_Locked.color.SetA(Mathf.InverseLerp(UL_End, UL_Pulse, t));
		}

		// Background
		// Colour
		if ( this.IMG_Background != null ) {
			this.IMG_Background.sprite = !avail ? this.SPR_BGGray : this.SPR_BGColor;
		}
		for ( int i = 0; i < StateItems.Length; i++ ) {
			ColorItems state = StateItems[i];
			foreach ( Graphic graph in state.Graphic ) {
				graph.color = !avail ? state.Gray : state.Color;
			}
		}

		UpdateBuyButton(this.BTN_BuyStandard, this.TXT_Cost, cost);
		UpdateBuyButton(this.BTN_BuyPremium, this.TXT_CostP, costP);

		if ( this.BTN_BuyAdvert != null ) {
			AdvertManager adman = Singleton<Scene>.Instance.AdvertManager;
			// Appears only after UL_End, and only when the game allows an advert for this tower
			// and a rewarded ad is ready. It then eases in over 1 s.
			this.BTN_BuyAdvert.SetActive(t > UL_End && Game.IsAdvertAvailable(Item) && adman.RewardReady);
			this.BTN_BuyAdvert.transform.localScale = Vector3.one * Easing.BubbleEase2(0.0f, 1.0f, 0.03f, 5.0f, Mathf.InverseLerp(0.0f, 1.0f, t - UL_End));
		}

		if ( !avail ) {
			this.lastSeenAvailable = true;
		}

		if ( ICO_Notification != null ) {
			ICO_Notification.gameObject.SetActive(GetIsNotable());
		}

		// Scale in after initialisation
		transform.localScale = Vector3.one * (TimeSinceInit <= 0.1f ? Easing.PowerOut(0.5f, 1.0f, 5.0f, Mathf.InverseLerp(0.0f, 0.1f, TimeSinceInit)) : 1.0f);
	}

	/// <summary>
	/// Shared by both buy buttons. They stay hidden until t passes UL_Pulse, so never while locked
	/// at -1, and grow in up to UL_End. The button whose currency matches the last purchase is also
	/// scaled by ShopUI.BuyScale at the time since that purchase.
	/// </summary>
	private void UpdateBuyButton(UIButton btn, TMP_Text txt, ResourceSet cost) {
		bool affordable = this.Game.CanAfford(cost);
		float t = TimeSinceUnlock;

		if(btn != null) {
			btn.gameObject.SetActive(t > UL_Pulse);
			btn.SetState(t >= 0.0f, affordable);
			float scale = 1.0f;
			if ( t < UL_End ) {
				scale *= Easing.PowerOut(0.0f, 1.0f, 2.0f, Mathf.InverseLerp(UL_Pulse, UL_End, t));
			}
			if ( cost.ResourceId == lastPurchase.ResourceId ) {
				float dt = TimeSincePurchase;
				scale *= ShopUI.BuyScale.Evaluate(dt);
			}
			btn.transform.localScale = Vector3.one * scale;
		}
		if ( txt != null ) {
			txt.color = Game.GetResourceColour(cost, Color.white);
		}
	}

	public void Purchase() {
		BeginPurchase(GetStandardCost());
	}

	public void PurchasePremium() {
		BeginPurchase(GetPremiumCost());
	}

	private void BeginPurchase(ResourceSet cost) {
		if ( cost.IsNone ) {
			return;
		}

		// The coordinator hears every press, including ones rejected below.
		this.Game.Coordinator.NotifyButtonPressed(this);

		if ( !this.Game.IsAvailable(this.Item) ) {
			this.Game.ShowMessage("无效", "这座塔还没有解锁!", null, null, "好");
			return;
		}

		if ( !this.Game.CanAfford(cost) ) {
			this.Game.ShowMessage_InsufficientCost(cost, "工人们必须得到报酬.");
			return;
		}

		// Warn about premium purchases.
		if ( cost.ResourceId == Currency.Premium && ShopUI.ShouldShowPremiumWarning(Item) ) {
			// Premium Purchase warning
			this.Game.ShowConfirm("高级购买", "你确定要花费" + cost.ToString() + "买这个塔吗?",
				(bool result) => {
					// The purchase runs only on confirmation, after ShopUI records the premium
					// buy. The return below keeps it from also running straight away.
					if(result) {
						ShopUI.MarkPremiumPurchased(Item);
						PerformPurchase(cost);
					}
				},
				Game.GetResourceIcon(cost.ResourceId)
			);
			return;
		}

		PerformPurchase(cost);
	}

	private ETower PerformPurchase(ResourceSet cost) {
		ETower tower = ShopUI.Purchase(this, cost);
		// Only a purchase that returned a tower sets the data driving the button bounce.
		if ( tower != null ) {
			this.lastSeenAvailable = true;
			this.lastPurchase = cost;
			this.purchaseTime = Time.time;
		}
		return tower;
	}

	public void PurchaseWithAd() {
		Singleton<Game>.Instance.ShowConfirm("观看视频", "通过观看广告免费获得这座塔",
			(bool result) => {
				if( !result ) {
					return;
				}
				DateTime startTime = DateTime.Now;
				// A reported failure still grants the tower once 10 s have passed since the ad
				// began; an earlier failure grants nothing. A grant is free, sends the shop back
				// and shows the spawn sequence.
				Singleton<Scene>.Instance.AdvertManager.ShowRewardedAd(
					(bool result2) => {
						if(!result2) {
							if ( (DateTime.Now) - startTime < TimeSpan.FromSeconds(10) ) {
								return;
							}
						}
						ETower tower = PerformPurchase(new ResourceSet(Currency.Free, 0.0f));
						ShopUI.SendBack();
						Game.Action.Sequence_TowerSpawn.InitialiseAndShow(tower);
					}
				);
			},
			Game.Action.IMG_Ads
		);
	}

	public void ShowHelp() {
		DLG_TowerHold tdlg = this.Game.DialogBoxes.DLG_TowerDetails;
		tdlg.InitialiseAndShow(this.Item, null);
	}

	private string StringifyCount(ushort count) {
		if ( count == ushort.MaxValue ) {
			return "很多!";
		}
		return count.ToString("0");
	}

	/// <summary>
	/// The first click starts the unlock if the tower is available, and a click within UL_Pulse of
	/// that skips the shake; later clicks buy at standard cost. For example, unlocking at 10.0 and
	/// clicking at 10.1 sets unlockTime to 9.7, so t is 0.4.
	/// </summary>
	public void Unlock() {
		// First click
		if ( this.unlockTime == -1 ) {
			if ( !this.Game.IsAvailable(Item) ) {
				this.Game.ShowMessage("锁定", "融合更多的塔来解锁这个塔的结构.", null, null, "好");
				return;
			}

			Singleton<Scene>.Instance.TimeQuality.Require(1.0f, 0.0f);
			this.unlockTime = Time.time;
			Game.Stats.NotifyTowerUnlocked(Item);
			ShopUI.Sound_TowerUnlock.PlayOrNull();
			return;
		}

		// Skip animation.
		if ( this.unlockTime > (Time.time - UL_Pulse) ) {
			this.unlockTime = Time.time - UL_Pulse;
			return;
		}

		this.Purchase();
	}

	public void NotifyShown() {
		this.lastSeenAvailable = GetIsAvailable();
	}

	/// <summary>
	/// Entries whose unlock has started or finished never show the notification; the rest defer to
	/// ShopUI.
	/// </summary>
	public bool GetIsNotable() {
		if ( this.unlockTime != -1.0f /* 'not initiated' */ ) {
			return false;
		}
		return ShopUI.GetIsNotable(Item);
	}

	public bool GetIsAvailable() {
		// True only when the tower is available and its standard cost is affordable.
		return Game.IsAvailable(Item) && Game.CanAfford(GetStandardCost());
	}

	public UIShopItem Create() {
		return UnityExt.Instantiate(this, transform.parent, true, true);
	}

	/// <summary>
	/// A group of graphics coloured Gray while the tower is unavailable and Color otherwise.
	/// </summary>
	[Serializable]
	public struct ColorItems {
		public Graphic[] Graphic;
		public Color Gray;
		public Color Color;
	}

}
