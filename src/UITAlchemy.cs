/*
 * The alchemy tab. The player picks a mode button whose premium cost grows with laboratory level.
 * BeginLevel spends that cost, rolls a random value, maps it to one of three outcomes through the
 * mode's chance bands, and upgrades the laboratory. For ProgressComplete seconds after a roll,
 * Update animates the progress slider to the rolled value and drives reward states and sounds.
 * Otherwise it lays out chance markers, reward labels, button costs, stat colours and dynamic
 * text, easing from the previous to the current ModeData. NotifyModeChanged takes that ModeData
 * snapshot after every mode change or roll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITAlchemy : UITab
{
    /// <summary>
    /// After a roll, the slider starts moving at 0.2 s and reaches the rolled value at 2.2 s. The
    /// idle layout returns after 4.2 s.
    /// </summary>
    const float ProgressBegin = 0.2f;
    const float ProgressEnd = 2.2f;
    const float ProgressComplete = 4.2f;
    /// <summary>
    /// Indexed by mode. Chance1 is the low band [0, Chance1) for reward 0, Chance2 is the top band
    /// [1 - Chance2, 1] for reward 2, and the rest goes to reward 1. Mode 0 gives 30/70/0 percent,
    /// and mode 2 gives 0/60/40.
    /// </summary>
    public static readonly float[] Chances_1 = new[] { 0.3f, 0.15f, 0f };
    public static readonly float[] Chances_2 = new[] { 0.1f, 0.15f, 0.4f };

    public UIWorld GameUI;
    public Game Game { get { return GameUI.Game; } }
    public DynamicTextSet DynamicText;

    public MaskableGraphic TXT_Costs;
    public UICModeBtn[] ModeButtons;
    public UICReward[] Rewards;
    public UICStat[] Stats;
    public Slider SLD_Progress;

    public Text[] TXT_Chances;
    public Image[] IMG_Chances;

    public AudioSourceRandomizer[] TickSounds;
    public AudioSourceRandomizer[] ResultSounds;
    public AudioSourceRandomizer Sound_ModeSelect;
    public AudioSourceRandomizer Sound_ModeSelectInvalid;

    public AnimationCurve[] FillCurves;

    [Serializable]
    public struct MatColor
    {
        public Material Material;
        public Color Color;

        /// <summary>
        /// The material is switched only past the halfway blend, while the colour blends smoothly
        /// by amnt.
        /// </summary>
        public void Apply(TMP_Text text, float amnt = 1f)
        {
            if (amnt > 0.5f) text.fontSharedMaterial = Material;
            text.color = Color.Lerp(text.color, this.Color, amnt);
        }

        public static readonly MatColor Default = new MatColor() { Color = Color.white };
    }
    public MatColor ModeMaterial_Selected = MatColor.Default;
    public MatColor ModeMaterial_UnSelected = MatColor.Default;
    public MatColor StatMaterial_Selected = MatColor.Default;
    public MatColor StatMaterial_Positive = MatColor.Default;
    public MatColor StatMaterial_Neutral = MatColor.Default;
    public MatColor StatMaterial_Negative = MatColor.Default;

    ModeData previous;
    ModeData current;
    float modeChangeTime;

    [System.NonSerialized]
    public int ModeId = -1;

    /// <summary>
    /// A levelTime far in the past makes TimeSinceLevel exceed ProgressComplete, so the idle branch
    /// runs before any roll.
    /// </summary>
    float levelValue = -10;
    int levelIndex = -1;
    float levelTime = -10;
    public float TimeSinceLevel => Time.time - levelTime;
    public float TimeSinceModeChange => Time.time - modeChangeTime;

    public void Awake()
    {
        DynamicText.Initialise();

        base.Awake();

        for (int i = 0; i < ModeButtons.Length; ++i)
            ModeButtons[i].Initialise(this, i);

        for (int i = 0; i < Stats.Length; ++i)
            Stats[i].Initialise(this);

        // Walks down from the last button to the first mode with a positive cost. GetUpgradeCost
        // never returns less than 1, so the walk stops at the last button.
        var maxMode = ModeButtons.Length - 1;
        for (; maxMode > 0; maxMode--)
            if (GetUpgradeCost(maxMode) > 0)
                break;
        SetMode(maxMode);
        // Pushing the change time back skips the 0.3 s blend from the empty previous snapshot.
        modeChangeTime = -100;
    }

    /// <summary>
    /// ModeId indexes the three-entry chance arrays, so it must be 0 to 2 here.
    /// </summary>
    public ModeData GetModeData()
    {
        var lab = Singleton<Game>.Instance.Technology.Laboratory;
        return new ModeData()
        {
            ModeId = this.ModeId,
            Level = lab.Level,
            TotalBuffs = lab.Total,
            Chance1 = UITAlchemy.Chances_1[this.ModeId],
            Chance2 = UITAlchemy.Chances_2[this.ModeId],
        };
    }

    public void Update()
    {
        base.Update();

        var tech = Singleton<Game>.Instance.Technology;
        var modeNew = current;
        if (TimeSinceLevel > ProgressComplete)
        {
            // tMode rises from 0 to 1 over 0.3 s after a mode change. It blends chances and band
            // visibility from the previous snapshot to the new one.
            var tMode = Easing.PowerInOut(0, 1, 3, Mathf.InverseLerp(0, 0.3f, TimeSinceModeChange));
            var chance1 = Mathf.Lerp(previous.Chance1, modeNew.Chance1, tMode);
            var chance2 = Mathf.Lerp(previous.Chance2, modeNew.Chance2, tMode);
            // A band with zero chance fades its marker and reward label out. Mode 2 has no reward
            // 0 band, for example.
            var vis0 = Mathf.Lerp((previous.Chance1 <= 0f) ? 0 : 1, (modeNew.Chance1 <= 0f) ? 0 : 1, tMode);
            var vis2 = Mathf.Lerp((previous.Chance2 <= 0f) ? 0 : 1, (modeNew.Chance2 <= 0f) ? 0 : 1, tMode);
            // The markers sit at the two band edges along the bar, at Chance1 and at 1 - Chance2.
            SetAnchorChance(IMG_Chances[0].rectTransform, chance1, vis0);
            SetAnchorChance(IMG_Chances[1].rectTransform, 1 - chance2, vis2);
            SetChanceText(TXT_Chances[0], chance1);
            SetChanceText(TXT_Chances[1], 1 - chance1 - chance2);
            SetChanceText(TXT_Chances[2], chance2);
            SetAnchorMin(TXT_Chances[0].rectTransform, Mathf.Min(0, chance1 - 0.07f));
            SetAnchorMax(TXT_Chances[0].rectTransform, chance1);
            SetAnchorMin(TXT_Chances[1].rectTransform, chance1);
            SetAnchorMax(TXT_Chances[1].rectTransform, 1 - chance2);
            SetAnchorMin(TXT_Chances[2].rectTransform, 1 - chance2);
            SetAnchorMax(TXT_Chances[2].rectTransform, Mathf.Max(1f, 1 - chance2 + 0.07f));
            Rewards[0].SetVisible(vis0);
            Rewards[2].SetVisible(vis2);

            // visTotal is the fractional count of visible reward labels, and it drives label width
            // and spacing.
            float visTotal = 0f;
            for (int i = 0; i < Rewards.Length; i++)
            {
                var vis = Rewards[i].Visibility;
                visTotal += vis;
            }
            float xt = 0f;
            // Label width shrinks from 400 to 320 as visTotal goes from 2 to 3.
            float Width = Mathf.Lerp(400f, 320f, Mathf.InverseLerp(2, 3, visTotal));
            for (int i = 0; i < Rewards.Length; i++)
            {
                var rt = (RectTransform)Rewards[i].transform;
                var vis = Rewards[i].Visibility;
                var xm = visTotal / 2f - xt;
                // This centres the visible labels in a row. With all three visible, the labels sit
                // at -1.5W..-0.5W, -0.5W..0.5W and 0.5W..1.5W. With reward 0 hidden (visTotal 2, W
                // 400), the other two sit at -450..-50 and 50..450.
                xm = (xm - 0.5f) * 5 / (visTotal + 2) + 0.5f;
                rt.offsetMin = rt.offsetMin.OX(Width * (-0.5f - (xm - 0.5f)));
                rt.offsetMax = rt.offsetMax.OX(Width * (0.5f - (xm - 0.5f)));
                xt += vis;

                // Labels that are partly faded also scale down toward half size.
                rt.localScale = Vector3.one * (vis < 1 ? Easing.PowerOut(0.5f, 1f, 2, vis) : 1);
            }

            // Set button states {
            for (int i = 0; i < ModeButtons.Length; i++)
            {
                var btn = ModeButtons[i];
                var cost = GetUpgradeCost(i);
                // A mode that costs the same as the next one shows zero cost, which disables its
                // button. At level 0 with a cost factor of 1, all three modes cost 1, so only the
                // last button stays clickable.
                if (i + 1 < ModeButtons.Length && GetUpgradeCost(i + 1) == cost)
                    cost = 0;
                btn.SetCost(cost <= 0 ? ResourceSet.Zero : new ResourceSet(Currency.Premium, cost));
            }
            for (int i = 0; i < Rewards.Length; i++)
                Rewards[i].SetState(UICReward.States.Normal);

            for (int i = 0; i < Stats.Length; i++)
            {
                var stat = Stats[i];
                var item = tech.Laboratory.Items[i];

                // The highlighted stat is the item at Level % 3, the same item whose name fills
                // "Rwd".
                var selected = i == (modeNew.Level % 3);
                stat.SetSelected(selected);
                (selected ? StatMaterial_Selected :
                    (item.Factor >= 1 ? (item.Factor <= 1 ? StatMaterial_Neutral : StatMaterial_Positive) :
                        StatMaterial_Negative)).Apply(stat.Text);

                // makeMod subtracts 1, so a factor of 1.25 reads "+25%".
                stat.Text.text = StringifyPercentage(item.Factor, true) + "%";
            }
            // } Set button states

            var modeCost = GetUpgradeCost(ModeId);
            var costResourceSet = new ResourceSet(Currency.Premium, modeCost);

            var labData = tech.Laboratory.Items[modeNew.Level % 3];

            // These tags are gathered here and sent out by DynamicText.Push at the end of Update.
            DynamicText.SetDynamic("Bon0", StringifyPercentage(tech.Laboratory_GetUpgradePercentage(0), false));
            DynamicText.SetDynamic("Bon1", StringifyPercentage(tech.Laboratory_GetUpgradePercentage(1), false));
            DynamicText.SetDynamic("Bon2", StringifyPercentage(tech.Laboratory_GetUpgradePercentage(2), false));
            DynamicText.SetDynamic("Rwd", labData.Name);
            DynamicText.SetDynamic("MeltCue", (!Game.CanAfford(costResourceSet))
                ? ("需要 " + UIGame.StringifyValue(modeCost) + ((modeCost > 1) ? " 宝石" : " 宝石"))
                : ("熔化宝石"));

            // Between rolls the slider eases back toward 0.
            SLD_Progress.value = Easing.PowerEase(SLD_Progress.value, 0, 2, Time.deltaTime * 5f);
        }
        else
        {
            // t runs from 0 to 1 between 0.2 s and 2.2 s after the roll.
            var t = Mathf.InverseLerp(ProgressBegin, ProgressEnd, TimeSinceLevel);
            // Gives a value from 0 to 3 based on the roll, which sets the easing power between 1.3
            // and 2.5 so the fill feels different from roll to roll.
            var rndOff = Mathf.RoundToInt(levelValue * (levelValue + 1) * 1000) % 4;
            var valBefore = SLD_Progress.value;
            SLD_Progress.value = Easing.PowerOut(0, levelValue, 1.3f + 0.4f * rndOff, t);
            var valAfter = SLD_Progress.value;
            var chance1 = current.Chance1;
            // This holds the top band's lower edge, 1 - Chance2, not the chance itself.
            var chance2 = 1 - current.Chance2;
            for (int i = 0; i < Rewards.Length; i++)
            {
                var reward = Rewards[i];
                // The bands are [0, c1), (c1, 1 - c2) and (1 - c2, 1] for rewards 0, 1 and 2.
                var rMin = (i == 0) ? 0 : ((i == 1) ? chance1 : chance2);
                var rMax = (i == 0) ? chance1 : ((i == 1) ? chance2 : 1);
                // While filling, and afterwards for the rewards that lost, a band the slider has
                // passed is Disabled, the band holding it is Hovering, and a band not yet reached
                // is Normal. After 2.2 s the winning reward becomes Settled.
                reward.SetState(TimeSinceLevel <= ProgressEnd || levelIndex != i ?
                    (valAfter > rMax ? UICReward.States.Disabled :
                        (valAfter > rMin && valAfter < rMax) ? UICReward.States.Hovering : UICReward.States.Normal)
                    : UICReward.States.Settled);
            }

            // A tick plays on the frame the slider crosses a band edge. Bands with zero width are
            // skipped.
            if (current.Chance1 > 0 && valBefore <= chance1 && valAfter > chance1)
                TickSounds[0].PlayOrNull();
            if (current.Chance2 > 0 && valBefore <= (chance2) && valAfter > (chance2))
                TickSounds[1].PlayOrNull();
            // The result sound for the outcome plays on the frame the slider reaches the rolled
            // value.
            if (valBefore < levelValue && valAfter >= levelValue)
                ResultSounds[levelIndex].PlayOrNull();
        }

        DynamicText.Push();
    }

    /// <summary>
    /// Produces one optional decimal and a "+" for values of zero or more. For example, 0.153 gives
    /// "+15.3", and negatives keep the minus sign from ToString.
    /// </summary>
    string StringifyPercentage(float perc, bool makeMod = false)
    {
        if (makeMod) --perc;
        return ((perc < 0) ? string.Empty : "+") + (perc * 100).ToString("0.#");
    }

    void SetAnchorMin(RectTransform rt, float anchor)
    {
        rt.anchorMin = rt.anchorMin.OX(anchor);
    }
    void SetAnchorMax(RectTransform rt, float anchor)
    {
        rt.anchorMax = rt.anchorMax.OX(anchor);
    }
    /// <summary>
    /// A marker at 0 or 1 marks an empty band, so it is hidden.
    /// </summary>
    public void SetAnchorChance(RectTransform rt, float anchorX, float vis)
    {
        rt.anchorMin = rt.anchorMin.OX(anchorX);
        rt.anchorMax = rt.anchorMax.OX(anchorX);
        rt.localScale = Vector3.one * vis;
        rt.gameObject.SetActive(anchorX > 0 && anchorX < 1);
    }

    public void SetChanceText(Text text, float chance)
    {
        text.text = (chance * 100).ToString("0") + "%";
        // Shares below 1% hide their text.
        text.gameObject.SetActive(chance >= 0.01f);
    }

    /// <summary>
    /// The mode changes even when it cannot be afforded. The two sounds only tell the player which
    /// case applies.
    /// </summary>
    public void SelectMode(UICModeBtn btn)
    {
        SetMode(Array.IndexOf(ModeButtons, btn));
        if (Game.CanAfford(new ResourceSet(Currency.Premium, GetUpgradeCost(ModeId))))
            Sound_ModeSelect.PlayOrNull();
        else
            Sound_ModeSelectInvalid.PlayOrNull();
    }

    public void SetMode(int modeId)
    {
        // Reselecting the current mode would otherwise restart the 0.3 s blend.
        if (ModeId == modeId)
            return;
        ModeId = modeId;
        for (int i = 0; i < ModeButtons.Length; ++i)
            (ModeId != i ? ModeMaterial_UnSelected : ModeMaterial_Selected).Apply(ModeButtons[i].Text);
        NotifyModeChanged();
    }

    /// <summary>
    /// Rolls are refused until the last roll's 4.2 s animation has finished, and nothing happens if
    /// the cost cannot be paid.
    /// </summary>
    public void BeginLevel()
    {
        if (TimeSinceLevel < ProgressComplete)
            return;

        var tech = Game.Technology;
        var modeOld = GetModeData();
        var cost = GetUpgradeCost(modeOld.ModeId);
        if (!Game.Consume(new ResourceSet(Currency.Premium, cost)))
            return;
        levelTime = Time.time;
        levelValue = UnityEngine.Random.value;
        // Example: in mode 0, a roll of 0.2 gives outcome 0 and a roll of 0.5 gives outcome 1. In
        // mode 2, a roll of 0.65 is at least 0.6, so it gives outcome 2.
        levelIndex = (levelValue >= modeOld.Chance1) ? ((levelValue >= (1f - modeOld.Chance2)) ? 2 : 1) : 0;
        // The percentage and item id are read before the upgrade, so the analytics event records
        // what is applied.
        var upgradePercentage = tech.Laboratory_GetUpgradePercentage(levelIndex);
        var upgradeItemId = tech.Laboratory_GetUpgradeId();

        // Analytics {
        Game.AnalyticEvent("alchemy", new Dictionary<string, object>()
        {
            { "mode", modeOld.ModeId },
            { "level", tech.Laboratory.Level },
            { "item", upgradeItemId },
            { "perc", upgradePercentage }
        });
        // } Analytics

        tech.Laboratory_LevelUpgrade(-1, upgradePercentage);
        // The snapshot is retaken after the upgrade so idle costs and stats use the new level.
        NotifyModeChanged();

        // Ads {
        using (AndroidJavaClass jcAds = new AndroidJavaClass("com.quararix.toutiaoads.Ads"))
            jcAds.CallStatic("ShowFullScreenVideo");
        // } Ads
    }

    /// <summary>
    /// Keeping the old snapshot as previous lets Update blend toward the new one.
    /// </summary>
    void NotifyModeChanged()
    {
        previous = current;
        current = GetModeData();
        modeChangeTime = Time.time;
    }

    public int GetLevel()
    {
        var lab = Singleton<Game>.Instance.Technology.Laboratory;
        return lab.Level;
    }
    public int GetUpgradeItemId()
    {
        var tech = Singleton<Game>.Instance.Technology;
        return tech.Laboratory_GetUpgradeId();
    }

    /// <summary>
    /// Cost is (level + 0.5) / 2.3, multiplied by 2.3 from mode 1 and by 2.25 more at mode 2, then
    /// scaled by PremiumCostFactor, floored, and kept at least 1. At level 4 with a factor of 1,
    /// that gives 1, 4 and 10.
    /// </summary>
    int GetUpgradeCost(int mode, int level = -1)
    {
        if (level == -1)
            level = GetLevel();
        float value = (level + 0.5f) / 2.3f;
        if (mode >= 1) value *= 2.3f;
        if (mode >= 2) value *= 2.25f;
        return Mathf.Max(1, Mathf.FloorToInt(value * Game.Technology.State.PremiumCostFactor));
    }

    /// <summary>
    /// The description receives the factor as a percentage change, so a factor of 1.2 shows 20.
    /// </summary>
    public void ShowStatDescription(int id)
    {
        var item = this.Game.Technology.Laboratory.Items[id];
        this.Game.ShowMessage("奖金 " + item.Name,
            TechItem.SetValue(item.Description, new TechItem.ValueData() { Value = 100f * (item.Factor - 1f) })
            , null, null, "好");
    }

    /// <summary>
    /// A snapshot of mode, laboratory level and band chances. Update blends between two of these.
    /// </summary>
    public struct ModeData
    {
        public int ModeId;
        public int Level;
        public float TotalBuffs;
        public float Chance1, Chance2;
    }
}
