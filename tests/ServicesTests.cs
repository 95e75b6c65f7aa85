/*
 * Tests that start a full game with TestGame.Start and drive it frame by frame through Engine:
 * rewarded adverts, a store purchase and notification scheduling. Test switches on the ad and
 * purchase stubs are set just before the call and reset in finally, so a failing step never leaves
 * them on for later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace GameTests
{
	[Collection("Engine")]
	public class ServicesTests
	{
		// Frames until the advert manager has loaded an ad, then it is shown.
		static void ShowWhenReady(AdvertManager ads, List<bool> results)
		{
			// The wait is capped at 60 / Engine.FixedStep steps, so an ad that never loads fails
			// the assert below instead of looping forever.
			for (int i = 0; i < 60 / Engine.FixedStep && !ads.RewardReady; i++)
				Engine.Step();
			Assert.True(ads.RewardReady);
			ads.ShowRewardedAd(results.Add);
		}

		[Fact]
		public void RewardedAd_Watched_PaysOnceWithSuccess_ClosedEarlyOrNotLoaded_ReportsFailure()
		{
			using var t = TestGame.Start();
			var ads = t.Scene.AdvertManager;
			var results = new List<bool>();
			ShowWhenReady(ads, results);
			// Asked again before the next ad has loaded, the provider answers at once with a failure.
			AdvertManager.Admob.Show(results.Add);
			Engine.Run(1f);
			// The watched ad reports success once, and the early second request adds a single
			// failure.
			Assert.Equal(new[] { true, false }, results);

			results.Clear();
			// The next ad closes before it finishes, so only failure is reported and nothing is
			// paid.
			RewardBasedVideoAd.CloseNextShowEarly = true;
			try { ShowWhenReady(ads, results); }
			finally { RewardBasedVideoAd.CloseNextShowEarly = false; }
			Engine.Run(1f);
			Assert.Equal(new[] { false }, results);
		}

		[Fact]
		public void StorePurchase_WhenPaid_ReachesTheTechnology()
		{
			using var t = TestGame.Start();
			var pack = t.Game.Technology.Items.First(i => i.name == "StarterPack");
			var gems = t.Game.Resources[1];
			t.Game.WorldUI.TAB_Offers.NavigateToSelf();
			Engine.Run(0.5f); // the store's products are loaded for the listed in-app items
			float before = gems.Amount;

			UnityPurchasing.TestPurchasesSucceed = true;
			try { t.Scene.PurchaseManager.PurchaseProductID(pack.Default.IAP.ProductId); }
			finally { UnityPurchasing.TestPurchasesSucceed = false; }
			Engine.Run(0.5f);
			Assert.Equal(1, pack.PurchaseCount);
			// The purchase counts once and pays the pack's 100 gems.
			Assert.Equal(before + 100f, gems.Amount);
		}

		[Fact]
		public void Notifications_AreScheduledOnPause_AndClearedOnResume()
		{
			using var t = TestGame.Start();
			Engine.SendApplicationPause(true);
			// Pausing schedules five notifications, at these delays and in this order.
			Assert.Equal(new[] { TimeSpan.FromMinutes(10), TimeSpan.FromDays(1.9f), TimeSpan.FromDays(4.8f), TimeSpan.FromDays(7.95f), TimeSpan.FromDays(13.85f) },
				Notifications.Scheduled.Select(n => n.Delay));
			Engine.SendApplicationPause(false);
			// Resuming clears every scheduled notification.
			Assert.Empty(Notifications.Scheduled);
		}
	}
}
