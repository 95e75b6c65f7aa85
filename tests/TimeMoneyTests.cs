/*
 * Checks idle income, daily gems, sales, notifications, ads, roulette, store, merchant and links
 * by launching the start in a TestGame and driving it with command lines, engine steps and direct
 * writes to technology. Upgrade stands in for a bought upgrade by adding an Upgrade whose commands
 * change the technology state. WaitForAd steps the engine until a rewarded ad is ready, and each
 * ad test waits for one before it clicks. Static switches such as
 * RewardBasedVideoAd.CloseNextShowEarly, Application.platform and the TZ variable are set inside
 * try blocks, and their finally blocks reset them for the tests that follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// Time and money (issue 11): idle income, daily gems, sales, notifications, ads, purchases,
	/// roulette, merchant and links, played through the start's scene. One tower of the first type
	/// earns 0.5 scraps a second; the start's collector keeps 10 minutes of it while away.
	/// </summary>
	[Collection("Engine")]
	public class TimeMoneyTests
	{
		static void Run(TestGame t, params string[] lines)
		{
			foreach (var line in lines)
				t.Session.Execute(line);
		}

		static float Scraps(TestGame t) => t.Game.Resources[0].Amount;
		static float Gems(TestGame t) => t.Game.Resources[1].Amount;
		/// <summary>
		/// The text must equal the whole entry, prefix included, so a fragment of a longer text
		/// does not match.
		/// </summary>
		static bool Shows(string page, string text) => Session.VisibleTexts().Contains("  [" + page + "] " + text);
		static TechItem Tech(TestGame t, string name) => t.Game.Technology.Items.First(i => i.name == name);

		// An upgrade the game holds from now on, as a bought one is (its commands as the start's).
		static void Upgrade(TestGame t, string commands)
		{
			// ImpulseCommands is set empty, so only Commands shape the state.
			var upgrade = new GameObject("UG_Test").AddComponent<Upgrade>();
			upgrade.Commands = commands;
			upgrade.ImpulseCommands = "";
			t.Game.Technology.Add(upgrade);
		}

		static void WaitForAd(TestGame t)
		{
			// Steps one fixed step at a time for up to 60 seconds' worth, stopping as soon as a
			// rewarded ad is ready. The test fails if none becomes ready.
			for (int i = 0; i < 60 / Engine.FixedStep && !t.Scene.AdvertManager.RewardReady; i++)
				Engine.Step();
			Assert.True(t.Scene.AdvertManager.RewardReady);
		}

		// A game past its tutorial, as a saved one is: the offers tab (and so the merchant) is open
		// to it, as the tutorial's end leaves it.
		static void FinishTutorial(TestGame t)
		{
			// The private tutorialId is written by reflection before StartTutorial(true). The
			// offers tab is then enabled by hand, and three seconds are run.
			typeof(Coordinator).GetField("tutorialId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t.Game.Coordinator, (short)200);
			t.Game.Coordinator.StartTutorial(true);
			t.Game.WorldUI.TAB_Offers.SetEnabled(true);
			Engine.Run(3f);
		}

		//////////////////////////////////////////////////////////////////////////
		// Idle income

		[Fact]
		public void IdleIncome_OnReturn_CountsUpInItsDialog_AndIsPaidOnce()
		{
			using var t = TestGame.Start();
			t.Game.ForceSpawnTower(0);
			Run(t, "wait 1");
			float before = Scraps(t);

			Run(t, "away 3600");
			var dialog = t.Game.DialogBoxes.DLG_IdleIncome;
			Assert.True(dialog.IsActive);
			Assert.True(Shows("DLG_IdleIncome", "欢迎回来"));
			Assert.True(Shows("DLG_IdleIncome", "0 scraps"));
			Run(t, "wait 3");
			// Three seconds count the figure up from 0 to 10 minutes × 60 × 0.5 = 300.
			Assert.True(Shows("DLG_IdleIncome", "300 scraps"));

			Run(t, "click DLG_IdleIncome.ClaimIncome", "wait 2");
			Assert.False(dialog.IsActive);
			// Ten minutes of 0.5/s, once (and the few seconds played since).
			Assert.InRange(Scraps(t) - before, 300f, 303f);
			// The counter shows what is held once the delivery has landed.
			Assert.Equal(Mathf.Floor(Scraps(t)), (float)t.Game.Resources[0].GetDisplayAmount());
		}

		[Fact]
		public void IdleIncome_IsDoubledOnlyForAWatchedAd()
		{
			using var t = TestGame.Start();
			t.Game.ForceSpawnTower(0);
			WaitForAd(t);
			float before = Scraps(t);
			// A watched ad doubles the claim to 2 × 300 = 600, with up to 4 more for the seconds
			// played.
			Run(t, "away 3600", "wait 3", "click DLG_IdleIncome.DoubleIncome", "wait 2");
			Assert.InRange(Scraps(t) - before, 600f, 604f);

			WaitForAd(t);
			before = Scraps(t);
			// The next ad closes before its reward, so the doubling claim pays only the plain 300.
			// The finally block clears the switch either way.
			RewardBasedVideoAd.CloseNextShowEarly = true;
			try { Run(t, "away 3600", "wait 3", "click DLG_IdleIncome.DoubleIncome", "wait 2"); }
			finally { RewardBasedVideoAd.CloseNextShowEarly = false; }
			Assert.InRange(Scraps(t) - before, 300f, 304f);
		}

		[Fact]
		public void IdleIncome_CollectorUpgradeRaisesIt_AndTheIdleFactorCountsOnce()
		{
			using var t = TestGame.Start();
			t.Game.ForceSpawnTower(0);
			// The 10000 scraps pay for IdleCollect, which is bought through the upgrades tab.
			t.Game.Resources[0].Amount = 10000f;
			Run(t, "click UITab[TAB_Upgrades].NavigateToSelf", "wait 1", "click UITechItem[IdleCollect].Purchase", "wait 1", "click UITab[TAB_Upgrades].SendBack");
			Assert.Equal(1, Tech(t, "IdleCollect").PurchaseCount);
			Upgrade(t, "IdleIncomeFactor*=2");

			float before = Scraps(t);
			Run(t, "away 3600", "wait 3");
			Assert.True(Shows("DLG_IdleIncome", "闲置收入"));
			// (10 + 30) minutes × 60 × 0.5 = 1200, and the factor 2 makes 2400.
			Assert.True(Shows("DLG_IdleIncome", "2,400 scraps"));
			Run(t, "click DLG_IdleIncome.ClaimIncome", "wait 2");
			// 10 + 30 minutes kept, times the factor 2.
			Assert.InRange(Scraps(t) - before, 2400f, 2403f);
		}

		[Fact]
		public void IdleIncome_ShortAwayHasNoDialog_AndTimeAwayIsCappedAt31Days()
		{
			using var t = TestGame.Start();
			t.Game.ForceSpawnTower(0);
			// The long collect duration leaves the 31-day cap, not the collector, to limit the
			// second absence.
			Upgrade(t, "IdleCollectDuration=100000");
			float before = Scraps(t);
			Run(t, "away 30");
			// Thirty seconds away open no dialog but still pay 30 × 0.5 = 15 scraps.
			Assert.False(t.Game.DialogBoxes.DLG_IdleIncome.IsActive);
			Assert.InRange(Scraps(t) - before, 15f, 15.1f);

			before = Scraps(t);
			Run(t, "away 3456000"); // 40 days
			Assert.True(t.Game.DialogBoxes.DLG_IdleIncome.IsActive);
			// 31 days are 2,678,400 s, which at 0.5 a second is 1,339,200 scraps, checked to 0.1
			// percent. The nine days beyond the cap pay nothing.
			Assert.InRange(Scraps(t) - before, 0.5f * 31 * 86400 * 0.999f, 0.5f * 31 * 86400 * 1.001f);
		}

		[Fact]
		public void OfflineSteps_PayWithTheIncomeFactor_OnBattleAndBossStages()
		{
			using var t = TestGame.Start();
			// The income factor 2 makes the hour away worth 3600 × 0.5 × 2 = 3600 scraps.
			Upgrade(t, "StandardIncomeFactor*=2\nIdleCollectDuration=60");
			t.Game.ForceSpawnTower(0);
			float before = Scraps(t);
			Run(t, "away 3600");
			// The game measures time away with the wall clock: a slow machine's extra seconds are allowed.
			Assert.InRange(Scraps(t) - before, 3600f * 0.5f * 2f * 0.999f, 3600f * 0.5f * 2f * 1.01f);

			// Spawning tower type 12 reaches the third stage, whose schedule is a boss one. There
			// too the estimate is twice the base, and the hour is paid at that rate.
			t.Game.ForceSpawnTower(12);
			Assert.IsType<SchedBoss>(t.Game.Earth.Stages[2].ScheduleManager);
			float perSecond = t.Game.EstimateIncomePerSecond();
			Assert.Equal(2f * t.Game.EstimateIncomePerSecond_Base(), perSecond);
			before = Scraps(t);
			Run(t, "away 3600");
			Assert.InRange(Scraps(t) - before, perSecond * 3600 * 0.999f, perSecond * 3600 * 1.01f);
		}

		//////////////////////////////////////////////////////////////////////////
		// Daily gems, sales, notifications

		[Fact]
		public void DailyGems_AfterDaysAway_PayOneDaysGems()
		{
			using var t = TestGame.Start();
			Upgrade(t, "PremiumPerDay=2");
			// Three days away at 2 gems a day still pay only one day's 2 gems, and they come
			// through a message.
			Run(t, "away 259200", "click DLG_IdleIncome.ClaimIncome", "wait 1"); // three days
			// The gems' message (a sale may have opened meanwhile too) is tapped.
			var messages = t.Game.GameUI.MessagesUI.Instances;
			// Exactly one daily-gems message exists. It is opened, and the gems land once its
			// dialog is hidden.
			Assert.Single(messages, m => m.Item.Icon == t.Game.Action.IMG_DailyGems);
			messages.First(m => m.Item.Icon == t.Game.Action.IMG_DailyGems).ItemUI.Open();
			Run(t, "wait 1");
			Assert.True(Shows("DLG_Message", "特快专递"));
			Run(t, "click DLG_Message.Hide", "wait 2");
			Assert.Equal(2f, Gems(t));
			Assert.DoesNotContain(messages, m => m.IsEnabled && m.Item.Icon == t.Game.Action.IMG_DailyGems);
		}

		[Fact]
		public void SaleWindow_Opening_IsAnnounced_AndItsMessageLeadsToTheOffersTab()
		{
			using var t = TestGame.Start();
			// The crate of scraps goes on sale for the first N-1 days of every N: the first N
			// that holds now, and the away starts in the cycle before.
			long hour = DateTime.UtcNow.Ticks / TimeSpan.TicksPerHour;
			// n is the first cycle length from 2 days up whose opening n − 1 days hold the current
			// hour: hour % (24n) ≤ 24(n − 1). For example, hour % 48 = 10 gives n = 2.
			int n = Enumerable.Range(2, 60).First(d => hour % (24 * d) <= 24 * (d - 1));
			var crate = Tech(t, "ScrapCrate");
			var data = crate.Default;
			data.Bonus = new TechItem.LevelData.BonusSchedule { BonusFactor = 2f, BonusActiveDays = n - 1, BonusIntervalDays = n };
			crate.Default = data;

			// Being away hour % (24n) + 1 hours starts the absence one hour before the current
			// cycle began, so the window opens during it. At 10 hours into the cycle that is 11
			// hours away.
			Run(t, "away " + (hour % (24 * n) + 1) * 3600, "click DLG_IdleIncome.ClaimIncome", "wait 1", "click UIMessageItem.Open", "wait 1");
			Assert.True(Shows("DLG_Message", "可获得奖金!"));
			Run(t, "click DLG_Message.Hide", "wait 1");
			Assert.True(t.Game.WorldUI.TAB_Offers.IsActive);

			// A crate bought in the sale holds twice the scraps.
			t.Game.Resources[1].Amount = 10f;
			float before = Scraps(t);
			Run(t, "click UITechItem[ScrapCrate].Purchase", "wait 2");
			Assert.Equal(20000f, Scraps(t) - before, 0);
		}

		[Fact]
		public void SaleWindow_Edges_AreWholeHoursInUtc()
		{
			var sale = new TechItem.LevelData.BonusSchedule { BonusFactor = 2f, BonusActiveDays = 1, BonusIntervalDays = 7 };
			// The tick count is a whole number of 7-day intervals from tick zero, so a window
			// starts exactly there.
			var start = new DateTime(7 * 24 * TimeSpan.TicksPerHour * 100000L, DateTimeKind.Utc);
			Assert.Equal(24, sale.GetBonusData(start).HoursLeft);
			Assert.Equal(2f, sale.GetBonusData(start).Factor);
			// At 24.9 hours in, less than one whole hour is left, so HoursLeft is 0. At 25 hours
			// in, and 0.1 hour before the start, the window is closed.
			Assert.Equal(0, sale.GetBonusData(start.AddHours(24.9)).HoursLeft);
			Assert.False(sale.GetBonusData(start.AddHours(25)).IsActive);
			Assert.False(sale.GetBonusData(start.AddHours(-0.1)).IsActive);
			// A factor of 1 is no bonus, so the window is not active even inside its hours.
			sale.BonusFactor = 1f;
			Assert.False(sale.GetBonusData(start).IsActive);

			// The window now is the UTC one, wherever the device is (an always-open window counts
			// down to the next UTC midnight).
			var always = new TechItem.LevelData.BonusSchedule { BonusFactor = 2f, BonusActiveDays = 1, BonusIntervalDays = 1 };
			// The local zone is moved twelve hours from UTC, and the cached zone data is cleared
			// so the change takes effect. The finally block restores both.
			Environment.SetEnvironmentVariable("TZ", "Etc/GMT-12");
			TimeZoneInfo.ClearCachedData();
			try { Assert.Equal(always.GetBonusData(DateTime.UtcNow).HoursLeft, always.GetBonusData().HoursLeft); }
			finally
			{
				Environment.SetEnvironmentVariable("TZ", null);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void Notifications_SettingsToggle_StopsAndRestoresThem()
		{
			using var t = TestGame.Start();
			// With notifications turned off, a pause schedules nothing, and the saved setting
			// reads 0 rather than its default 1.
			Run(t, "click DLG_Settings.Notifications_Changed false");
			Engine.SendApplicationPause(true);
			Assert.Empty(Notifications.Scheduled);
			Engine.SendApplicationPause(false);
			Assert.Equal(0, PlayerPrefs.GetInt("SET_Notifications", 1));

			// With daily gems and notifications back on, a pause schedules the gem notification,
			// which is found by its 1.9-day delay.
			Upgrade(t, "PremiumPerDay=1");
			Run(t, "click DLG_Settings.Notifications_Changed true");
			Engine.SendApplicationPause(true);
			Assert.Equal("宝石运送", Notifications.Scheduled.First(n => n.Delay == TimeSpan.FromDays(1.9f)).Title);
			Engine.SendApplicationPause(false);
		}

		//////////////////////////////////////////////////////////////////////////
		// Ads

		[Fact]
		public void ShopTowerForAnAd_WatchedGivesATower_ClosedEarlyNone()
		{
			using var t = TestGame.Start();
			var stage = t.Game.Earth.Stages[0];
			WaitForAd(t);
			// An ad closed early gives no tower, so the first stage stays empty.
			RewardBasedVideoAd.CloseNextShowEarly = true;
			try { Run(t, "click UITab[TAB_Shop].NavigateToSelf", "wait 1", "click UIShopItem[Peasant].PurchaseWithAd", "click DLG_Confirm[DLG_GenericConfirmImg].Confirm", "wait 1"); }
			finally { RewardBasedVideoAd.CloseNextShowEarly = false; }
			Assert.Empty(stage.Towers);

			WaitForAd(t);
			Run(t, "click UIShopItem[Peasant].PurchaseWithAd", "click DLG_Confirm[DLG_GenericConfirmImg].Confirm", "wait 1");
			// The watched ad gives one Peasant, and the 1000 scraps held are not spent.
			Assert.Equal("Peasant", Assert.Single(stage.Towers).Type.name);
			Assert.Equal(1000f, Scraps(t), 0);
		}

		[Fact]
		public void Banner_WhileShown_RaisesIncome()
		{
			using var t = TestGame.Start();
			float factor = t.Game.Technology.State.StandardIncomeFactor;
			// Showing the banner raises StandardIncomeFactor by 1.2 times, and hiding it returns
			// the factor to the value read before.
			Run(t, "click UIMenu.ToggleBannerAds", "wait 1");
			Assert.True(t.Scene.AdvertManager.BannerVisible);
			Assert.Equal(factor * 1.2f, t.Game.Technology.State.StandardIncomeFactor, 4);

			Run(t, "click UIMenu.ToggleBannerAds", "wait 1");
			Assert.False(t.Scene.AdvertManager.BannerVisible);
			Assert.Equal(factor, t.Game.Technology.State.StandardIncomeFactor, 4);
		}

		//////////////////////////////////////////////////////////////////////////
		// Roulette

		[Fact]
		public void Roulette_SpinForAWatchedAd_KeepClaimsIt_AndReturnsToTheOffers()
		{
			using var t = TestGame.Start();
			var tech = t.Game.Technology;
			var wheel = t.Game.WorldUI.TAB_Offers.RouletteUI;
			WaitForAd(t);
			RewardBasedVideoAd.CloseNextShowEarly = true;
			try { Run(t, "click UITab[TAB_Offers].NavigateToSelf", "wait 1", "click UITTech[TAB_Offers].ShowRoulette", "wait 1", "click UIRouletteWheel.BeginSpin", "click DLG_Confirm[DLG_GenericConfirm].Confirm", "wait 9"); }
			finally { RewardBasedVideoAd.CloseNextShowEarly = false; }
			// After an early-closed spin Claim fails, and the wheel asks for an ad again.
			Assert.False(wheel.Claim());
			Assert.True(Shows("Roulette", "看视频来转动转盘!"));

			WaitForAd(t);
			float resources = Scraps(t) + Gems(t);
			// Nine seconds cover the spin. Keep claims the result and closes the wheel back onto
			// the offers tab.
			Run(t, "click UIRouletteWheel.BeginSpin", "click DLG_Confirm[DLG_GenericConfirm].Confirm", "wait 9", "click UIRouletteWheel.Keep", "wait 2");
			// A timed boost runs, or an instant reward was paid.
			Assert.True(tech.Roulette.ItemId >= 0 || Scraps(t) + Gems(t) > resources);
			Assert.False(wheel.IsActive);
			Assert.True(t.Game.WorldUI.TAB_Offers.IsActive);
		}

		[Fact]
		public void Roulette_TimedUpgrade_LastsItsDuration_CountsDownAndIsSaved()
		{
			using var t = TestGame.Start();
			var tech = t.Game.Technology;
			float factor = tech.State.StandardIncomeFactor;
			Upgrade(t, "WheelDurationModifier+=60");
			// Activation 2 has a duration of −1, which marks an instant reward.
			Assert.Equal(-1f, tech.GetRouletteActivation(2).Duration); // an instant reward

			// The 300 s base plus the modifier's 60 gives 360, and the income factor is doubled
			// while the boost runs.
			tech.RouletteSelect(0); // x2 income, 300 s base
			Assert.Equal(360f, tech.Roulette.Duration);
			Assert.Equal(factor * 2f, tech.State.StandardIncomeFactor);
			Run(t, "away 100");
			// 100 s away leave 360 − 100 = 260, less the frames played since.
			Assert.InRange(tech.Roulette.Duration, 259f, 260f);

			// Saved on pause; a second run of the start finds it running.
			Engine.SendApplicationPause(true);
			// NewProcess and a second Session launch the start again on the same prefs file, so
			// the new game loads what the pause saved.
			Scenes.NewProcess();
			using (var second = new Session(TextWriter.Null))
			{
				second.Launch();
				var roulette = Game.Instance.Technology.Roulette;
				Assert.Equal(0, roulette.ItemId);
				Assert.InRange(roulette.Duration, 250f, 260f);
				// 300 s more outlast the roughly 255 remaining, so the boost ends and ItemId
				// returns to −1.
				second.Execute("away 300");
				Assert.Equal(-1, Game.Instance.Technology.Roulette.ItemId);
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Store, merchant, links

		[Fact]
		public void OfferPurchase_IsRefusedByTheStore_AndRestoreFailsOffApple()
		{
			using var t = TestGame.Start();
			// The store declines the starter pack: the purchase count stays 0, no gems are added,
			// and a PaymentDeclined log is written.
			Run(t, "click UITab[TAB_Offers].NavigateToSelf", "wait 1", "click UITechItem[StarterPack].Purchase", "wait 1");
			Assert.Equal(0, Tech(t, "StarterPack").PurchaseCount);
			Assert.Equal(0f, Gems(t));
			Assert.Contains(t.Session.AllLogs, l => l.Contains("PaymentDeclined"));

			Run(t, "click UITTech[TAB_Offers].RestorePurchases", "wait 1");
			Assert.True(Shows("DLG_GenericMessage", "恢复失败"));
			Run(t, "click DLG_MessageBox[DLG_GenericMessage].Hide", "wait 1");

			// On the IPhonePlayer platform a restore shows no failure message, and the finally
			// block sets Android back.
			Application.platform = RuntimePlatform.IPhonePlayer;
			try { Run(t, "click UITTech[TAB_Offers].RestorePurchases", "wait 1"); }
			finally { Application.platform = RuntimePlatform.Android; }
			Assert.False(t.Game.DialogBoxes.DLG_GenericMessage.IsActive);
		}

		[Fact]
		public void Merchant_ATapOpensAndClosesTheOffersTab()
		{
			using var t = TestGame.Start();
			var offers = t.Game.WorldUI.TAB_Offers;
			// The merchant tap opens the offers tab only once that tab is enabled, as the
			// tutorial's end leaves it.
			FinishTutorial(t);
			var merchant = UnityEngine.Object.FindObjectOfType<EMerchant>();
			// The tap is aimed half a unit up the merchant's local y and cut to whole pixels. The
			// same tap then closes the tab.
			var p = t.Scene.CameraManager.MainCamera.WorldToScreenPoint(merchant.transform.TransformPoint(0f, 0.5f, 0f));
			string tap = "tap " + (int)p.x + " " + (int)p.y;
			Run(t, tap, "wait 1");
			Assert.True(offers.IsActive);
			Run(t, tap, "wait 1");
			Assert.False(offers.IsActive);
		}

		[Fact]
		public void Links_OpenTheirURLs_AndTheCarouselItsStorePage()
		{
			using var t = TestGame.Start();
			Run(t, "click UIMenu.ToggleSelf", "click UIMenu.OpenMore", "click UIMenu.OpenReview", "click UIMenu.OpenFacebook", "click UIMenu.OpenTwitter", "click UIMenu.OpenSharkJump");
			Assert.Equal(new[] { "http://www.studio.example/privacy_studio2.html", "", "", "", "" }, Application.OpenedURLs);

			// DeltaItem 1 steps the carousel one item, and VisitStore opens that item's store
			// page. Two such steps add two pages after the first five links.
			Run(t, "click VELVANORAd.Show", "wait 1", "click VELVANORAd.DeltaItem 1", "wait 1", "click VELVANORAd.VisitStore",
				"click VELVANORAd.DeltaItem 1", "wait 1", "click VELVANORAd.VisitStore");
			Assert.Equal(new[] { "https://store.example/tower-merge", "https://store.example/shark-jump" }, Application.OpenedURLs.Skip(5));
			Assert.True(Shows("UIMenu", "Shark Jump"));
		}
	}
}
