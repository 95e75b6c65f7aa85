/*
 * A draggable tower entity that, each LateUpdate, asks the stage's schedule manager for its next
 * target and eases its Pivot toward it within the allowed rotation axes. It also drives its
 * projectile component and its "Shoot" animation from a shared shot phase. Initialise registers
 * the tower with the schedule manager and seeds that phase; Uninitialise deregisters it and shuts
 * the projectiles down before the base teardown. Merging two towers of the same type picks the
 * stage's next type, or the first type of the next stage, then creates the result and either
 * animates or destroys both sources.
 */
using System;
using UnityEngine;

public class ETower : Entity, IEntityDraggable
{
    /// <summary>
    /// Assigned at runtime. If it is still null when Awake runs, the object deactivates itself, and
    /// ShootInterval, Damage, DPS and GetIncomePosition all read it.
    /// </summary>
    [NonSerialized]
    public TowerType Type;

    /// <summary>
    /// Aiming is skipped when this is null, and projectiles then use the tower's own position as
    /// their pivot.
    /// </summary>
    public Transform Pivot;
    public Transform IncomePivot;
    public Transform Base;
    public Transform[] FragmentLocations;
    [NonSerialized]
    public string[] FragmentNames;

    public BakedFragmentData BakedFragmentData;
    public TProjectile _Projectiles;
    public Animator Animator;
    public ShadowProject[] Shadows;

    /// <summary>
    /// Both axes are allowed by default; clearing either one limits the aim computed in LateUpdate.
    /// </summary>
    public RotationConstraints Rotation = new RotationConstraints {
        Horizontal = true,
        Vertical = true,
    };

    /// <summary>
    /// Filled once in Awake, so renderers added later are not toggled by SetVisible; it stays null
    /// if Awake returned early for a null Type.
    /// </summary>
    private MeshRenderer[] Renderers;

    public bool RequireShootCmd;
    public bool RequireLiftCmd;

    [NonSerialized]
    private float dragTime;
    [NonSerialized]
    private bool isDragging;

    [NonSerialized]
    private float attackTime;
    [NonSerialized]
    private bool isAttacking = true;
    [NonSerialized]
    private float shootPhase;

    private Enemy lastTarget;
    /// <summary>
    /// The dtime at which lastTarget last changed, including a change to null; the aiming ease
    /// restarts from it.
    /// </summary>
    private double lastTargetTime;

    public ETower()
    {
        EnableTapInteract();
    }

    public Stage Stage
    {
        get { return (Stage)Container; }
    }

    /// <summary>
    /// The pivot's rotation relative to the tower root, captured in Awake and reapplied after every
    /// aim so the model keeps its rest orientation.
    /// </summary>
    public Quaternion Pivot_Rotation {get; private set;}
    public Vector3 Pivot_LScale {get; private set;}

    public bool IsDragging
    {
        get { return isDragging; }
    }

    public float TimeSinceDragging
    {
        get { return Time.time - dragTime; }
    }

    public bool IsAttacking
    {
        get { return isAttacking; }
    }

    public float TimeSinceAttacking
    {
        get { return Time.time - attackTime; }
    }

    public float ShootPhase
    {
        get { return shootPhase; }
    }

    public float ShootInterval
    {
        get { return Type.ShootInterval; }
    }

    public float Damage
    {
        get { return Type.Damage; }
    }

    public float DPS
    {
        get { return Type.DPS; }
    }

    public void Awake()
    {
        if (Type == null) {
            gameObject.SetActive(false);
            return;
        }

        if (Pivot != null) {
            Pivot_Rotation = Quaternion.Inverse(transform.rotation) * Pivot.rotation;
            Pivot_LScale = Pivot.localScale;
        }

        if (_Projectiles != null)
        {
            _Projectiles.Initialise();
        }

        Renderers = GetComponentsInChildren<MeshRenderer>();
    }

    public void SetVisible(bool enabled)
    {
        for (int i = 0; i < Renderers.Length; i++)
        {
            Renderers[i].enabled = enabled;
        }
    }

