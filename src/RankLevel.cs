/*
 * Tracks a fractional rank level and the bonus character chosen at each whole level, and turns
 * those choices into upgrade state. LevelF is raised elsewhere. CommitLevel moves its floor into
 * LevelI and stamps the time, and LevelI bounds how many choices GetUnspentBonusCount and
 * ComputeBonusC examine. SelectBonusId grows LevelChoices on demand, reports an analytic event
 * unless the game is loading, and marks upgrades dirty. ApplyUpgrades then applies each
 * character's bonus with the number of levels that picked it. Serialize reads or writes LevelF and
 * the choice list, replaying read choices through SelectBonusId.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankLevel : MonoBehaviour
{
	[System.NonSerialized]
	public float LevelF;
	public string[] RankNames;
	public RankCharacter[] Characters;
	[System.NonSerialized]
	public int LevelI;

	/// <summary>
	/// Starting at -100 makes TimeSinceLevelUp and TimeSincePoint large before any level-up or pick
	/// happens.
	/// </summary>
	private float levelUpTime = -100;
	private float pointTime = -100;

	public List<LevelChoiceData> LevelChoices = new List<LevelChoiceData>();

	public int CurrentLevel { get { return LevelI; } }
	public float TimeSinceLevelUp { get { return Time.time - levelUpTime; } }
	public float TimeSincePoint { get { return Time.time - pointTime; } }

	public static bool operator <(RankLevel l, float v) { return l.LevelF < v; }
	public static bool operator >(RankLevel l, float v) { return l.LevelF > v; }

	public string GetRankName()
	{
		// Levels past the end of RankNames reuse the last name: with 5 names, level 7 reads index
		// 4.
		return RankNames[Mathf.Min(CurrentLevel, RankNames.Length - 1)];
	}

	public float TimeSinceLevel(int level)
	{
		// Gives float.MaxValue for a level already passed, -1 for one not yet reached, and seconds
		// since the level-up only for the current level.
		if (CurrentLevel > level)
			return float.MaxValue;
		if (CurrentLevel < level)
			return -1;
		return TimeSinceLevelUp;
	}

	public int SelectBonus(int levelId, int itemId)
	{
		levelId++;
		// Example: levelId 2 becomes 3, so offset = 1 and stride = 1 + 2 = 3; itemId 1 with 4
		// characters gives (1 + 3) % 4 = 0.
		int offset = levelId / 2 % 3;
		int stride = 1 + (levelId + 1) / 2 % 3;
		return (offset + itemId * stride) % Characters.Length;
	}

	public RankCharacter GetCharacter(int bonusId)
	{
		return Characters[bonusId];
	}

	public void SelectBonusId(int level, int bonusId)
	{
		// Pads with -1 (no choice) entries so any level index can be written.
		while (level >= LevelChoices.Count)
			LevelChoices.Add(new LevelChoiceData() { BonusId = -1 });

		// Skipping the event while loading keeps replayed choices from Serialize from being
		// reported again.
		if (!Singleton<Game>.Instance.IsLoading)
		{
			var data = new Dictionary<string, object>();
			data.Add("level", level);
			data.Add("bonus", bonusId);
			Game.AnalyticEvent("rankChoice", data);
		}

		// LevelChoiceData is a struct, so the entry is copied, changed and stored back.
		var choice = LevelChoices[level];
		choice.BonusId = (sbyte)bonusId;
		LevelChoices[level] = choice;
		pointTime = Time.time;
		Singleton<Game>.Instance.Technology.MarkUpgradesDirty();
	}

	public int GetBonusId(int level)
	{
		if (level < LevelChoices.Count)
			return LevelChoices[level].BonusId;
		return -1;
	}

	public int ComputeBonusC(int c, int maxLevel = -1)
	{
		if (maxLevel == -1)
			maxLevel = CurrentLevel;

		int count = 0;
		for (int i = 0; i < maxLevel; i++)
		{
			int bonusId = GetBonusId(i);
			// c of -2 counts every level with any choice; otherwise only levels whose choice
			// equals c. With choices [0, -1, 0] and level 3, both c = 0 and c = -2 give 2.
			if (c != -2 ? bonusId == c : bonusId != -1)
				count++;
		}
		return count;
	}

	public int GetUnspentBonusCount()
	{
		int count = 0;
		for (int i = 0; i < CurrentLevel; i++)
		{
			// Levels beyond the end of LevelChoices also count as unspent, since GetBonusId
			// returns -1 for them.
			if (GetBonusId(i) == -1)
				count++;
		}
		return count;
	}

	public bool CommitLevel()
	{
		// Example: LevelF 4.7 and LevelI 2 give gained 2, so LevelI becomes 4; LevelI never moves
		// down here.
		int gained = Mathf.FloorToInt(LevelF) - LevelI;
		if (gained > 0)
		{
			LevelI += gained;
			levelUpTime = Time.time;
			return true;
		}
		return false;
	}

	public Upgrade.StateData ApplyUpgrades(Upgrade.StateData state)
	{
		for (int i = 0; i < Characters.Length; i++)
		{
			var character = Characters[i];
			// Each character's bonus is applied once, scaled by the number of levels that chose
			// it; unchosen characters are skipped.
			int count = ComputeBonusC(i);
			if (count > 0)
				state = character.Bonus.Apply(state, count);
		}
		return state;
	}

	public void NotifyPrestige()
	{
		CommitLevel();
		// Drops any fractional progress so LevelF restarts from the committed whole level.
		LevelF = LevelI;
	}

	public static void Serialize(Serializer serializer, RankLevel rank)
	{
		// A null rank still lets the stream be read or written, with 0 and an empty list as the
		// values written.
		float level = rank != null ? rank.LevelF : 0;
		level = serializer.SerializeInline(level);
		if (serializer.IsReading && rank != null)
		{
			rank.LevelF = level;
			// LevelI is set straight from the floor, so no levelUpTime stamp happens on load.
			rank.LevelI = Mathf.FloorToInt(level);
		}

		int count = rank != null ? rank.LevelChoices.Count : 0;
		serializer.Serialize(ref count);
		for (int i = 0; i < count; i++)
		{
			int bonusId = rank != null && i < rank.LevelChoices.Count ? rank.LevelChoices[i].BonusId : -1;
			// An unset choice of -1 is written as byte 255; on read, SelectBonusId casts it back
			// to sbyte, which turns 255 into -1 again.
			byte value = (byte)bonusId;
			if (serializer.Serialize(ref value) && rank != null)
				rank.SelectBonusId(i, value);
		}
	}

	[System.Serializable]
	public struct LevelChoiceData
	{
		public sbyte BonusId;
	}
}
