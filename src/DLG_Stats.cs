/*
 * Shows lifetime statistics and refreshes them every frame: prestige timings go to two Text
 * fields, and totals go to named DynamicText keys that are pushed together at the end of Update.
 * Values come from Game.Stats and are formatted by UIGame.StringifyValue and StringifyTime.
 */
using UnityEngine;
using UnityEngine.UI;


public class DLG_Stats : DialogBox
{
	public DynamicTextSet		DynamicText;
	public Text					TXT_CurrentPrestige;
	public Text					TXT_FastestPrestige;


	public Game Game { get { return Singleton<Game>.Instance; } }


	public void Awake()
	{
		DynamicText.Initialise();
		base.Awake();
	}

	public void Update()
	{
		if (TXT_FastestPrestige != null)
		{
			// Before the first prestige there is no fastest run, so the current run time is shown
			// in its place and drawn at half alpha; after any prestige the real fastest time is
			// shown at full alpha.
			var	time = Game.Stats.PrestigeCount != 0 ? Game.Stats.FastestPrestige : Game.Stats.TimeSincePrestige;
			TXT_FastestPrestige.text = UIGame.StringifyTime(time, UIGame.TimeFormat.SmallSecondsPlus);
			TXT_FastestPrestige.color = ColorExt.SetA(TXT_FastestPrestige.color, Game.Stats.PrestigeCount != 0 ? 1f : 0.5f);
		}

		if (TXT_CurrentPrestige != null)
		{
			TXT_CurrentPrestige.text = UIGame.StringifyTime(Game.Stats.TimeSincePrestige, UIGame.TimeFormat.SmallSecondsPlus);
		}

		// Every key is set first and DynamicText.Push is called once at the end, so each frame
		// shows one consistent set of values.
		DynamicText.SetDynamic("TR0", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Resource1, GameStats.StatScopes.Total), false));
		DynamicText.SetDynamic("TR1", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Resource2, GameStats.StatScopes.Total), false));
		DynamicText.SetDynamic("TMerge", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Merges, GameStats.StatScopes.Total), false));
		DynamicText.SetDynamic("TBuys", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.TotalBuys, GameStats.StatScopes.Total), false));
		DynamicText.SetDynamic("ActiveGameTime", UIGame.StringifyTime(Game.Stats.ActiveGameTime));
		DynamicText.SetDynamic("PrestigeCount", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Prestieges, GameStats.StatScopes.Total), false));
		DynamicText.Push();
	}
}
