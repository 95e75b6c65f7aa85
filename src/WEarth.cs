/*
 * Runs a world made of several stages, one selected at a time, and animates moves between them.
 * stageId is the selected stage, and stageIdF is a float position that Update eases toward it each
 * frame. A sound plays whenever stageIdF crosses a whole stage number. camStage is the stage whose
 * object is shown and whose camera is pushed. Other members sum income, forward sim updates, map
 * tower types to ids across stages and write state to a serializer.
 */
using UnityEngine;

public class WEarth : World
{
    public Stage[] Stages;

    private float stageChangeTime;

    public Sequence_StageTransition StageTransition;
    public PhoenixManager PhoenixManager;
    public AudioSourceRandomizer Sound_WooshIn;
    public AudioSourceRandomizer Sound_WooshOut;

    private int stageId = -1;
    private float stageIdF = -1;

    /// <summary>
    /// Can lag behind stageId while an animated change runs, since only non-animated changes switch
    /// it directly.
    /// </summary>
    private int camStage = -1;

    public override Camera Camera
    {
        get
        {
            if (Stage == null)
            {
                return null;
            }
            return Stage.Camera;
        }
    }

    public float TimeSinceStageChange
    {
        get
        {
            return Time.time - stageChangeTime;
        }
    }

    public int StageId
    {
        get
        {
            return stageId;
        }
    }

    public override Stage Stage
    {
        get
        {
            return stageId >= 0 ? Stages[stageId] : null;
        }
    }

    public float StageIdF
    {
        get
        {
            return stageIdF;
        }
        // Setting also restarts TimeSinceStageChange from 0.
        set
        {
            stageIdF = value;
            stageChangeTime = Time.time;
        }
    }

    /// <summary>
    /// Every stage starts hidden, and camStage stays -1 until SetCameraStage shows one.
    /// </summary>
    public void Initialise()
    {
        for (int a = 0; a < Stages.Length; a++)
        {
            Stages[a].gameObject.SetActive(false);
            Stages[a].Initialise(this);
        }
    }

    /// <summary>
    /// Activates stage at given index
    /// </summary>
    /// <param name="id">Index of the stage</param>
    public void SetActiveStageId(int id, bool animate = false)
    {
        // An id past the end means no stage. A repeated id returns without notifying anyone.
        if (id >= Stages.Length)
        {
            id = -1;
        }
        if (stageId == id)
        {
            return;
        }
        var oldStage = Stage;
        // Without animation, or when starting from no stage, the position and camera jump at once;
        // otherwise Update eases stageIdF toward the new id.
        if (stageId == -1 || !animate)
        {
            stageIdF = id;
            SetCameraStage(id);
        }
        stageId = id;

        // Spacey is because we may interrupt animation
        float stageDuration = (1 - Mathf.Clamp01(Mathf.Abs(1f - TimeSinceStageChange / 0.25f))) * 0.25f;
        // Let t be TimeSinceStageChange. A t of 0.1 stays 0.1, a t of 0.4 becomes 0.1 (mirrored
        // around 0.25), and a t of 0.5 or more restarts at 0.
        stageChangeTime = Time.time - stageDuration;

        var newStage = Stage;
        NotifyStageChanged(oldStage, newStage);
    }

    /// <summary>
    /// Activates the given stage
    /// </summary>
    /// <param name="stage">The stage to activate</param>
    public void SetActiveStage(Stage stage, bool animate = false)
    {
        int id = ArrayExt.IndexOf(Stages, stage);
        SetActiveStageId(id, animate);
    }

    /// <summary>
    /// Marks the stage change as already finished
    /// </summary>
    public void ForceStageChangeQuick()
    {
        // Spacey is for animation
        stageChangeTime = Time.time - 0.25f;
    }

    /// <summary>
    /// Notifies current stage on world change
    /// </summary>
    public void NotifyStageChanged()
    {
        // The current stage is both old and new, so it gets a deactivation followed by an
        // activation.
        NotifyStageChanged(Stage, Stage);
    }

    /// <summary>
    /// The phoenix manager is cleared on every change, before the stages are told.
    /// </summary>
    private void NotifyStageChanged(Stage oldStage, Stage newStage)
    {
        if (PhoenixManager != null)
        {
            PhoenixManager.Clear();
        }
        if (oldStage != null)
        {
            oldStage.NotifyActivation(false);
        }
        if (newStage != null)
        {
            newStage.NotifyActivation(true);
        }
    }

    /// <summary>
    /// Sums all stages, whether active or not.
    /// </summary>
    public float EstimateIncomePerSecond_Base()
    {
        float res = 0;
        for (int a = 0; a < Stages.Length; a++)
        {
            res += Stages[a].EstimateIncomePerSecond();
        }
        return res;
    }

    /// <summary>
    /// The old camera is popped and its stage hidden before the new stage is shown and its camera
    /// pushed; -1 leaves no stage shown.
    /// </summary>
    public void SetCameraStage(int stageId)
    {
        if (camStage == stageId)
        {
            return;
        }
        if (camStage >= 0)
        {
            var oldStage = Stages[camStage];
            Singleton<Scene>.Instance.CameraManager.PopCamera(oldStage.Camera);
            oldStage.gameObject.SetActive(false);
        }
        camStage = stageId;
        if (camStage >= 0)
        {
            var nextStage = Stages[camStage];
            nextStage.gameObject.SetActive(true);
            Singleton<Scene>.Instance.CameraManager.PushCamera(nextStage.Camera);
        }
    }

