/*
 * Drives the rank tab. Each frame it builds a list of levels: the earlier levels with no picked
 * bonus, then the current level and the next one. It keeps a row of cards (UIRankLine) for the
 * first entries of that list, making and destroying copies of a prefab as needed. Every animation
 * is timed from the rank's TimeSincePoint. For the first second the rows are not pruned, and the
 * first row plays its select animation while the others slide in one slot lower. It also fills the
 * rank, level and stat text, and holds a Scene.Busy while any row is still moving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRank : UITab
{
    public UIRankLine RankLinePrefab;

    public Image IMG_RankGlow;
    public DynamicTextSet DynamicText;

    public Graphic[] ReadyItems;
    public Graphic[] NextRankItems;
    public UIRankStat[] Statistics;
    public Gradient LevelLabelColors;
    public AudioSourceRandomizer Sound_ChooseCard;

    /// <summary>
    /// Rows in display order. Update keeps each row's Level matching the position of that level in
    /// the list it builds, so the list stays sorted the same way.
    /// </summary>
    private List<UIRankLine> rankLines = new List<UIRankLine>();
    /// <summary>
    /// Update compares IsValid with this frame's busy flag to decide when to create Busy(40) or
    /// dispose it. OnDisable also disposes it.
    /// </summary>
    private Scene.Busy animBusy = new Scene.Busy(-1);

    public void Awake()
    {
        RankLinePrefab.gameObject.SetActive(false);
        DynamicText.Initialise();

        for (int i = 0; i < Statistics.Length; i++)
        {
            Statistics[i].Initialise(this, i);
        }
        base.Awake();
    }

    public void OnDisable()
    {
        animBusy.Dispose();
    }

    private int GetTopLevel()
    {
        // Returns the level of the last row, or 0 when there are no rows.
        return rankLines.Count == 0 ? 0 : rankLines[rankLines.Count - 1].Level;
    }

    public void Update()
    {
        RankLevel rs = Game.Instance.Rank;
        // A shared list used as scratch space. It must be empty when Update starts, so it is
        // cleared before Update returns.
        List<int> unpickedLevels = StaticInstance<List<int>>.Item;

        int level = rs.CurrentLevel;
        // Steps back to the nearest earlier level whose bonus has been picked, stopping at 0.
        // Example: CurrentLevel 4 with levels 3 and 2 unpicked gives lastLevel 1.
        int lastLevel = level - 1;
        while (lastLevel > 0 && rs.GetBonusId(lastLevel) == -1)
            lastLevel--;

        float atime = rs.TimeSincePoint;
        for (int i = 0; i < level; i++)
            if (rs.GetBonusId(i) == -1)
                unpickedLevels.Add(i);

        bool busy = false;

        // Within one second of the point, rows are kept and one extra row is allowed, so the row
        // just picked stays on screen for its select animation.
        bool skipSelect = atime < 1f;
        int ln = 0;
        // The targets are the unpicked levels, then level and level + 1. Example: level 3 with
        // only level 1 unpicked gives 1, 3, 4.
        for (int i = 0, l; i < unpickedLevels.Count + 2; i++)
        {
            l = i >= unpickedLevels.Count ? (level + i - unpickedLevels.Count) : unpickedLevels[i];

            if (!skipSelect)
            {
                // Outside the select window, any row that does not hold the wanted level at this
                // position is destroyed until one does.
                while (ln < rankLines.Count && rankLines[ln].Level != l)
                {
                    Destroy(rankLines[ln].gameObject);
                    rankLines.RemoveAt(ln);
                }
            }


            while (ln < rankLines.Count && rankLines[ln].Level != l)
                ln++;

            // If no matching row is left, a row is appended. At most two rows exist, or three
            // during the select window, so later targets are dropped.
            if (ln >= rankLines.Count && l >= 0)
            {
                if (rankLines.Count < (skipSelect ? 3 : 2))
                {
                    UIRankLine newLine = RankLinePrefab.Create();
                    rankLines.Add(newLine);
                    newLine.Initialise(l);
                }
            }

            ln++;
        }

        if (IMG_RankGlow != null)
        {
            // The glow shows from 0.1 s to 0.8 s over the card in the first row whose BonusId
            // matches that row's pick. Over that span its alpha eases between 0.3 and 0, and its
            // scale between 1.15 and 1.495 (1.15 × 1.3).
            IMG_RankGlow.enabled = atime > 0.1f && atime < 0.8f;
            if (IMG_RankGlow.enabled)
            {
                int id = rs.GetBonusId(rankLines[0].Level), i = -1;
                for (ln = 0; ln < rankLines[0].Bonuses.Length; ln++)
                {
                    if (rankLines[0].Bonuses[ln].BonusId == id)
                        i = ln;
                }

                if (i >= 0)
                {
                    Transform trans = rankLines[0].Bonuses[i].transform;
                    IMG_RankGlow.transform.position = trans.position;
                    IMG_RankGlow.color = IMG_RankGlow.color.SetA(
                        Easing.PowerOut(0.3f, 0, 2, Mathf.InverseLerp(0.1f, 0.8f, atime)));
                    IMG_RankGlow.transform.localScale = Vector3.one * 1.15f *
                        Easing.PowerOut(1, 1.3f, 2, Mathf.InverseLerp(0.1f, 0.8f, atime));
                }
            }
        }

        for (int i = 0; i < rankLines.Count; i++)
        {
            UIRankLine l = rankLines[i];
            int index = i;
            // Rows below CurrentLevel animate in without extra dim. Later rows get 0.6 added to
            // their dim.
            bool isComplete = l.Level < level;
            RectTransform trans = (RectTransform)l.transform;
            // During the select window the first row takes index -1 and every other row moves up
            // one slot.
            if (skipSelect)
                index--;

            l.gameObject.SetActive(index < 2);

            if (index == -1)
            {
                trans.pivot = new Vector2(0.5f, 0.5f);
                if (l.AnimateSelect(atime))
                    busy = true;
            }
            else if (index < 2)
            {
                // Row 0 starts moving 1 s after the point and row 1 starts 0.3 s later. This
                // leaves the first second for the select animation.
                if (l.AnimateIn(atime - 1 - 0.3f * index, index, isComplete ? 0 : 0.6f))
                    busy = true;
            }
        }

        // While picks remain, readyTime stays 0: ready items stay shown and next-rank items stay
        // hidden. When none remain, ready items slide out from 1.5 s and next-rank items slide in
        // from 2 s, each item 0.1 s after the one before.
        float readyTime = unpickedLevels.Count == 0 ? (atime - 1.5f) : 0;
        for (int i = 0; i < ReadyItems.Length; i++)
        {
            SetOffset(ReadyItems[i], Mathf.InverseLerp(0, 0.5f, readyTime - i * 0.1f), false);
        }

        for (int i = 0; i < NextRankItems.Length; i++)
        {
            SetOffset(NextRankItems[i], Mathf.InverseLerp(0, 0.5f, readyTime - 0.5f - i * 0.1f), true);
        }

        unpickedLevels.Clear();

        DynamicText.SetDynamic("Rank", rs.GetRankName());
        // The spent point still counts for the first 0.6 s after the pick, while the cards dim.
        DynamicText.SetDynamic("Unspent", rs.GetUnspentBonusCount() + (atime < 0.6f ? 1 : 0));
        DynamicText.SetDynamic("Level", rs.CurrentLevel);
        for (int i = 0; i < rs.Characters.Length; i++)
        {
            RankCharacter c = rs.Characters[i];
            string statKey = "Stat" + (i + 1);
            // Each value shows 5 × the bonus count. Until 1.3 s it eases over from 0.8 s to 1.3 s,
            // starting from the count at lastLevel.
            float bonus = rs.ComputeBonusC(i, -1);
            if (atime < 1.3f)
                bonus = Mathf.Lerp(rs.ComputeBonusC(i, lastLevel), bonus, Easing.PowerOut(0, 1, 2, Mathf.InverseLerp(0.8f, 1.3f, atime)));
            DynamicText.SetDynamic(statKey, (5f * bonus).ToString("0"));
            DynamicText.SetDynamic(statKey + "N", c.Name);
        }

        DynamicText.Push();

        // busy is true while any row reports movement. Busy(40) is requested when busy turns true
        // and disposed when it turns false, so only one is held.
        if (busy != animBusy.IsValid)
        {
            if (busy)
                animBusy = new Scene.Busy(40);
            else
                animBusy.Dispose();
        }
        base.Update();
    }

    /// <summary>
    /// As lerp runs 0→1, out items move their pivot from 0.5 up to 1.5 and in items move from -0.5
    /// up to 0.5. Alpha is 1 minus the distance from the rest pivot, so an item is disabled at the
    /// far end.
    /// </summary>
    private void SetOffset(Graphic item, float lerp, bool isIn)
    {
        lerp = Easing.PowerInOut(0, 1, 2, lerp);
        if (isIn)
            lerp--;
        item.rectTransform.pivot = new Vector2(0.5f, 0.5f + lerp);
        item.color = item.color.SetA(1-Mathf.Abs(lerp));
        item.enabled = item.color.a > 0;
    }
}