    public override void Initialise(EntityContainer container)
    {
        base.Initialise(container);

        var stage = Stage;
        if (stage.ScheduleManager != null)
        {
            stage.ScheduleManager.RegisterTower(this, true);
        }

        // Towers created more than a second after container activation get time + 0.4 wrapped into
        // [0, ShootInterval): time 7.3 with interval 2 gives 1.7. Towers present at activation get
        // random phases, which spreads out their shots.
        if (container.TimeSinceActivation > 1f)
        {
            shootPhase = Mathf.Repeat(time + 0.4f, ShootInterval);
        }
        else
        {
            shootPhase = UnityEngine.Random.value * ShootInterval;
        }
    }

    public override void Uninitialise()
    {
        var stage = Stage;
        if (stage.ScheduleManager != null)
        {
            stage.ScheduleManager.RegisterTower(this, false);
        }

        if (_Projectiles != null)
        {
            _Projectiles.Uninitialise();
        }

        base.Uninitialise();
    }

    public Enemy GetEnemy()
    {
        return lastTarget;
    }

    public void LateUpdate()
    {
        var timeToHit = 0d;

        var stage = Stage;
        if (isAttacking)
        {
            // Without a schedule manager, timeToHit stays 0 and the target is null.
            Enemy enemy = (stage.ScheduleManager != null) ? (stage.ScheduleManager.GetNextEnemy(this, out timeToHit)) : null;
            if (enemy != lastTarget)
            {
                lastTarget = enemy;
                // Restarting lastTargetTime makes the eased turn below begin again for each new
                // target.
                lastTargetTime = dtime;
            }

            if (enemy != null && Pivot != null)
            {
                Quaternion fromRot, toRot;
                fromRot = transform.rotation;
                toRot = Quaternion.LookRotation(enemy.transform.position - transform.position, Vector3.up);

                // Constrain rotation
                toRot = Quaternion.Inverse(fromRot) * toRot;

                // toRot is now relative to the tower root. With Horizontal off, the aim keeps its
                // up vector w, but forward is rebuilt as right × w, which removes yaw and leaves
                // only tilt.
                if (!Rotation.Horizontal)
                {
                    var w = toRot * Vector3.up;
                    toRot = Quaternion.LookRotation(Vector3.Cross(Vector3.right, w), w);
                }

                // With Vertical off, forward is flattened onto the XZ plane, which drops pitch.
                if (!Rotation.Vertical)
                {
                    toRot = Quaternion.LookRotation(Vector3.Scale(new Vector3(1f, 0f, 1f), toRot * Vector3.forward), Vector3.up);
                }

                // The blend is driven by the time since the target changed, so each retarget eases
                // in afresh.
                var blend = Easing.StatefulPowerInOut((float)(dtime - lastTargetTime), Time.deltaTime, 1, 2);

                // Converts the root-relative aim into the pivot parent's space before the rest
                // offset is applied.
                toRot = Quaternion.Inverse(Pivot.parent.rotation) * fromRot * toRot;

                toRot = toRot * Pivot_Rotation;
                Pivot.localRotation = Quaternion.Lerp(Pivot.localRotation, toRot, blend);
            }

            // Seconds until the scheduled hit. A hit time already in the past, including the zero
            // left when there is no manager, becomes 100.
            var enemyDT = timeToHit - dtime;
            if (enemyDT < 0) {
                enemyDT = 100;
            }

            var pivotPos = (Pivot != null) ? (Pivot.position) : (transform.position);
            if (_Projectiles != null)
            {
                _Projectiles.SetTime(enemyDT, 0.5f, ShootInterval, enemy, pivotPos);
            }
        }
        else
        {
            // When not attacking, the pivot eases back to its rest orientation, timed from the
            // last attack switch, and the projectiles get zero time and no enemy.
            if (Pivot != null) {
                var fromRot = transform.rotation;
                var toRot = Quaternion.identity;
                toRot = Quaternion.Inverse(Pivot.parent.rotation) * fromRot * toRot;
                toRot = toRot * Pivot_Rotation;

                Pivot.localRotation = Quaternion.Lerp(Pivot.localRotation, toRot, Easing.StatefulPowerInOut(TimeSinceAttacking, Time.deltaTime, 0.5f, 2));
            }

            if (_Projectiles != null)
            {
                _Projectiles.SetTime(0f, 0.5f, ShootInterval, null, Vector3.zero);
            }
        }

        if (Animator != null && Animator.isActiveAndEnabled)
        {
            var ani = Animator.GetCurrentAnimatorStateInfo(0);
            if (ani.IsName("Shoot"))
            {
                if (isAttacking)
                {
                    // Position within the current shot cycle. Flooring makes negatives wrap
                    // upward: dtime 10.5, phase 1.7 and interval 2 give 8.8 − 8 = 0.8.
                    var dt = dtime - ShootPhase;
                    dt -= Math.Floor(dt / ShootInterval) * ShootInterval;
                    var phase = (float)(dt);

                    // mod instafixer
                    var err = phase/ShootInterval - ani.normalizedTime % 1;
                    // The gap between the expected and actual normalized time is wrapped to the
                    // nearest cycle and converted to seconds. Expected 0.4 against a
                    // normalizedTime of 2.3 gives 0.1 cycles; on a 1 s clip that exceeds 0.05 s,
                    // so the clip jumps to 0.4.
                    err = (err - Mathf.Round(err)) * ani.length;
                    if (Mathf.Abs(err) > 0.05f) {
                        Animator.Play(ani.shortNameHash, 0, phase/ShootInterval);
                    }
                }
                else if (ani.normalizedTime > 0.05f)
                {
                    // When idle, the Shoot state is rewound to its start, and the speed set below
                    // freezes it there.
                    Animator.Play(ani.shortNameHash, 0, 0);
                }

                Animator.speed = (isAttacking) ? (1) : (0);
            }
        }

        // Spawn scale is eased over the first 0.3 seconds since spawn; after that InverseLerp
        // clamps the progress at 1.
        transform.localScale = Vector3.one * Easing.PowerOut(0.3f, 1, 3, Mathf.InverseLerp(0f, 0.3f, TimeSinceSpawn));
    }

