// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): rewarded video and banner ads with no network; ads load at once and a shown video plays to its end.
using System;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		public static void Initialize(string appId)
		{
		}
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdSize
	{
		// 320x50, the standard banner.
		public static readonly AdSize Banner = new AdSize(50);

		private AdSize(int height)
		{
			Height = height;
		}

		public int Height { get; private set; }
	}

	public enum AdPosition
	{
		Top,
	}

	public class Reward : EventArgs
	{
	}

	public class CustomNativeTemplateAd
	{
	}

	public class RewardBasedVideoAd
	{
		private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();
		private bool loaded;

		/// <summary>
		/// Test-only: set by a test's own code to have the next Show close before its end, with no
		/// reward. Show clears it.
		/// </summary>
		public static bool CloseNextShowEarly;

		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public static RewardBasedVideoAd Instance
		{
			get { return instance; }
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			loaded = true;
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		/// <summary>
		/// Plays the loaded video at once: watched to its end it reports the reward, then the close.
		/// Without a loaded ad it does nothing.
		/// </summary>
		public void Show()
		{
			if (!loaded)
			{
				return;
			}

			loaded = false;
			bool early = CloseNextShowEarly;
			CloseNextShowEarly = false;

			if (!early && OnAdRewarded != null)
			{
				OnAdRewarded(this, new Reward());
			}
			if (OnAdClosed != null)
			{
				OnAdClosed(this, EventArgs.Empty);
			}
		}
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
		}

		public void LoadAd(AdRequest request)
		{
			if (OnAdLoaded != null)
			{
				OnAdLoaded(this, EventArgs.Empty);
			}
		}

		public void Show()
		{
		}

		public void Hide()
		{
		}

		public void Destroy()
		{
		}
	}
}
