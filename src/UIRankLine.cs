/*
 * One row of bonus cards for a single rank level. UIRank makes rows with Create and Initialise,
 * which pass the level to each card. A card's Select calls back into Select here, which records
 * the pick in the rank and plays the parent tab's sound. Each frame the row moves its Selection
 * marker onto the picked card and shows the level counted from 1. UIRank drives the card motion
 * through AnimateIn and AnimateSelect, both of which return whether cards are still moving.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRankLine : MonoBehaviour, IUIItem<UIRankLine, int>
{
    /// <summary>
    /// Found in Awake by searching parent objects. Select needs it for the choose-card sound.
    /// </summary>
    [System.NonSerialized]
    private UIRank RankUI;
    public UIRankBonus[] Bonuses;
    public DynamicTextSet DynamicText;
    public Image Selection;
    [System.NonSerialized]
    public int Level;

    /// <summary>
    /// AnimateSelect dims and grows the picked card between these two times.
    /// </summary>
    public const float AnimSel_OutTime = 0.8f;
    public const float AnimSel_Duration = 1;

    public int Item { get { return Level; } }
    public void Awake()
    {
        RankUI = GetComponentInParent<UIRank>();
        DynamicText.Initialise();
    }

    public void Initialise(int item)
    {
        Level = item;
        for (int i = 0; i < Bonuses.Length; i++)
        {
            Bonuses[i].Initialise(this, i);
        }
    }

    public void Update()
    {
        if (Selection != null)
        {
            RankLevel rs = Game.Instance.Rank;
            // The marker goes to the card offering the picked bonus, as UIRank's glow finds it.
            int bid = rs.GetBonusId(Level), i = -1;
            for (int b = 0; b < Bonuses.Length; b++)
                if (Bonuses[b].BonusId == bid)
                    i = b;
            if (i >= 0)
            {
                Selection.transform.position = Bonuses[i].transform.position;
                Selection.gameObject.SetActive(true);
            }
            else
            {
                Selection.gameObject.SetActive(false);
            }
        }


        DynamicText.SetDynamic("Level", (Level + 1).ToString());
        DynamicText.Push();
    }

    public UIRankLine Create()
    {
        // Copies this row under the same parent. UIRank calls this on the hidden prefab.
        return UnityExt.Instantiate(this, transform.parent, true, true);
    }

    public void Select(UIRankBonus item)
    {
        RankLevel rs = Game.Instance.Rank;
        // Only levels below CurrentLevel can be picked, so clicks on the row for the current level
        // or later are ignored.
        if (Level >= rs.CurrentLevel)
            return;
        rs.SelectBonusId(Level, item.BonusId);
        RankUI.Sound_ChooseCard.PlayOrNull();
    }

    public bool AnimateSelect(float atime)
    {
        // The picked card bounces between 1 and 1.15 over the first 0.3 s. From 0.8 s to 1 s it
        // dims and scales toward 1.2. The other cards dim between 0.2 s and 0.6 s. SetDim(1) maps
        // to 0.9, so the cards stay visible but dark.
        bool busy = false;
        RankLevel rs = Game.Instance.Rank;
        int bonusId = rs.GetBonusId(Level);
        for (int i = 0; i < Bonuses.Length; i++)
        {
            RectTransform rt = (RectTransform)Bonuses[i].transform;
            rt.pivot = new Vector2(0.5f, 0.5f);
            if (Bonuses[i].BonusId == bonusId)
            {
                float d = Mathf.InverseLerp(AnimSel_OutTime, AnimSel_Duration, atime);
                Bonuses[i].SetDim(d);
                rt.localScale = Vector3.one * Easing.Bounce(1, 1.15f, Mathf.InverseLerp(0, 0.3f, atime))
                    * Easing.PowerIn(1, 1.2f, 2, d);
                if (d < 1)
                    busy = true;
            }
            else
            {
                Bonuses[i].SetDim(Mathf.InverseLerp(0.2f, 0.6f, atime));
                rt.localScale = Vector3.one;
                if (atime < 0.6f)
                    busy = true;
            }
        }
        return busy;
    }

    public bool AnimateIn(float atime, int row, float dim)
    {
        bool busy = false;
        for (int i = 0; i < Bonuses.Length; i++)
        {
            RectTransform trans = (RectTransform)Bonuses[i].transform;
            float d = Easing.PowerInOut(1, 0, 2, Mathf.InverseLerp(0, 0.5f, atime - i * 0.1f));
            // Each card starts one 1.2 pivot step lower and rises into its slot, with 0.1 s
            // between cards. row gives the line's row offset.
            trans.pivot = new Vector2(0.5f, 0.5f - 1.2f * (row + d));
            // row adds to the dim: row 0 adds half of d, and row 1 adds 0.5 once settled. Example:
            // a later-level row 1 ends at 0.6 + 0.5 = 1.1, which SetDim maps to about 0.93.
            Bonuses[i].SetDim(dim + Mathf.Lerp(0, 1, (d+row) * 0.5f));
            // The row counts as busy until every card's d has reached 0.
            if (d > float.Epsilon)
                busy = true;
        }
        return busy;
    }
}