    /// <summary>
    /// Wraps a fragment id onto the baked locations: id 7 with 5 locations gives 2. Returns -1 when
    /// there are none; negative ids stay negative.
    /// </summary>
    private int TransformFragId(int fragId)
    {
        var count = GetFragmentLocationsCount();
        if (count == 0)
            return -1;

        return fragId % count;
    }

    /// <summary>
    /// "Fragment (12)" becomes "12". A name without the prefix is cut at its first ")".
    /// </summary>
    public static string GetFragmentName(string name)
    {
        if (name.StartsWith("Fragment ("))
            name = name.Substring("Fragment (".Length);

        var parenOffset = name.IndexOf(")");
        if (parenOffset >= 0)
            name = name.Substring(0, parenOffset);

        return name;
    }
        
    public TowerFragmentData.FragmentLocation GetFragmentLocation(int fragId)
    {
        fragId = TransformFragId(fragId);

        return new TowerFragmentData.FragmentLocation(fragId, this);
    }

    public int GetFragmentLocationsCount()
    {
        return BakedFragmentData.Parents.Length;
    }

    public bool CanMerge(ETower other)
    {
        return other != null && other != this && Type == other.Type;
    }

    /// <summary>
    /// Takes the next type in this stage. After the stage's last type, it takes the first type of
    /// the following stage, and Type is null if that stage has no TowerTypes.
    /// </summary>
    public MergeParameters GetMergeResult(ETower other)
    {
        var stage = Stage;
        var newType = stage.TowerTypes.GetNext(Type);
        if (newType == null)
        {
            var worldE = stage.World as WEarth;
            stage = worldE.GetNextStage(stage);
            newType = (stage.TowerTypes != null) ? (stage.TowerTypes.GetFirst()) : (null);
        }

        return new MergeParameters {
            Stage = stage,
            Type = newType,
            IsNextStage = Stage != stage,
        };
    }

