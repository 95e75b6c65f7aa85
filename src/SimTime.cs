/*
 * A span of simulated time from OldTime to NewTime, paired with how income earned in it is
 * handled: dropped, held in three per-currency deferred sets, or delivered straight to the game.
 * Slice carves a leading chunk off the span and advances this span's start. Chunk income can then
 * be folded back with PullResources. Slice changes the struct it is called on, so it must be
 * called on a variable rather than a copy.
 */
using System;

public struct SimTime
{
    public World World;
    public double OldTime;
    public double NewTime;
    public IncomeTypes IncomeType;

    public ResourceSet DeferredIncomeStd;
    public ResourceSet DeferredIncomePrem;
    public ResourceSet DeferredIncomePrest;

    public SimTime(World world, IncomeTypes incomeType)
    {
        World = world;
        IncomeType = incomeType;
        OldTime = NewTime = 0;
        DeferredIncomeStd = new ResourceSet(Currency.Standard, 0);
        DeferredIncomePrem = new ResourceSet(Currency.Premium, 0);
        DeferredIncomePrest = new ResourceSet(Currency.Prestige, 0);
    }

    public double DT
    {
        get { return NewTime - OldTime; }
    }

    public bool IsIdle
    {
        // True for both None and Deferred.
        get { return IncomeType != IncomeTypes.Delivered; }
    }

    public SimTime Slice(float maxDuration)
    {
        return Slice(maxDuration, this.IncomeType);
    }

    public SimTime Slice(float maxDuration, IncomeTypes incomeType)
    {
        // A span of 0..10 sliced with 3 returns 0..3 and leaves this span at 3..10; once DT
        // reaches 0, slices are empty.
        var sliceDT = Math.Min(DT, maxDuration);
        var oldOldTime = OldTime;
        OldTime = OldTime + sliceDT;
        return new SimTime(World, incomeType) {
            OldTime = oldOldTime,
            NewTime = OldTime
        };
    }

    public void PullResources(SimTime other)
    {
        // Only the amounts are added; the currencies set by the constructor are kept.
        DeferredIncomeStd.Amount += other.DeferredIncomeStd.Amount;
        DeferredIncomePrem.Amount += other.DeferredIncomePrem.Amount;
        DeferredIncomePrest.Amount += other.DeferredIncomePrest.Amount;
    }

    public void DeferResource(ResourceSet set)
    {
        if (set.ResourceId == DeferredIncomeStd.ResourceId)
        {
            DeferredIncomeStd += set;
            return;
        }

        if (set.ResourceId == DeferredIncomePrem.ResourceId)
        {
            DeferredIncomePrem += set;
            return;
        }

        if (set.ResourceId == DeferredIncomePrest.ResourceId)
        {
            DeferredIncomePrest += set;
            return;
        }

        // Income in any other currency is logged and dropped.
        UnityEngine.Debug.LogError("Unable to deliver " + set);
    }

    /// <summary>
    /// Converts to the duration DT, not to a timestamp.
    /// </summary>
    public static implicit operator double(SimTime t) {
        return t.DT;
    }

    public void Deliver(ResourceSet income, Game game)
    {
        switch (IncomeType) {
            case IncomeTypes.None:
            break;
            case IncomeTypes.Deferred:
            DeferResource(income);
            break;
            case IncomeTypes.Delivered:
            game.Deliver((Game.ResourceDelivery)income, true);
            break;
        }
    }

    public enum IncomeTypes
    {
        None,
        Deferred,
        Delivered,
    }
}
