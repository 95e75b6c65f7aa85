/*
 * Runs the laboratory panel: three upgrade buttons whose gem costs grow with the laboratory level,
 * and a benefit level-up that is paid for after a confirmation dialog. Costs come from small
 * per-mode tables; paying goes through Game.CanAfford and Game.Consume, and the time of the last
 * action is stored for use as a timer.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIChance : MonoBehaviour
{
	public UIWorld				GameUI;
	public DynamicTextSet		DynamicText;
	public Button[]				UpgradeButtons;
	public Slider				SLD_Progress;
	private Color				TXT_StatsCol;
	private Color				TXT_OutcomeCol;

	public			Game		Game { get { return GameUI.Game; } }

	private float	levelUpTime = -100;
	private float	benefitUpTime = -100;


	/// <summary>
	/// Indexed by button mode: LevelCosts delays when a mode unlocks, and BaseCosts plus IncCosts
	/// give a linear cost once it has.
	/// </summary>
	static readonly int[] LevelCosts = { 0, 1, 2 };
	static readonly int[] BaseCosts = { -6, 1, 1 };
	static readonly int[] IncCosts = { 8, 1, 0 };
	static readonly float[] Chances = { 1f, 0.8f, 0.6f };

	public float TimeSinceLevelUp { get { return Time.time - levelUpTime; } }
	public float TimeSinceBenefit { get { return Time.time - benefitUpTime; } }


	public void Awake()
	{
		DynamicText.Initialise();
	}

	public void OnEnable()
	{
		levelUpTime = -100f;
		// Resetting to -100 makes both TimeSince values large each time the panel is enabled.
		benefitUpTime = -100f;
	}


	public int GetLevel()
	{
		return Game.Technology.Laboratory.Level;
	}

	public int GetUpgradeItemId()
	{
		return Game.Technology.Laboratory_GetUpgradeId(-1);
	}


	private void UpdateButtons(bool enable)
	{
		for (int i = 0; i < UpgradeButtons.Length; i++)
		{
			var cost = GetUpgradeCost(i);

			var targetGraphic = (Image)UpgradeButtons[i].targetGraphic;

			// A cost of 0 means the mode is still locked, so its button stays non-interactive.
			UpgradeButtons[i].interactable = (cost > 0) && enable;
		}
	}
	
	private int GetUpgradeCost(int mode, int level = -1)
	{
		if (level == -1) {
			level = GetLevel();
		}

		// Mode 0 at level 2 costs -6 + 8 * 2 = 10, and at level 0 it is raised to the floor of 1;
		// mode 1 at level 0 gives level -1 and returns 0.
		level -= LevelCosts[mode];
		if (level < 0) {
			return 0;
		}

		return Mathf.Max(1, BaseCosts[mode] + IncCosts[mode] * level);
	}

	public void Upgrade(int mode)
	{
		var cost = new ResourceSet(Currency.Premium, GetUpgradeCost(mode));
		if (!Game.CanAfford(cost)) {
			Game.ShowMessage_InsufficientCost(cost, "您需要更多宝石才能使用此选项!");
			return;
		}

		// Buttons are disabled before the gems are spent.
		UpdateButtons(false);

		if (!Game.Consume(cost)) {
			return;
		}

		Singleton<Scene>.Instance.AudioManager.BeginSilence(4f, 0.2f, 1f);
		levelUpTime = Time.time;
	}


	private ResourceSet GetBenefitLevelCost()
	{
		var tech = Game.Technology;
		// The cost rises by 10 gems per benefit level: level 2 costs 30.
		return new ResourceSet(Currency.Premium, 10 + 10 * tech.Laboratory.BenefitLevel);
	}

	public void LevelUp()
	{
		var cost = GetBenefitLevelCost();
		if (!Game.CanAfford(cost)) {
			return;
		}

		// Confirm cost & level up
		Game.ShowConfirm("增加奖金", "有备用的 " + cost +
			"?我会用它来升级实验室，未来所有的研究都会提高10%的效率.", (result) => {
				if (result) {
					benefitUpTime = Time.time;
					// The cost is read again when the dialog is confirmed rather than captured, so
					// it matches the benefit level at that moment.
					if (Game.Consume(GetBenefitLevelCost())) {
						Game.Technology.Laboratory_LevelBenefit();
					}
			}
		}, null, null);
	}


	public void ShowLeaderboard()
	{
	}
}
