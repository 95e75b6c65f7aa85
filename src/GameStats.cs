/*
 * Tracks player statistics for the current round and across prestiges: event counters,
 * per-resource amounts, per-tower buy counts and unlock bits, castle level and timing records.
 * Game systems report events through the Notify methods, which update round and all-time values,
 * and GetStat reads them back by type and scope. Initialise must run before any Notify call,
 * because it sizes the Resources and Towers arrays from the Game. NotifyPrestige clears only
 * per-round values and keeps bests and totals. The static Serialize reads or writes a fixed field
 * order, using static dummy fields when stats is null so the stream layout does not change.
 */
using UnityEngine;
using System;

public class GameStats
{
	/// <summary>
	/// Raised to the power PrestigeCount to give PrestigeFactor; with a base of 1 the factor stays
	/// 1 for any count.
	/// </summary>
	public const float PrestigeFactorC = 1f;
	
	[NonSerialized]
	public Game Game;
	
	public PropertyCount CrateOpenCount;
	public PropertyCount MergeCount;
	public PropertyDouble[] Resources;
	
	public TowerData[] Towers;
	public int MaxTowerLevel;
	public ushort CastleLevel;
	public ushort PrestigeCount;
	
	public DateTime GameEpoch;
	public DateTime PrestigeEpoch;
	public TimeSpan TimeSincePrestige { get { return DateTime.UtcNow - PrestigeEpoch; } }
	public TimeSpan TimeSinceGameStart { get { return DateTime.UtcNow - GameEpoch; } }
	public TimeSpan ActiveGameTime;
	public TimeSpan FastestPrestige;
	public TimeSpan FastestGameComplete;
	public float PrestigeFactor;
	
	/// <summary>
	/// Dummy targets for Serialize when stats is null, so the same number of values is still read
	/// or written.
	/// </summary>
	private static PropertyCount NullCount;
	private static PropertyDouble NullProp;
	private static TimeSpan NullTime;
	private static DateTime NullDate;
	
	/// <summary>
	/// The fastest records start at TimeSpan.MaxValue, so the first completed prestige or game
	/// always counts as a new record.
	/// </summary>
	public GameStats()
	{
		GameEpoch = DateTime.UtcNow;
		PrestigeEpoch = DateTime.UtcNow;
		ActiveGameTime = TimeSpan.Zero;
		FastestPrestige = TimeSpan.MaxValue;
		FastestGameComplete = TimeSpan.MaxValue;
	}
	
	public void Awake()
	{
		// Registers the leaderboard upload to run once the GPGames login happens.
		GPGames.Instance.WhenLogIn(UpdateGPGames);
	}
	
	public void Initialise(Game game)
	{
		Game = game;
		
		Resources = new PropertyDouble[Game.Resources.Length];
		for(int i=0; i<Game.Resources.Length; i++)
		{
			// Resource stats start from each resource's current amount, so Total and BestAllTime
			// already include what the game holds.
			Resources[i].Increase(Game.Resources[i].Amount);
		}
		
		// One entry per tower type, indexed by the id that Game.Earth.GetTowerTypeId returns.
		Towers = new TowerData[Game.GetTowerCount()];
		for(int i=0; i<Towers.Length; i++)
		{
			Towers[i] = new TowerData();
		}
		
		PrestigeFactor = 1f;
	}
	
	/// <summary>
	/// Only some stat types use the scope; income, stage, prestiges, active time and the rank
	/// values ignore it. Resource1 and Resource2 read Resources indices 0 and 1, and unknown types
	/// throw NotImplementedException.
	/// </summary>
	public double GetStat(StatTypes type, StatScopes scope)
	{
		switch(type)
		{
			case StatTypes.CrateOpens:
				return Get(CrateOpenCount, scope);
			case StatTypes.IncomePerSecond:
				return Game.EstimateIncomePerSecond();
			case StatTypes.Stage:
				return Game.GetMaxStage();
			case StatTypes.Prestieges:
				return PrestigeCount;
			case StatTypes.Resource1:
				return Get(Resources[0], scope);
			case StatTypes.Resource2:
				return Get(Resources[1], scope);
			case StatTypes.Merges:
				return Get(MergeCount, scope);
			case StatTypes.TotalBuys:
				int count = 0;
				for(int i=0; i<Towers.Length; i++)
				{
					// The Total scope sums the all-time buy counts; any other scope sums the
					// per-round counts.
					count += scope == StatScopes.Total ? Towers[i].BuyCountTotal : Towers[i].BuyCount;
				}
				return count;
			case StatTypes.ActiveGameTime:
				// Active game time is reported in minutes.
				return ActiveGameTime.TotalMinutes;
			case StatTypes.RankLevel:
				return Game.Rank.LevelF;
			case StatTypes.RankBonuses:
				return Game.Rank.ComputeBonusC(-2, -1);
			default:
				throw new NotImplementedException();
		}
	}
	
