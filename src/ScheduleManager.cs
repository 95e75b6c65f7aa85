/*
 * Base for the stage schedulers. It holds the registered towers as lanes and works out each
 * tower's attack times from its phase, its interval and a list of offsets within each cycle.
 * Subclasses override SimUpdate, GetNextEnemy and the income estimates. Initialise must run first,
 * since time, dtime and IsVisible all read Stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScheduleManager : MonoBehaviour
{
    [NonSerialized]
    public Stage Stage;

    public Enemy[] Enemies;
    public IncomeDisplay IncomePrefab;
    public Pathing Pathing;
    public ResourceZoomer DamageEffect;

    public class LaneData
    {
        public ETower Tower;
        /// <summary>
        /// SchedBoss treats -1 as no shot scheduled. A new lane starts at 0.
        /// </summary>
        public double NextShootTime;

        public float Damage { get { return Tower.Damage; } }
    }

    protected List<LaneData> towers = new List<LaneData>();

    public float time { get { return Stage.time; } }
    public double dtime { get { return Stage.dtime; } }

    public bool IsVisible
    {
        get
        {
            return Stage.IsVisible;
        }
    }

    public virtual void Initialise(Stage stage)
    {
        Stage = stage;
    }

    /// <summary>
    /// Enabling adds a lane without checking for duplicates. Disabling removes every lane for that
    /// tower.
    /// </summary>
    public virtual void RegisterTower(ETower tower, bool enable = true)
    {
        if (enable)
            towers.Add(new LaneData() { Tower = tower });
        else
        {
            for (var i = 0; i < towers.Count; i++)
            {
                if (towers[i].Tower != tower)
                    continue;

                towers.RemoveAt(i--);
            }
        }
    }

    public int GetTowerId(ETower tower)
    {
        for (var i = 0; i < towers.Count; i++)
            if (towers[i].Tower == tower)
                return i;

        return -1;
    }

    public virtual Enemy GetNextEnemy(ETower tower, out double time)
    {
        time = -1;
        return null;
    }

    public virtual float EstimateIncomePerSecond()
    {
        var p = 0f;

        for (var i = 0; i < towers.Count; i++)
            p += towers[i].Tower.Type.IncomePerSecond.Amount;

        return p;
    }

    public virtual float EstimateIncomePerSecond(TowerType type)
    {
        // Not all managers return true income per second, this can be used to estimate it from the type
        return type.IncomePerSecond.Amount;
    }

    public virtual void SimUpdate(ref SimTime dt)
    {

    }

    public virtual void Clear()
    {
        
    }

    /// <summary>
    /// Returns the first attack id whose time is at or after lastTime. With ignoreNow set, it also
    /// steps past attacks exactly at lastTime.
    /// </summary>
    public int GetNextAttackId(ETower tower, double lastTime, bool ignoreNow = false)
    {
        var phase = tower.ShootPhase;
        var interval = tower.Type.ShootInterval;
        var offsets = tower.Type.ShootOffsets;

        var attackId = GetAttackId(phase, offsets, interval, lastTime);

        while (GetAttackTime(tower, attackId) < lastTime)
            attackId++;

        if (ignoreNow)
        {
            while (GetAttackTime(tower, attackId) == lastTime)
                attackId++;
        }

        return attackId;
    }

    /// <summary>
    /// The result is the difference between the first attack ids after each of the two times,
    /// counting attack times above time0 and up to time1.
    /// </summary>
    public int GetAttacksWithin(ETower tower, double time0, double time1)
    {
        var phase = tower.ShootPhase;
        var interval = tower.Type.ShootInterval;
        var offsets = tower.Type.ShootOffsets;

        var a0 = GetAttackId(phase, offsets, interval, time0);
        var a1 = GetAttackId(phase, offsets, interval, time1);

        return a1 - a0;
    }

    public double GetAttackTime(ETower tower, int attackId)
    {
        var offsets = tower.Type.ShootOffsets;

        // Attack ids run across cycles, with cycle = id / count and slot = id % count. With phase
        // 1, interval 4 and offsets {0, 0.5}, id 5 is cycle 2, slot 1, at time 1 + 8 + 0.5 = 9.5.
        return tower.ShootPhase + attackId / offsets.Length * tower.Type.ShootInterval + offsets[attackId % offsets.Length];
    }

    /// <summary>
    /// Starts one cycle before the floored estimate and scans forward. It returns the id of the
    /// first attack strictly after time, computed as cycle times offset count plus slot.
    /// </summary>
    private int GetAttackId(double tphase, float[] toffs, double tintr, double time)
    {
        var attackId = Mathf.FloorToInt((float)((time - tphase) / tintr));

        for (attackId--; ; attackId++)
        {
            for (var i = 0; i < toffs.Length; i++)
            {
                var t = tphase + attackId * tintr + toffs[i];

                if (t > time)
                    return attackId * toffs.Length + i;
            }
        }
    }
}
