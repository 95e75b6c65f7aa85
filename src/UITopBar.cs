/*
 * Keeps a top bar stretched full width until the reference rect grows wider than CriticalWidth.
 * Past that point the bar is centred at a fixed LimitedWidth.
 */
using UnityEngine;

public class UITopBar : MonoBehaviour
{
    #region Inspector

    public RectTransform ReferenceTransform;

    public float CriticalWidth = 1280;
    public float LimitedWidth = 1080;

    private bool isLimited;

    #endregion

    #region Monobehaviour

    public void LateUpdate()
    {
        var tr = (RectTransform)transform;

        var shouldLimit = ReferenceTransform.rect.width > CriticalWidth;
        // Anchors and offsets are written only when the state flips. isLimited starts false, so
        // nothing is written until the reference first goes past CriticalWidth.
        if (shouldLimit != isLimited)
        {
            isLimited = shouldLimit;

            tr.anchorMin = tr.anchorMin.OX(!isLimited ? 0 : 0.5f);
            tr.anchorMax = tr.anchorMax.OX(!isLimited ? 1f : 0.5f);

            // Centre anchors with offsets of ±LimitedWidth/2 make the bar exactly LimitedWidth
            // wide; 1080 spans -540 to 540.
            tr.offsetMin = tr.offsetMin.OX(!isLimited ? 0 : -LimitedWidth / 2);
            tr.offsetMax = tr.offsetMax.OX(!isLimited ? 0 : LimitedWidth/2);
        }
    }

    #endregion
}
