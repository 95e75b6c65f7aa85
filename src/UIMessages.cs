/*
 * A stack of message icons. ShowMessage pushes an Instance at the front of the list. Each
 * LateUpdate then drops finished instances, shows at most three enabled ones by cloning the
 * prefab, animates icons in and out, and stacks them so they slide as slots open and close.
 * RemoveMessage only marks an instance disabled; the loop then plays its hide animation, destroys
 * its UI and removes it on a later frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMessages : MonoBehaviour
{
    public UIMessageItem ItemPrefab;

    public List<Instance> Instances = new List<Instance>();

    public void Awake()
    {
        // The prefab only serves as a template, so it is kept hidden.
        this.ItemPrefab.gameObject.SetActive(false);
    }

    public void ShowMessage(MessageItem item)
    {
        // Newest messages go first, so they take the top slot and push older ones down, possibly
        // past the three-slot limit.
        this.Instances.Insert(0, new Instance() { Item = item, ItemUI = null, IsEnabled = true, IsActive = false, ActivateTime = -1 });
    }

    public void LateUpdate()
    {
        float slotOffset = 0;

        int itemsShown = 0;
        for (int i = 0; i < Instances.Count; i++)
        {
            var item = Instances[i];
            // An instance is removed only after it is disabled and its UI is gone, so its hide
            // animation can finish. The i-- keeps the loop from skipping the next entry.
            if (!item.IsEnabled && item.ItemUI == null)
            {
                Instances.RemoveAt(i--);
                continue;
            }

            // A message whose check fails is retired in the same pass and starts hiding at once.
            if (item.Item.IsValid != null && !item.Item.IsValid(item))
                RemoveMessage(item);

            var itemUI = item.ItemUI;
            // itemsShown counts every instance that still has UI, including ones that are hiding,
            // so an icon on its way out keeps its slot until it is destroyed.
            var shouldBeShown = item.IsEnabled && itemsShown < 3;
            if (shouldBeShown)
            {
                if (itemUI == null)
                {
                    itemUI = this.ItemPrefab.Create();
                    itemUI.Initialise(item.Item);
                    item.ItemUI = itemUI;
                    item.IsActive = true;
                    item.ActivateTime = Time.time;
                }
                // An icon still hiding when its slot frees again comes back.
                else if (!item.IsActive)
                {
                    item.IsActive = true;
                    item.ActivateTime = Time.time;
                }
            }
            else
            {
                if (item.IsActive)
                {
                    item.IsActive = false;
                    item.ActivateTime = Time.time;
                }
                // Destruction waits 0.5 s after hiding starts, which covers the 0.3 s shrink and
                // the 0.5 s slot collapse.
                if (itemUI != null && Time.time - item.ActivateTime > 0.5f)
                    Destroy(itemUI.gameObject);
            }

            if (item.ItemUI != null) itemsShown += 1;

            var timeSince = Time.time - item.ActivateTime;
            var isActive = item.IsActive;

            if (itemUI != null)
            {
                var rt = ((RectTransform)itemUI.transform);
                // Slots are 150 units apart. slotOffset builds up fractional slots, so icons below
                // a growing or shrinking one slide smoothly.
                rt.anchoredPosition = new Vector2(0, -slotOffset * 150);

                // A shown icon waits 0.2 s for its slot to open, then grows to full size by 0.5 s.
                // A hiding icon shrinks to nothing over 0.3 s.
                rt.localScale = Vector3.one *
                    (!isActive ? Easing.PowerIn(1, 0, 3, Mathf.InverseLerp(0f, 0.3f, timeSince)) :
                        Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(0.2f, 0.5f, timeSince)));

                // An appearing icon claims a full slot over 0.4 s. A hiding one gives up its slot
                // over 0.5 s.
                slotOffset += isActive ? Easing.PowerInOut(0, 1, 3, Mathf.InverseLerp(0f, 0.4f, timeSince)) :
                    Easing.PowerInOut(1, 0, 3, Mathf.InverseLerp(0f, 0.5f, timeSince));
            }
        }
    }

    /// <summary>
    /// Linear search over the list. Returns -1 when no instance owns the given UI.
    /// </summary>
    public int GetIndex(UIMessageItem itemUI)
    {
        for (int i = 0; i < Instances.Count; i++)
        {
            var item = Instances[i];
            if (item.ItemUI == itemUI)
                return i;
        }
        return -1;
    }

    public Instance GetInstance(UIMessageItem itemUI)
    {
        var index = GetIndex(itemUI);
        return index < 0 ? null : Instances[index];
    }

    public void Open(UIMessageItem itemUI)
    {
        var item = GetInstance(itemUI);
        if (item != null)
        {
            if (item.Item.OnOpen != null)
                item.Item.OnOpen(item);
        }
    }

    /// <summary>
    /// A positive delay puts ActivateTime in the future. That holds the icon at full size, and
    /// delays its destruction, until the delay has passed.
    /// </summary>
    public void RemoveMessage(Instance instance, float delay = 0)
    {
        instance.IsEnabled = false;
        if (instance.IsActive)
        {
            instance.IsActive = false;
            instance.ActivateTime = Time.time + delay;
        }
    }

    /// <summary>
    /// IsEnabled says whether the message still wants to be shown. IsActive says whether its icon
    /// is animating in or out. ActivateTime is when IsActive last flipped.
    /// </summary>
    public class Instance
    {
        public MessageItem Item;
        public UIMessageItem ItemUI;
        public bool IsEnabled;
        public bool IsActive;
        public float ActivateTime;
    }
}
