/*
 * Simulates towers shooting a queue of spawned enemies. It builds a time-ordered list of upcoming
 * tower shots, spawns enemies so there is always one to absorb that damage, applies each shot once
 * its time passes and pays income for every applied shot. Live enemies walk a path, or bob toward
 * the origin when there is no path. Removed enemies either go to the bone renderer or play a
 * turn-and-walk-off animation until destroyed. Steps longer than a second skip all of this: they
 * clear the enemies and pay estimated income. Queued shots refer to towers by list index, so
 * removing a tower renumbers them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SchedDamageBased : ScheduleManager
{
    public BoneRenderer BoneRenderer;

    /// <summary>
    /// Enemies in target order, where the front one takes the next shot. HPRemaining is the
    /// simulated health, and DieTime is the queued shot time that finishes the enemy.
    /// </summary>
    private List<SpawnData> spawns = new List<SpawnData>();
    /// <summary>
    /// Enemies without bones, kept here only for their exit animation.
    /// </summary>
    private List<KilledEnemy> killedEnemies = new List<KilledEnemy>();
    /// <summary>
    /// Upcoming shots in time order, built by PullDamages. TowerId is an index into towers.
    /// </summary>
    private List<DamageOutput> dmgOutputs = new List<DamageOutput>();

    [Serializable]
    public struct DamageOutput
    {
        public double Time;
        public int TowerId;

        public override string ToString()
        {
            return TowerId + ": " + Time;
        }
    }

    [Serializable]
    public struct KilledEnemy
    {
        public Enemy Enemy;
        public float DeathTime;
    }

    [Serializable]
    public struct SpawnData
    {
        public Enemy Enemy;
        public Pathing.Walker Walker;
        public double DieTime;
        public float HPRemaining;
    }

    /// <summary>
    /// A cursor that replays shots against spawns in order. It moves to the next enemy once the
    /// damage it has collected reaches that enemy's HPRemaining. As a struct, each copy advances on
    /// its own.
    /// </summary>
    struct DMGWalker
    {
        public SchedDamageBased Manager;
        public int EnemyId;
        public float HPDealt;

        public DMGWalker(SchedDamageBased manager)
        {
            this.Manager = manager;
            this.EnemyId = 0;
            this.HPDealt = 0;
        }

        /// <summary>
        /// This becomes false once the cursor passes the last spawned enemy, which is where
        /// UpdateEnemies spawns another.
        /// </summary>
        public bool HasEnemy { get { return EnemyId < Manager.spawns.Count; } }

        public void SkipToEnemy(int enemyId)
        {
            EnemyId = enemyId;
            HPDealt = 0;
        }

        public Enemy GetEnemy()
        {
            if (EnemyId >= 0 && EnemyId < Manager.spawns.Count)
                return Manager.spawns[EnemyId].Enemy;

            return null;
        }

        /// <summary>
        /// Damage is added even with no enemy under the cursor. The method returns true only when
        /// this amount finishes the current enemy. With HPRemaining 10 and shots of 4, it returns
        /// false, false, then true at 12. The extra 2 is dropped because HPDealt resets.
        /// </summary>
        public bool Increment(float amnt)
        {
            HPDealt +=  amnt;

            if (EnemyId >= Manager.spawns.Count)
                return false;

            if (HPDealt < Manager.spawns[EnemyId].HPRemaining)
                return false;

            IncrementEnemy();

            return true;
        }

        public void IncrementEnemy()
        {
            EnemyId++;
            HPDealt = 0;
        }
    }

    public override void Initialise(Stage stage)
    {
        base.Initialise(stage);

        BoneRenderer.Initialise(this);
    }

    /// <summary>
    /// Removing a tower drops its queued shots and decrements the indices of shots from later
    /// towers. This matches the base removal, which shifts later lanes down by one.
    /// </summary>
    public override void RegisterTower(ETower tower, bool enable = true)
    {
        if (!enable)
        {
            var towerId = GetTowerId(tower);

            for (var i = 0; i < dmgOutputs.Count; i++)
            {
                var data = dmgOutputs[i];
                if (data.TowerId < towerId)
                    continue;

                if (data.TowerId == towerId)
                {
                    dmgOutputs.RemoveAt(i--);
                }
                else
                {
                    data.TowerId--;
                    dmgOutputs[i] = data;
                }
            }
        }

        base.RegisterTower(tower, enable);
    }

    /// <summary>
    /// Replays the queued shots in order through a fresh cursor. The target is whichever enemy the
    /// cursor is on when this tower's first queued shot comes up, and time is that shot's time. A
    /// tower with no queued shot falls back to the base result of null and -1.
    /// </summary>
    public override Enemy GetNextEnemy(ETower tower, out double time)
    {
        time = -1;

        var dmg = new DMGWalker(this);

        if (dmgOutputs.Count > 0)
        {
            // GetTargetOffset returns 0, so the walk starts at the front enemy.
            var targetStart = GetTargetOffset(dmgOutputs[0].Time);

            dmg.SkipToEnemy(targetStart);
        }

        for (var i = 0; i < dmgOutputs.Count; i++)
        {
            if (towers[dmgOutputs[i].TowerId].Tower == tower)
            {
                time = dmgOutputs[i].Time;
                return dmg.GetEnemy();
            }

            dmg.Increment(towers[dmgOutputs[i].TowerId].Damage);
        }

        return base.GetNextEnemy(tower, out time);
    }

    /// <summary>
    /// This sums the DPS of every registered tower, whether or not it is attacking.
    /// </summary>
    public float GetDPS()
    {
        var sum = 0f;
        for (var i = 0; i < towers.Count; i++)
            sum += towers[i].Tower.DPS;

        return sum;
    }

    public override void SimUpdate(ref SimTime dt)
    {
        var dtot = new ResourceSet(Currency.Standard, 0);
        // Steps over one second clear every enemy and queued shot. They then pay
        // EstimateIncomePerSecond times the income factor times the step length.
        if (dt > 1.0)
        {
            Clear();

            dtot += new ResourceSet(Currency.Standard, EstimateIncomePerSecond() * Stage.Game.Technology.State.StandardIncomeFactor * (float)(double)dt);
        }
        else
        {
            // Due shots must be applied before the queue is cleared. The remaining shots are then
            // discarded and rebuilt ten seconds ahead, and enemies are reconciled with the new
            // queue.
            ApplyDamages(ref dt);
            dmgOutputs.Clear();

            PullDamages(10);
            UpdateEnemies();
        }

        // On the short path dtot stays zero, because ApplyDamages has already paid income per
        // shot.
        dt.Deliver(dtot, Stage.Game);
    }

    public void ApplyDamages(ref SimTime dt)
    {
        // Apply damages
        var dmgApply = 0;
        // Shots are taken from the front while their time is before dtime. The queue is
        // time-ordered, so the loop stops at the first future shot.
        while (dmgApply < dmgOutputs.Count && Stage.dtime > dmgOutputs[dmgApply].Time)
        {
            var dmg = dmgOutputs[dmgApply];
            var output = dmgOutputs[dmgApply];
            var towerId = output.TowerId;
            var tower = towers[towerId];
            var targetId = GetTargetOffset(dmg.Time);

            // A shot with no enemy at the target index is left in the queue and paid nothing.
            // SimUpdate then clears it with the rest of the queue.
            if (targetId < spawns.Count)
            {
                // The count is taken before ApplyDamage, so a drop afterwards shows that this shot
                // removed its enemy.
                var alive = spawns.Count;
                var inc = ApplyDamage(targetId, towerId, dmgOutputs[dmgApply].Time);

                // Track performance
                {
                    var pslot = tower.Tower.Stage.TryGetSlotForEntity(tower.Tower);
                    if (pslot != null)
                    {
                        pslot.Stats.Damage += tower.Damage;
                        // A shot that removed its enemy is counted as a kill.
                        if (spawns.Count < alive)
                            pslot.Stats.Kills++;
                    }
                }

                // Give player his income
                dt.Deliver(inc, Stage.Game);

                // Remove event
                dmgOutputs.RemoveAt(dmgApply--);
            }

            // After a removal, the earlier decrement and this increment cancel out, so the shot
            // that moved into this slot is examined next.
            dmgApply++;
        }
    }

    /// <summary>
    /// If the queue is empty, it is seeded with the first shot at or after now. Later shots are
    /// then appended in time order until duration seconds ahead, with at most 20 added per call.
    /// Appending continues from the last queued shot.
    /// </summary>
    public void PullDamages(float duration)
    {
        if (dmgOutputs.Count == 0)
        {
            var first = GetFirstOutput();

            // A TowerId of -1 means no tower is attacking, so the queue stays empty.
            if (first.TowerId >= 0)
                dmgOutputs.Add(first);
        }

        if (dmgOutputs.Count > 0)
        {
            var lastOutput = dmgOutputs[dmgOutputs.Count - 1];
            var targetTime = Stage.dtime + duration;

            for (var i = 0; i < 20; i++)
            {
                lastOutput = GetNextOutput(lastOutput);

                if (lastOutput.TowerId == -1 || lastOutput.Time >= targetTime)
                    break;

                dmgOutputs.Add(lastOutput);
            }
        }
    }
    
    /// <summary>
    /// Walks the queued shots with a cursor and spawns an enemy whenever the damage runs past the
    /// last spawned one. When a shot finishes an enemy, that shot's time becomes the enemy's
    /// DieTime. The method then removes stale and expired enemies, moves the live ones and animates
    /// the dead ones.
    /// </summary>
    public void UpdateEnemies()
    {
        // Create enemies to fulfil demand
        var totalDPS = GetDPS();

        var lastOut = new DMGWalker(this);

        if (dmgOutputs.Count > 0)
        {
            var targetStart = GetTargetOffset(dmgOutputs[0].Time);

            lastOut.SkipToEnemy(targetStart);
        }


        for (var i = 0; i < dmgOutputs.Count; i++)
        {
            var output = dmgOutputs[i];
            var dmg = towers[output.TowerId].Damage;

            if (!lastOut.HasEnemy)
            {
                // Enemy types are drawn by SelectRandom from index 0 up to the bound given by
                // GetMaxEnemy, so types that the current DPS can't kill quickly are limited.
                var maxId = GetMaxEnemy(totalDPS);
                var enemy = Enemies.SelectRandom(0, maxId);
                var hpTime = enemy.HP / totalDPS;

                var spawnData = new SpawnData()
                {
                    DieTime = float.MaxValue,
                    Enemy = UnityExt.Instantiate(enemy, transform, true, true),
                    HPRemaining = enemy.HP,
                    Walker = Pathing ? Pathing.BeginWalker() : default(Pathing.Walker)
                };

                spawnData.Enemy.Initialise(this);
                // New enemies start hidden at the path start and are shown once they begin
                // walking.
                spawnData.Enemy.gameObject.SetActive(false);
                spawnData.Enemy.transform.position = spawnData.Walker.GetPosition(0);

                // Randomly flip enemy
                if (spawnData.Enemy.EnableFlip && UnityEngine.Random.value < 0.5f)
                {
                    // The flip negates the x scale of the animator's transform.
                    spawnData.Enemy.Animator.transform.localScale
                        = Vector3.Scale(spawnData.Enemy.Animator.transform.localScale, new Vector3(-1, 1, 1));
                }

                spawns.Add(spawnData);
            }

            // The index is taken before Increment, which advances EnemyId when the enemy is
            // finished. This lets DieTime be written to the enemy that died.
            var refId = lastOut.EnemyId;

            if (lastOut.Increment(dmg)) // Next target
            {
                var spawnData = spawns[refId];

                spawnData.DieTime = output.Time;

                spawns[refId] = spawnData;
            }
        }

        // Remove stale enemies
        if (spawns.Count - lastOut.EnemyId > 2)
        {
            // When more than two spawned enemies lie at or beyond the cursor's final position, the
            // front enemy is removed. At most one is removed per update.
            var spawnData = spawns[0];

            KillEnemy(spawnData.Enemy);

            spawns.RemoveAt(0);
        }

        // Move spawned enemies
        for (var i = 0; i < spawns.Count; i++)
        {
            var data = spawns[i];
            // This is the time until the queued shot that kills the enemy, which stays huge while
            // no such shot is known.
            var timeRemaining = data.DieTime - Stage.dtime;

            if (timeRemaining < 0 || (data.Walker.IsValid && data.Walker.IsAtEnd))
            {
                KillEnemy(data.Enemy);

                spawns.RemoveAt(i--);
                continue;
            }

            if (data.Walker.IsValid)
            {
                var rem = data.Walker.EstimateRemaining();

                var hitTd = Stage.time - data.Enemy.GetLastHitTime();
                // actWalk is the time needed to walk to 2.5 units before the path end, minus the
                // time left before death. When positive, the enemy starts walking. With 12.5 units
                // left at speed 2 and death in 3 seconds, actWalk is 5 - 3 = 2. The step blends a
                // per-frame walk, slowed for 0.5 seconds after a hit, toward actWalk with weight
                // deltaTime / 2, and then scales by speed.
                var actWalk = (rem - 2.5f) / data.Enemy.Speed - timeRemaining;

                if (actWalk > 0)
                {
                    data.Enemy.gameObject.SetActive(true);
                    data.Walker.MoveForward(Mathf.Lerp(Time.deltaTime * Mathf.InverseLerp(0.0f, 0.5f, (float)hitTd), (float)actWalk,
                        Mathf.Clamp01(Time.deltaTime / 2f)) * data.Enemy.Speed);
                }

                if (data.Enemy.gameObject.activeSelf)
                {
                    data.Walker.PushToTransform(data.Enemy.transform, 1);
                    // The hit offset is added after the walker has placed the enemy, so it doesn't
                    // build up along the path.
                    data.Enemy.transform.localPosition += data.Enemy.GetHitDelta(Stage.dtime);
                }
            }
            else
            {
                // With no path, the enemy sits at z = speed times time remaining, so it reaches 0
                // as its death time arrives. It bobs up to 0.1 units high and faces backward.
                var pos = data.Enemy.transform.localPosition;

                pos.y = 0.1f * (float)Math.Abs(Math.Sin(timeRemaining * Mathf.PI * 2));
                pos.z = (float)(data.Enemy.Speed * timeRemaining);

                data.Enemy.transform.localPosition = pos;
                data.Enemy.transform.localRotation = Quaternion.LookRotation(Vector3.back);
            }

            spawns[i] = data;
        }

        for (var i = 0; i < killedEnemies.Count; i++)
        {
            var dyingEnemy = killedEnemies[i];
            var enemy = dyingEnemy.Enemy;
            var t = enemy.transform;
            var eTime = Time.time - dyingEnemy.DeathTime;
            
            if (eTime < 0)
            {
                var pos = t.position;

                pos.y = Mathf.Lerp(pos.y, 0.0f, Easing.StatefulPowerIn(eTime + 0.6f, Time.deltaTime, 0.3f, 2));
                pos += -t.forward * Time.deltaTime * (4f * -eTime / 0.6f);

                t.position = pos;
            }
            else
            {
                var pos = t.localPosition;

                // Once a dead enemy has moved more than 5 local units sideways, it is destroyed
                // and dropped from the list.
                if (Mathf.Abs(pos.x) > 5)
                {
                    Destroy(enemy.gameObject);
                    killedEnemies.RemoveAt(i--);
                    continue;
                }

                // The enemy turns away from the side it is on through two eased 60 degree yaws on
                // top of 180. It walks forward at a speed that ramps up to 2.5 units per second
                // over half a second.
                var multi = t.localPosition.x < 0 ? 1 : -1;

                t.rotation = Quaternion.AngleAxis(180 + Easing.PowerInOut(0, multi * 60, 2, Mathf.InverseLerp(0.1f, 0.45f, eTime))
                    + Easing.PowerInOut(0, multi * 60, 2, Mathf.InverseLerp(0.1f, 1.2f, eTime)), Vector3.up);
                t.position += t.forward * Time.deltaTime * 2.5f * Mathf.InverseLerp(0.0f, 0.5f, eTime);

                // Only this frame's change in hit offset is added, so knockback keeps moving the
                // enemy without being counted twice.
                t.localPosition += enemy.GetHitDelta(Stage.dtime) - enemy.GetHitDelta(Stage.dtime - Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Enemies with Bones go to the BoneRenderer with the flat direction from the tower, or a zero
    /// direction when no tower is given. Other enemies are queued for the walk-off animation.
    /// </summary>
    private void KillEnemy(Enemy enemy, ETower tower = null)
    {
        if (enemy.Bones != null)
        {
            var shootDir = tower == null ? Vector3.zero : enemy.transform.position - tower.transform.position;

            shootDir.y = 0;

            BoneRenderer.NotifyDeath(enemy, shootDir.normalized);
        }
        else
        {
            killedEnemies.Add(new KilledEnemy()
            {
                DeathTime = Time.time,
                Enemy = enemy
            });
        }
    }

    private int GetTargetOffset(double time)
    {
        return 0;
    }

    /// <summary>
    /// Returns the first index from 1 upward whose HP exceeds six seconds of total DPS, or
    /// Enemies.Length if there is none. With DPS 10 and HPs 20, 50 and 80, index 1 (50) passes and
    /// index 2 (80 &gt; 60) stops the loop, so the result is 2. Index 0 is never tested.
    /// </summary>
    private int GetMaxEnemy(float dps)
    {
        var id = 1;
        for (; id < Enemies.Length; id++)
        {
            if (Enemies[id].HP > dps * 6)
                break;
        }

        return id;
    }

    /// <summary>
    /// Destroys every dead and live enemy object at once, with no death animation.
    /// </summary>
    public override void Clear()
    {
        dmgOutputs.Clear();
        
        for (var i = 0; i < killedEnemies.Count; i++)
            Destroy(killedEnemies[i].Enemy.gameObject);

        killedEnemies.Clear();

        while (spawns.Count > 0)
        {
            Destroy(spawns[spawns.Count - 1].Enemy.gameObject);
            spawns.RemoveAt(spawns.Count - 1);
        }
    }

    /// <summary>
    /// Subtracts the tower's Damage from the enemy's simulated HP and notifies the enemy of the hit
    /// and its HP fraction. At zero or below, the enemy is removed from spawns. The return value is
    /// one shot's income, IncomePerShot times the income factor.
    /// </summary>
    private ResourceSet ApplyDamage(int spawnId, int laneId, double time)
    {
        var tower = towers[laneId];
        var dmg = tower.Damage;

        // The camera shake runs only while this object is active in the hierarchy.
        if (gameObject.activeInHierarchy)
            Scene.Instance.CameraManager.Shake(tower.Tower.Type.ShootShake, 0.2f);

        // Give player his income
        var dtot = new ResourceSet(Currency.Standard, 0);

        // Hit the sim
        var spawn = spawns[spawnId];

        var damage = Mathf.Min(spawn.HPRemaining, dmg) / spawn.Enemy.HP;

        spawn.HPRemaining -= dmg;

        spawn.Enemy.NotifyHit(tower.Tower, time);
        // spawn is a struct copy, so the new HP must be written back before the list is read
        // again.
        spawns[spawnId] = spawn;

        var game = Game.Instance;
        dtot += tower.Tower.Type.IncomePerShot * game.Technology.State.StandardIncomeFactor;

        var direction = spawns[spawnId].Enemy.transform.position - tower.Tower.transform.position;
        direction.y = 0;
        direction.Normalize();

        spawn.Enemy.NotifyHPUpdate(spawns[spawnId].HPRemaining / spawn.Enemy.HP, direction);

        // Die?
        if (spawns[spawnId].HPRemaining <= 0)
        {
            KillEnemy(spawn.Enemy, tower.Tower);

            // Removing the enemy shifts later spawns down one index. ApplyDamages relies on this
            // count drop to record a kill.
            spawns.RemoveAt(spawnId);
        }

        // The popup and the zoomer effect appear only for positive income on a visible stage.
        if (dtot.Amount > 0 && IsVisible)
        {
            if (IncomePrefab != null)
                IncomePrefab.Create(tower.Tower.transform, tower.Tower.GetIncomePosition(), dtot);

            var camera = Scene.Instance.CameraManager;
            if (DamageEffect != null && DamageEffect.enabled)
            {
                var position = spawn.Enemy.transform.position;
                position.y = 0.5f;

                DamageEffect.AddInstance(
                    new ResourceZoomer.ZoomInitData(camera.MainCamera, position, 0)
                        .SetCount_Resource(dtot)
                        .SetTimes(0, 1, 0.5f)
                        .SetBounce(new Vector3(1, 0, 1), direction * 0.5f));
            }
        }

        return dtot;
    }

    /// <summary>
    /// The search starts at dtime with TowerId -1. Since no tower index is at most -1, a shot
    /// exactly at dtime is still included.
    /// </summary>
    public DamageOutput GetFirstOutput()
    {
        return GetNextOutput(new DamageOutput() { Time = Stage.dtime, TowerId = -1 });
    }

    /// <summary>
    /// For each attacking tower, finds its next attack at or after last.Time and returns the
    /// earliest one. The strict less-than gives ties to the lower index. Towers at or below
    /// last.TowerId skip an attack exactly at last.Time, so ties come out in index order: if towers
    /// 0 and 2 both fire at 4, the first call returns tower 0, and the next still finds tower 2 at
    /// 4. TowerId stays -1 when no tower is attacking.
    /// </summary>
    public DamageOutput GetNextOutput(DamageOutput last)
    {
        var minOutput = new DamageOutput() { TowerId = -1 };

        for (var i = 0; i < towers.Count; i++)
        {
            var tower = towers[i].Tower;

            if (!tower.IsAttacking)
                continue;

            var attackId = GetNextAttackId(tower, last.Time, i <= last.TowerId);
            var time = GetAttackTime(tower, attackId);

            if (minOutput.TowerId == -1 || time < minOutput.Time)
            {
                minOutput = new DamageOutput()
                {
                    TowerId = i,
                    Time = time,
                };
            }
        }
        
        return minOutput;
    }
}
