/*
 * Plays out a quest as a character walking between placed entities, round by round. BeginQuest
 * stores the start time, fetches the run outcome from the game and resets the totals. Each Update,
 * once the current round's interactions are used up, ComputeRun builds the next round's timeline,
 * starting where the previous round ended. A two-stage cursor (runProgress, runEntityStage) then
 * steps through that timeline on the quest clock, moving the character and depositing resources.
 * Update also eases the panel and begin button in and out, and shows ResultsUI after the final
 * round; UITQuestResult reads TotalScraps and TotalGems.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITQuest : UITab
{
    /// <summary>
    /// Speed in anchored-position units per second; a 400-unit gap between two sit anchors takes 2
    /// seconds to walk.
    /// </summary>
    private const float WalkSpeed = 200f;
    /// <summary>
    /// Assigned by BeginQuest. EndRound is the last round index played, and IsPassed picks Die or
    /// Attack for each visited enemy.
    /// </summary>
    public Quest.RunOutcome Run;
    public RectTransform Pivot;
    public EntityData Character;
    public EntityData[] Entities;
    public UITQuestResult ResultsUI;
    public UnityEngine.UI.Button BTN_BeginQuest;
    [System.NonSerialized]
    private float beginTime = -1f;
    /// <summary>
    /// Timeline of the round being played, or null before the first round is built.
    /// </summary>
    private RunData currentRun;
    /// <summary>
    /// Index into currentRun.Interactions of the visit in progress.
    /// </summary>
    private int runProgress;
    /// <summary>
    /// Stage of the current visit: 0 while walking, 1 while staying, 2 when done, after which
    /// runProgress advances.
    /// </summary>
    private int runEntityStage;

    public float TimeSinceBegin { get { return Time.time - beginTime; } }
    /// <summary>
    /// Sum of Standard currency deposited this quest; reset by BeginQuest.
    /// </summary>
    public float TotalScraps { get; internal set; }
    public float TotalGems { get; internal set; }

    [System.Serializable]
    public struct EntityData
    {
        public EntityTypes Type;
        public RectTransform Pivot;

        [System.NonSerialized]
        public Vector2 InitialAnchor;

        public Vector2 OffsetAnchor;
        public float StopDuration;

        /// <summary>
        /// Where the character stands when visiting this entity.
        /// </summary>
        public Vector2 SitAnchor { get { return InitialAnchor + OffsetAnchor; } }

        public enum EntityTypes
        {
            None,
            Player,
            Enemy,
            Chest
        }

        public void Initialise()
        {
            InitialAnchor = Pivot.anchoredPosition;
        }

        public void SetActive(bool active)
        {
            Pivot.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Initial anchors must be captured here, before Update overwrites any pivot position.
    /// </summary>
    public void Awake()
    {
        base.Awake();
        Character.Initialise();
        for (int i = 0; i < Entities.Length; i++)
            Entities[i].Initialise();
    }

    /// <summary>
    /// One round's ordered visits. Every time is in seconds on the quest clock, which starts at
    /// BeginQuest.
    /// </summary>
    class RunData
    {
        public int RoundId;
        public List<InteractInstance> Interactions = new List<InteractInstance>();

        public float EndTime
        {
            // An empty round ends at 0. Otherwise the round ends when its last visit ends, because
            // ComputeRun chains visits back to back.
            get { return Interactions.Count == 0 ? 0 : Interactions[Interactions.Count - 1].EndTime; }
        }

        public struct InteractInstance
        {
            public Actions Action;
            public int EntityId;
            public float BeginTime;
            public float WalkDuration;
            public float StayDuration;

            public float EndTime { get { return BeginTime + WalkDuration + StayDuration; } }

            public enum Actions
            {
                None,
                Attack,
                Die,
                ChestOpen
            }
        }

        /// <summary>
        /// Returns the first visit to the entity. With none, the result is the default, with Action
        /// None and zero times, so callers leave that entity idle.
        /// </summary>
        public InteractInstance GetInteractionForEntity(int entityId)
        {
            for (int i = 0; i < Interactions.Count; i++)
            {
                var interaction = Interactions[i];
                if (interaction.EntityId == entityId)
                    return Interactions[i];
            }

            return default(InteractInstance);
        }
    }

    /// <summary>
    /// Visits active entities in array order from the given start time and stops after the first
    /// Die. Example: A sits at (0,0) with stop 1, and B sits at (200,0) with stop 1.5; with time
    /// 10, A begins at 10 with walk 0 and ends at 11, and B begins at 11 with walk 1 (200/200) and
    /// ends at 13.5.
    /// </summary>
    RunData ComputeRun(int roundId, float time)
    {
        RunData run = new RunData();
        run.RoundId = roundId;

        EntityData lastEntityData;
        lastEntityData = default(EntityData);

        int enemyIndex = 0;
        for (int e = 0; e < Entities.Length; e++)
        {
            EntityData ed = Entities[e];
            // Inactive entities, such as enemies hidden by NotifyNewRound in round 0, get no
            // visit.
            if (!ed.Pivot.gameObject.activeSelf)
                continue;

            RunData.InteractInstance interactInst = new RunData.InteractInstance()
            {
                EntityId = e,
                BeginTime = time,
                StayDuration = ed.StopDuration
            };

            // Compute walk time
            if (lastEntityData.Pivot != null)
            {
                // The first visit has no predecessor, so its walk is 0 and it begins standing at
                // its target. BeginTime was set before the walk time was added, so it marks the
                // start of the walk.
                float distDelta = Vector2.Distance(lastEntityData.SitAnchor, ed.SitAnchor);
                interactInst.WalkDuration = distDelta / WalkSpeed;
                time += interactInst.WalkDuration;
            }

            switch (ed.Type)
            {
                case EntityData.EntityTypes.Enemy:
                    // enemyIndex counts only the enemies actually visited, so it is the enemy's
                    // order among active enemies this round.
                    bool passed = Run.IsPassed(roundId, enemyIndex);
                    interactInst.Action = passed ? RunData.InteractInstance.Actions.Die : RunData.InteractInstance.Actions.Attack;
                    enemyIndex++;
                    break;
                case EntityData.EntityTypes.Chest:
                    interactInst.Action = RunData.InteractInstance.Actions.ChestOpen;
                    break;
            }
            run.Interactions.Add(interactInst);
            time += ed.StopDuration;
            lastEntityData = ed;
            // A Die visit is always the last one in the round; later entities are never added.
            if (interactInst.Action == RunData.InteractInstance.Actions.Die)
                break;
        }

        return run;
    }

    public void Update()
    {
        base.Update();
        Game game = Game.Instance;

        // Seconds since BeginQuest, or -1 before any quest.
        float rtime = beginTime < 0 ? -1 : Time.time - beginTime;

        float endDelay = 0;
        // Stays 0 until the final round's timeline is over, then grows by one each second.
        if (currentRun != null && Run.EndRound == currentRun.RoundId)
            endDelay = Mathf.Max(rtime - currentRun.EndTime, 0);

        float transition = 0;
        if (beginTime >= 0)
        {
            // The panel eases in over the first 1.2 s with a cubic ease-out. After the final round
            // it eases back out between 0.3 s and 1.5 s of endDelay.
            transition = Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(0, 1.2f, rtime));
            if (endDelay > 0)
                transition *= Easing.PowerIn(1, 0, 3, Mathf.InverseLerp(0.3f, 1.5f, endDelay));
        }

        // The pivot y goes from 1.5 at transition 0 to 0.5 at transition 1.
        Pivot.pivot = new Vector2(0.5f, Mathf.Lerp(1.5f, 0.5f, transition));

        BTN_BeginQuest.interactable = game.Quest.HasCharge;
        // InverseLerp(0.5, 0, rtime) is 1 at rtime 0 and 0 at 0.5, so the button shrinks away as a
        // quest starts. Before any quest rtime is -1, which clamps to full size. The button grows
        // back between 3.5 s and 4 s after the final round ends.
        BTN_BeginQuest.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3,
            endDelay > 0 ? Mathf.InverseLerp(3.5f, 4f, endDelay) : Mathf.InverseLerp(0.5f, 0f, rtime)
        );

        // IsShowing turns true as soon as Show is called, even during its 1.6 s delay, so Show
        // runs once per quest.
        if (endDelay > 0 && ResultsUI != null && !ResultsUI.IsShowing)
            ResultsUI.Show(1.6f);

        if (beginTime >= 0)
        {
            float rtimeQuest = TimeSinceBegin;

            // uninit or ended run
            if (currentRun == null || runProgress >= currentRun.Interactions.Count)
            {
                // Round 0 comes first. After EndRound no new round is built, and currentRun keeps
                // its finished timeline.
                int nextRoundId = currentRun == null ? 0 : currentRun.RoundId + 1;
                if (nextRoundId <= Run.EndRound)
                {
                    NotifyNewRound(nextRoundId);
                    // A new round starts at the previous round's EndTime, so the rounds play back
                    // to back on one clock.
                    currentRun = ComputeRun(nextRoundId, currentRun == null ? 0 : currentRun.EndTime);
                    runProgress = 0;
                    runEntityStage = 0;
                }
            }

            if (currentRun.Interactions != null)
            {
                // Several visits can finish in one frame if a long frame spans them. The loop
                // breaks on the first visit that is still walking or staying.
                while (runProgress < currentRun.Interactions.Count)
                {
                    // Find targets
                    RunData.InteractInstance inst = currentRun.Interactions[runProgress];
                    EntityData entity = Entities[inst.EntityId];

                    if (runEntityStage == 0)
                    {
                        // Run walker
                        EntityData lastEntity = entity;
                        // For the first visit the walk starts and ends at the same entity. Its
                        // walk duration is 0 anyway.
                        if (runProgress > 0)
                        {
                            var lastInst = currentRun.Interactions[runProgress - 1];
                            lastEntity = Entities[lastInst.EntityId];
                        }
                        
                        float tWalkDur = inst.WalkDuration;
                        float timeSinceWalkBegin = rtimeQuest - inst.BeginTime;
                        // A zero-length walk counts as already complete.
                        float tWalk = tWalkDur <= float.Epsilon ? 1 : Mathf.InverseLerp(0, tWalkDur, timeSinceWalkBegin);

                        // desPow is the walk time times 3, rounded; a 1 s walk gives 3, so radsPow
                        // is 3π. tWalkPart = t − sin(3πt)/(6π) has slope 1 − 0.5·cos(3πt), between
                        // 0.5 and 1.5, which makes the speed pulse in steps. Because desPow is
                        // whole, the sine is 0 at t = 1 and the walk ends exactly on the target.
                        float desPow = Mathf.Round(tWalkDur * 3);
                        float radsPow = Mathf.PI * desPow;
                        float tWalkPart = tWalk - (radsPow > 0.001f ? (0.5f * Mathf.Sin(tWalk * radsPow) / (radsPow)) : 0);
                        
                        // The tilt swings at twice the step rate, up to ±10 degrees, and is 0
                        // again when the walk ends.
                        float vTilt = Mathf.Sin(tWalk * radsPow * 2);
                        
                        Character.Pivot.anchoredPosition = Vector2.Lerp(lastEntity.SitAnchor, entity.SitAnchor, tWalkPart);
                        Character.Pivot.localRotation = Quaternion.AngleAxis(10 * vTilt, Vector3.forward);

                        // Arrival ends stage 0. A chest drops one Premium 30 units above its
                        // initial anchor.
                        if (rtimeQuest >= inst.BeginTime + inst.WalkDuration)
                        {
                            runEntityStage++;
                            // Take entity action
                            if (inst.Action == RunData.InteractInstance.Actions.ChestOpen)
                                CreateResourceDeposit(new ResourceSet(Currency.Premium, 1), entity.InitialAnchor + new Vector2(0, 30));
                        }
                    }

                    // The stay ends at EndTime. An Attack visit then drops Standard worth 10
                    // seconds of estimated income.
                    if (runEntityStage == 1 && rtimeQuest >= inst.EndTime)
                    {
                        runEntityStage++;
                        // Take entity stay action
                        if (inst.Action == RunData.InteractInstance.Actions.Attack)
                            CreateResourceDeposit(new ResourceSet(Currency.Standard, game.EstimateIncomePerSecond() * 10), entity.InitialAnchor + new Vector2(0, 30));
                    }

                    // A finished visit advances the cursor, and the loop tries the next visit in
                    // the same frame.
                    if (runEntityStage == 2)
                    {
                        runProgress++;
                        runEntityStage = 0;
                        continue;
                    }
                    else
                        break;
                }
            }

            // Each frame, every entity from index 1 on is reset to its initial anchor, plus any
            // animation from its visit this round. Entity 0 is left alone.
            for (int e = 1; e < Entities.Length; e++)
            {
                EntityData ed = Entities[e];
                var inter = currentRun.GetInteractionForEntity(e);

                Vector2 apos = ed.InitialAnchor;

                // Entity animations
                switch (inter.Action)
                {
                    case RunData.InteractInstance.Actions.Attack:
                        // After the visit ends, the entity drifts right at 100 units per second
                        // and falls along a back-in ease toward -200.
                        float tKnocked = Mathf.Max(0, rtimeQuest - inter.EndTime);
                        apos += new Vector2(tKnocked * 100, Easing.BackIn(0, -200, 0.5f, tKnocked * 2));
                        break;
                    case RunData.InteractInstance.Actions.Die:
                        // For a Die visit the character moves instead of the entity, drifting left
                        // from the sit anchor at 40 units per second and falling.
                        float tDeath = Mathf.Max(0, rtimeQuest - inter.EndTime);
                        if (tDeath > 0)
                            Character.Pivot.anchoredPosition = ed.SitAnchor + new Vector2(tDeath * -40, Easing.BackIn(0, -200, 0.5f, tDeath * 2));
                        break;
                }

                ed.Pivot.anchoredPosition = apos;
            }
        }
    }

    /// <summary>
    /// Enemies are hidden in round 0 and shown from round 1 on. Since ComputeRun skips inactive
    /// entities, round 0 visits only non-enemies.
    /// </summary>
    private void NotifyNewRound(int roundId)
    {
        for (int i = 0; i < Entities.Length; i++)
            if (Entities[i].Type == EntityData.EntityTypes.Enemy)
                Entities[i].SetActive(roundId > 0);
    }

    /// <summary>
    /// Adds to the matching total, then hands an animated delivery to the game. Its source is apos
    /// in the space of the character's parent.
    /// </summary>
    private void CreateResourceDeposit(ResourceSet income, Vector2 apos)
    {
        if (income.ResourceId == Currency.Standard)
            TotalScraps += income.Amount;

        if (income.ResourceId == Currency.Premium)
            TotalGems += income.Amount;

        var game = Game.Instance;
        game.Deliver(new Game.ResourceDelivery(income, -1, 0)
            .MakeAnimated(1, -1)
            .SetSource(Character.Pivot.parent, apos),
            true);
    }

    /// <summary>
    /// Clearing currentRun makes the next Update build round 0 at quest time 0.
    /// </summary>
    [ContextMenu("Begin Quest")]
    public void BeginQuest()
    {
        beginTime = Time.time;
        Run = Game.Instance.Quest.BeginRun();
        TotalScraps = 0;
        TotalGems = 0;
        currentRun = null;
        runProgress = 0;
        NotifyNewRound(0);
        ResultsUI.Hide();
    }
}
