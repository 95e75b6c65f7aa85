/*
 * Scroll view that asks the scene's time quality for a level on drag start and on every drag
 * event, then scrolls as usual.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectQ : ScrollRect {
    public override void OnBeginDrag(PointerEventData eventData)
    {
        Singleton<Scene>.Instance.TimeQuality.Require(1.0f, 0f);
        base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        Singleton<Scene>.Instance.TimeQuality.Require(1.0f, 0f);
        base.OnDrag(eventData);
    }
}
