using System;
using UnityEngine;

public class TowerType : MonoBehaviour
{
    // Shooting parameters.
    // ShootInterval: The seconds it takes to fire one shot.
    // Damage: The damage one shot deals.
    // Power Interval * Power = Total Power (include sustain)
    public float Damage = 1f;
    public float ShootInterval = 2f;
    public float ShootShake = 0.01f;
    public ResourceSet IncomePerShot = new ResourceSet(Currency.Standard, 1f);
    public ETower Prefab;
    public float[] ShootOffsets;

    // Just for analysis
    public int TowerId = -1;

    // When towers are constructed full-sized this value is the scaling required to scale it down.
    public float ShowoffScale = 1f;

    // When towers are constructed rotated the values to renormalize them.
    // The normalized result yields X = left, Y = up, Z = forward
    public Vector3 ShowOffOffset = Vector3.zero;
    public Quaternion ShowOffRotation = Quaternion.identity;

    // Cost
    public CostData StandardCost = new CostData(new ResourceSet(Currency.Standard, 100), 1.15f);
    public CostData PremiumCost = new CostData(new ResourceSet(Currency.Premium, 1), 1.15f);

    // Meta Data
    public DisplayData Display;

    public float DPS
    {
        get { return Damage / ShootInterval; }
    }

    public ResourceSet IncomePerSecond
    {
        // Each entry in ShootOffsets counts as one shot per interval: 2 offsets, interval 2, 1 per
        // shot gives 1 per second.
        get { return IncomePerShot * (ShootOffsets.Length / ShootInterval); }
    }

    public ResourceSet GetStandardCost(int buildCount)
    {
        var set = ModifyCost(StandardCost.BaseCost, StandardCost.CostFactor, buildCount);
        set.Amount *= Singleton<Game>.Instance.Technology.State.TowerCostFactor;
        return set;
    }

    public ResourceSet GetPremiumCost(int buildCount)
    {
        var set = ModifyCost(PremiumCost.BaseCost, PremiumCost.CostFactor, buildCount);
        // Premium cost is rounded down yet never under 1, so discounts cannot make a tower free.
        set.Amount = Mathf.Max(1f, Mathf.Floor(set.Amount * Singleton<Game>.Instance.Technology.State.PremiumCostFactor));
        return set;
    }

    private ResourceSet ModifyCost(ResourceSet set, float factor, int count)
    {
        // A positive factor grows cost geometrically: base 100, factor 1.15, 3 builds gives
        // floor(152.0875) = 152.
        if (factor > 0f)
        {
            return (set * Mathf.Pow(factor, count)).Floor();
        }
        else
        {
            // A zero or negative factor adds a fixed step per build instead: factor -5, 3 builds
            // adds 15. The +0.1 protects against float error just under a whole number.
            set.Amount += Mathf.Floor((count * -factor) + 0.1f);
            return set;
        }
    }

    private Vector3 TransformPointToPivot(Vector3 pos)
    {
        var mat = Prefab.Pivot.localToWorldMatrix;
        return pos;
    }

    [Serializable]
    public struct CostData
    {
        public ResourceSet BaseCost;
        public float CostFactor;

        public CostData(ResourceSet baseCost, float factor = 1.15f)
        {
            BaseCost = baseCost;
            CostFactor = factor;
        }
    }

    [Serializable]
    public struct DisplayData
    {
        public string Name;
        public string Description;
        public Sprite Icon;
    }

    public bool NotNotable = false;
    public float IncomeOffsetY = 0f;

    public BakedFragmentDataShared BakedFragmentShared;
}
