/*
 * Derives a repeating offer schedule from lastOfferTime. Time splits into 12-hour windows; each
 * offer starts 3 hours into its window and expires at the window's end. A seed built from the
 * start time and the window index picks entries from the cost and reward arrays. Invoke opens a
 * payment URL and reports the reward as purchased.
 */
using System;
using UnityEngine;

public class UIOffer : MonoBehaviour {

	private DateTime lastOfferTime;

	public TechItem[] Rewards;
	public ResourceSet[] Costs;

	public TimeSpan TimeSinceOffer {
		get { return DateTime.UtcNow - lastOfferTime; }
	}

	public OfferData GetNextOffer() {
		TimeSpan pause = TimeSpan.FromHours(3);
		TimeSpan duration = TimeSpan.FromHours(12);

		TimeSpan ts = this.TimeSinceOffer;
		// Window index. For example, 27 hours after lastOfferTime gives si = 2, so Begin is at 27
		// h and Expire at 36 h.
		int si = (int)(ts.Ticks / duration.Ticks);

		DateTime nextOffer = lastOfferTime + new TimeSpan(duration.Ticks * si) + pause;
		DateTime expiry = lastOfferTime + new TimeSpan(duration.Ticks * (si + 1));

		int seed = (int)(lastOfferTime.Ticks / 10000 * (si + 1) * (si + 2));
		int costId = Select(this.Costs.Length, seed, 1);
		int rewardId = Select(this.Rewards.Length, seed, 1);

		return new OfferData() {
			Reward = this.Rewards[rewardId],
			Begin = nextOffer,
			Expire = expiry,
		};
	}

	public void Invoke(OfferData offer) {
		string url = Game.GetPaymentURL(offer.Cost.ResourceId);
		Game.InvokeURL(url);
		Singleton<Game>.Instance.Technology.NotifyPurchased(offer.Reward, null);
	}

	private int Select(int len, int seed, int mod) {
		return seed / mod % len;
	}

	public struct OfferData {

		public ResourceSet Cost;
		public DateTime Begin;
		public DateTime Expire;
		public TechItem Reward;
	}

}