    public void Update()
    {
        // Moving from 1 toward 2, floor(stageIdF - 0.001) goes from 0 to 1 once stageIdF passes
        // 1.001, which plays WooshOut. Moving down uses 0.999 the same way and plays WooshIn.
        float offset = stageIdF < stageId ? 0.001f : 0.999f;
        
        int oldFloor = Mathf.FloorToInt(stageIdF - offset);
        stageIdF = Mathf.Lerp(stageIdF, stageId, Easing.StatefulPowerInOut(TimeSinceStageChange, Time.deltaTime));
        int newFloor = Mathf.FloorToInt(stageIdF - offset);

        if (newFloor > oldFloor)
        {
            Sound_WooshOut.PlayOrNull();
        }
        else if (newFloor < oldFloor)
        {
            Sound_WooshIn.PlayOrNull();
        }

        StageTransition.UpdateCamera();
    }

    public override void SimUpdate(ref SimTime dt)
    {
        // Every stage is updated, not only the active one.
        base.SimUpdate(ref dt);
        for (int a = 0; a < Stages.Length; a++)
        {
            Stages[a].SimUpdate(ref dt);
        }
    }

    /// <summary>
    /// stage must not be the last one. A stage not found in Stages yields Stages[0].
    /// </summary>
    public Stage GetNextStage(Stage stage)
    {
        int idx = System.Array.IndexOf(Stages, stage);
        return Stages[idx+1];
    }

    /// <summary>
    /// Find the greatest tower spot filled at current world level
    /// </summary>
    public int ComputeMaxTowerId()
    {
        // Stages are scanned from last to first, and the scan stops at the first stage holding any
        // tower, so lower stages never count.
        int tmax = -1;
        for (int a = Stages.Length-1; a >= 0; a--)
        {
            Stage stage = Stages[a];
            for (int b = 0; b < stage.Entities.Count; b++)
            {
                ETower tower = stage.Entities[b] as ETower;
                if (tower == null)
                { continue; }
                int tid = stage.TowerTypes.GetId(tower.Type);
                if (tid > tmax)
                {
                    tmax = tid;
                }
            }
            if (tmax >= 0)
            {
                return tmax;
            }
        }
        return -1;
    }

	public int GetTowerTypeId(TowerType item)
    {
        return GetTowerTypeId(item, out Stage _);
    }

	/// <summary>
	/// When nothing matches in a non-empty Stages, stage ends as Stages[0], not null.
	/// </summary>
	public int GetTowerTypeId(TowerType item, out Stage stage)
    {
        stage = null;
        for (int a = Stages.Length-1; a >= 0; a--)
        {
            stage = Stages[a];
            if (stage.TowerTypes == null)
            { continue; }
            int ret = stage.TowerTypes.GetId(item);
            if (ret >= 0)
            {
                return ret;
            }
        }
        return -1;
    }

    /// <summary>
    /// Meant for a using block: construction remembers the stage and switches to none, and Dispose
    /// switches back. A nested hold remembers -1 and restores -1.
    /// </summary>
    public struct StageChangeHold : System.IDisposable
    {
        public readonly WEarth World;
        public int OldStageId;
        public static int HoldCount;

        public StageChangeHold(WEarth world)
        {
            HoldCount++;
            World = world;
            OldStageId = world.StageId;
            World.SetActiveStageId(-1);
        }

        public void Dispose()
        {
            World.SetActiveStageId(OldStageId);
            HoldCount--;
        }
    }

    public void DeltaStage(int stageD, bool animate = false)
    {
        // The id is clamped, so from no stage (-1) a delta of 1 selects stage 0.
        SetActiveStageId(Mathf.Clamp(StageId + stageD, 0, Stages.Length - 1), animate);
    }

    public override void Prestige()
    {
        base.Prestige();
        for (int a = 0; a < Stages.Length; a++)
        {
            Stages[a].Prestige();
        }
        SetActiveStageId(0);
    }

    public static void Serialize(Serializer serializer, WEarth world)
    {
        var stages = world == null ? null : world.Stages;
        // Always writes four stages, so Stages needs at least four. A null world writes null
        // stages and stage id 0.
        for (int a = 0; a < 4; a++)
        {
            global::Stage.Serialize(serializer, stages == null ? null : stages[a]);
        }
        byte val = (byte)(world == null ? 0 : world.StageId);
        serializer.Serialize(ref val);
    }

    public int GetTowerCount()
    {
        for (int a = Stages.Length - 1; a >= 0; a--)
        {
            var tt = Stages[a].TowerTypes;
            if (tt != null)
            {
                // Tower ids in a stage run from BaseIndex to BaseIndex plus Towers.Length minus 1,
                // so this is one past the highest id.
                return tt.BaseIndex + tt.Towers.Length;
            }
        }
        return -1;
    }

    public TowerType GetTowerType(int towerId)
    {
        for (int a = Stages.Length - 1; a >= 0; a--)
        {
            var tt = Stages[a].TowerTypes;
            if (tt == null)
            {
                continue;
            }
            // Example: with BaseIndex 10, towerId 12 is Towers[2]. towerId must be below
            // GetTowerCount().
            if (tt.BaseIndex <= towerId)
            {
                return tt.Towers[towerId - tt.BaseIndex];
            }
        }
        return null;
    }

    public int GetTowerId(TowerType type)
    {
        return GetTowerId(type, out int dummy);
    }

    /// <summary>
    /// Scans from the first stage up, unlike GetTowerTypeId. stageId stays 0 when nothing matches.
    /// </summary>
    public int GetTowerId(TowerType type, out int stageId)
    {
        stageId = 0;
        for (int a = 0; a < Stages.Length; a++)
        {
            var tt = Stages[a].TowerTypes;
            if (tt == null)
                { continue; }
            int id = tt.GetId(type);
            if (id >= 0)
            {
                stageId = a;
                return id;
            }
        }
        return -1;
    }
}
