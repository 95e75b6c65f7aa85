/*
 * Results panel for a quest. Show sets a start time that may be in the future, and LateUpdate
 * bubbles the panel in. It then counts up the round count, gems and scraps taken from UITQuest;
 * each line starts 0.4 s after the one before and counts for 0.3 s. Hide resets the panel.
 */
using UnityEngine;

public class UITQuestResult : MonoBehaviour
{
    public UITQuest QuestUI;
    public DynamicTextSet DynamicText;

    [System.NonSerialized]
    private float showTime = -1;

    public float TimeSinceShow { get { return Time.time - showTime; } }
    public bool IsShowing { get { return showTime >= 0; } }

    public void Awake()
    {
        DynamicText.Initialise();
    }

    public void Show(float delay = 0)
    {
        // During the delay TimeSinceShow is negative. Every InverseLerp here clamps it to 0, so
        // the scale and all counters stay at 0.
        showTime = Time.time + delay;
        gameObject.SetActive(true);
    }

    public void LateUpdate()
    {
        transform.localScale = Vector3.one * Easing.BubbleEase(0, 1, 0.5f, 3f, Mathf.InverseLerp(0, 1, TimeSinceShow));

        float lineStart = 0.7f;
        // Rounds are numbered from 0, hence EndRound + 1. The three lines start counting at 0.7 s,
        // 1.1 s and 1.5 s.
        DynamicText.SetDynamic("Rounds", ((QuestUI.Run.EndRound + 1) * Mathf.InverseLerp(lineStart, lineStart + 0.3f, TimeSinceShow)).ToString("0"));
        lineStart += 0.4f;
        DynamicText.SetDynamic("Gems", UIGame.StringifyValue(QuestUI.TotalGems * Mathf.InverseLerp(lineStart, lineStart + 0.3f, TimeSinceShow), false));
        lineStart += 0.4f;
        DynamicText.SetDynamic("Scraps", UIGame.StringifyValue(QuestUI.TotalScraps * Mathf.InverseLerp(lineStart, lineStart + 0.3f, TimeSinceShow), false));
        DynamicText.Push();
    }

    public void Hide()
    {
        // Acts only while showing, so the call in BeginQuest does nothing before the first Show.
        if (IsShowing)
        {
            gameObject.SetActive(false);
            showTime = -1;
        }
    }
}
