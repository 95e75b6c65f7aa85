/*
 * Runs the tavern world: it prices and sells bar upgrades, stools, tables and bribes, and turns
 * seated stools into Prestige over simulated time. Initialise must run before Camera is read,
 * since it creates the override list and the base costs. Update finds the STavern scene object on
 * a later frame, and SimUpdate then forwards each time step to it. Each stool pays once every 60
 * seconds, at its own offset within the minute, and that payout grows with the bar level.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class WTavern : World
{
	[SerializeField]
	protected Camera[] cameras;

	public override Camera Camera
	{
		get
		{
			// The most recently added override wins; otherwise the camera is chosen by table
			// count.
			return (CameraOverrides.Count > 0 ? CameraOverrides[CameraOverrides.Count - 1] : cameras[GetCameraId()]);
		}
	}

	[NonSerialized]
	public List<Camera> CameraOverrides;

	public STavern Tavern;
	public TechnologyTavern Technology;

	#region Cost variables
	[NonSerialized]
	public float BarCostUp;
	[NonSerialized]
	public float StoolCostUp;
	[NonSerialized]
	public float TableCostUp;
	[NonSerialized]
	public ResourceSet BarCostBase;
	[NonSerialized]
	public ResourceSet StoolCostBase;
	[NonSerialized]
	public ResourceSet TableCostBase;
	#endregion

	#region Bribe
	public int BribeCount; // Starts at 0;
	public float BribeCostPower;
	public float BribeIncomePower;
	public ResourceSet BribeCostBase;
	public ResourceSet BribeIncomeBase;
	public ResourceSet[] BribeCostOverrides;
	public AudioSourceRandomizer Sound_Bribe;
	#endregion
	[NonSerialized]
	public string[] Reviews;

	public override Stage Stage
	{
		get { return Tavern; }
	}
	public float TimeSinceActiveCameraChange
	{
		get { return Time.time-activeCamChangeTime; }
	}
	/// <summary>
	/// Set by BuyTable only when a table purchase moves the camera to another tier.
	/// </summary>
	private float activeCamChangeTime;

	public void Initialise()
	{
		CameraOverrides = new List<Camera>();
		Reviews = new string[]
		{
			"“酒很好喝!” ★★★★★",
			"“座位不够。” ★★★",
			"“我会再来的!” ★★★★",
		};

		// Costs are in gems; the Get*Cost methods scale them with PremiumCostFactor.
		BarCostBase = new ResourceSet(Currency.Premium, 10f);
		BarCostUp = 5f;
		StoolCostBase = new ResourceSet(Currency.Premium, 2f);
		StoolCostUp = 1f;
		TableCostBase = new ResourceSet(Currency.Premium, 5f);
		TableCostUp = 5f;
	}

	public void Require()
	{
		if (Tavern == null)
		{
			SR_Tavern.Require();
		}
	}

    private int GetCameraId() {
        // Tables 1 gives camera 0, Tables 2 to 4 give camera 1, and 5 or more give camera 2.
        return Technology.Tables <= 1 ? 0 : (Technology.Tables <= 4 ? 1 : 2);
    }

	public void OnEnable()
	{
		if (Tavern != null)
		{
			Tavern.gameObject.SetActive(true);
		}
	}

	public void OnDisable()
	{
		if (Tavern != null)
		{
			Tavern.gameObject.SetActive(false);
		}
	}

	public void Update()
	{
		if (Tavern == null)
		{
			var stavern = SR_Tavern.GetInstance();
			if (stavern != null)
			{
				Tavern = stavern.GetComponent<STavern>();
			}
			if (Tavern != null)
			{
				// Initialise runs while the object is inactive, so its enable callbacks run only
				// after initialisation.
				Tavern.gameObject.SetActive(false);
				Tavern.Initialise(this);
				Tavern.gameObject.SetActive(true);
			}
		}
	}

	public override void SimUpdate(ref SimTime dt)
	{
		double lastTime = dt.OldTime;
		double newTime = dt.NewTime;

		for (int stoolId = 0; stoolId < Technology.Stools; stoolId++)
		{
			int prevIID = Stool_GetIncomeId(stoolId, lastTime);
			int currIID = Stool_GetIncomeId(stoolId, newTime);
			// The number of payout ticks this stool crossed between the old and new times; with
			// Bar 3 each tick pays 1.3.
			int iidDiff = currIID - prevIID;

			if (iidDiff > 0)
			{
				float amount = (GetSoulWorthFactor() * iidDiff);
				ResourceSet delivered = new ResourceSet(Currency.Prestige, amount);
				dt.Deliver(delivered, Singleton<Game>.Instance);
			}
		}

		if (Tavern != null)
		{
			Tavern.SimUpdate(ref dt);
		}
		base.SimUpdate(ref dt);
	}

	public int GetStoolCapacity()
	{
		// Each table beyond the first adds two seats to a base of four; Tables 3 gives 8.
		return (Technology.Tables-1) * 2 + 4;
	}

	public int GetTableCapacity()
	{
		return 7;
	}

	public bool StoolAvailable()
	{
		return Technology.Stools < GetStoolCapacity();
	}

	public bool TableAvailable()
	{
		return Technology.Tables < GetTableCapacity();
	}

	public int GetTotalBarPurchases()
	{
		// Counts stools beyond two and tables beyond one, plus bar levels.
		return (Technology.Stools - 2) + (Technology.Tables - 1) + Technology.Bar;
	}

	internal int GetTotalUpgradePurchases()
	{
		int sum = 0;
		foreach (var tt in Technology.Items)
			sum += tt.PurchaseCount;
		return sum;
	}

	public ResourceSet GetBarUpCost()
	{
		return (BarCostBase + BarCostUp * Technology.Bar) * Game.Technology.State.PremiumCostFactor;
	}

	public ResourceSet GetStoolCost()
	{
		if (Technology.Stools < 3)
		{
			// While there are fewer than three stools, each costs a flat 1 of the stool currency.
			return new ResourceSet(StoolCostBase.ResourceId, 1f);
		}
		return StoolCostBase + StoolCostUp * Technology.Stools * Game.Technology.State.PremiumCostFactor;
	}

	public ResourceSet GetTableCost()
	{
		return TableCostBase + TableCostUp * Technology.Tables * Game.Technology.State.PremiumCostFactor;
	}
	#region Interactions

	public ResourceSet GetBribeCost()
	{
		// Scripted prices cover the first bribes by index. After that the price grows
		// geometrically and is floored; for example, base 10, power 2, count 3 and factor 1 give
		// 80.
		if (BribeCount < BribeCostOverrides.Length)
		{
			return BribeCostOverrides[BribeCount];
		}
		else
		{
			ResourceSet result = BribeCostBase * Mathf.Pow(BribeCostPower, BribeCount) * Game.Technology.State.PremiumCostFactor;
			result.Amount = Mathf.Floor(result.Amount);
			return result;
		}
	}

	public ResourceSet GetBribeIncome()
	{
		ResourceSet result = BribeIncomeBase * Mathf.Pow(BribeIncomePower, BribeCount);
		result.Amount = Mathf.Floor(result.Amount);
		return result;
	}

	public float GetSoulWorthFactor()
	{
		return 1f + 0.1f*Technology.Bar;
	}
	#endregion

	#region Purchases/Upgrades

	public void UpgradeBar()
	{
		if (Game.Consume(GetBarUpCost()))
		{
			Technology.Bar++;
			SendTavEvent("tav_bar");
		}
	}

	public void BuyStool()
	{
		if (Technology.Stools >= GetStoolCapacity())
		{
			return;
		}

		if (Game.Consume(this.GetStoolCost()))
		{
			Technology.Stools++;
			SendTavEvent("tav_stool");
		}
	}

	public void BuyTable()
	{
        if (Technology.Tables >= GetTableCapacity()) {
            return;
        }

        // Taken before the purchase so a change of camera tier can be detected afterwards.
        int iPrevCameraId = GetCameraId();
		if (Game.Consume(GetTableCost()))
		{
			Technology.Tables++;
			SendTavEvent("tav_table");
		}

		if (iPrevCameraId != GetCameraId())
		{
			activeCamChangeTime = Time.time;
		}
	}

	public void PerformBribe(RectTransform source)
	{
		ResourceSet cost = GetBribeCost();
		bool consumed = Game.Consume(cost);

		if (consumed)
		{
			Sound_Bribe.PlayOrNull();
			// Paid before the count grows, so the payout is the income the page and the confirm showed.
			Game.Deliver(new Game.ResourceDelivery(this.GetBribeIncome(), 0.5f, 1f).SetSource(source), true);
			BribeCount++;
			SendTavEvent("tav_bribe");
		}
	}
	#endregion

	private void SendTavEvent(string name)
	{
		// Sends the current counts and the Prestige amount, after the change the event names.
		var data = new Dictionary<string, object> { { "bar", Technology.Bar }, { "table", Technology.Tables }, { "stool", Technology.Stools } };
		data.Add("r2", Singleton<Game>.Instance.GetResource(Currency.Prestige).Amount);
		Game.AnalyticEvent(name, data);
	}

	public float EstimateIncomePerSecond_Souls()
	{
		// Each stool pays once per 60 seconds, so the rate is stools times worth over 60.
		return Technology.Stools * Singleton<Game>.Instance.Tavern.GetSoulWorthFactor() / 60f;
	}
	protected float Stool_GetTickOffset(int stoolId)
	{
		// Integer division pairs the stools, and the result stays within [0, 60). Stool 1 gives
		// 83.3 × 4 = 333.2, which leaves 33.2.
		return stoolId * 83.3f * ((((stoolId / 2) + 3) % 5) + 1) % 60f;
	}

	public int Stool_GetIncomeId(int stoolId, double time)
	{
		float tickOffset = Stool_GetTickOffset(stoolId);
		double timeMinusOffset = time - tickOffset;
		int currTimeQuantized = Mathf.FloorToInt((float)(timeMinusOffset / 60.0));

		// Starts one tick early and walks forward, so the result is the last tick strictly before
		// time. For stool 0 at time 120 it returns 1; at 120.5 it returns 2.
		currTimeQuantized -= 1;
		while (Stool_GetIncomeTime(stoolId, currTimeQuantized + 1) < time)
			currTimeQuantized++;
		return currTimeQuantized;
	}

	public double Stool_GetIncomeTime(int stoolId, int iid)
	{
		float tickOffset = Stool_GetTickOffset(stoolId);
		return iid * 60f + tickOffset;
	}

	public static void Serialize(Serializer serializer, WTavern tavern)
	{
		// With no tavern, 0 is passed and the value read back is discarded.
		var bribeCount = serializer.SerializeInline(tavern != null ? tavern.BribeCount : 0);
		if (tavern != null)
		{
			tavern.BribeCount = bribeCount;
		}
	}
}