	public int Get(PropertyCount prop, StatScopes scope)
	{
		switch(scope)
		{
			case StatScopes.Current:
				return prop.Count;
			case StatScopes.BestAllTime:
				return prop.Best;
			case StatScopes.Total:
				return prop.Total;
			default:
				throw new NotImplementedException();
		}
	}
	
	public double Get(PropertyDouble prop, StatScopes scope)
	{
		switch(scope)
		{
			case StatScopes.Current:
				return prop.Current;
			case StatScopes.BestAllTime:
				return prop.BestAllTime;
			case StatScopes.Total:
				return prop.Total;
			default:
				throw new NotImplementedException();
		}
	}
	
	public void NotifyTimePassed(TimeSpan time, bool idle)
	{
		if(idle == false)
		{
			ActiveGameTime += time;
		}
	}
	
	public void NotifyDeliverResource(ResourceSet set)
	{
		// Resource ids are one-based here: id 1 updates Resources[0].
		Resources[((int)set.ResourceId)-1].Increase(set.Amount);
	}
	
	public void NotifyConsumeResource(ResourceSet set)
	{
	}
	
	public void NotifyTowerMerged(TowerType t1, TowerType t2)
	{
		MergeCount.Increase(1);
	}
	
	public void NotifyCrateOpened(EBox box)
	{
		CrateOpenCount.Increase(1);
	}
	
	/// <summary>
	/// Returns true when the tower's id exceeds MaxTowerLevel; for example, MaxTowerLevel 4 and id
	/// 5 gives true and sets it to 5. Per-round counts are bytes and stop at 255, while the totals
	/// add one without that check. Currencies other than Standard and Premium change only
	/// MaxTowerLevel.
	/// </summary>
	public bool NotifyTowerBuilt(TowerType type, Currency currency)
	{
		int id = Game.Earth.GetTowerTypeId(type);
		
		bool isNewMaxLevel = false;
		if(id > MaxTowerLevel)
		{
			 MaxTowerLevel = id;
			 isNewMaxLevel = true;
		}
		
		switch(currency)
		{
			case Currency.Standard:
				if (Towers[id].BuyCount_Standard < byte.MaxValue)
					Towers[id].BuyCount_Standard += 1;
				Towers[id].BuyCount_StandardTotal += 1;
				break;
			case Currency.Premium:
				if (Towers[id].BuyCount_Premium < byte.MaxValue)
					Towers[id].BuyCount_Premium += 1;
				Towers[id].BuyCount_PremiumTotal += 1;
				break;
		}
		
		return isNewMaxLevel;
	}
	
	public TowerData GetTowerData(TowerType type)
	{
		int id = Game.Earth.GetTowerTypeId(type);
		return Towers[id];
	}
	
	public void NotifyTowerUnlocked(TowerType type)
	{
		int id = Game.Earth.GetTowerTypeId(type);
		// Bit 0 of State is the unlocked flag; the other bits are left as they are.
		Towers[id].State |= 0x1;
	}
	
	public bool GetTowerUnlocked(TowerType type)
	{
		int id = Game.Earth.GetTowerTypeId(type);
		return ((Towers[id].State & 0x1) == 0) == false;
	}
	
	public bool LevelCastle()
	{
		CastleLevel += 1;
		
		// Castle level n maps to tower id 17 + n, so level 1 gives 18; the method returns true
		// only when this raises MaxTowerLevel.
		int id = 17 + CastleLevel;
		if(id > MaxTowerLevel)
		{
			 MaxTowerLevel = id;
			 return true;
		}
		
		return false;
	}

	public void NotifyPrestige()
	{
		// Adding in int and taking the minimum caps the count at 65535 instead of wrapping to 0.
		PrestigeCount = (ushort)Mathf.Min(PrestigeCount+1, ushort.MaxValue);
		// The record must be checked before PrestigeEpoch is reset below, since TimeSincePrestige
		// is measured from it.
		if(TimeSincePrestige < FastestPrestige)
		{
			FastestPrestige = TimeSincePrestige;
		}
		
		// ResetRound clears only current values; bests, totals and tower unlock bits survive the
		// prestige.
		CrateOpenCount.ResetRound();
		MergeCount.ResetRound();
		for(int i=0; i<Resources.Length; i++) Resources[i].ResetRound();
		
		MaxTowerLevel = 0;
		CastleLevel = 0;
		for(int i=0; i<Towers.Length; i++)
		{
			ref TowerData tower = ref Towers[i];
			tower.ResetRound();
		}
		
		PrestigeFactor = 1f;
		PrestigeEpoch = DateTime.UtcNow;

		UpdateGPGames();
	}
	