    // Merges towers and gets the new tower and merge-anim
    public MergeParameters Merge(ETower other, MergeParameters result, ESlot slot = null)
    {
        // Both sources leave registration at once; they are destroyed later, either directly below
        // or through the merge animation.
        Deregister();
        other.Deregister();

        var stage = result.Stage;

        var hasOccurred = false;
        if (result.Type != null)
        {
            // Create merge target
            var newType = result.Type;
            var towerResult = new Stage.TowerCreateParameters {
                Currency = Currency.Free,
                TowerType = newType,
            };

            towerResult = stage.CreateTower(towerResult);

            var newT = towerResult.Out_Tower;
            // The result is placed midway only when it stays in this tower's stage; a next-stage
            // tower keeps CreateTower's placement.
            if (stage == Container)
            {
                newT.transform.position = (transform.position + other.transform.position) * 0.5f;
                newT.transform.rotation = Quaternion.Lerp(transform.rotation, other.transform.rotation, 0.5f);
            }

            result.Out_IsNew = towerResult.Out_IsNew;
            result.Out_Tower = newT;
            hasOccurred = true;
        }

        // Reaching the stage at index 3 also levels the castle and counts as a merge even with no
        // new type.
        if (result.Stage == Game.Earth.Stages[3]) {
            Game.LevelCastle();
            hasOccurred = true;
        }

        result.HasOccurred = hasOccurred;

        // Track achievements
        Game.NotifyTowerMerge(this, other, result);

        // When animating, the sources are handed to the merge animation instead of being destroyed
        // here. The showoff plays only for a newly seen type before any prestige.
        if (result.Animate)
        {
            result.Out_Anim = Game.BeginMergeAnimation(result.Out_Tower, other, this);

            if (result.Out_Tower != null && result.Out_IsNew && Game.Stats.PrestigeCount == 0)
            {
                Game.BeginShowoffAnimation(result.Out_Tower, 1f);
            }
        }
        else
        {
            other.Destroy();
            Destroy();
        }

        return result;
    }

    public struct MergeParameters
    {
        public Stage Stage;
        public TowerType Type;
        public bool Animate;
        public bool IsNextStage;

        public bool Out_IsNew;
        public ETower Out_Tower;
        public Anim_Merge Out_Anim;
        public bool HasOccurred;

        public bool GetCanMerge()
        {
            // Only a move to the next stage can be refused, and only when that stage lacks tower
            // space.
            if (IsNextStage && !Stage.HasTowerSpace()) {
                return false;
            }

            return true;
        }
    }

    [Serializable]
    public struct RotationConstraints
    {
        public bool Horizontal;
        public bool Vertical;
    }

    public override bool NotifyTapped(Ray ray)
    {
        // A tap restarts the shot cycle at the current time.
        shootPhase = time;
        return base.NotifyTapped(ray);
    }

    public override void NotifyDragging(bool dragging)
    {
        // Re-parent
        var srcSlot = StageSlottedExt.TryGetSlotForEntity(Stage, this);
        if (srcSlot != null)
        {
            // The tower is parented to the container while dragged and returns to its slot pivot
            // on release, keeping its world pose.
            transform.SetParent((dragging) ? (Container.transform) : (srcSlot.Pivot), true);
        }

        dragTime = Time.time;
        isDragging = dragging;

        if (Animator != null && RequireLiftCmd)
        {
            Animator.SetBool("Hold", dragging);
            Animator.Play("Lift");
        }

        base.NotifyDragging(dragging);
    }

    public void SetAttacking(bool attacking)
    {
        // attackTime changes only on a real switch, so TimeSinceAttacking measures from the last
        // change.
        if (isAttacking == attacking)
            return;

        isAttacking = attacking;
        attackTime = Time.time;
    }

    public Vector3 GetIncomePosition()
    {
        var transform = (IncomePivot != null) ? (IncomePivot) : (this.transform);
        // Offset up by Type.IncomeOffsetY in the local space of IncomePivot, or of the tower
        // itself when none is set.
        return transform.TransformPoint(0, Type.IncomeOffsetY, 0);
    }
}
