/*
 * Walks every tower type of every stage of a WEarth in order, one per Next call, skipping stages
 * without TowerTypes and returning null after the last one.
 */
using UnityEngine;

public struct TowerTypeIterator
{
    public readonly WEarth World;

    /// <summary>
    /// s is the stage index and t the type index within that stage.
    /// </summary>
    private int s, t;

    public TowerTypeIterator(WEarth world)
    {
        World = world;
        s = t = 0;
    }

    public TowerType Next()
    {
        while (s < World.Stages.Length)
        {
            var stage = World.Stages[s];
            if (stage.TowerTypes == null || t >= stage.TowerTypes.Towers.Length)
            {
                t = 0;
            }
            else
            {
                return stage.TowerTypes.Towers[t++];
            }

            s++;
        }

        return null;
    }
}
