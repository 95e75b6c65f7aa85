/*
 * One tier section in the tavern list. Initialise stores the TavernTier, writes its name once, and
 * rebuilds the tech item rows from the tier's items. The rows are copies of ItemPrefab placed
 * under this object from sibling index 1, so child 0 stays in front of them. IsAvailable forwards
 * the tier's availability, which each row checks before it can be bought. GetItem finds a row by
 * its tech item's name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITavernUTier : MonoBehaviour, IUIItem<UITavernUTier, TavernTier>
{
    [System.NonSerialized]
    public UITavern TavernUI;
    public DynamicTextSet DynamicText;
    public UITavernUItem ItemPrefab;

    public TavernTier Item { get; private set; }
    public bool IsAvailable { get { return Item.IsAvailable; } }

    public void Awake()
    {
        TavernUI = GetComponentInParent<UITavern>();
    }

    public void Initialise(TavernTier item)
    {
        Item = item;
        gameObject.SetActive(true);

        DynamicText.Initialise();
        DynamicText.SetDynamic("Name", item.TierName);
        DynamicText.Push();

        // Hides the template so that only list entries appear.
        if (ItemPrefab != null)
            ItemPrefab.gameObject.SetActive(false);
        UIListItems.RefreshList(tavernItems, item.Items,
            new UIListItems.PrefabData<UITavernUItem, TechItem>(ItemPrefab)
            { ParentOverride = transform, SiblingIndexStart = 1 });
    }

    public UITavernUItem GetItem(string name)
    {
        for (int i = 0; i < tavernItems.Count; i++)
        {
            UITavernUItem item = tavernItems[i];
            // Rows without a TechItem are skipped. The first name match wins, and null is returned
            // when none match.
            if (item.Item != null && item.Item.name == name)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Rows kept in step with the tier's items by RefreshList in Initialise.
    /// </summary>
    private List<UITavernUItem> tavernItems = new List<UITavernUItem>();

    public UITavernUTier Create()
    {
        return UnityExt.Instantiate(this, transform.parent, false, true);
    }
}
