/*
 * Tavern technology: tiers of TechItems plus the bar, stool and table counts. TavernTier sums its
 * purchases and holds an availability flag. TechnologyTavern recomputes availability at Start,
 * after each purchase and after loading, and reports completion once every capped item is fully
 * bought. Serialize stores the tier count, three item slots per tier, then the bar, stool and
 * table values.
 */
using UnityEngine;

public class TavernTier : MonoBehaviour
{
    public string TierName { get { return name; } }
    public TechItem[] Items;

    public bool IsAvailable;
    public void NotifyAvailable(bool available) { IsAvailable = available; }

    public int GetPurchaseCount()
    {
        int n = 0;
        for(int i = 0; i < Items.Length; i++)
        {
            n += Items[i].PurchaseCount;
        }

        return n;
    }

    [ContextMenu("Pull")]
    public void PullItems()
    {
        Items = GetComponentsInChildren<TechItem>();
    }

    public static void Serialize(Serializer serializer, TavernTier tier, TechnologyTavern tav)
    {
        const int maxCount = 3;

        // Every tier takes exactly three slots, and missing items go through as null, so the
        // layout never depends on the tier's size.
        for (int k = 0; k < maxCount; k++)
        {
            TechItem item = (tier != null && k < tier.Items.Length ? tier.Items[k] : null);
            // Counts before and after serializing are passed on as a purchase-count change, marked
            // as not a new purchase.
            int oldCount = (item != null ? item.PurchaseCount : 0);

            TechItem.Serialize(serializer, item);

            int newCount = (item != null ? item.PurchaseCount : 0);
            if(tav!= null)
            {
                tav.Serialization_NotifyPurchaseCountChanged(item, oldCount, newCount, false, null);
            }
        }
    }
}

public class TechnologyTavern : Technology
{
    public short Bar;
    public byte Stools;
    public byte Tables;

    public TavernTier[] Tiers;

    public float GetCompletePercentage()
    {
        int purchases = 0;
        int levels = 0;

        for (int i = 0; i < Tiers.Length; i++)
        {
            TavernTier tier = Tiers[i];
            for (int k = 0; k < tier.Items.Length; k++)
            {
                TechItem item = tier.Items[k];
                // Items with MaxLevels of zero or less do not count toward completion.
                if (item.MaxLevels <= 0) { continue; }

                purchases += item.PurchaseCount;
                levels += item.MaxLevels;
            }
        }

        // Example: 6 purchases out of 10 total levels gives 0.6.
        return (float)purchases / levels;
    }

    public void Start()
    {
        UpdateTiers();
    }

    public override void NotifyPurchased(TechItem item, IUpgradeIntercept intercept = null)
    {
        base.NotifyPurchased(item, intercept);
        UpdateTiers();

        float val = GetCompletePercentage();
        if (val >= 1f)
        {
            Game.NotifyTavernComplete();
        }
    }

    private void UpdateTiers()
    {
        int availableTier = -1;
        TavernTier[] tiers = Tiers;

        // Finds the highest tier with at least two purchases; every tier up to the one after it is
        // open, so tier 0 is always open.
        for (int i = tiers.Length - 1; i >= 0; i--)
        {
            if (tiers[i].GetPurchaseCount() >= 2)
            {
                availableTier = i;
                break;
            }
        }

        for (int i = 0; i < tiers.Length; i++)
        {
            // If tier 1 is the highest with two purchases, tiers 0–2 become available. If no tier
            // qualifies, availableTier stays −1 and only tier 0 opens.
            tiers[i].NotifyAvailable(i <= availableTier + 1);
        }
    }

    public static void Serialize(Serializer serializer, TechnologyTavern technology)
    {
        using (SerializerDebug debug = new SerializerDebug(serializer, "Tech" + technology))
        {
            if (technology != null)
            {
                technology.Require();
            }

            using (var hold = new HoldChanges(technology, false))
            {
                // Stored tiers beyond the current Tiers array go through with a null tier, so
                // their items are still read past.
                int count = (technology != null ? technology.Tiers.Length : 0);
                serializer.Serialize(ref count);

                for(int i = 0; i < count; i++)
                {
                    TavernTier tier = (technology != null && i < technology.Tiers.Length ? technology.Tiers[i] : null);
                    TavernTier.Serialize(serializer, tier, technology);
                }
            }
        }

        // With no technology, default values still go through so the stream layout stays the same.
        if (technology != null) { serializer.Serialize(ref technology.Bar); }
        else { serializer.SerializeInline(default(short)); }

        if (technology != null) { serializer.Serialize(ref technology.Stools); }
        else { serializer.SerializeInline(default(byte)); }

        if (technology != null) { serializer.Serialize(ref technology.Tables); }
        else { serializer.SerializeInline(default(byte)); }

        if(technology != null)
        {
            // Loading may have changed purchase counts, so tier availability is refreshed
            // afterwards.
            technology.UpdateTiers();
        }
    }

    public void Serialization_NotifyPurchaseCountChanged(TechItem item, int oldpcount, int newpcount, bool isNewPurchase = false, IUpgradeIntercept intercept = null)
    {
        NotifyPurchaseCountChanged(item, oldpcount, newpcount, isNewPurchase, intercept);
    }

    [ContextMenu("Pull")]
    public void PullItems()
    {
        Tiers = GetComponentsInChildren<TavernTier>();
    }
}
