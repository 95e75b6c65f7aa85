/*
 * Builds scene 1's interface in code. BuildUI is the entry: it makes the main canvas and event
 * system, the game screen with its world and tavern screens, the pause menu, then the dialogs,
 * speech bubbles and the overlay canvas. Along the way it wires button listeners and stores each
 * result on Game, GameSceneRefs or the owning widget. Small factories keep the pieces uniform, and
 * SetNull records widget fields left blank on purpose. Order matters: BuildDialogs finds the menu
 * through the main canvas's GUIManagerCF, and BuildStory reads the speakers that BuildCoordinator
 * creates.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
	/// <summary>
	/// The UI of scene 1. The main canvas's GUIManagerCF opens UIGame (entry) and the pause menu;
	/// UIGame's own manager holds the world and tavern screens; tabs sit in GUITabManagers; dialogs
	/// in a DialogBoxManager; overlays and sequences on the overlay canvas under a manager of their
	/// own, so they open over the game without closing it. List entries are cloned from templates
	/// placed inactive beside their lists.
	/// </summary>
	public static partial class Scenes
	{
		/// <summary>
		/// Creates the canvas object inactive, so its children are built before it wakes, and puts
		/// it on the same layer as the camera given to render it.
		/// </summary>
		static Canvas Canvas(string name, Camera camera, out GameObject go)
		{
			go = UIObj(name, null, false);
			var canvas = go.AddComponent<Canvas>();
			canvas.worldCamera = camera;
			go.layer = camera.gameObject.layer;
			return canvas;
		}

		/// <summary>
		/// Authored labels for a DynamicTextSet: one Text per template ("{{R0}}" and so on).
		/// </summary>
		static void Texts(DynamicTextSet set, Transform parent, params string[] templates)
		{
			// Each template becomes one Text child, in order. Items is replaced rather than added
			// to, so a second call on the same set keeps only the second list. TMP items are
			// always left empty.
			var items = new List<Text>();
			foreach (var t in templates)
			{
				var text = MakeUI<Text>("Text", parent);
				text.text = t;
				items.Add(text);
			}
			set.Items = items.ToArray();
			set.TMPItems = new TMP_Text[0];
		}

		/// <summary>
		/// A full Image in the given colour with a ColourStack on it; most callers pass alpha 0, so
		/// the layer starts invisible.
		/// </summary>
		static ColourStack DimLayer(string name, Transform parent, Color colour)
		{
			var img = MakeUI<Image>(name, parent);
			img.color = colour;
			return img.gameObject.AddComponent<ColourStack>();
		}

		/// <summary>
		/// Each tab manager gets a dim layer named after it, made just before it so it is the
		/// earlier sibling and draws beneath it, plus open, close and switch sounds; siblings and
		/// component toggles start empty.
		/// </summary>
		static GUITabManager TabManager(string name, Transform parent)
		{
			var dim = DimLayer(name + "Dim", parent, new Color(0f, 0f, 0f, 0f));
			var mgr = MakeUI<GUITabManager>(name, parent);
			mgr.DimStack = dim;
			mgr.Siblings = new GUIManager[0];
			mgr.ComponentEnable = new GUITabManager.ComponentEnableData[0];
			mgr.TabOpen = Sound("TabOpen", mgr.transform);
			mgr.TabClose = Sound("TabClose", mgr.transform);
			mgr.TabSwitch = Sound("TabSwitch", mgr.transform);
			return mgr;
		}

		/// <summary>
		/// A tab page (inactive until opened) with its button in the bar.
		/// </summary>
		static T Tab<T>(string name, GUITabManager manager, Transform buttonBar) where T : UITab
		{
			// The page is made inactive under the manager. "TAB_Shop" gets a button "BTN_Shop" in
			// the bar that toggles the page, and every tab gets a CloseButton that sends it back.
			var tab = MakeUI<T>(name, manager.transform, false);
			// A tab opened from elsewhere (the rank, from the rank flag) has no button of its own.
			if (buttonBar != null)
			{
				tab.Button = MakeUI<UIButton>("BTN_" + name.Replace("TAB_", ""), buttonBar);
				tab.Button.Button = tab.Button.gameObject.AddComponent<Button>();
				tab.Button.Items = new UIButton.ItemStates[0];
				tab.Button.Button.onClick.AddListener(tab.ToggleSelf);
			}
			else
				SetNull(tab, "Button");
			tab.CloseButton = MakeUI<Button>("CloseButton", tab.transform);
			tab.CloseButton.onClick.AddListener(() => tab.SendBack());
			return tab;
		}

		/// <summary>
		/// Build order: main canvas, event system, game screen and its subscreens, world input,
		/// menu, dialogs, story, then the overlay canvas; later steps read what earlier ones
		/// stored.
		/// </summary>
		static void BuildUI(GameSceneRefs r, Scene scene, Game game)
		{
			var cams = scene.CameraManager;

			// The main canvas.
			Canvas("UI", cams.UICamera, out var uiRoot);
			r.UIRoot = uiRoot;
			var scaler = uiRoot.AddComponent<CanvasScaler>();
			// A portrait reference size, 1080 wide by 1920 tall; the scale-dependent lists start
			// empty.
			scaler.referenceResolution = new Vector2(1080f, 1920f);
			var rootMgr = uiRoot.AddComponent<GUIManagerCF>();
			rootMgr.Scaler = scaler;
			rootMgr.GO_EnableIfScaled = new GameObject[0];
			rootMgr.EnableIfScaled = new GUIManagerCF.EnableIfScaledData[0];

			// The event system and the interaction manager share one object under the UI root.
			var events = Make<EventSystem>("EventSystem", uiRoot.transform);
			var input = events.gameObject.AddComponent<InteractionManager>();

			// The game screen and its world / tavern screens.
			var gameUI = MakeUI<UIGame>("UIGame", uiRoot.transform);
			game.GameUI = gameUI;
			var gameMgr = gameUI.gameObject.AddComponent<GUIManager>();
			// There are two levels of entry: the root manager opens UIGame, and UIGame's own
			// manager opens the world screen.
			rootMgr.Entry = gameUI;

			var world = BuildWorldUI(r, game, gameUI);
			gameUI.WorldUI = world;
			gameMgr.Entry = world;
			gameUI.TavernUI = BuildTavernUI(r, game, gameUI);
			// Messages and the achievement bar hang off UIGame itself, beside both the world and
			// tavern screens.
			gameUI.MessagesUI = BuildMessages(gameUI.transform);
			gameUI.AchievementBarUI = BuildAchievementBar(gameUI.transform);
			// Deliveries fly to their counter; the stage's coins from hit enemies too.
			foreach (var res in game.Resources)
				res.Zoomer = Zoomer(res.name, gameUI.transform);
			// Reads Resources[0], so the game needs at least one resource; the damage effect
			// reuses that resource's zoomer rather than getting one of its own.
			r.Stage0.ScheduleManager.DamageEffect = game.Resources[0].Zoomer;

			// World input: taps, drags and holds on the board, and taps on the tavern's tables and
			// shields, reach GameActions through the interaction manager.
			var actions = input.gameObject.AddComponent<GameActions>();
			// GameActions is given the world screen, not UIGame, as its GameUI.
			actions.GameUI = world;
			input.Interactions = new List<Interaction> {
				new Interaction { Behaviour = actions, RequiredButton = -1, Drag = Interaction.RequiredTypes.Ignore, Hold = Interaction.RequiredTypes.Ignore },
			};

			// The pause menu.
			var menu = MakeUI<UIMenu>("UIMenu", uiRoot.transform, false);
			// Three social images on the menu; the sparkles list stays empty.
			menu.Socials = new Graphic[] { MakeUI<Image>("Social0", menu.transform), MakeUI<Image>("Social1", menu.transform), MakeUI<Image>("Social2", menu.transform) };
			menu.Sparkles = new Image[0];
			rootMgr.MenuUI = menu;
			// The cross-promotion carousel in the menu, shown by its button: the other games, each
			// with its store page.
			var promo = MakeUI<VELVANORAd>("CrossPromo", menu.transform, false);
			promo.VELVANORItems = new Graphic[0];
			promo.Items = new[] { PromoItem("Shark Jump", "https://store.example/shark-jump", promo.transform), PromoItem("Tower Merge", "https://store.example/tower-merge", promo.transform) };

			// BuildDialogs finds MenuUI through the root's GUIManagerCF, so it must follow the
			// assignment above. BuildStory needs game.Coordinator and its speakers already built.
			BuildDialogs(r, game, uiRoot.transform);
			BuildStory(r, game, uiRoot.transform);

			// The overlay canvas: overlays and sequences under a manager of their own.
			Canvas("Overlays", cams.OverlayCamera, out var overlayRoot);
			// Parented under the main canvas without keeping its world position, and activated
			// only once every overlay is built.
			overlayRoot.transform.SetParent(uiRoot.transform, false);
			overlayRoot.AddComponent<GUIManager>();
			BuildOverlays(r, game, gameUI, overlayRoot.transform);
			overlayRoot.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// World screen: top bar, tabs (shop, upgrades, alchemy, offers), rank, achievements

		static UIWorld BuildWorldUI(GameSceneRefs r, Game game, UIGame gameUI)
		{
			// The world screen starts inactive. The stage arrows step one stage back or forward
			// through DeltaStage, and the tavern and rank buttons start hidden.
			var world = MakeUI<UIWorld>("UIWorld", gameUI.transform, false);
			Texts(world.DynamicText, world.transform,
				"{{R0}} scraps", "{{R1}} gems", "{{R2}} souls", "{{R0I}}/s", "{{StageName}}",
				"Rank {{Level}}", "Castle {{S4Level}}", "Stars {{ALevel}}/{{AMax}}");
			world.FlagWaveCurve = Curve(0f, 0f, 1f, 0.5f, 2f, 0f);
			world.Overlay_Game = DimLayer("Overlay_Game", world.transform, new Color(1f, 1f, 1f, 0f));
			world.BTN_StagePrev = MakeUI<Button>("BTN_StagePrev", world.transform);
			world.BTN_StagePrev.onClick.AddListener(() => world.DeltaStage(-1));
			world.BTN_StageNext = MakeUI<Button>("BTN_StageNext", world.transform);
			world.BTN_StageNext.onClick.AddListener(() => world.DeltaStage(1));
			world.BTN_Tavern = MakeUI<Button>("BTN_Tavern", world.transform, false);
			world.BTN_Tavern.onClick.AddListener(world.NavigateToTavern);
			world.BTN_Rank = MakeUI<Button>("BTN_Rank", world.transform, false);
			world.BTN_Rank.onClick.AddListener(world.OpenLevel);
			world.XPFill = MakeUI<Image>("XPFill", world.transform);
			// Four stage anchors, RT_Stage0 to RT_Stage3.
			var stages = new RectTransform[4];
			for (int i = 0; i < stages.Length; i++)
				stages[i] = UIObj("RT_Stage" + i, world.transform).GetComponent<RectTransform>();
			world.RT_Stages = stages;

			var boxDrop = MakeUI<UIBoxDrop>("BoxDrop", world.transform);
			boxDrop.Curve1 = Curve(0f, 0f, 1f, 1f);
			boxDrop.Curve2 = Curve(0f, 0f, 1f, 1f);
			world.BoxDrop = boxDrop;

			// A press on the income counter opens the income breakdown.
			var details = MakeUI<UIResourceDetails>("IncomeDetails", world.transform, false);
			Texts(details.DynamicText, details.transform, "{{Name}}", "Base {{Base}}", "Rank {{Rank}}", "Alchemy {{Alch}}",
				"Tavern {{Tav}}", "Other {{Oth}}", "Total {{Total}}");
			// The income button toggles the breakdown, which starts hidden.
			MakeUI<Button>("BTN_Income", world.transform).onClick.AddListener(details.Toggle);

			var bar = UIObj("TabBar", world.transform).transform;
			// All four tabs share this bar and manager. The alchemy page is named and stored as
			// TAB_Stats, and the two tech tabs differ only in name and refresh mask, 1 for
			// upgrades and 2 for offers.
			var tabs = TabManager("Tabs", world.transform);
			var shop = BuildShopTab(tabs, bar);
			var upgrades = BuildTechTab("TAB_Upgrades", tabs, bar, 1);
			var alchemy = BuildAlchemyTab(tabs, bar);
			alchemy.GameUI = world;
			var offers = BuildTechTab("TAB_Offers", tabs, bar, 2);
			// The promo bar: its flag counts the unlocked codes, and opens DLG_Codes.
			var promo = MakeUI<UIPromoBar>("PromoBar", offers.transform);
			promo.RT_Flag = UIObj("Flag", promo.transform).GetComponent<RectTransform>();
			Texts(promo.DynamicText, promo.RT_Flag, "{{ULCodeCount}} codes");
			tabs.Tabs = new UITab[] { shop, upgrades, alchemy, offers };
			world.TAB_Shop = shop;
			world.TAB_Upgrades = upgrades;
			world.TAB_Stats = alchemy;
			world.TAB_Offers = offers;

			// The rank panel has its own manager and no bar, so BuildRankTab gets null and Tab
			// records its Button as left empty.
			var rankMgr = TabManager("RankPanel", world.transform);
			// No tab button here, so no marker to move onto one.
			SetNull(rankMgr, "SelectedMarker");
			var rank = BuildRankTab(rankMgr, null);
			rankMgr.Tabs = new UITab[] { rank };
			world.TAB_Rank = rank;

			var achMgr = TabManager("AchievementsPanel", world.transform);
			// The achievements page has its own manager but puts its button in the same bar as the
			// four main tabs.
			var ach = Tab<UIAchievements>("TAB_Achievements", achMgr, bar);
			ach.ItemPrefab = ListItem<UIAchievementItem>("AchievementItem", ach.transform);
			Texts(ach.ItemPrefab.DynamicText, ach.ItemPrefab.transform, "{{Name}}", "{{Description}}", "{{Percent}}");
			achMgr.Tabs = new UITab[] { ach };
			gameUI.AchievementsUI = ach;

			world.SubManagers = new[] { tabs, rankMgr, achMgr };
			return world;
		}

		/// <summary>
		/// A list entry template: inactive, in a list object of its own under the page.
		/// </summary>
		static T ListItem<T>(string name, Transform page) where T : Component
		{
			// Every call makes a fresh List object, so each template gets a list parent of its
			// own, apart from other lists on the same page.
			var list = UIObj("List", page).transform;
			return MakeUI<T>(name, list, false);
		}

		static UITShop BuildShopTab(GUITabManager tabs, Transform bar)
		{
			var shop = Tab<UITShop>("TAB_Shop", tabs, bar);
			// The button's label, in the device's language (the first text read picks it).
			var label = MakeUI<Text>("Label", shop.Button.transform).gameObject.AddComponent<UITMultiLanguage>();
			label.Text = new MultiLang { English = "Shop", Chinese = "商店", French = "Boutique", German = "Laden" };
			shop.BuyScale = Curve(0f, 1f, 0.2f, 1.2f, 0.5f, 1f);
			shop.Sound_TowerUnlock = Sound("TowerUnlock", shop.transform);
			shop.ItemPrefab = ListItem<UIShopItem>("ShopItem", shop.transform);
			Texts(shop.ItemPrefab.DynamicText, shop.ItemPrefab.transform,
				"{{Name}}", "{{CostS}}", "{{CostP}} gems", "{{IncomePerSecond}}/s", "{{UnlockLevel}}");
			shop.ItemPrefab.StateItems = new UIShopItem.ColorItems[0];
			return shop;
		}

		/// <summary>
		/// Two text sets: the item template's per-row fields and the tab's own selected-item
		/// fields. The mask is stored unchanged as AutoRefreshListMask.
		/// </summary>
		static UITTech BuildTechTab(string name, GUITabManager tabs, Transform bar, int mask)
		{
			var tab = Tab<UITTech>(name, tabs, bar);
			tab.AutoRefreshListMask = mask;
			tab.ItemPrefab = ListItem<UITechItem>("TechItem", tab.transform);
			// As a prefab would carry it: items cloned under a closed tab wake only when it opens.
			tab.ItemPrefab.TechUI = tab;
			Texts(tab.ItemPrefab.DynamicText, tab.ItemPrefab.transform, "{{Name}}", "{{Description}}", "{{Cost}}", "Level {{Level}}/{{MaxLevel}}");
			Texts(tab.DynamicText, tab.transform, "{{ItemName}}", "{{ItemDescription}}", "{{ItemCost}}");
			return tab;
		}

		static UITAlchemy BuildAlchemyTab(GUITabManager tabs, Transform bar)
		{
			var tab = Tab<UITAlchemy>("TAB_Stats", tabs, bar);
			Texts(tab.DynamicText, tab.transform, "{{Rwd}}", "{{MeltCue}}", "{{Bon0}} / {{Bon1}} / {{Bon2}}");
			// Counts are fixed here: three mode buttons, rewards, stats and chance texts, but two
			// chance marks, two tick sounds and one fill curve.
			var modes = new UICModeBtn[3];
			for (int i = 0; i < modes.Length; i++)
				modes[i] = MakeUI<UICModeBtn>("Mode" + i, tab.transform);
			tab.ModeButtons = modes;
			var rewards = new UICReward[3];
			for (int i = 0; i < rewards.Length; i++)
				rewards[i] = MakeUI<UICReward>("Reward" + i, tab.transform);
			tab.Rewards = rewards;
			var stats = new UICStat[3];
			for (int i = 0; i < stats.Length; i++)
				stats[i] = MakeUI<UICStat>("Stat" + i, tab.transform);
			tab.Stats = stats;
			tab.TXT_Chances = new[] { MakeUI<Text>("Chance0", tab.transform), MakeUI<Text>("Chance1", tab.transform), MakeUI<Text>("Chance2", tab.transform) };
			tab.IMG_Chances = new[] { MakeUI<Image>("ChanceMark0", tab.transform), MakeUI<Image>("ChanceMark1", tab.transform) };
			tab.TickSounds = new[] { Sound("Tick0", tab.transform), Sound("Tick1", tab.transform) };
			tab.ResultSounds = new[] { Sound("Result0", tab.transform), Sound("Result1", tab.transform), Sound("Result2", tab.transform) };
			tab.FillCurves = new[] { Curve(0f, 0f, 1f, 1f) };
			return tab;
		}

		static UIRank BuildRankTab(GUITabManager mgr, Transform bar)
		{
			// Called with a null bar, so the rank page has no button of its own; its line template
			// holds two bonus slots.
			var rank = Tab<UIRank>("TAB_Rank", mgr, bar);
			Texts(rank.DynamicText, rank.transform, "{{Rank}}", "Level {{Level}}", "Unspent {{Unspent}}");
			rank.LevelLabelColors = Gradient(Color.white, Color.yellow);
			rank.Sound_ChooseCard = Sound("ChooseCard", rank.transform);
			rank.ReadyItems = new Graphic[0];
			rank.NextRankItems = new Graphic[0];
			rank.Statistics = new UIRankStat[0];

			var line = ListItem<UIRankLine>("RankLine", rank.transform);
			Texts(line.DynamicText, line.transform, "Level {{Level}}");
			line.Bonuses = new[] { MakeUI<UIRankBonus>("Bonus0", line.transform), MakeUI<UIRankBonus>("Bonus1", line.transform) };
			rank.RankLinePrefab = line;
			return rank;
		}

		/// <summary>
		/// For a resource named R, this makes an inactive coin template "RCoin" under the zoomer
		/// and a white counter pivot "RCounter" placed under parent rather than under the zoomer.
		/// </summary>
		static ResourceZoomer Zoomer(string resource, Transform parent)
		{
			var zoomer = MakeUI<ResourceZoomer>("Zoomer_" + resource, parent);
			zoomer.VisualsPrefabs = new[] { MakeUI<Image>(resource + "Coin", zoomer.transform, false).transform };
			zoomer.ResourcePivots = new[] { DimLayer(resource + "Counter", parent, Color.white) };
			return zoomer;
		}

		static UIMessages BuildMessages(Transform parent)
		{
			// The message template is an inactive child whose glow fades from white to
			// transparent.
			var messages = MakeUI<UIMessages>("Messages", parent);
			var item = MakeUI<UIMessageItem>("MessageItem", messages.transform, false);
			item.GlowGradient = Gradient(Color.white, new Color(1f, 1f, 1f, 0f));
			messages.ItemPrefab = item;
			return messages;
		}

		static UIAchievementBar BuildAchievementBar(Transform parent)
		{
			// The bar starts inactive inside an active holder.
			var holder = UIObj("AchievementBar", parent).transform;
			var bar = MakeUI<UIAchievementBar>("Bar", holder, false);
			Texts(bar.DynamicText, bar.transform, "{{Title}}", "{{Description}}");
			bar.Star_Filling = Gradient(Color.gray, Color.yellow);
			return bar;
		}

		//////////////////////////////////////////////////////////////////////////
		// Tavern screen

		static UITavern BuildTavernUI(GameSceneRefs r, Game game, UIGame gameUI)
		{
			// The tavern screen starts inactive; its close button calls NavigateToEarth.
			var tavern = MakeUI<UITavern>("UITavern", gameUI.transform, false);
			tavern.BTN_Close = MakeUI<Button>("BTN_Close", tavern.transform);
			tavern.BTN_Close.onClick.AddListener(tavern.NavigateToEarth);
			Texts(tavern.DynamicText, tavern.transform, "{{R2}} souls", "{{R1}} gems", "{{R2IMin}} souls/min", "Bribe {{BribeGems}} gems for {{BribeSouls}} souls", "{{Review}}");

			var bar = UIObj("TabBar", tavern.transform).transform;
			// Four tabs in one bar. Build and upgrades are plain UITab pages, and prestige and
			// quest have their own types. The quest page is held only in the manager's Tabs list,
			// since no tavern field keeps it.
			var tabs = TabManager("Tabs", tavern.transform);
			var build = Tab<UITab>("TAB_Build", tabs, bar);
			var upgrades = Tab<UITab>("TAB_Upgrades", tabs, bar);
			var prestige = Tab<UITavPrestige>("TAB_Prestige", tabs, bar);
			Texts(prestige.DynamicText, prestige.transform, "Prestiges {{PCount}}");
			prestige.ShieldCamera = Make<Camera>("ShieldCamera", prestige.transform);
			prestige.ShieldCamera.enabled = false;
			var quest = BuildQuestTab(tabs, bar);
			tabs.Tabs = new UITab[] { build, upgrades, prestige, quest };
			tavern.TAB_Build = build;
			tavern.TAB_Upgrades = upgrades;
			tavern.TAB_Prestige = prestige;

			// Bar, stool and table purchases on the build tab; tech tiers on the upgrades tab.
			var barItems = new UITavernUItem[3];
			for (int i = 0; i < barItems.Length; i++)
			{
				barItems[i] = MakeUI<UITavernUItem>("BarItem" + i, build.transform);
				// The first label comes from the index: i = 1 gives "Stool", followed by cost and
				// level.
				Texts(barItems[i].DynamicText, barItems[i].transform, new[] { "Bar", "Stool", "Table" }[i], "{{Cost}}", "{{Level}}/{{MaxLevel}}");
			}
			tavern.barItems = barItems;

			// The tier template sits in its own list and holds an inactive item template inside
			// it.
			var tier = ListItem<UITavernUTier>("Tier", upgrades.transform);
			Texts(tier.DynamicText, tier.transform, "{{Name}}");
			var item = MakeUI<UITavernUItem>("Item", tier.transform, false);
			// The row is its buy button, wired to Purchase as in a prefab, so a locked tier refuses it.
			item.BuyButton = item.gameObject.AddComponent<UIButton>();
			item.BuyButton.Button = item.gameObject.AddComponent<Button>();
			item.BuyButton.Items = new UIButton.ItemStates[0];
			item.BuyButton.Button.onClick.AddPersistentListener(item.Purchase);
			Texts(item.DynamicText, item.transform, "{{Name}}", "{{Cost}}", "{{Level}}/{{MaxLevel}}");
			tier.ItemPrefab = item;
			tavern.TierPrefab = tier;
			return tavern;
		}

		static UITQuest BuildQuestTab(GUITabManager tabs, Transform bar)
		{
			var quest = Tab<UITQuest>("TAB_Quest", tabs, bar);
			// The hero pivot plus two stops, a chest and an enemy, each with StopDuration 1; the
			// results panel starts hidden and points back at the quest.
			quest.Character = new UITQuest.EntityData { Type = UITQuest.EntityData.EntityTypes.Player, Pivot = UIObj("Hero", quest.transform).GetComponent<RectTransform>() };
			quest.Entities = new[] {
				new UITQuest.EntityData { Type = UITQuest.EntityData.EntityTypes.Chest, Pivot = UIObj("Chest", quest.transform).GetComponent<RectTransform>(), StopDuration = 1f },
				new UITQuest.EntityData { Type = UITQuest.EntityData.EntityTypes.Enemy, Pivot = UIObj("Enemy", quest.transform).GetComponent<RectTransform>(), StopDuration = 1f },
			};
			quest.BTN_BeginQuest = MakeUI<Button>("BTN_BeginQuest", quest.transform);
			quest.BTN_BeginQuest.onClick.AddListener(quest.BeginQuest);
			var results = MakeUI<UITQuestResult>("Results", quest.transform, false);
			Texts(results.DynamicText, results.transform, "{{Rounds}} rounds", "{{Scraps}} scraps", "{{Gems}} gems");
			results.QuestUI = quest;
			quest.ResultsUI = results;
			return quest;
		}

		//////////////////////////////////////////////////////////////////////////
		// Dialogs: every dialog in Game.DialogBoxes, settings, stats, codes, cloud conflict

		static T Dialog<T>(string name, Transform parent) where T : DialogBox
		{
			// Every dialog is made inactive under the given parent.
			return MakeUI<T>(name, parent, false);
		}

		static void BuildDialogs(GameSceneRefs r, Game game, Transform parent)
		{
			// The dialog manager's dim starts transparent, and all dialogs become its children.
			var mgr = MakeUI<DialogBoxManager>("Dialogs", parent);
			mgr.DimPanel = DimLayer("DialogDim", mgr.transform, new Color(0f, 0f, 0f, 0f));
			var t = mgr.transform;

			// All of Game.DialogBoxPrefabs is filled on a local and assigned to game.DialogBoxes
			// in one step at the end.
			var d = new Game.DialogBoxPrefabs();
			d.DLG_GenericMessage = Dialog<DLG_MessageBox>("DLG_GenericMessage", t);
			d.DLG_GenericMessageImg = Dialog<DLG_MessageBox>("DLG_GenericMessageImg", t);
			var action = Dialog<DLG_ActionBox>("DLG_InsufficientResource", t);
			action.GRAD_Glow = Gradient(Color.white, Color.yellow);
			action.BtnRotation = Curve(0f, 0f, 10f, 0f);
			d.DLG_InsufficientResource = action;
			d.DLG_GenericConfirmImg = Dialog<DLG_Confirm>("DLG_GenericConfirmImg", t);
			d.DLG_GenericConfirm = Dialog<DLG_Confirm>("DLG_GenericConfirm", t);
			// Two idle-income variants: true adds a claim button, false records BTN_Claim as left
			// empty.
			d.DLG_IdleIncome = IdleDialog("DLG_IdleIncome", t, game, true);
			d.DLG_IdleIncomeNoUp = IdleDialog("DLG_IdleIncomeNoUp", t, game, false);
			var prestige = Dialog<DLG_Prestige>("DLG_Prestige", t);
			Texts(prestige.DynamicText, prestige.transform, "{{Scraps}} scraps become {{Gems}} gems");
			d.DLG_Prestige = prestige;
			var hold = Dialog<DLG_TowerHold>("DLG_TowerDetails", t);
			Texts(hold.DynamicText, hold.transform, "{{Name}}", "{{Desc}}", "Bought {{BuyCount}}", "{{CostS}} / {{CostP}}", "{{Income}}/s");
			d.DLG_TowerDetails = hold;
			var tech = Dialog<DLG_TechItem>("DLG_TechItem", t);
			Texts(tech.DynamicText, tech.transform, "{{Name}}", "{{Desc}}", "Level {{Level}}", "Bought {{BuyCount}}", "{{EffectT}} {{EffectI}}");
			d.DLG_TechItem = tech;
			d.DLG_ReviewBribe = Dialog<DLG_Confirm>("DLG_ReviewBribe", t);
			d.DLG_GameEnd = Dialog<DialogBox>("DLG_GameEnd", t);
			d.DLG_Message = Dialog<DLG_Message>("DLG_Message", t);
			game.DialogBoxes = d;

			var stats = Dialog<DLG_Stats>("DLG_Stats", t);
			Texts(stats.DynamicText, stats.transform, "Time {{ActiveGameTime}}", "Prestiges {{PrestigeCount}}", "Buys {{TBuys}}", "Merges {{TMerge}}", "{{TR0}} scraps", "{{TR1}} gems");
			// The pause menu's stats button opens it.
			var statsButton = MakeUI<Button>("BTN_Stats", parent.GetComponent<GUIManagerCF>().MenuUI.transform);
			statsButton.onClick.AddListener(stats.Show);
			var settings = Dialog<DLG_Settings>("DLG_Settings", t);
			// The code field is hidden until the toggles' tap pattern reveals it.
			settings.INPUT_Code = MakeUI<InputField>("INPUT_Code", settings.transform, false);
			var codes = Dialog<DLG_Codes>("DLG_Codes", t);
			codes.ItemPrefab = MakeUI<UICodeItem>("CodeItem", codes.transform, false);
			codes.ItemPrefab.COL_Share = Gradient(Color.white, Color.green);
			Texts(codes.ItemPrefab.DynamicText, codes.ItemPrefab.transform, "{{Code}}", "{{Amount}}");
			var cloud = Dialog<DLG_CloudConflict>("DLG_CloudConflict", t);
			Texts(cloud.DynamicText, cloud.transform, "{{LDevice}} {{LStd}} {{LTime}}", "{{CDevice}} {{CStd}} {{CTime}}");
			// The cloud conflict dialog is handed to persistence, not to Game.
			r.Scene.Persistence.DLG_CloudConflict = cloud;

			// The roulette wheel, opened from the Offers tab: a page of the tabs' manager, so going
			// back to the tab closes it.
			var wheel = MakeUI<UIRouletteWheel>("Roulette", game.WorldUI.TAB_Offers.transform.parent, false);
			Texts(wheel.DynamicText, wheel.transform, "{{RResult}}", "{{DResult}}", "{{SpinnerTxt}}");
			wheel.Graphics = new Graphic[0];
			wheel.WaitingGraphics = new Graphic[0];
			wheel.ResultGraphics = new Graphic[0];
			wheel.Mat_Dim = Art.Material("WheelDim");
			wheel.Mat_Lit = Art.Material("WheelLit");
			wheel.Mat_Result = Art.Material("WheelResult");
			// One slot per roulette item in Technology, so an empty list gives a wheel with no
			// slots.
			var slots = new UIRouletteItem[game.Technology.RouletteItems.Length];
			for (int i = 0; i < slots.Length; i++)
				slots[i] = MakeUI<UIRouletteItem>("Slot" + i, wheel.transform);
			wheel.Items = slots;
			game.WorldUI.TAB_Offers.RouletteUI = wheel;
		}

		/// <summary>
		/// Sets only the Android store address.
		/// </summary>
		static VELVANORAdItem PromoItem(string name, string url, Transform parent)
		{
			var item = MakeUI<VELVANORAdItem>(name, parent);
			item.StoreURLAndroid = url;
			return item;
		}

		/// <summary>
		/// The idle upgrade is found by the tech name "IdleCollect"; both variants share the same
		/// texts and tick sound.
		/// </summary>
		static DLG_IdleIncome IdleDialog(string name, Transform parent, Game game, bool claim)
		{
			var dlg = Dialog<DLG_IdleIncome>(name, parent);
			dlg.IdleUpgrade = FindTech(game.Technology, "IdleCollect");
			Texts(dlg.DynamicText, dlg.transform, "{{Earned}} scraps", "{{Gems}} gems", "{{Souls}} souls");
			if (claim)
				dlg.BTN_Claim = MakeUI<Button>("BTN_Claim", dlg.transform);
			else
				SetNull(dlg, "BTN_Claim");
			dlg.Sound_Tick = Sound("Tick", dlg.transform);
			return dlg;
		}

		/// <summary>
		/// Marks a widget field as left empty in the layout, so the widget filler passes it over.
		/// </summary>
		static void SetNull(Component c, string field) { LeftEmpty.Add((c, field)); }

		//////////////////////////////////////////////////////////////////////////
		// Speech bubbles, tutorial hand

		static void BuildStory(GameSceneRefs r, Game game, Transform parent)
		{
			// A single bubble template. The characters are listed as guide, right-hand speaker and
			// Internal, from the fields BuildCoordinator set.
			var dm = MakeUI<DialogManager>("DialogManager", parent);
			var template = MakeUI<DDialogTemplate>("Bubble", dm.transform);
			template.AnimateAfterText = new Transform[0];
			dm.Templates = new[] { template };
			dm.Characters = new[] { guideChar, terratusChar, internalChar };
			game.Coordinator.DialogManager = dm;

			var crumbs = MakeUI<Breadcrumbs>("Breadcrumbs", parent);
			// The hand pointer is an inactive template under the breadcrumbs.
			var hand = MakeUI<HandPointer>("Hand", crumbs.transform, false);
			hand.HandSprite = MakeUI<Image>("HandSprite", hand.transform);
			crumbs.HandPrefab = hand;
			game.Coordinator.Breadcrumbs = crumbs;
		}

		//////////////////////////////////////////////////////////////////////////
		// Overlays and sequences (Game.Action)

		static void BuildOverlays(GameSceneRefs r, Game game, UIGame gameUI, Transform parent)
		{
			// One dim layer serves the level-up, tower unlock and prestige overlays; the two
			// sequences get no extra setup here.
			var dim = DimLayer("OverlayDim", parent, new Color(0f, 0f, 0f, 0f));
			var a = game.Action;

			var levelUp = MakeUI<OLevelUp>("Overlay_LevelUp", parent, false);
			levelUp.DimStack = dim;
			Texts(levelUp.DynamicText, levelUp.transform, "Level {{Level}}");
			a.Overlay_LevelUp = levelUp;

			var unlock = MakeUI<OUnlockTurret>("Overlay_UnlockTower", parent, false);
			unlock.DimStack = dim;
			unlock.Animatables = new Graphic[0];
			Texts(unlock.DynamicText, unlock.transform, "{{Tower}}", "{{Income}}/s");
			a.Overlay_UnlockTower = unlock;

			var prestige = MakeUI<OPrestige>("Overlay_Prestige", parent, false);
			prestige.DimStack = dim;
			Texts(prestige.DynamicText, prestige.transform, "Prestige {{PrestigeId}}");
			prestige.GlobeCam = Make<Camera>("GlobeCam", prestige.transform);
			prestige.GlobeCam.enabled = false;
			a.Overlay_Prestige = prestige;

			a.Sequence_Welcome = MakeUI<Sequence_Welcome>("Sequence_Welcome", parent, false);
			a.Sequence_TowerSpawn = MakeUI<Sequence_TowerSpawn>("Sequence_TowerSpawn", parent, false);

			var tavern = MakeUI<Sequence_TavernTransition>("Sequence_TavernTransition", parent, false);
			tavern.Panels = new RectTransform[0];
			tavern.Sound_Begin = Sound("TavernWoosh", tavern.transform);
			// The tavern transition is stored on UIGame, not on the action set.
			gameUI.TavernTransition = tavern;

			// The merge animation is cloned for each merge from this template (Game.BeginMergeAnimation).
			var merge = Make<Anim_Merge>("Anim_Merge", r.GameRoot.transform, false);
			merge.Fragments = new List<TowerFragment>();
			merge.GlowRenderer = Make<SpriteRenderer>("Glow", merge.transform);
			merge.GlowOverTime = Gradient(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0f));
			merge.Particles = new Anim_Merge.ParticlesAtTimeData[0];
			merge.Sound_Begin = Sound("MergeBegin", merge.transform);
			merge.Sound_Complete = Sound("MergeComplete", merge.transform);
			a.Anim_Merge = merge;

			game.Action = a;
		}
	}
}
