/*
 * Spawns elephants at random intervals to walk a path, and returns each to its pool when it
 * reaches the end. Each step first advances the walking elephants, then spawns any that were due
 * and places them on their path positions. Finally it pays each attacking tower for the attacks
 * that fall in the step. Income popups appear only for short steps on a visible stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class SchedIntervalBased : ScheduleManager
{
    public EElephant[] ElephantPrefabs;

    private List<Spawn> spawns = new List<Spawn>();
    private struct Spawn
    {
        public float StartTime;
        public EElephant Elephant;
        public List<Enemy> Enemies;
        public Pathing.Walker Walker;
    }

    /// <summary>
    /// Each gap between spawns is IntervalBase plus up to IntervalRandom, so the defaults give 3 to
    /// 4 seconds.
    /// </summary>
    public float IntervalBase = 3, IntervalRandom = 1;
    /// <summary>
    /// The value stays -1 until Initialise draws the first interval, and a new one is drawn after
    /// every spawn.
    /// </summary>
    private float interval = -1;
    private List<EElephant> spawnPool = new List<EElephant>();

    public override void Initialise(Stage stage)
    {
        interval = IntervalBase + IntervalRandom * UnityEngine.Random.value;

        base.Initialise(stage);
    }

    public override Enemy GetNextEnemy(ETower tower, out double time)
    {
        return GetNextEnemy(tower, Stage.time, out time);
    }

    /// <summary>
    /// Targets the elephant whose predicted position at the tower's next attack after stime is
    /// nearest, by squared distance. With no elephants, the base call resets time to -1 and returns
    /// null.
    /// </summary>
    public Enemy GetNextEnemy(ETower tower, float stime, out double time)
    {
        var nearestId = -1;
        var dist = float.MaxValue;
        time = GetAttackTime(tower, GetNextAttackId(tower, stime));

        for (var i = 0; i < spawns.Count; i++)
        {
            var spawn = spawns[i];
            var d = (spawn.Elephant.GetPositionAt(time) - tower.transform.position).sqrMagnitude;

            if (d < dist)
            {
                nearestId = i;
                dist = d;
            }
        }

        if (nearestId >= 0)
            return spawns[nearestId].Elephant;

        return base.GetNextEnemy(tower, out time);
    }

    public override void SimUpdate(ref SimTime dt)
    {
        base.SimUpdate(ref dt);

        for (var i = 0; i < spawns.Count; i++)
        {
            var spawn = spawns[i];

            // Spawn is a struct, so the moved walker is stored back at the end of the loop unless
            // the elephant is returned.
            spawn.Walker.MoveForward(spawn.Elephant.Speed * (float)(double)dt);

            if (spawn.Walker.IsAtEnd)
            {
                spawn.Elephant.Return();

                spawns.RemoveAt(i--);
                continue;
            }

            spawns[i] = spawn;
        }

        // Spawn next
        {
            // Spawning continues from the last spawn's start time, but no earlier than 2.5
            // intervals ago, which limits catch-up after a long gap. With an interval of 3, time
            // 100 and a last spawn at 80, the start becomes 92.5, giving spawns near 95.5 and
            // 98.5.
            var startTime = spawns.Count == 0 ? float.MinValue : spawns[spawns.Count - 1].StartTime;
            startTime = UnityEngine.Mathf.Max(startTime, Stage.time - interval * 2.5f);

            if (isActiveAndEnabled)
            {
                while (startTime + interval <= Stage.time)
                {
                    startTime += interval;

                    var id = SpawnAt(startTime);

                    var s = spawns[id];
                    // A late spawn is moved forward by the distance it would have covered since
                    // its start time.
                    s.Walker.MoveForward(s.Elephant.Speed * (Stage.time - startTime)); // Catchup
                    spawns[id] = s;

                    interval = IntervalBase + IntervalRandom * UnityEngine.Random.value;
                }

                for (var i = 0; i < spawns.Count; i++)
                {
                    var s = spawns[i];
                    s.Walker.PushToTransform(s.Elephant.transform, 1);
                }
            }
        }

        // Attack!
        {
            // Steps shorter than 3 seconds count as live and may show effects. Longer steps only
            // pay.
            var jit = dt.DT < 3.0;

            for (var i = 0; i < towers.Count; i++)
            {
                var tower = towers[i].Tower;

                if (!tower.IsAttacking)
                    continue;

                // Income is the number of attack times inside the step times one shot's income.
                var attackCount = GetAttacksWithin(tower, dt.OldTime, dt.NewTime);
                if (attackCount > 0)
                {
                    var game = Game.Instance;
                    var inc = tower.Type.IncomePerShot * game.Technology.State.StandardIncomeFactor;

                    dt.Deliver(inc * attackCount, Game.Instance);

                    // Effects
                    if (jit && IsVisible)
                    {
                        double time;
                        var enemy = GetNextEnemy(tower, (float)dt.OldTime, out time);
                        var dir = enemy == null ? Vector3.zero : enemy.transform.position;

                        if (IncomePrefab != null)
                            IncomePrefab.Create(tower.transform, tower.GetIncomePosition(), inc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a pooled elephant at the path start and returns its index in spawns.
    /// </summary>
    private int SpawnAt(float time)
    {
        var spawn = new Spawn()
        {
            StartTime = time,
            Walker = Pathing.BeginWalker(),
            Elephant = ElephantPrefabs.SelectRandom().InstantiatePooled(transform, true),
        };

        spawn.Elephant.NotifySpawn();

        spawns.Add(spawn);

        return spawns.Count - 1;
    }
}
