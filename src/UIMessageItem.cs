/*
 * A message icon created from a template by UIMessages. Each LateUpdate it shakes at the start of
 * a 6-second cycle and pulses its glow from a gradient, staggered by its position in the list.
 * Clicking calls Open, which hands the icon back to UIMessages so it can run the message's OnOpen
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMessageItem : MonoBehaviour, IUIItem<UIMessageItem, MessageItem>
{
    [NonSerialized]
    public UIMessages MessagesUI;
    public Image IMG_Glow;
    public Image IMG_Icon;
    public Gradient GlowGradient;

    public MessageItem Item { get; private set; }
    float startingAlpha;

    public void Awake()
    {
        this.MessagesUI = GetComponentInParent<UIMessages>();
        this.startingAlpha = IMG_Glow.color.a;
    }

    public UIMessageItem Create()
    {
        return this.Instantiate(transform.parent);
    }

    public void Initialise(MessageItem item)
    {
        this.Item = item;
        this.IMG_Icon.sprite = item.Icon;
    }

    public void Open()
    {
        MessagesUI.Open(this);
    }

    public void LateUpdate()
    {
        // Each list index delays the cycle by 0.3 s, so stacked icons pulse one after another.
        var t = Time.time - MessagesUI.GetIndex(this) * 0.3f;
        var t0 = t % 6;
        var t1 = Mathf.Repeat(t0 / 2, 1);
        // Shake
        var str = Mathf.Sin(t0 * 6 * 4) * Mathf.Pow(0.001f, t0);
        this.IMG_Icon.transform.localRotation = Quaternion.AngleAxis(15 * str, Vector3.forward);

        // The gradient's alpha sets the glow's scale, while the drawn colour is always opaque. The
        // gradient repeats every 2 s.
        var col = GlowGradient.Evaluate(t1);
        this.IMG_Glow.color = col.SetA(1);
        this.IMG_Glow.transform.localScale = Vector3.one * col.a;
    }
}
