/*
 * Extends the tech tree with game-wide modifiers: after the base fold, ApplyUpgrades scales
 * standard income by the banner factor while a banner is shown, then applies the rank's upgrades
 * and the active roulette item's upgrade. SimUpdate watches banner visibility and counts the
 * roulette duration down, clearing it at zero; both paths mark upgrades dirty so State is
 * recomputed. It also keeps a bitmask of redeemed codes, derives a time-based pick from
 * RandomCodes, and serializes roulette, tree and mask in a fixed order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TechnologyGame : TechGLab
{
	public RouletteItem[] RouletteItems;
	public uint CheatCodeMask;
	/// <summary>
	/// ItemId -1 means no roulette item is active.
	/// </summary>
	public RouletteActivation Roulette = new RouletteActivation() { ItemId = -1 };

	public struct RouletteActivation
	{
		public int ItemId;
		public float Duration;
	}

	public bool HasRouletteBonus { get { return this.Roulette.ItemId >= 0; } }

	public bool HasAdvertBonus { get; private set; }

	protected override Upgrade.StateData ApplyUpgrades(List<Upgrade> upgrades, Upgrade.StateData state)
	{
		state = base.ApplyUpgrades(upgrades, state);

		if (HasAdvertBonus)
			state.StandardIncomeFactor *= state.BannerAdvertFactor;

		state = Game.Rank.ApplyUpgrades(state);
		if (Roulette.ItemId >= 0)
		{
			RouletteItem ri = RouletteItems[Roulette.ItemId];
			state = ri.Upgrade.Apply(state);
		}

		return state;
	}

	public void SimUpdate(SimTime dt)
	{
		bool hasAdvertBonus = Singleton<Scene>.Instance.AdvertManager.BannerVisible;
		
		if(hasAdvertBonus != HasAdvertBonus)
		{
			HasAdvertBonus = hasAdvertBonus;
			MarkUpgradesDirty();
		}

		if (Roulette.ItemId >= 0) 
		{
			Roulette.Duration -= (float)dt.DT;
			if (Roulette.Duration <= 0)
				RouletteSelect(-1);
		}
	}

	public RouletteActivation GetRouletteActivation(int item)
	{
		if (item == -1)
			return new RouletteActivation() { ItemId = -1 };

		var ri = RouletteItems[item];
		return new RouletteActivation()
		{
			ItemId = item,
			Duration = (ri.BaseDuration >= 0) ? ri.BaseDuration + State.WheelDurationModifier : -1
		};
	}

	public RouletteItem GetRouletteItem(int item)
	{
		return RouletteItems[item];
	}

	/// <summary>
	/// The chosen item's upgrade is activated once immediately; its ongoing effect lasts only while
	/// the stored duration is non-negative. Passing -1 clears the active item.
	/// </summary>
	public void RouletteSelect(int itemId, IUpgradeIntercept intercept = null)
	{
		if (itemId >= 0)
		{
			Upgrade upgrade = GetRouletteItem(itemId).Upgrade;
			upgrade.Activate(Game, this, 1, intercept);
		}

		Roulette = GetRouletteActivation(itemId);
		if (Roulette.Duration < 0)
			Roulette = GetRouletteActivation(-1);
		MarkUpgradesDirty();
		Singleton<Scene>.Instance.NotifySaveAction();
	}

	public bool UseCheatCode(int id)
	{
		// Each id owns one bit; a code already recorded returns false. The shift count for an int
		// uses its low 5 bits, so id 32 shares a bit with id 0.
		var mask = (uint)(1 << id);
		if ((this.CheatCodeMask & mask) != 0)
			return false;

		this.CheatCodeMask |= mask;
		return true;
	}

	public static CheatItem[] Cheats = new CheatItem[] 
	{
		new CheatItem("FREESODA", new ResourceSet(Currency.Premium, 10)),    
		new CheatItem("HOWORCWARD", new ResourceSet(Currency.Premium, 50)),
		new CheatItem("ISAIDBOOURNS", new ResourceSet(Currency.Premium, 10)),
		new CheatItem("2SPOOKY4ME", new ResourceSet(Currency.Prestige, 1000)),  
		new CheatItem("XMASSPIRIT", new ResourceSet(Currency.Prestige, 3000)),
		new CheatItem("BIGDADDY", new ResourceSet(Currency.Premium, 10)),
		new CheatItem("PEPPERONI PIZZA", new ResourceSet(Currency.Premium, 10)),
		new CheatItem("COINAGE", new ResourceSet(Currency.Premium, 40)),
		new CheatItem("WOODSTOCK", new ResourceSet(Currency.Premium, 10)),
		new CheatItem("NO FOG", new ResourceSet(Currency.Premium, 15)),
		new CheatItem("E=MC2 TROOPER", new ResourceSet(Currency.Premium, 10)),
		new CheatItem("UUDDLRLRBASTART", new ResourceSet(Currency.Premium, 30)),
		new CheatItem("GOBLIN", new ResourceSet(Currency.Premium, 20))
	};

	public struct CheatItem {
		public string Code;
		public ResourceSet Income;
		public CheatItem(string code, ResourceSet income) { Code = code; Income = income; }
	};

	public static string[] RandomCodes = new string[] { "BIGDADDY", "2SPOOKY4ME", "COINAGE", "NO FOG", "GOBLIN" };


	public int GetRandomCode(int codeId) 	{
		// Seconds since the game epoch, reduced mod 256, give a multiplier from 1 to 3 and an
		// offset from 0 to 85. Example: 100 gives multiplier 2 and offset 33, so codeId 2 picks
		// (4+33) mod 5 = 2.
		var time = (uint)(Singleton<Game>.Instance.Stats.GameEpoch.Ticks / TimeSpan.TicksPerSecond) % 256;
		uint days = 1 + (time % 3), hours = time / 3;
		return (int)((codeId * days + hours) % RandomCodes.Length);
	}

	public string GetCodeName(int index) {
		return RandomCodes[index];
	}

	/// <summary>
	/// Case-sensitive exact match searched from the end; returns -1 when nothing matches.
	/// </summary>
	public static int GetCheatIndex(string code) {
		var i = Cheats.Length - 1;
		for (; i >= 0; i--)
			if (Cheats[i].Code == code)
				break;
		return i;
	}

	public static void Serialize(Serializer serializer, TechnologyGame tree)
	{
		// The forced hold makes sure State is recomputed once after everything is loaded. The
		// stored order is roulette id as an sbyte, its duration, the base tree, the TechGLab data,
		// then the code mask from version 4 onward.
		using (new Technology.HoldChanges(tree, true))
		using (new SerializerDebug(serializer, "TechGame" + tree))
		{
			if (tree != null) tree.Require ();

			// Roulette
			var rl = (tree != null) ? tree.Roulette : new RouletteActivation() { ItemId = -1, Duration = -1 };
			rl.ItemId = serializer.SerializeInline((sbyte)rl.ItemId);
			serializer.Serialize(ref rl.Duration);
			if (tree != null) tree.Roulette = rl;
			
			Technology.Serialize(serializer, tree);
			TechGLab.Serialize (serializer, tree);
			if (serializer.Version >= 4)
			{
				uint v = serializer.SerializeInline((tree != null) ? tree.CheatCodeMask : 0);
				if (tree != null) tree.CheatCodeMask = v;
			}
		}
	}

	/// <summary>
	/// Checks each item's current level bonus at the given time and returns true at the first
	/// active one.
	/// </summary>
	public bool GetIsBonusAvailable(DateTime time) {
    	for (int i = 0; i < Items.Length; i++) {
       			TechItem ti = Items[i];
				var ld = ti.GetLevelData();
    			var bonusState = ld.Bonus.GetBonusData(time);
       			if (bonusState.IsActive)
					return true;
       		}
		return false;
	}
}
