/*
 * Swaps an icon's sprite when the required Slider changes. Values at or below MinThreshold show
 * Inactive, and higher values show Active.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class UISliderIcon : MonoBehaviour
{
    #region Inspector

    public Image    IMG_Icon;
    public Sprite   Active;
    public Sprite   Inactive;

    public float    MinThreshold;

    #endregion

    #region Monobehaviour

    public void Awake()
    {
        var slider  = GetComponent<Slider>();
        // The sprite changes only on value-change events, so the icon keeps its inspector sprite
        // until the first change.
        slider.onValueChanged.AddListener(SliderIcon_OnValue);
    }

    #endregion

    #region Interaction

    private void SliderIcon_OnValue(float value)
    {
        IMG_Icon.sprite = value <= MinThreshold ? Inactive : Active;
    }

    #endregion
}
