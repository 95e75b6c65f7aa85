/*
 * A message definition: its icon, an optional OnOpen callback and an optional IsValid check that
 * UIMessages tests every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageItem
{
    public Action<UIMessages.Instance> OnOpen;
    public Func<UIMessages.Instance, bool> IsValid;
    public Sprite Icon;
}
