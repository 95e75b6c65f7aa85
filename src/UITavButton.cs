/*
 * Each frame eases the pivot height and uniform scale toward one of two targets, chosen by whether
 * Button is affordable. An affordable button moves to PivotActive and scale 0.9, and any other to
 * PivotInactive and scale 1. The easing rate is Time.deltaTime × 2.
 */
using UnityEngine;

public class UITavButton : MonoBehaviour
{
    public float PivotActive;
    public float PivotInactive;
    public UIButton Button;

    public void LateUpdate()
    {
        bool affordable = Button.Affordable;
        RectTransform trans = (RectTransform)transform;

        Vector2 pivot = trans.pivot;
        pivot.y = Easing.PowerEase(pivot.y, affordable ? PivotActive : PivotInactive, 2, Time.deltaTime * 2, 0);
        trans.pivot = pivot;

        Vector3 scale = trans.localScale;
        scale = Vector3.one * Easing.PowerEase(scale.x, affordable ? 0.9f : 1, 4, Time.deltaTime * 2, 0);
        trans.localScale = scale;
    }
}