	public bool NotifyTavernComplete()
	{
		// Only a new fastest time since GameEpoch is stored and uploaded; an equal or slower time
		// returns false and changes nothing.
		if(TimeSinceGameStart >= FastestGameComplete)
		{
			return false;
		}
		
		FastestGameComplete = TimeSinceGameStart;
		UpdateGPGames();
		return true;
	}

	private void UpdateGPGames()
	{
		UpdateGPGames(GPGames._IsLoggedIn);
	}

	private void UpdateGPGames(bool loggedIn)
	{
		// Nothing is sent while logged out; the prestige count is sent on every call that is
		// logged in.
		if(loggedIn)
		{
			GPGames.Instance.SetLeaderboard("LEADERBOARD_ID_PRESTIGES", PrestigeCount);

			if(FastestGameComplete < TimeSpan.FromDays(10000)) // Just a sanity check. GPG will mess up if it's double.maxvalue.
			{
				GPGames.Instance.SetLeaderboard("LEADERBOARD_ID_FASTEST_GAME", (long)FastestGameComplete.TotalMilliseconds);
			}
		}
	}
	
	/// <summary>
	/// The field order here is the save format: crate and merge counts, two resources, the tower
	/// count and towers, prestige count, castle level, active time, fastest prestige, fastest game,
	/// prestige epoch, then the game epoch for version 3 and later. Reordering breaks existing
	/// saves. meta.PlayTime receives the active time whether reading or writing.
	/// </summary>
	public static void Serialize(Serializer serializer, GameStats stats, ref GameMeta meta)
	{
		// Serialize crate opens and merges.
		if(stats != null)
			Serialize(serializer, ref stats.CrateOpenCount);
		else
			Serialize(serializer, ref NullCount);
		
		if(stats != null)
			Serialize(serializer, ref stats.MergeCount);
		else
			Serialize(serializer, ref NullCount);
		
		// Serialize resources.
		for(int i=0; i<2; i++)
		{
			// Only the first two resources are stored, whatever the length of Resources.
			if(stats != null)
				Serialize(serializer, ref stats.Resources[i]);
			else
				Serialize(serializer, ref NullProp);
		}
		
		// Serialize towers.
		byte towerTypeCount = (byte)(stats != null ? stats.Towers.Length : 0);
		// The tower count is stored as a byte. On reading, the stored count drives the loop, and
		// entries past Towers.Length are read and then discarded.
		serializer.Serialize(ref towerTypeCount);
		for(int i=0; i<towerTypeCount; i++)
		{
			// When reading, each tower starts from default, so fields skipped in the stream stay
			// zero.
			TowerData tower = stats != null && serializer.IsWriting == true ? stats.Towers[i] : default;
			
			serializer.Serialize(ref tower.State);
			// Per-round buy counts are stored only for unlocked towers; a locked tower reads back
			// with zero per-round counts.
			if((tower.State & 0x1) != 0)
			{
				serializer.Serialize(ref tower.BuyCount_Standard);
				serializer.Serialize(ref tower.BuyCount_Premium);
			}
			
			serializer.Serialize(ref tower.BuyCount_StandardTotal);
			serializer.Serialize(ref tower.BuyCount_PremiumTotal);

			if(stats != null && i < stats.Towers.Length)
			{
				stats.Towers[i] = tower;
			}
		}
		
		// Serialize prestieges and castles.
		if(stats != null)
			serializer.Serialize(ref stats.PrestigeCount);
		else
			serializer.SerializeInline((ushort)0);
		
		if(stats != null)
			serializer.Serialize(ref stats.CastleLevel);
		else
			serializer.SerializeInline((ushort)0);

		// Serialize activeTime.
		TimeSpan time = stats != null ? stats.ActiveGameTime : TimeSpan.Zero;
		serializer.SerializeLQ(ref time);
		if(stats != null)
			stats.ActiveGameTime = time;
		meta.PlayTime = time;

		// Serialize fastest prestige and fastest win.
		if(stats != null)
			serializer.SerializeLQ(ref stats.FastestPrestige);
		else
			serializer.SerializeLQ(ref NullTime);
		
		if(stats != null)
			serializer.SerializeLQ(ref stats.FastestGameComplete);
		else
			serializer.SerializeLQ(ref NullTime);

		// Serialize prestige epoch and game epoch.
		if(stats != null)
			serializer.SerializeLQ(ref stats.PrestigeEpoch);
		else
			serializer.SerializeLQ(ref NullDate);
		
		// Game epoch needs to be verison 3, but fallback to prestige epoch.
		if(serializer.Version >= 3)
		{
			if(stats != null)
				serializer.SerializeLQ(ref stats.GameEpoch);
			else
				serializer.SerializeLQ(ref NullDate);
		}
		else if(stats != null)
		{
			stats.GameEpoch = stats.PrestigeEpoch;
		}
		
		// Update stats to match serialized values.
		if(stats != null)
		{
			// PrestigeFactor and MaxTowerLevel are not stored, so they are rebuilt from the loaded
			// counts.
			stats.Serializer_PullIndirectStats();
		}
	}
	
