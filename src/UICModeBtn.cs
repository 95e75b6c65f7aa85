/*
 * A mode button on the alchemy panel that shows a premium cost, chooses its background from
 * selection and cost each frame, and passes clicks to its owning UITAlchemy. UITAlchemy calls
 * Initialise once with the button's array index, then calls SetCost every frame while no roll is
 * animating. Update reads Alchemy.ModeId and the stored Cost, so Initialise must run before the
 * first Update. SetVisible stamps a time that GetVisibility turns into a 0 to 1 progress for slide
 * and show animations.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UICModeBtn : MonoBehaviour
{
    [System.NonSerialized]
    public UITAlchemy Alchemy;
    [System.NonSerialized]
    public int Index;

    public RectTransform Transform;
    public Image IMG_Background;
    public Image IMG_CostIcon;
    public TMP_Text Text;
    public Sprite SPR_BGDisabled;
    public Sprite SPR_BGEnabled;
    public Sprite SPR_BGSelected;

    public bool Visible;
    float visibleTime = -1;
    public float TimeSinceVisible => Time.time - visibleTime;
    ResourceSet Cost;

    public void Initialise(UITAlchemy alchemy, int index)
    {
        this.Alchemy = alchemy;
        this.Index = index;

        Visible = true;
        // Placing the last change 100 seconds in the past makes GetVisibility report the fully
        // shown state at once instead of animating in.
        visibleTime = -100;
    }

    public void SetVisible(bool visible, bool animate = true)
    {
        if (Visible != visible)
        {
            Visible = visible;
            // Without animation the same past timestamp jumps straight to the end state.
            visibleTime = animate ? Time.time : -100;
        }
    }

    public float GetVisibility_Slide()
    {
        // Slide starts at once and takes 0.5 s. Show waits 0.5 s before its own 0.5 s ramp, so the
        // button slides in first and then appears. Both begin hiding as soon as Visible turns
        // false.
        return Easing.PowerInOut(0, 1, 2, GetVisibility(0f, 0f, 0.5f, 0.5f));
    }
    public float GetVisibility_Show()
    {
        return Easing.PowerOut(0, 1, 2, GetVisibility(0.5f, 0f, 0.5f, 0.5f));
    }
    /// <summary>
    /// While visible, the result rises from 0 to 1 over inDur, starting inDelay after the change.
    /// While hidden, it falls from 1 to 0 over outDur. Example: visible, inDelay 0.5, inDur 0.5,
    /// 0.75 s since the change gives InverseLerp(0, 0.5, 0.25) = 0.5.
    /// </summary>
    public float GetVisibility(float inDelay, float outDelay, float inDur, float outDur)
    {
        if (Visible)
            return Mathf.InverseLerp(0, inDur, TimeSinceVisible - inDelay);
        return Mathf.InverseLerp(outDur, 0, TimeSinceVisible - outDelay);
    }

    public void Update()
    {
        // The selected sprite takes priority over cost. An unselected zero-cost button gets the
        // disabled sprite, and any zero-cost button is tinted gray.
        IMG_Background.sprite = Alchemy.ModeId == Index ? SPR_BGSelected : (Cost.IsNone ? SPR_BGDisabled : SPR_BGEnabled);
        IMG_Background.color = Cost.IsNone ? Color.gray : Color.white;
    }

    public void SetCost(ResourceSet cost)
    {
        this.Cost = cost;

        var nocost = cost.IsNone;
        var game = Alchemy.Game;
        // A zero cost still shows the premium icon, with a dark gray "0".
        IMG_CostIcon.sprite = nocost ? game.GetResource(Currency.Premium).IconD : game.GetResourceIcon(cost);
        Text.color = nocost ? new Color(0.3f, 0.3f, 0.3f, 1) : game.GetResourceColour(cost, Color.white);
        Text.text = nocost ? "0" : UIGame.StringifyValue(cost.Amount);
    }

    public void Select()
    {
        // Zero-cost buttons ignore clicks. UITAlchemy gives a button zero cost when the next mode
        // costs the same.
        if (Cost.IsNone)
            return;
        Alchemy.SelectMode(this);
    }
}
