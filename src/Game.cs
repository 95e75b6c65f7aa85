/*
 * Central game controller, a singleton that owns resources, stats, worlds, dialogs and the save
 * format. Each frame, Update turns wall-clock time since UpdateTime into simulation time through
 * UpdateTimePassed, which advances Earth, Tavern and Technology and then delivers the income they
 * deferred. On load, the same path runs in idle mode to catch up offline time and may open the
 * idle-income dialog. Spending goes through CanAfford and Consume, and earning goes through
 * Deliver. Serialize reads and writes everything in one fixed order, gated by the format version.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;

public class Game : Singleton<Game> {
	/// <summary>
	/// Written into GameMeta by GetGameMeta; Serialize branches on serializer.Version, storing the
	/// channel id from version 2 onward and quest data from version 5 onward.
	/// </summary>
	public const int SerialVersion	= 6;

	/// <summary>
	/// Rank XP per merge, 0.00625, so 160 merges add one whole unit to Rank.LevelF.
	/// </summary>
	public const float	LevelXP_TowerMerged = 6.25f / 1000.0f;
	/// <summary>
	/// Rank XP per opened crate, about 1/600, so roughly 600 crates add one unit of Rank.LevelF.
	/// </summary>
	public const float	LevelXP_CrateOpened = 0.0016666667f;

	[Serializable]
	public struct ActionData {
		public TechItem			Tech_IdleCollect;

		public OLevelUp			Overlay_LevelUp;
		public OUnlockTurret	Overlay_UnlockTower;
		public OPrestige		Overlay_Prestige;

		public Sequence_Welcome	Sequence_Welcome;
		public Sequence_TowerSpawn	Sequence_TowerSpawn;

		public Anim_Merge		Anim_Merge;

		public Sprite			IMG_IAP;
		public Sprite			IMG_Ads;
		public Sprite			IMG_Review;
		public Sprite			IMG_DailyGems;
		public Sprite			IMG_LuckyScraps;
		public Sprite			IMG_Sale;
		public Color			COL_IAP;
		public Color			COL_Free;
	}

	[Serializable]
	public struct DialogBoxPrefabs {
		public DLG_MessageBox	DLG_GenericMessage;
		public DLG_MessageBox	DLG_GenericMessageImg;
		public DLG_ActionBox	DLG_InsufficientResource;
		public DLG_Confirm		DLG_GenericConfirmImg;
		public DLG_Confirm		DLG_GenericConfirm;
		public DLG_IdleIncome	DLG_IdleIncome;
		public DLG_IdleIncome	DLG_IdleIncomeNoUp;
		public DLG_Prestige		DLG_Prestige;
		public DLG_TowerHold	DLG_TowerDetails;
		public DLG_TechItem		DLG_TechItem;
		public DLG_Confirm		DLG_ReviewBribe;
		public DialogBox		DLG_GameEnd;
		public DLG_Message		DLG_Message;
	}

	/// <summary>
	/// Result of ComputeLevelStats; MaxLevel is the highest tower level held, and LevelF is a
	/// fractional level derived from all towers.
	/// </summary>
	public struct LevelStats {
		public int	MaxLevel;
		public float	LevelF;
	}

	public GameStats			Stats	= new GameStats();
	public WEarth				Earth;
	public WTavern				Tavern;
	[NonSerialized] public World	World;
	public UIGame				GameUI;
	public UIWorld				WorldUI		{ get { return GameUI.WorldUI; } }
	public UITavern				TavernUI	{ get { return GameUI.TavernUI; } }
	public Coordinator			Coordinator;
	public TechnologyGame		Technology;
	public AchievementManager	Achievements;
	public ResourceItem[]		Resources;
	public DialogBoxPrefabs		DialogBoxes;
	public ActionData			Action;
	public RankLevel 			Rank;
	public Quest				Quest;

	/// <summary>
	/// Wall-clock timestamp of the last simulated update; MinValue means no game has started or
	/// been loaded yet (see IsLoaded).
	/// </summary>
	public System.DateTime	UpdateTime	= DateTime.MinValue;
	public TimeSpan			TimeSinceUpdate { get {
		return DateTime.UtcNow - UpdateTime;
	} }

	/// <summary>
	/// Simulation clock in seconds, set by SimUpdate to the end of each simulated slice.
	/// </summary>
	private double		worldTime;
	public double		dtime	{ get { return worldTime; } }
	public float		time	{ get { return (float) worldTime; } }

	/// <summary>
	/// True while the device clock is behind the last stored update time; UpdateTimePassed then
	/// stops advancing UpdateTime until real time catches up.
	/// </summary>
	public bool			IsTimeCheated { get { return DateTime.UtcNow < UpdateTime; } }
	private bool		navLocked;

	/// <summary>
	/// One entry from each of these two arrays is joined to form the text of the random scraps
	/// message in Update.
	/// </summary>
	private static string[]	agents	= new string[] { "小丑", "骑士", "法师", "公主", "女王", "国王" };
	private static string[]	awards	= new string[] { "在选美比赛中获得第一名", "从任务中返回", "征服异域", "发现了无价的文物", "扫荡战场" };
	/// <summary>
	/// Countdown in scaled seconds to the next random scraps message; the initial -1 makes the
	/// first frame only schedule a draw, without showing a message.
	/// </summary>
	private float		nextWildcardTimer	= -1.0f;

	public bool			IsLoading { get; protected set; }
	/// <summary>
	/// Navigation is blocked either by an explicit LockWorldNavigation call or while the prestige
	/// overlay is both active and blocking.
	/// </summary>
	public bool			IsNavLocked { get { return navLocked || (Action.Overlay_Prestige.IsActive && Action.Overlay_Prestige.IsBlocking); } }

		//////////////////////////////////////////////////////////////////////////

	public void Initialise() {
		// IsLoading stays true during setup so that notifications fired by the stats and worlds
		// skip side effects such as analytics; both worlds start hidden until SetWorld activates
		// one.
		IsLoading	= true;
		Stats.Initialise(this);
		Earth.Initialise();
		Tavern.Initialise();
		Earth.gameObject.SetActive(false);
		Tavern.gameObject.SetActive(false);
		IsLoading	= false;
	}

	public void NotifyGameFreshStart() {
		// A fresh game stamps UpdateTime, which makes IsLoaded true, and starts the rank at 0.85.
		Technology.Require();
		UpdateTime	= DateTime.UtcNow;
		Rank.LevelF	= 0.85f;
	}

	public void NotifyGameStart(bool isLoad) {
		if (!isLoad)
			NotifyGameFreshStart();

		// Without a loaded scene, the tutorial and world setup are skipped here and left to
		// NotifySceneLoaded.
		if (Scene.Instance.IsLoaded)
			Coordinator.StartTutorial(isLoad);

		// For a loaded save, elapsed offline time is simulated in idle mode before the world is
		// shown, so idle income is settled first.
		if (isLoad)
			UpdateTimePassed(true);

		if (Scene.Instance.IsLoaded)
			NotifySceneLoaded();
	}

	public void NotifySceneLoaded() {
		// Always starts on Earth at stage 0, then navigates to the welcome sequence.
		SetWorld(Earth);
		Earth.SetActiveStageId(0);
		if (IsLoaded())
			Coordinator.StartTutorial(true);
		Action.Sequence_Welcome.NavigateToSelf();
	}

	public void BeginLoading(bool isLoading) {
		IsLoading	= isLoading;
	}

        public bool IsLoaded()
        {
            // UpdateTime is only set away from MinValue by a fresh start or by a load, so this
            // separates a running game from an empty one.
            return UpdateTime != DateTime.MinValue;
        }

        //////////////////////////////////////////////////////////////////////////

        public void ShowInformation(string title, string msg)
        {
        }

        public DialogBox ShowMessage(string title, string msg, Sprite sprite = null, DLG_MessageBox dlgBox = null, string okTxt = "OK")
        {
            // With no explicit dialog, the image variant is chosen when a sprite is given; the
            // returned box is the shared prefab instance, so a later call reuses and reinitialises
            // it.
            if (dlgBox == null)
                dlgBox = sprite != null ? DialogBoxes.DLG_GenericMessageImg : DialogBoxes.DLG_GenericMessage;
            dlgBox.Initialise(title, msg, sprite, okTxt);
            dlgBox.Show();
            return dlgBox;
        }

	public void ShowMessage_InsufficientCost(ResourceSet cost, string msg) {
		// The title comes from the resource name: the two known names are replaced by display
		// text, other names are kept with a warning logged, and a missing resource falls back to a
		// generic word; the button leads to the offers tab.
		var res = GetResource(cost.ResourceId);
		Debug.Log("ShowMessage_InsufficientCost----msg = "+msg);
		string res_name = res != null ? res.Name : "";
		if(res_name.Equals("Scraps")){
			res_name = "碎片";
		}else if(res_name.Equals("Gems")){
			res_name = "宝石";
		}else{
			Debug.LogWarning("Game---ShowMessage_InsufficientCost--res_name = "+res_name);
		}
		
			DialogBoxes.DLG_InsufficientResource.Initialise((res != null ? res_name : "材料")+ "?", 
															msg, 
															"商店", 
															WorldUI.TAB_Offers, 
															GetResourceIcon(cost));
			DialogBoxes.DLG_InsufficientResource.Show();
	}

	public void ShowConfirm(string title, string msg, Action<bool> onResult, Sprite sprite = null, DLG_Confirm dlgBox = null) {
		// Same dialog choice as ShowMessage; onResult receives the user's answer.
		if (dlgBox == null)
			dlgBox = sprite != null ? DialogBoxes.DLG_GenericConfirmImg : DialogBoxes.DLG_GenericConfirm;
		dlgBox.Initialise(title, msg, sprite);
		dlgBox.Show(onResult);
	}

	//////////////////////////////////////////////////////////////////////////

	public void Update() {
		// Time is only simulated once a game exists; otherwise the huge gap from MinValue would be
		// treated as elapsed time.
		if (IsLoaded())
			UpdateTimePassed(false);

		if (nextWildcardTimer < 0.0f) {
			// A timer that has run below zero triggers the message, but -1 exactly means "just
			// initialised". The message is skipped when four or more messages are already queued,
			// and a new draw is scheduled either way.
			if (nextWildcardTimer != -1.0f && GameUI.MessagesUI.Instances.Count < 4) {
				// Reward is two minutes of base income; at 50 scraps per second this gives 50 * 60
				// * 2 = 6000.
				float reward = EstimateIncomePerSecond_Base() * 60.0f * 2.0f;
				ShowIncomeMessage(
					"抽奖",
					agents.SelectRandom() + awards.SelectRandom() + "!\n收集" + UIGame.StringifyValue(reward) + "个碎片.",
					Action.IMG_LuckyScraps,
					new ResourceSet(Currency.Standard, reward));
				// After the message is queued, a static method on an Android Java class is called
				// to show a full-screen video.
				new AndroidJavaClass("com.quararix.toutiaoads.Ads").CallStatic("ShowFullScreenVideo");
			}

			// Next draw in 5 minutes to 2 hours of scaled frame time.
			nextWildcardTimer = UnityEngine.Random.Range(5 * 60, 2 * 60 * 60);
		} else {
			nextWildcardTimer -= Time.deltaTime;
		}
	}

	public float EstimateIncomePerSecond() {
		// Base Earth income scaled by the technology income factor; the _Base variant leaves the
		// factor out.
		return EstimateIncomePerSecond_Base() * Technology.State.StandardIncomeFactor;
	}

	public float EstimateIncomePerSecond_Base() {
		return Earth.EstimateIncomePerSecond_Base();
	}

	public float EstimateIncomePerSecond(TowerType type) {
	       int stageId;
		// Looks up which Earth stage holds the type, then asks only that stage for its rate.
		GetTowerId(type, out stageId);
		return Earth.Stages[stageId].EstimateIncomePerSecond(type) * Technology.State.StandardIncomeFactor;
	}
	//////////////////////////////////////////////////////////////////////////

	public void SetWorld(World world) {
		// Only the current world stays active; passing null just hides the old one.
		if (World != null)
			World.gameObject.SetActive(false);
		World	= world;
		if (World != null)
			World.gameObject.SetActive(true);
	}

	public void LateUpdate() {
		CameraManager cameraMgr = Scene.Instance.CameraManager;

		// Runs in LateUpdate so the camera follows positions after every Update has moved them.
		cameraMgr.UpdateCamera();
	}

	//////////////////////////////////////////////////////////////////////////

	public Anim_Merge BeginMergeAnimation(ETower newTower, ETower oTower0, ETower oTower1) {
		// Clones the template merge animation under the template's own parent and links the clone
		// back to it, so the template itself stays unused.
		Transform ptf	= Action.Anim_Merge.transform.parent;
		Anim_Merge mergerInst = UnityExt.Instantiate<Anim_Merge>(Action.Anim_Merge, ptf, true, true);
		mergerInst.ParentMerge = Action.Anim_Merge;
		mergerInst.Initialise(newTower, oTower0, oTower1);
		return mergerInst;
	}

        public void BeginShowoffAnimation(ETower tower, float delay)
        {
            if (Action.Overlay_UnlockTower != null)
            {
                Action.Overlay_UnlockTower.Initialise(tower);
		Action.Overlay_UnlockTower.NavigateToSelf();
                // A zero delay skips the Delay call and leaves the overlay to run immediately.
                if (delay != 0.0f)
                    Action.Overlay_UnlockTower.Delay(delay);
            }
        }

        public int GetMaxStage()
        {
		// Any castle level unlocks stage 3. Otherwise each stage holds six tower levels, so
		// MaxTowerLevel 13 gives 13 / 6 = 2.
		if (Stats.CastleLevel > 0)
			return 3;
            return (Stats.MaxTowerLevel / 6);
        }

        public int GetRequiredCastleLevel()
        {
            // Castle level needed to prestige rises by one per prestige from 4 and is capped at
            // 10; after 3 prestiges it is 7, and after 8 it is 10.
            return Mathf.Min(10, 4 + Stats.PrestigeCount);
        }

        public bool CanPrestige()
        {
            return Stats.CastleLevel >= GetRequiredCastleLevel();
        }

        public float GetPrestigeGemConversion(float scraps)
        {
            // Gems = ((max(log10(scraps) - 5, 0))^2 + 5) * factor. With 10^8 scraps this is (3^2 +
            // 5) = 14 times the factor, and anything up to 10^5, including zero (log10 gives
            // negative infinity), yields the minimum of 5.
            return (Mathf.Pow(Mathf.Max(Mathf.Log10(scraps) - 5.0f, 0.0f), 2.0f) + 5) * Technology.State.PrestigeDiamondFactor;
        }

		public ResourceItem GetResource(Currency currency) {
			// Currency enum value 1 maps to Resources[0]; zero, negative or out-of-range values
			// return null, which callers use to detect special currencies.
			int i = (int) currency - 1;
			return i >= 0 && i < Resources.Length ? Resources[i] : null;
		}

		public Sprite GetResourceIcon(ResourceSet resr) {
			// IAP and Review have fixed icons. Other currencies show the normal icon when the cost
			// is affordable and the not-available icon otherwise.
			if (resr.ResourceId == Currency.IAP)
				return Action.IMG_IAP;
			if (resr.ResourceId == Currency.Review)
				return Action.IMG_Review;

			ResourceItem resItem = GetResource(resr.ResourceId);
			return resItem == null ? null : (CanAfford(resr) ? resItem.Icon : resItem.IconNA);
		}

		public Sprite GetResourceIcon(Currency currency) {
			if (currency == Currency.IAP)
				return Action.IMG_IAP;
			ResourceItem resItem = GetResource(currency);
			return resItem == null ? null : resItem.Icon;
		}

		public Color GetResourceColour(ResourceSet resr, Color defCol) {
			// Same rules as GetResourceIcon, but returns colours; defCol is used when no resource
			// item exists.
			if (resr.ResourceId == Currency.IAP)
				return Action.COL_IAP;
			if (resr.ResourceId == Currency.Free)
				return Action.COL_Free;
			ResourceItem resItem = GetResource(resr.ResourceId);
			return resItem == null ? defCol : (CanAfford(resr) ? resItem.Colour : resItem.ColourNA);
		}

		public GameMeta GetGameMeta() {
			// Assumes Resources holds at least three entries, ordered standard, premium, prestige,
			// which is the same order Serialize uses.
			return new GameMeta {
				DeviceName			= SystemInfo.deviceModel,
				SerialVersion		= (byte) SerialVersion,
				ChannelId			= Persistence.ChannelId,
				Resource_Standard	= Resources[0].Amount,
				Resource_Premium	= Resources[1].Amount,
				Resource_Prestige	= Resources[2].Amount,
				UpdateTime			= UpdateTime,
				PlayTime			= Stats.ActiveGameTime
			};
		}

		/// <summary>
		/// Describes one income payout and how its pickup animation starts. The setters change this
		/// struct and return a copy of it, so a chain like new
		/// ResourceDelivery(x).SetSource(t).SetSourceRadius(1) only works when its final value is
		/// used.
		/// </summary>
		public struct ResourceDelivery {
			public ResourceSet		Income;
			public float			Delay;
			public float			Duration;
			public float			ZoomDelay;
			public Transform		Source;
			public Vector3			SourcePosition;
			public float			SourceRadius;
			public Vector3			BounceSpread;
			public Vector3			BounceOffset;
			public AudioSourceRandomizer	CollectSound;

			/// <summary>
			/// A negative delay and a zero duration are the defaults also used by the implicit
			/// conversion from ResourceSet.
			/// </summary>
			public ResourceDelivery(ResourceSet income, float delay = -1.0f, float duration = 0.0f) {
				Income	= income;
				Delay	= delay;
				ZoomDelay	= 0.0f;
				Duration		= duration;
				Source			= null;
				SourcePosition	= Vector3.zero;
				SourceRadius	= 0.0f;
				BounceSpread	= Vector3.zero;
				BounceOffset	= Vector3.zero;
				CollectSound	= null;
			}

			public ResourceDelivery SetSource(Transform source) {
				return SetSource(source, Vector3.zero);
			}

			public ResourceDelivery SetSource(Vector3 pos) {
				return SetSource(null, pos);
			}

			public ResourceDelivery SetSourceUICam(Vector3 pos) {
				return SetSourceAbs(Scene.Instance.CameraManager.UICamera.transform, pos);
			}

			public ResourceDelivery SetSourceMainCam(Vector3 pos) {
				return SetSourceAbs(Scene.Instance.CameraManager.MainCamera.transform, pos);
			}

			public ResourceDelivery SetSourceWorld(Vector3 pos) {
				return SetSourceAbs(Singleton<Game>.Instance.transform, pos);
			}

			/// <summary>
			/// Converts an absolute position into an offset local to the given transform, so the
			/// zoom effect starts from the same spot even if the transform moves.
			/// </summary>
			private ResourceDelivery SetSourceAbs(Transform source, Vector3 pos) {
				return SetSource(source, source.InverseTransformPoint(pos));
			}

			public ResourceDelivery SetSource(Transform source, Vector3 offset) {
				Source			= source;
				SourcePosition	= offset;
				return this;
			}

			public ResourceDelivery SetSourceRadius(float radius) {
				SourceRadius	= radius;
				return this;
			}

			public ResourceDelivery MakeAnimated(float delay = 1.0f, float duration = -1.0f) {
				Delay			= delay;
				// When no duration is given, payouts of 1 or less are instant; larger ones last
				// 0.3 + ln(amount) / 20 seconds, so 1000 gives about 0.3 + 6.91 / 20 = 0.645
				// seconds.
				Duration		= duration >= 0.0f ? duration : (Income.Amount <= 1.0f ? 0.0f : (0.3f + Mathf.Log(Income.Amount) / 20.0f));
				return this;
			}

			public ResourceDelivery MakeBounce(Vector3 spread, Vector3 offset) {
				BounceSpread	= spread;
				BounceOffset	= offset;
				return this;
			}

			public ResourceDelivery SetSound(AudioSourceRandomizer sound) {
				CollectSound	= sound;
				return this;
			}

    		/// <summary>
    		/// Lets a plain ResourceSet be passed to Deliver, giving an immediate payout with no
    		/// source, which UpdateTimePassed relies on for deferred income.
    		/// </summary>
    		public static implicit operator ResourceDelivery(ResourceSet set) {
				return new ResourceDelivery(set, -1.0f, 0.0f);
			}
        }

        public void LevelCastle()
        {
			// Checked before leveling so that the castle stage is focused again only when prestige
			// first becomes possible.
			bool wasPrestigeSuggested = CanPrestige();

            Stats.LevelCastle();
            // The castle's build animation is queued only for the first four levels.
            if (Stats.CastleLevel <= 4)
            {
					var castle = (SCastle) Earth.Stages[3];
					castle.QueueAnimation();
            }
            if (Stats.CastleLevel <= 4 || (CanPrestige() && !wasPrestigeSuggested))
                Earth.SetActiveStageId(3, true);
        }

        public bool CanLevelCastle()
        {
            return true;
        }

        public void Prestige() {
            // Sent first so that the analytics items still describe the pre-prestige state.
            AnalyticEvent("prestige", new Dictionary<string, object> {
                { "clevel",   Stats.CastleLevel },
            });

			// Gems are computed from the current scraps before they are reset to the technology's
			// starting amount, so this order must stay.
			Deliver(new ResourceSet(Currency.Premium, GetPrestigeGemConversion(Resources[0])));
			Resources[0].Amount = Technology.State.StartingScrap;
			Earth.Prestige();
			Tavern.Prestige();
			Stats.NotifyPrestige();
			Rank.NotifyPrestige();
			Technology.MarkUpgradesDirty();
			Coordinator.NotifyPrestige();
		}

		//////////////////////////////////////////////////////////////////////////
		// Navigation
		//////////////////////////////////////////////////////////////////////////

		public void LockWorldNavigation(bool locked) {
			navLocked = locked;
		}

		/// <summary>
		/// With deliver false, only a display modifier is created: the resource amount and stats
		/// stay unchanged, and the zoom animation still plays.
		/// </summary>
		public void Deliver(ResourceDelivery delivery, bool deliver = true) {
			ResourceSet income	= delivery.Income;
			// Zero payouts are dropped before any lookup, which lets UpdateTimePassed pass empty
			// deferred income without producing effects.
			if (income.Amount == 0.0f)
				return;
			ResourceItem resItem = GetResource(income.ResourceId);
			if (resItem == null) {
				Debug.LogError("Resource " + income.ResourceId + " not found");
				return;
			}
			ResourceItem.Modifier modifier = null;
			if (deliver) {
				modifier		= resItem.Deliver(income.Amount, delivery.Duration, delivery.Delay);
				Stats.NotifyDeliverResource(income);
			} else {
				modifier		= resItem.CreateDisplayModifier(income.Amount, delivery.Duration, delivery.Delay);
			}

			// The animation runs only when the resource has a zoomer and delivery returned a
			// modifier for it to drive.
			if (modifier != null && resItem.Zoomer) {
				CameraManager cameraMgr		= Scene.Instance.CameraManager;
				// Camera choice: a source transform on the UI camera's layer uses the UI camera,
				// and any other source uses the main camera; with no transform, a non-zero
				// position is read as main-camera world space, and otherwise the effect starts at
				// the UI origin.
				var	zoomInst	=
					(delivery.Source != null) ?
						new ResourceZoomer.ZoomInitData(
							delivery.Source.gameObject.layer != cameraMgr.UICamera.gameObject.layer ? cameraMgr.MainCamera : cameraMgr.UICamera,
							delivery.Source,
							delivery.SourcePosition,
							delivery.ZoomDelay,
							delivery.SourceRadius
						) :
						(
						delivery.SourcePosition != Vector3.zero ?
							new ResourceZoomer.ZoomInitData(
								cameraMgr.MainCamera,
								delivery.SourcePosition,
								delivery.ZoomDelay
						) :
							new ResourceZoomer.ZoomInitData(
								cameraMgr.UICamera,
								Vector3.zero,
								delivery.ZoomDelay
							)
						)
					;
				zoomInst.SetBounce(delivery.BounceSpread, delivery.BounceOffset);
				if (delivery.CollectSound != null)
					zoomInst.SetCollectSound(delivery.CollectSound);
				resItem.Zoomer.AddInstance(zoomInst.SetModifier(modifier));
			}
		}

		public bool CanAfford(ResourceSet cost) {
			// Free costs always pass and currency 0 never passes. A currency with no ResourceItem,
			// such as IAP, is reported as affordable, because its payment happens outside the
			// game.
			if (cost.ResourceId == Currency.Free)
				return true;

			if ((int) cost.ResourceId == 0)
				return false;

			ResourceItem res	= GetResource(cost.ResourceId);
			if (res == null)
				return true;
			return res.CanAfford(cost.Amount);
		}

		public bool Consume(ResourceSet cost) {
			if (cost.ResourceId == Currency.Free)
				return true;

			// Without a ResourceItem the cost is paid externally: a null payment URL means
			// failure, and any other URL is opened and counted as success.
			ResourceItem res	= GetResource(cost.ResourceId);
			if (res == null) {
				Debug.Log("Game-----Consume----1");
				string url = GetPaymentURL(cost.ResourceId);
				if (url == null)
					return false;
				Debug.Log("Game-----Consume----2");
				InvokeURL(url);
				return true;
			}

			// TakeWhole returning false means nothing was spent, so no sound is played and no
			// stats are updated.
			if (!res.TakeWhole(cost.Amount))
				return false;

			res.Sound_MakePurchase.PlayOrNull();

			Stats.NotifyConsumeResource(cost);
			return true;
		}

		public LevelStats ComputeLevelStats(float power) {
			float		levelF		= 0.0f;
			int			maxLevel	= 0;
			WEarth		earth		= Earth;
			// Sums power^(TowerId + 1) over every tower on every stage, so higher towers dominate.
			// With power 3, towers with ids 0 and 1 give 3 + 9 = 12.
			for (int s = 0; s < earth.Stages.Length; ++s) {
				Stage stage	= earth.Stages[s];
				for (int t = 0; t < stage.Towers.Count; ++t) {
					ETower tower	= stage.Towers[t];
					maxLevel	= Mathf.Max(maxLevel, tower.Type.TowerId + 1);
					levelF		+= Mathf.Pow(power, tower.Type.TowerId + 1);
				}
			}
			SCastle castle	= earth.Stages[3] as SCastle;
			// Takes the logarithm in base power, so 12 becomes log3(12), about 2.26. With no
			// towers, log(0) is negative infinity and the next line clamps it to 0.
			levelF	= Mathf.Log(levelF) / Mathf.Log(power);
			levelF	= Mathf.Max(levelF, 0.0f);
			// Once the castle has levels, they stack above the 18 tower levels, and the tower part
			// only adds a fraction: castle level 2 with a tower value of 2.26 gives 20 + 2.26 /
			// 19, about 20.12.
			if (castle.Level > 0) {
				maxLevel	= 18 + castle.Level;
				levelF		= 18 + castle.Level + levelF / 19.0f;
			}
			return new LevelStats { MaxLevel = maxLevel, LevelF = levelF };
		}

		public static string GetPaymentURL(ResourceSet set) {
			return GetPaymentURL(set.ResourceId);
		}

		public static string GetPaymentURL(Currency currency) {
			Debug.Log("Game----GetPaymentURL---currency = "+ currency.ToString());
			// Cases not listed return null, which Consume treats as a failed payment.
			switch (currency + 6) {
            		case Currency.None:
				return "http://www.studio.example/privacy_studio2.html";
            		case Currency.Standard:
             			return "";
            		case Currency.Premium:
            		case Currency.Prestige:
            		case Currency.Prestige + 1:
                		return "";
			default:
				return null;
			}
		}

		private static bool LaunchIntent(string marketURL) {
			// Builds an Android ACTION_VIEW intent for the parsed URI and starts it from Unity's
			// current activity; the return value is always false.
			AndroidJavaClass	intentClass	= new AndroidJavaClass("android.content.Intent");  
			AndroidJavaObject	intentObject = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"));  
			AndroidJavaClass	uriClass = new AndroidJavaClass("android.net.Uri");  

 			AndroidJavaObject	uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", marketURL);  
			intentObject.Call<AndroidJavaObject>("setData", uriObject);  
			AndroidJavaClass	unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject	currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");  

			currentActivity.Call("startActivity", intentObject);  
			return false;
		}

		public static void InvokeURL(string url) {
			// An "M_" prefix is stripped before the rest is launched as an intent, a "market" URL
			// is launched as it is, and anything else goes to Application.OpenURL.
			if (url.StartsWith("M_")) {
				LaunchIntent(url.Substring(2));
			} else if (url.StartsWith("market")) {
				LaunchIntent(url);
			} else {
				Application.OpenURL(url);
			}
		}

		//////////////////////////////////////////////////////////////////////////

		public bool IsAvailable(TechItem item) {
			return IsAvailable(item.GetLevelData());
		}

		public bool IsAvailable(TechItem.LevelData data) {
			return RequirementsMet(data.Requirements);
		}

		public bool CanPurchase(TechItem item) {
			return CanPurchase(item.GetLevelData());
		}

		public bool CanPurchase(TechItem.LevelData data) {
			// A valid IAP entry decides purchasability on its own; otherwise both the cost and the
			// requirements must pass.
			if (data.IAP.IsValid)
				return data.IAP.IsPurchasable;
			return CanAfford(data.Cost) && RequirementsMet(data.Requirements);
		}

		public void NotifyPurchase(TechItem techItem) {
		}

		//////////////////////////////////////////////////////////////////////////

		public static void Serialize(Serializer serializer, Game game, ref GameMeta meta) {

			// IsLoading is raised for the whole pass so that notifications fired while objects are
			// rebuilt skip analytics. game may be null, in which case values are read and only the
			// meta is filled.
			if (game != null)
				game.IsLoading	= true;
			DateTime updateTime = game != null ? game.UpdateTime : DateTime.MinValue;
			serializer.SerializeLQ(ref updateTime);
			if (game != null)
				game.UpdateTime	= updateTime;

			// write info
			meta.DeviceName = serializer.IsWriting ? SystemInfo.deviceModel : null;
			meta.ChannelId = Persistence.ChannelId;
			meta.SerialVersion = serializer.Version;
			serializer.Serialize(ref meta.DeviceName);
			// Fields from older format versions are skipped, so both sides must keep this order
			// and these version checks identical.
			if (serializer.Version >= 2) {
				serializer.Serialize(ref meta.ChannelId);
			}
			meta.UpdateTime = updateTime;

			// write resources
			meta.Resource_Standard	= Serialize(serializer, game, game != null ? game.Resources[0] : null);
			meta.Resource_Premium	= Serialize(serializer, game, game != null ? game.Resources[1] : null);
			meta.Resource_Prestige	= Serialize(serializer, game, game != null ? game.Resources[2] : null);

			// game logic data
			Coordinator.Serialize(serializer, game != null ? game.Coordinator : null);
            GameStats.Serialize(serializer, game != null ? game.Stats : null, ref meta);
            TechnologyGame.Serialize(serializer, game != null ? game.Technology : null);
            TechnologyTavern.Serialize(serializer, game != null ? game.Tavern.Technology : null);
            RankLevel.Serialize(serializer, game != null ? game.Rank : null);
            AchievementManager.Serialize(serializer, game != null ? game.Achievements : null);
			// game board data
            WEarth.Serialize(serializer, game != null ? game.Earth : null);
            WTavern.Serialize(serializer, game != null ? game.Tavern : null);
			// Quest charge is stored from format version 5 onward.
			if (serializer.Version >= 5)
				Quest.Serialize(serializer, game != null ? game.Quest : null);

			// apply loaded data
			if (game != null) {
				// Loading ends only after every subsystem has been read.
				game.IsLoading	= false;
			}
		}

        public bool RequirementsMet(TechItem.RequirementData requirements)
        {
            // A parent item must have been bought at least once.
            if (requirements.Parent != null && requirements.Parent.PurchaseCount == 0)
                return false;
            if (!Coordinator.HasPassed(requirements.CoordinatorId))
                return false;
            if (requirements.RequiredStates != null)
                for (int i = 0; i < requirements.RequiredStates.Length; ++i)
                    if (!Coordinator.HasState(requirements.RequiredStates[i]))
                        return false;
            // Prestige gate: needing more prestiges than done fails; needing exactly the current
            // count also requires the tower level; if the player has already prestiged beyond it,
            // the tower level is waived. For example, PrestiegeId 1 with PrestigeCount 2 passes
            // regardless of towers.
            if (requirements.PrestiegeId > Stats.PrestigeCount)
                return false;
            if (requirements.PrestiegeId == Stats.PrestigeCount)
            {
                if (requirements.TowerId > Stats.MaxTowerLevel)
                    return false;
            }
            return true;
        }

	public static void AnalyticEvent(string name, Dictionary<string,object> dictionary) {
		// Five standard items are appended, so callers may supply at most five of their own before
		// the over-10 error is logged; the event is sent either way.
		AddAnalyticItems(dictionary);
		if (dictionary.Count > 10)
			Debug.LogError("Too many events for "+name);
		Analytics.CustomEvent(name, dictionary);
	}

	public static Dictionary<string,object> AddAnalyticItems(Dictionary<string,object> dictionary) {
		Game			game	= Singleton<Game>.Instance;
		LevelStats		lvlStats	= game.ComputeLevelStats(3.0f);
		// glvl encodes prestige count in the hundreds and the level clamped into [MaxLevel,
		// MaxLevel + 0.99]. With 2 prestiges, MaxLevel 5 and LevelF 4.3, this gives 200 + 5 = 205.
		dictionary.Add("glvl",	game.Stats.PrestigeCount * 100 + Mathf.Clamp(lvlStats.LevelF, lvlStats.MaxLevel, lvlStats.MaxLevel + 0.99f));
		dictionary.Add("agtime",game.Stats.ActiveGameTime);
		dictionary.Add("ptime",	game.Stats.TimeSincePrestige);
		dictionary.Add("r0",	game.GetResource(Currency.Standard).Amount);
		dictionary.Add("r1",	game.GetResource(Currency.Premium).Amount);
		return dictionary;
	}

	private static float Serialize(Serializer serializer, Game game, ResourceItem resource) {
		// One call handles both directions: it writes the live amount, or 0 when there is no
		// resource, and on reading stores the value back; the amount is returned for the meta.
		float amount	= serializer.SerializeInline(resource != null ? resource.Amount : 0.0f);
		if (resource != null && serializer.IsReading)
			resource.Amount	= amount;
		return amount;
	}

		////////////////////////////////////////////////////////////////////////////

	private void ShowIncomeMessage(string title, string message, Sprite sprite, ResourceSet income) {
		// The message item only opens the dialog when the player taps it. Confirming removes the
		// message after 0.5 seconds and delivers the income, animated from the dialog's rectangle
		// after a 1 second delay.
		GameUI.MessagesUI.ShowMessage(new MessageItem {
			OnOpen	= (UIMessages.Instance instance) => {
				DLG_Message dlgBox	= Singleton<Game>.Instance.DialogBoxes.DLG_Message;
				dlgBox.InitialiseAndShow(title, message, sprite, () => {
					GameUI.MessagesUI.RemoveMessage(instance, 0.5f);
					RectTransform rt	= (RectTransform)dlgBox.transform;
					Deliver(new Game.ResourceDelivery(income, 1.0f, 0.5f).SetSource(rt).SetSourceRadius(1.0f));
				}, "获取");

				dlgBox.Show();
			},
			Icon	= sprite
		});
	}

        void SimUpdate(ref SimTime dt)
        {
            // The world clock jumps to the slice's end before the subsystems advance, so they all
            // see the same time.
            worldTime    = dt.NewTime;
		Earth.SimUpdate(ref dt);
		Tavern.SimUpdate(ref dt);
		Technology.SimUpdate(dt);
        }

        public void UpdateTimePassed(bool idle, bool forceIdle = false)
        {
            DateTime crtTime = DateTime.UtcNow;

            // Elapsed wall time since the last update. A negative value, from a clock set
            // backwards, falls back to one frame's delta, and the total is capped at 31 days
            // (2,678,400 seconds).
            double dt = (crtTime - UpdateTime).TotalSeconds;
            if (dt < 0.0)
                dt = Time.deltaTime;
            dt    = Math.Min(dt, 24 * 3600 * 31);
            // During live play the step follows timeScale, and a step within 0.15 seconds of the
            // frame delta snaps to that delta to absorb jitter.
            if (!idle)
            {
                dt *= Time.timeScale;
                if (Math.Abs(dt - Time.deltaTime) < 0.15f)
                    dt = Time.deltaTime;
            }

            SimTime st    = new SimTime(World, SimTime.IncomeTypes.Delivered)
            {
                OldTime    = dtime,
                NewTime    = dtime + dt
            };

            if (crtTime.Ticks > UpdateTime.Ticks)
            {
                // Compares local calendar-day indices, not 24-hour spans, so 23:59 to 00:01 counts
                // as one day.
                int daysPassed    = (int) (crtTime.ToLocalTime().Ticks / TimeSpan.TicksPerDay - UpdateTime.ToLocalTime().Ticks / TimeSpan.TicksPerDay);
                if (daysPassed > 0)
                {
                    // Any positive number of days yields a single day's PremiumPerDay.
                    int gems    = Mathf.Min(1, daysPassed) * Technology.State.PremiumPerDay;
                    if (gems > 0)
                    {
                        ShowIncomeMessage(
                            "特快专递",
                            "您 " + (gems == 1 ? "获得了每日宝石" : "每天获得" + gems + "颗宝石!"),
                            Action.IMG_DailyGems,
                            new ResourceSet(Currency.Premium, gems)
                        );
                        // After the daily gems message, a static method on an Android Java class
                        // is called to show an interaction ad.
                        new AndroidJavaClass("com.quararix.toutiaoads.Ads").CallStatic("ShowInteractionAd");
                    }
                }

                // Bonus availability is compared between the old and new timestamps before
                // UpdateTime moves, so the message appears only when a bonus has just become
                // available.
                bool wasBonusAvailable = Technology.GetIsBonusAvailable(UpdateTime);
                bool isBonusAvailable = Technology.GetIsBonusAvailable(crtTime);

                UpdateTime = crtTime;

                // spawn new bonus messages
                if (isBonusAvailable && !wasBonusAvailable)
                {
                    GameUI.MessagesUI.ShowMessage(new MessageItem
                    {
                        IsValid = (UIMessages.Instance instance) =>
                        {
                            // Re-checked before the message is shown, so it is dropped if the
                            // player is already on the offers tab or the bonus has ended.
                            return !GameUI.WorldUI.TAB_Offers.IsActive && Technology.GetIsBonusAvailable(UpdateTime);
                        },
                        OnOpen = (UIMessages.Instance instance) =>
                        {
					DLG_Message dlgBox = Singleton<Game>.Instance.DialogBoxes.DLG_Message;
					dlgBox.InitialiseAndShow("可获得奖金!", "市场上刚刚开始销售!", Action.IMG_Sale, () =>
                            {
                                GameUI.MessagesUI.RemoveMessage(instance, 0.5f);
                                GameUI.WorldUI.TAB_Offers.NavigateToSelf();
                            }, "访问");
                            dlgBox.Show();
                        },
                        Icon = Action.IMG_Sale
                    });
                }
            }
            else if (UpdateTime > crtTime + TimeSpan.FromDays(1.0))
            {   // guard against time cheating (needed when user later resets time to a correct one)
                // When the stored time is more than one day ahead of the clock, it is pulled back
                // to one day ahead, so a clock set back later waits at most a day.
                UpdateTime = crtTime + TimeSpan.FromDays(1.0);        // leave some safety interval
            }

            // offline time
            if (idle)
            {
                // The idle dialog is considered only for gaps over a minute, unless forceIdle is
                // set.
                bool showIdleMsg = forceIdle || st.DT > 60.0;
                // Offline time is split: up to IdleCollectDuration * 60 is simulated with deferred
                // income, which goes into the idle dialog, and the rest is simulated with no
                // income.
                float requestedIdleTime = Technology.State.IdleCollectDuration * 60.0f;
                SimTime idleStDef = st.Slice(requestedIdleTime, SimTime.IncomeTypes.Deferred);
                SimTime idleStDirect = st.Slice(float.MaxValue, SimTime.IncomeTypes.None);
                SimTime idleStV = idleStDef;

                for (int chunk = 0; chunk < 20; ++chunk)
                {
                    // The first 20 steps of 6 units each are simulated one by one, deferred part
                    // first, so early changes get fine steps; whatever remains is then simulated
                    // in one go.
                    bool deferred = idleStDef.DT > 0.0;
                    SimTime dt2 = deferred ? idleStDef.Slice(6) : idleStDirect.Slice(6);
                    if (dt2.DT <= 0.0)
                        break;
                    SimUpdate(ref dt2);
                    if (deferred)
                        idleStDef.PullResources(dt2);
                }

                if (idleStDef.DT > 0.0)
                    SimUpdate(ref idleStDef);
                if (idleStDirect.DT > 0.0)
                    SimUpdate(ref idleStDirect);

                // The deferred earnings are moved into the main slice and then scaled by the idle
                // income factor before the dialog shows them.
                st.PullResources(idleStDef);
                st.DeferredIncomeStd *= Technology.State.IdleIncomeFactor;
                if (showIdleMsg)
                {
                    // With no idle collection time, the no-upgrade dialog is shown only after the
                    // tutorial; otherwise the normal dialog needs at least 1 standard income to be
                    // worth showing.
                    DLG_IdleIncome idleDialog =
                        requestedIdleTime <= 0.0f ?
                            (Coordinator.HasPassed(Coordinator.TutorialFinishId) ? DialogBoxes.DLG_IdleIncomeNoUp : null) :
                            (st.DeferredIncomeStd.Amount >= 1.0f ? DialogBoxes.DLG_IdleIncome : null);
                    if (idleDialog != null)
                    {
                        idleDialog.Initialise(showIdleMsg, (double) idleStV == requestedIdleTime, st);
                        idleDialog.NavigateToSelf();
                    }
                }
            }

            // zero time = easier life
            if (st.DT > 0.0)
                SimUpdate(ref st);

            // deliver income
            Deliver(st.DeferredIncomeStd);
            // Each deferred income is delivered immediately through the implicit ResourceSet
            // conversion; zero amounts return early inside Deliver.
            Deliver(st.DeferredIncomePrem);
            Deliver(st.DeferredIncomePrest);

            Stats.NotifyTimePassed(TimeSpan.FromSeconds(dt), idle);
        }

        public int GetTowerCount()
        {
            return Earth.GetTowerCount();
        }

        public TowerType GetTowerType(int towerId)
        {
            return Earth.GetTowerType(towerId);
        }

        public int GetTowerId(TowerType type)
        {
            int stageId;
            return GetTowerId(type, out stageId);
        }

        public int GetTowerId(TowerType type, out int stageId)
        {
            int towerId = Earth.GetTowerId(type, out stageId);
            if (towerId == -1)
                Debug.LogError("Unable to get id for " + type);
            return towerId;
        }

        public int GetUnlockedTowerId()
        {
            // The four newest tower levels are kept back from direct buying; MaxTowerLevel 9
            // unlocks ids up to 5, and a negative result is clamped to 0.
            return Mathf.Max(0, Stats.MaxTowerLevel - 4);
        }

        public bool IsAvailable(TowerType item)
        {
            return Earth.GetTowerTypeId(item) <= GetUnlockedTowerId();
        }

        public bool IsAdvertAvailable(TowerType item)
        {
            int typeId = Earth.GetTowerTypeId(item);
            // Only the highest unlocked type, capped at id 17, can be obtained through an advert;
            // id 0 never can.
            return typeId > 0 && typeId == Mathf.Min(GetUnlockedTowerId(), 17);
        }

        public ETower ForceSpawnTower(int tid)
        {
            // tid / 6 picks the stage and tid % 6 the type within it, so tid 14 is stage 2, type
            // 2. Stage 3 is the castle, which is leveled instead, so null is returned.
            Stage stage = Earth.Stages[tid / 6];
            if (stage == Earth.Stages[3])
                LevelCastle();
            else
            {
                ESlot slot = stage.TryGetSlotRandomAvailable();
                // A slotted stage needs a free slot; other stages place the tower without one.
                if (!(stage is SSlotted) || slot != null)
                {
                    TowerType type = stage.TowerTypes.Towers[tid % 6];
                    ETower tower = stage.CreateTower(type, Currency.Free, null);
                    Earth.SetActiveStage(stage);
                    if (slot != null)
                        slot.Bind(tower, true);
                    return tower;
                }
            }
            return null;
	}

        //////////////////////////////////////////////////////////////////////////

        public bool NotifyTowerBuilt(ETower tower, Currency currency)
        {
            // Analytics are sent only for newly recorded towers outside loading, while a save is
            // requested for every build.
            bool result = Stats.NotifyTowerBuilt(tower.Type, currency);

            if (result && !IsLoading)
            {
                AnalyticEvent("tunlock", new Dictionary<string, object>
                {
                    { "name", tower.name }
                });
            }
            Scene.Instance.NotifySaveAction();
            return result;
    	}

	public void NotifyHolding(bool holding = true) {
	}

        public void NotifyTowerMerge(ETower t1, ETower t2, ETower.MergeParameters result)
        {
            // Either tower may be null, and its type is then passed as null.
            Stats.NotifyTowerMerged(t1 != null ? t1.Type : null, t2 != null ? t2.Type : null);
            IncreaseLevel(LevelXP_TowerMerged);
        }

        public void NotifyCrateOpened(EBox box)
        {
            if (Quest != null)
        	    Quest.DeliverCharge(0.02f);
            Stats.NotifyCrateOpened(box);
            // One gem is delivered with chance CrateDiamondChance. MakeAnimated overrides the
            // constructor's timings: delay becomes 1.0, and the duration for an amount of 1
            // becomes 0.
            if (UnityEngine.Random.value < Technology.State.CrateDiamondChance)
            {
                ResourceSet resGems = new ResourceSet(Currency.Premium, 1.0f);
                Vector3 source = Scene.Instance.CameraManager.MainToUI(box.transform.position);
                Deliver(new ResourceDelivery(resGems, 0.5f, 0.1f).MakeAnimated(1.0f, -1.0f).SetSourceUICam(source));
            }
            IncreaseLevel(LevelXP_CrateOpened);
        }

        public void NotifyTavernComplete()
        {
            // The coordinator is notified only when the stats accept the completion.
            if (!Stats.NotifyTavernComplete())
                return;
            Coordinator.NotifyTavernComplete();
        }

        public void IncreaseLevel(float amount)
        {
        	// The overlay appears only when CommitLevel reports true and the overlay exists.
        	Rank.LevelF += amount;

            if (Rank.CommitLevel() && Action.Overlay_LevelUp != null)
			Action.Overlay_LevelUp.NavigateToSelf();
        }

        //////////////////////////////////////////////////////////////////////////

}	//////////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////////