	private void Serializer_PullIndirectStats()
	{
		PrestigeFactor = Mathf.Pow(PrestigeFactorC, PrestigeCount);
		
		// Forcefully unlock castleable towers.
		if(CastleLevel > 0)
		{
			// With CastleLevel 0, MaxTowerLevel keeps its current value.
			MaxTowerLevel = 17 + CastleLevel;
		}
	}
	
	private static void SerializeLQ(Serializer serializer, ref PropertyCount count)
	{
		// The compact form clamps Count and Best to 0..255 and narrows Total to ushort, then takes
		// each value back from SerializeInline.
		count.Count = serializer.SerializeInline((byte)Mathf.Clamp(count.Count, 0, 255));
		count.Best = serializer.SerializeInline((byte)Mathf.Clamp(count.Best, 0, 255));
		count.Total = serializer.SerializeInline((ushort)count.Total);
	}
	
	private static void Serialize(Serializer serializer, ref PropertyCount count)
	{
		// The three fields go in declaration order, and this order is part of the save format.
		serializer.Serialize(ref count.Count);
		serializer.Serialize(ref count.Best);
		serializer.Serialize(ref count.Total);
	}
	
	private static void Serialize(Serializer serializer, ref PropertyDouble prop)
	{
		serializer.Serialize(ref prop.Current);
		serializer.Serialize(ref prop.BestAllTime);
		serializer.Serialize(ref prop.Total);
	}
	
	/// <summary>
	/// Count is the current-round value, Best the highest Count reached, and Total the sum of all
	/// increases across rounds.
	/// </summary>
	[Serializable]
	public struct PropertyCount
	{
		public int Count;
		public int Best;
		public int Total;
		
		public void Increase(int amount)
		{
			Count += amount;
			Best = Mathf.Max(Best, Count);
			Total += amount;
		}

		/// <summary>
		/// Sets Count to a target and adds only the difference to Total: Count 3 and a target of 5
		/// adds 2, while a lower target subtracts from Total.
		/// </summary>
		public void RequireCurrent(int amount)
		{
			Total += amount - Count;
			Count = amount;
			Best = Mathf.Max(Best, Count);
		}
		
		public void ResetRound()
		{
			Count = 0;
		}
	}
	
	[Serializable]
	public struct PropertyDouble
	{
		public float Current;
		public float BestAllTime;
		public float Total;
		
		/// <summary>
		/// Negative amounts lower Current but never Total; BestAllTime follows the highest Current
		/// seen.
		/// </summary>
		public void Increase(float amount)
		{
			Current += amount;
			if(amount > 0f)
			{
				Total += amount;
			}
			BestAllTime = Mathf.Max(BestAllTime, Current);
		}
		
		public void ResetRound()
		{
			Current = 0;
		}
	}
	
	public enum StatScopes
	{
		Current, BestAllTime, Total
	}
	
	public enum StatTypes
	{
		CrateOpens,
		IncomePerSecond,
		Stage,
		Prestieges,
		Resource1,
		Resource2,
		Merges,
		TotalBuys,
		ActiveGameTime,
		RankLevel,
		RankBonuses
	}
	
	[Serializable]
	public struct TowerData
	{
		public byte State; // 00000001 - IsUnlocked(all others UNUSED for now).
		
		// Stats.
		public byte BuyCount_Standard;
		public byte BuyCount_Premium;
		public ushort BuyCount_StandardTotal;
		public ushort BuyCount_PremiumTotal;
		/// <summary>
		/// The two bytes are summed as an int, so the result can pass 255, for example 200 + 100 =
		/// 300.
		/// </summary>
		public int BuyCount { get { return BuyCount_Standard + BuyCount_Premium; } }
		public int BuyCountTotal { get { return BuyCount_StandardTotal + BuyCount_PremiumTotal; } }
		
		public void ResetRound()
		{
			BuyCount_Standard = 0;
			BuyCount_Premium = 0;
		}
	}
}
