/*
 * Plays the tavern through a TestGame session: each test reaches the tavern with InTavern (or from
 * the plain start), drives it with session command lines and taps, then checks the game's state,
 * resources and visible texts. Run hands the lines to the session in order, so each step sees what
 * the step before it left. The jobs tests follow the player's path. The rules tests write
 * technology fields directly and read back costs, tier openings, tick times and rewards.
 */
using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The tavern jobs (issue 10), each played from the start's input lines after the first
	/// prestige, then the rules they rest on.
	/// </summary>
	[Collection("Engine")]
	public class TavernTests
	{
		static void Run(TestGame t, params string[] lines)
		{
			// Each line runs to completion before the next one starts, so a wait placed after a
			// click is what lets its animation or transition finish.
			foreach (var line in lines)
				t.Session.Execute(line);
		}

		// A game after its first prestige, in the tavern, with 55 gems and 1001 souls (codes).
		static TestGame InTavern()
		{
			var t = TestGame.Start();
			// The closing wait of 2 seconds covers the whole world transition; the travel test
			// shows that the swap does not happen right after the click.
			Run(t, "wait 1", "click Game.Prestige", "click UITTech.Input_CheckCode HOWORCWARD", "click UITTech.Input_CheckCode 2SPOOKY4ME",
				"click DLG_MessageBox.Hide", "wait 1", "click Button[BTN_Tavern].onClick", "wait 2");
			return t;
		}

		/// <summary>
		/// Resource slot 1 holds gems and slot 2 holds souls.
		/// </summary>
		static float Gems(TestGame t) { return t.Game.Resources[1].Amount; }
		static float Souls(TestGame t) { return t.Game.Resources[2].Amount; }

		/// <summary>
		/// Each visible text comes as "  [Page] text", so a joined block reads "15\n  [TAB_Build]
		/// 1/0". A multi-line Contains check therefore also fixes the order in which the rows are
		/// listed.
		/// </summary>
		static string Texts() { return string.Join("\n", Session.VisibleTexts()); }

		// A tap on what the main camera shows at a world point.
		static void TapAt(TestGame t, Vector3 world)
		{
			// Only the pixel x and y are passed to the tap; the point's depth is dropped.
			var p = Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(world);
			t.Session.Tap(p.x, p.y);
		}

		/// <summary>
		/// First throws when no tavern row holds an item of that name, and the null check passes
		/// over rows that have no item.
		/// </summary>
		static UITavernUItem Item(string name) { return (UITavernUItem)Session.AllComponents(typeof(UITavernUItem)).First(c => ((UITavernUItem)c).Item?.name == name); }

		//////////////////////////////////////////////////////////////////////////
		// Jobs

		[Fact]
		public void Travel_ToTheTavernAndBack_WithItsCameraAndTheVisitTalkOnceALoop()
		{
			using var t = InTavern();
			var g = t.Game;
			Assert.Same(g.Tavern, g.World);
			Assert.True(g.TavernUI.IsActive);
			Assert.Contains("Welcome to the tavern", t.Session.Status());
			Run(t, "wait 1");
			// One more second brings the main camera to within 0.01 units of the tavern's own
			// camera.
			Assert.True(Vector3.Distance(g.Tavern.Camera.transform.position, Scene.Instance.CameraManager.MainCamera.transform.position) < 0.01f);

			// The worlds swap halfway through the transition.
			Run(t, "click UITavern.NavigateToEarth");
			Assert.Same(g.Tavern, g.World);
			Run(t, "wait 2");
			Assert.Same(g.Earth, g.World);
			Assert.False(g.TavernUI.IsActive);

			// The second arrival in the same run shows no welcome, so the greeting comes once per
			// loop.
			Run(t, "click DialogManager.OnPointerDown", "wait 1", "click Button[BTN_Tavern].onClick", "wait 2");
			Assert.Same(g.Tavern, g.World);
			Assert.DoesNotContain("Welcome to the tavern", t.Session.Status());
		}

		[Fact]
		public void Build_BarStoolsAndTables_ForGems()
		{
			using var t = InTavern();
			var tech = t.Game.Tavern.Technology;
			// The tavern starts with bar 0, one table and two stools. Table, stool, stool and bar
			// then cost 10 + 1 + 5 + 10 = 26 gems, which leaves 29 of the 55.
			Run(t, "click Button[BTN_Build].onClick", "click UITavernUItem[BarItem2].Purchase", "click UITavernUItem[BarItem1].Purchase",
				"click UITavernUItem[BarItem1].Purchase", "click UITavernUItem[BarItem0].Purchase", "wait 1");
			// Table 10, stools 1 and 2 + 3, bar 10.
			Assert.Equal(55f - 26f, Gems(t));
			Assert.Equal((1, 2, 4), ((int)tech.Bar, (int)tech.Tables, (int)tech.Stools));
			var tavern = t.Game.Tavern.Tavern;
			Assert.True(tavern.Tables[1].gameObject.activeSelf);
			// Stools are counted over every table, and only those active in the hierarchy count.
			Assert.Equal(4, tavern.Tables.SelectMany(x => x.Stools).Count(s => s.gameObject.activeInHierarchy));
			// The next costs: bar 15, stool 2 + 4, table 5 + 10.
			Assert.Contains("[TAB_Build] 15\n  [TAB_Build] 1/0\n  [TAB_Build] Stool\n  [TAB_Build] 6\n  [TAB_Build] 4/6\n  [TAB_Build] Table\n  [TAB_Build] 15\n  [TAB_Build] 2/7", Texts());
		}

		[Fact]
		public void Tiers_OpenInTurn_AndTheCompletedTavernTalksAndSetsTheRecord()
		{
			using var t = InTavern();
			// After the code the souls stand at 4001, and each of Ale and Stew costs 20.
			Run(t, "click UITTech.Input_CheckCode XMASSPIRIT", "click DLG_MessageBox.Hide", "click Button[BTN_Upgrades].onClick", "click Button[Ale].onClick", "wait 0.1");
			// A locked tier's row refuses the press.
			Run(t, "click Button[Mead].onClick");
			Assert.Equal(0, Item("Mead").Item.PurchaseCount);
			// Ale and Stew give the first tier its two purchases, and that opens Mead's tier.
			Run(t, "click Button[Stew].onClick", "wait 0.1");
			Assert.True(Item("Mead").BuyButton.interactable);
			Assert.Equal(4001f - 20f - 20f, Souls(t));

			// The names run tier by tier, so each tier is already open when its items are reached.
			foreach (var name in new[] { "Ale", "Stew", "Bard", "Mead", "Feast", "Minstrel" })
				while (!Item(name).Item.IsComplete)
					Run(t, "click Button[" + name + "].onClick");
			Run(t, "wait 1");
			Assert.Contains("The tavern is complete!", t.Session.Status());
			Assert.True(t.Game.Stats.FastestGameComplete < TimeSpan.FromMinutes(1));
			Run(t, "click DialogManager.OnPointerDown", "wait 1", "away 10", "wait 1");
			Assert.Contains("Welcome back to your finished tavern.", t.Session.Status());

			// The game's technology builds on the tavern's: income, gem prices and the breakdown.
			Assert.Equal(0.5f * Mathf.Pow(1.2f * 1.3f, 3), t.Game.EstimateIncomePerSecond(t.Game.Earth.Stages[0].TowerTypes.Towers[0]), 4);
			// The level-0 bar's 10 gems times 0.9 three times: 10 × 0.729 = 7.29.
			Assert.Equal(Mathf.Pow(0.9f, 3) * 10f, t.Game.Tavern.GetBarUpCost().Amount, 4);
			Run(t, "click DialogManager.OnPointerDown", "click UITavern.NavigateToEarth", "wait 2", "click Button[BTN_Income].onClick", "wait 0.5");
			// The tavern's share in the breakdown is 3.796 − 1 ≈ 2.80, shown as +280%.
			Assert.Contains("Tavern +280%", Texts());
		}

		[Fact]
		public void Souls_EachStoolPaysOnceAMinute_WithAPatronBeforeItsPay()
		{
			using var t = InTavern();
			Run(t, "click Button[BTN_Build].onClick", "click UITavernUItem[BarItem0].Purchase");
			float before = Souls(t);
			var stools = t.Game.Tavern.Tavern.Tables[0].Stools.Take(2).ToArray();
			bool patronSeen = false;
			// Sixty one-second waits make exactly one minute, so each stool's single pay falls
			// inside it. The patron is checked after every second, not only at the end.
			for (int i = 0; i < 60; i++)
			{
				Run(t, "wait 1");
				patronSeen |= stools.Any(s => s.Patron != null && s.Patron.gameObject.activeInHierarchy);
			}
			// Two stools at bar level 1: 1.1 souls each.
			Assert.Equal(2.2f, Souls(t) - before, 3);
			Assert.True(patronSeen);
			Assert.Contains("[UITavern] 2.2 souls/min", Texts());
		}

		[Fact]
		public void Bribe_PaysTheShownSoulsForGems()
		{
			using var t = InTavern();
			Assert.Contains("Bribe 5 gems for 10 souls", Texts());
			// After the bribe the gems are 55 − 5 = 50, the souls 1001 + 10 = 1011 and the count
			// 1. The next offer pays floor(10 × 1.3) = 13 souls.
			Run(t, "click UITavern.BeginBribe", "click DLG_Confirm.Confirm", "wait 1");
			Assert.Equal((50f, 1011f, 1), (Gems(t), Souls(t), t.Game.Tavern.BribeCount));
			Assert.Contains("Bribe 10 gems for 13 souls", Texts());
		}

		[Fact]
		public void TableGem_IsCollectedByATap()
		{
			using var t = InTavern();
			var table = t.Game.Tavern.Tavern.Tables[0];
			// The 1 in 20 roll of this minute came up.
			table.GemPivot.gameObject.SetActive(true);
			// A tap collects the gem (55 becomes 56) and hides the pivot. A second tap, with no
			// gem showing, pays nothing.
			TapAt(t, table.transform.position);
			Run(t, "wait 2");
			Assert.Equal(56f, Gems(t));
			Assert.False(table.GemPivot.gameObject.activeSelf);
			TapAt(t, table.transform.position);
			Run(t, "wait 2");
			Assert.Equal(56f, Gems(t));
		}

		[Fact]
		public void Shield_TapOpensThePrestigeTabOnTheShieldCamera()
		{
			using var t = InTavern();
			var tavern = t.Game.Tavern;
			var prestige = t.Game.TavernUI.TAB_Prestige;
			// Tapping the first shield opens the prestige tab, and the tavern's camera becomes its
			// shield camera.
			TapAt(t, tavern.Tavern.Shields[0].transform.position);
			Run(t, "wait 1");
			Assert.True(prestige.IsActive);
			Assert.Same(prestige.ShieldCamera, tavern.Camera);
			Assert.Contains("[TAB_Prestige] Prestiges 1", Texts());
			// Seen through the shield camera now; a second tap closes the tab.
			TapAt(t, tavern.Tavern.Shields[0].transform.position);
			Run(t, "wait 1");
			Assert.False(prestige.IsActive);
			Assert.Empty(tavern.CameraOverrides);
		}

		[Fact]
		public void Quest_CratesCharge_AFullChargeRunsAndShowsItsResult()
		{
			using var t = TestGame.Start();
			var g = t.Game;
			Run(t, "wait 1");
			// One crate tapped on Earth before any prestige charges the quest by 0.02, a fiftieth.
			TapAt(t, g.Earth.Stage.Boxes[0].transform.position);
			Assert.Equal(0.02f, g.Quest.Charge, 4);
			Run(t, "click Game.Prestige", "click Button[BTN_Tavern].onClick", "wait 2", "click Button[BTN_Quest].onClick", "wait 0.1");
			// A quest begun below full charge does not run, and the charge stays at 0.02.
			Run(t, "click Button[BTN_BeginQuest].onClick");
			Assert.Equal(0.02f, g.Quest.Charge, 4);
			// The other 49 crates.
			Run(t, "click Quest.DeliverCharge 0.98", "wait 0.1");
			float gems = Gems(t);
			// 0.02 + 0.98 is a full charge, so this begin runs and spends the charge down to 0.
			Run(t, "click Button[BTN_BeginQuest].onClick");
			Assert.Equal(0f, g.Quest.Charge);
			var quest = (UITQuest)t.Session.FindComponent("UITQuest");
			Run(t, "wait 20");
			Assert.True(quest.ResultsUI.IsShowing);
			// A gem a round from its chest.
			Assert.Equal(quest.Run.EndRound + 1, quest.TotalGems);
			Assert.Equal(gems + quest.TotalGems, Gems(t));
			Assert.Contains("[TAB_Quest] " + (quest.Run.EndRound + 1) + " rounds", Texts());
		}

		//////////////////////////////////////////////////////////////////////////
		// Rules

		[Fact]
		public void Costs_InGems_BarWhollyAndStoolAndTableStepsScaledByPremiumCostFactor_UpToCapacity()
		{
			using var t = InTavern();
			var wt = t.Game.Tavern;
			var tech = wt.Technology;
			// A factor of 0.5 scales the whole bar cost: at level 4 that is (10 + 20) × 0.5 = 15.
			t.Game.Technology.State.PremiumCostFactor = 0.5f;
			tech.Bar = 4;
			Assert.Equal(new ResourceSet(Currency.Premium, (10f + 5f * 4) * 0.5f), wt.GetBarUpCost());
			// The first three stools cost 1 gem, whatever the factor.
			tech.Stools = 2;
			Assert.Equal(new ResourceSet(Currency.Premium, 1f), wt.GetStoolCost());
			tech.Stools = 3;
			// The stool at Stools = 3 costs 2 + 3 × 0.5 = 3.5, and the table at Tables = 3 costs 5
			// + 15 × 0.5 = 12.5.
			Assert.Equal(new ResourceSet(Currency.Premium, 2f + 1f * 3 * 0.5f), wt.GetStoolCost());
			tech.Tables = 3;
			Assert.Equal(new ResourceSet(Currency.Premium, 5f + 5f * 3 * 0.5f), wt.GetTableCost());

			// Seven tables seat 16; then neither can be bought and both show as maxed.
			tech.Tables = 7;
			tech.Stools = 16;
			// Both purchases are refused at capacity, so the gems stay at 55 and the counts at 7
			// and 16.
			Run(t, "click Button[BTN_Build].onClick", "click UITavernUItem[BarItem1].Purchase", "click UITavernUItem[BarItem2].Purchase", "wait 0.1");
			Assert.Equal((55f, 7, 16), (Gems(t), (int)tech.Tables, (int)tech.Stools));
			Assert.Contains("Stool\n  [TAB_Build] 最大\n  [TAB_Build] 16/16\n  [TAB_Build] Table\n  [TAB_Build] 最大\n  [TAB_Build] 7/7", Texts());
		}

		[Fact]
		public void Tiers_EachOpensOnceTheOneBeforeHoldsTwoPurchases()
		{
			using var t = InTavern();
			var tech = t.Game.Tavern.Technology;
			// An empty third tier is appended so the last case can show a tier opened by the tier
			// before it. The six counts fill the first two tiers' items in order.
			var third = new GameObject("Tier3").AddComponent<TavernTier>();
			third.Items = new TechItem[0];
			tech.Tiers = tech.Tiers.Append(third).ToArray();
			// Two purchases may come from a single item, as three on the first item shows. The
			// string has one digit per tier, starting from the first.
			foreach (var (counts, open) in new[] {
				(new[] { 0, 0, 0, 0, 0, 0 }, "100"),
				(new[] { 1, 0, 0, 0, 0, 0 }, "100"),
				(new[] { 1, 1, 0, 0, 0, 0 }, "110"),
				(new[] { 3, 0, 0, 0, 0, 0 }, "110"),
				// The highest tier with two purchases counts, whatever lies below it.
				(new[] { 0, 0, 0, 2, 0, 0 }, "111"),
			})
			{
				var items = tech.Tiers.SelectMany(x => x.Items).ToArray();
				for (int i = 0; i < items.Length; i++)
					items[i].PurchaseCount = counts[i];
				// Start recomputes IsAvailable from the counts just written, so each case is read
				// fresh.
				tech.Start();
				Assert.Equal(open, string.Concat(tech.Tiers.Select(x => x.IsAvailable ? "1" : "0")));
			}
		}

		[Fact]
		public void Souls_StoolsTimesBarWorthAMinute_EachStoolOnItsOwnTick()
		{
			using var t = InTavern();
			var wt = t.Game.Tavern;
			// Bar 1 pays 1.1 a stool and bar 5 pays 1.5, so three stools over ten minutes bring 3
			// × 10 × 1.5 = 45.
			wt.Technology.Stools = 3;
			wt.Technology.Bar = 5;
			float souls = Souls(t);
			// Ten minutes away pay each of three stools ten times 1.5 souls.
			Run(t, "away 600", "click DLG_IdleIncome.ClaimIncome", "wait 3");
			Assert.Equal(souls + 45f, Souls(t), 2);
			// Stool 0 pays on the minute, stool 1 at 33.2 s past it; a tick counts once passed.
			Assert.Equal(33.2, wt.Stool_GetIncomeTime(1, 0), 3);
			// A tick at exactly the given time has not passed yet. Stool 1 at 33.2 s gives −1, and
			// at 33.3 s its first pay, id 0. Stool 0 at 60.1 s has passed its ticks at 0 and 60 s,
			// so it gives id 1.
			Assert.Equal((-1, 0, 1), (wt.Stool_GetIncomeId(1, 33.2), wt.Stool_GetIncomeId(1, 33.3), wt.Stool_GetIncomeId(0, 60.1)));
		}

		[Fact]
		public void Bribe_FixedCostsFirst_ThenGrowingCostAndIncome_AndRefusedWhenUnaffordable()
		{
			using var t = InTavern();
			var wt = t.Game.Tavern;
			t.Game.Technology.State.PremiumCostFactor = 0.9f;
			var costs = new float[4];
			var incomes = new float[4];
			// BribeCount is stepped directly, so counts 0 to 3 are priced without paying anything.
			for (wt.BribeCount = 0; wt.BribeCount < 4; wt.BribeCount++)
			{
				costs[wt.BribeCount] = wt.GetBribeCost().Amount;
				incomes[wt.BribeCount] = wt.GetBribeIncome().Amount;
			}
			// Overrides 5 and 10, then floor(10 × 1.5^n × 0.9); income floor(10 × 1.3^n).
			Assert.Equal(new[] { 5f, 10f, 20f, 30f }, costs);
			Assert.Equal(new[] { 10f, 13f, 16f, 21f }, incomes);

			// 75 gems asked, 55 held: the shop is offered instead of the confirm.
			wt.BribeCount = 5;
			// An unaffordable bribe changes nothing: the gems stay at 55 and the count at 5.
			Run(t, "click UITavern.BeginBribe", "wait 1");
			Assert.Equal((55f, 5), (Gems(t), wt.BribeCount));
			Assert.Contains("open: UITavern, DLG_InsufficientResource", t.Session.Status());
		}

		[Fact]
		public void QuestRewards_AGemEachRoundsChest_TenSecondsOfIncomeEachBeatenEnemy()
		{
			using var t = InTavern();
			// The spawned tower gives an income above zero, and the scraps reward is measured in
			// that income.
			Run(t, "click Game.ForceSpawnTower 1", "click Button[BTN_Quest].onClick", "wait 0.1");
			var quest = (UITQuest)t.Session.FindComponent("UITQuest");
			float income = t.Game.EstimateIncomePerSecond();
			Assert.True(income > 0);
			// Round 0 holds a chest; rounds 1.. a chest and an enemy, who beats the hero at the
			// run's end battle 0.
			foreach (var (round, battle, gems, beaten) in new[] { (2, 1, 3, 2), (1, 0, 2, 0) })
			{
				// Run is set after BeginQuest, so the twenty seconds play out this chosen outcome.
				quest.BeginQuest();
				quest.Run = new Quest.RunOutcome { EndRound = round, EndBattle = battle };
				Run(t, "wait 20");
				// EndRound 2, battle 1: chests in rounds 0 to 2 give 3 gems, and both enemies
				// count as beaten. EndRound 1, battle 0: 2 gems and no enemy beaten, so no scraps.
				Assert.Equal((gems, beaten * 10 * income), (quest.TotalGems, quest.TotalScraps));
			}
		}
	}
}
