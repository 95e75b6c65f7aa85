/*
 * Shows one character's bonus count and percentage in the rank tab. UIRank passes the tab and an
 * index through Initialise, which writes the fixed name and cue text. Each frame Update reads the
 * rank. If the bonus id picked at lastLevel equals this stat's Index, the percentage counts up
 * from the previous value and the percentage label flashes in colour and scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRankStat : MonoBehaviour
{
    [NonSerialized]
    public UIRank RankUI;
    [NonSerialized]
    public int Index;
    public DynamicTextSet DynamicText;

    public void Initialise(UIRank rankUI, int index)
    {
        this.RankUI = rankUI;
        this.Index = index;
        DynamicText.Initialise();
        RankCharacter cs = Game.Instance.Rank.Characters[index];
        DynamicText.SetDynamic("Name", cs.Name);
        DynamicText.SetDynamic("Bonus", cs.BonusCue);
    }

    public void Update()
    {
        // Use previous value first.
        RankLevel rs = Game.Instance.Rank;
        int level = rs.CurrentLevel;
        int lastLevel = level - 1;
        while (lastLevel > 0 && rs.GetBonusId(lastLevel) == -1)
            lastLevel--;

        // When CurrentLevel is 0, lastLevel is -1 and there is no pick to animate.
        int lastBonus = lastLevel < 0 ? -1 : rs.GetBonusId(lastLevel);
        int cBonus = rs.ComputeBonusC(Index, -1);
        float cBonusF = cBonus;
        Color labelCol = Color.black;
        float labelScale = 1;
        if (lastBonus == Index)
        {
            float atime = rs.TimeSincePoint;
            if (atime < 1.3f)
            {
                int cLastBonus = rs.ComputeBonusC(Index, lastLevel);
                // The percentage eases over between 0.75 s and 1 s. The whole-number count
                // switches to the new value at 0.77 s.
                cBonusF = Mathf.Lerp(cLastBonus, cBonusF, Easing.PowerOut(0, 1, 2, Mathf.InverseLerp(0.75f, 1, atime)));

                if (atime < 0.77f)
                    cBonus = cLastBonus;
            }

            // Between 0.75 s and 2 s the label blends into the gradient over the first 0.05 s,
            // then follows LevelLabelColors from start to end. Its scale starts near 1.25 (1 /
            // 0.8) and eases back to 1.
            if (atime > 0.75f && atime < 2)
            {
                float anim0 = Mathf.InverseLerp(0.75f, 0.8f, atime);
                float anim1 = Mathf.InverseLerp(0.8f, 2, atime);
                labelCol = Color.Lerp(labelCol, RankUI.LevelLabelColors.Evaluate(anim1),
                    anim0);
                labelScale = Mathf.Lerp(labelScale, 1 / Easing.PowerOut(0.8f, 1, 3, anim1),
                    anim0);
            }
        }
        DynamicText valueText, percentText;
        valueText = DynamicText.GetDynamic("ValueC");
        percentText = DynamicText.GetDynamic("ValuePerc");
        // The percentage shows 5 × the count, matching the "5%" text on each card.
        percentText.SetValue((5f * cBonusF).ToString("0"));
        valueText.SetValue(cBonus.ToString());

        percentText.SetColor(labelCol);
        percentText.SetScale(Vector3.one * labelScale);

        DynamicText.Push();
    }
}
