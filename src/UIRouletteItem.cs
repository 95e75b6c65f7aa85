/*
 * Shows one roulette slot: SetData fills its title, effect, duration and icon from the game's
 * roulette item table, and SetMaterial restyles the three texts so the wheel can dim or highlight
 * the slot.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRouletteItem : MonoBehaviour
{
    public TMP_Text TXT_Title;
    public TMP_Text TXT_Effect;
    public TMP_Text TXT_Duration;
    public Image IMG_Icon;

    public void SetMaterial(Material material, Color color)
    {
        TXT_Title.fontSharedMaterial = material; TXT_Title.color = color;
        TXT_Effect.fontSharedMaterial = material; TXT_Effect.color = color;
        TXT_Duration.fontSharedMaterial = material; TXT_Duration.color = color;
    }

    public void SetData(TechnologyGame.RouletteActivation itemId)
    {
        TechnologyGame t = Game.Instance.Technology;
        RouletteItem item = t.RouletteItems[itemId.ItemId];
        TXT_Title.text = item.Title;
        TXT_Effect.text = item.Effect;
        // A negative base duration leaves the duration text empty; the time shown is the item's
        // base duration, not the activation's.
        TXT_Duration.text = item.BaseDuration < 0f ? string.Empty : UIGame.StringifyTime(TimeSpan.FromSeconds(item.BaseDuration), UIGame.TimeFormat.SmallConcise);
        IMG_Icon.sprite = item.Icon;
    }
}
