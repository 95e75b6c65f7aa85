/*
 * Drives the main world page every frame from the Game singleton. It updates stage panels, the
 * rank button, the level glow, the achievement glow, the waving flags, the dynamic text and the
 * navigation buttons. Update first reorders the tab sub-managers and finds out whether one is
 * fully open; an open one hides the stage panels. It then eases the shown level toward the rank
 * and picks a glow animation. LevelUpData keeps the eased level and the time a whole level was
 * last crossed. Every interaction method does nothing while navigation is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWorld : UIPage 
{
    #region Data

    [System.Serializable]
    public struct LevelUpData
    {
        public RectTransform RT_Flag;
        public Graphic IMG_Shadow;
        public Image Glow;
        public Image GlowRing;
        public Image GlowTrim;
        [HideInInspector]
        public float LevelO;
        [HideInInspector]
        public float LevelUpTime;

        /// <summary>
        /// Level reads one lower during the 0.8 s level-up window, so the old number stays shown:
        /// LevelO 5.02 just after a crossing gives Level 4 and XPProgress clamped to 1.
        /// </summary>
        public int Level            { get { return Mathf.FloorToInt(LevelO) + (IsLevelingUp ? -1 : 0); } }
        public float XPProgress     { get { return Mathf.Clamp01(LevelO - Level); } }
        public float TimeSinceLevel { get { return Time.time - LevelUpTime; } }
        public bool IsLevelingUp    { get { return LevelUpTime != -1 && TimeSinceLevel < 0.8f; } }
        /// <summary>
        /// The first call snaps to the target. Later calls ease toward it, but easing pauses while
        /// IsLevelingUp, so each crossing holds for 0.8 s.
        /// </summary>
        public void SetLevel(float level) 
        { 
            if (LevelO < 0) 
            { 
                LevelO = level; 
            } 
            else if (!IsLevelingUp) 
            { 
                var level0 = Mathf.FloorToInt(LevelO);
                LevelO = Easing.PowerEase(LevelO, level, 2, Time.deltaTime); 
                var level1 = Mathf.FloorToInt(LevelO);
                // Crossing a whole number starts the level-up window, which the glow flash in
                // Update uses.
                if (level1 != level0)
                {
                    LevelUpTime = Time.time; 
                }
            }
        }
    }

    #endregion

    public Game          Game       { get { return Singleton<Game>.Instance; } }

    public WEarth       World   { get { return Game.Earth; } }

    public DynamicTextSet DynamicText;

    public UITShop      TAB_Shop;
    public UITTech      TAB_Upgrades;
    public UITAlchemy   TAB_Stats;
    public UITTech      TAB_Offers;
    public GUITabManager[] SubManagers;

    public UIRank       TAB_Rank;

    /// <summary>
    /// LevelO -1 means unset, so LevelUp's first SetLevel snaps instead of easing up from zero.
    /// LevelUpTime -1 means no flash has played yet.
    /// </summary>
    public LevelUpData  LevelUp = new LevelUpData() { LevelO = -1, LevelUpTime = -1 };
    public LevelUpData  AchieveUp = new LevelUpData() { LevelO = -1, LevelUpTime = -1 };

    public Button       BTN_StagePrev;
    public Button       BTN_StageNext;

    public UIBoxDrop    BoxDrop;
    public Image        XPFill;
    public Button       BTN_Tavern;
    public Button       BTN_Rank;

    public ColourStack  Overlay_Game;

    public RectTransform[] RT_Stages;

    private CameraManager.Modification      camModification;

    public AnimationCurve FlagWaveCurve;

    private DT_GameResource dtResources;
    private DT_Float        dtS4Level;
    private DT_Float        dtLevel;
    private DT_Float        dtALevel;
    private DT_Float        dtAMax;

    /// <summary>
    /// The sign holds the state. A positive value is the time unclaimed achievements appeared, a
    /// negative value is minus the time they were all claimed, and the absolute value is when the
    /// state last changed.
    /// </summary>
    private float           achieveTime;

    #region Monobehaviour

    public void Awake()
    {
        base.Awake();

        DynamicText.Initialise();
    }

    #endregion

    #region Main

    /// <summary>
    /// Finds the first sub-manager with an active tab. It keeps that manager at or above its
    /// DimStack's sibling index and moves others above it to index 1. It returns the manager only
    /// once it is fully open, and otherwise returns null.
    /// </summary>
    private GUITabManager UpdateSubManagers()
    {
        int activeIndex = -1;
        for (int i = 0; i < SubManagers.Length; i++)
        {
            if (SubManagers[i].Active != null)
            {
                activeIndex = i;
                break;
            }
        }
        if (activeIndex >= 0)
        {
            var open = SubManagers[activeIndex];

            var openT = open.DimStack.transform;

            for (int i = 0; i < SubManagers.Length; i++)
            {
                var tr = SubManagers[i].transform;

                if (activeIndex == i)
                {
                    if (tr.GetSiblingIndex() < openT.GetSiblingIndex())
                        tr.SetSiblingIndex(openT.GetSiblingIndex());
                }
                else
                {
                    if (tr.GetSiblingIndex() > openT.GetSiblingIndex())
                        tr.SetSiblingIndex(1);
                }
            }

            // In offers
            if (SubManagers[activeIndex].IsFullyOpen())
            {
                if (TAB_Offers.IsAvailable)
                    Singleton<PurchaseManager>.Instance.BeginLoading();

                return SubManagers[activeIndex];
            }
        }
        return null;
    }

    /// <summary>
    /// Sub-managers are resolved first because the stage panels and the rank button depend on the
    /// open one. All dynamic values are set before Push.
    /// </summary>
    public void Update()
    {
        WEarth world = World;

        var activeManager = UpdateSubManagers();

        // A value of -1 means no prestige overlay. Any value of 0 or more hides the stage panels,
        // the rank button and the tavern button.
        var prestigeTime = Game.Action.Overlay_Prestige.IsActive
                           ? Game.Action.Overlay_Prestige.TimeSinceActivation : -1;

        // Switch-out worlds
        {
            for (int i = 0; i < RT_Stages.Length; i++)
            {
                var rt = RT_Stages[i];
                if (rt == null)
                    continue;

                var delta = world.StageIdF - i;
                // Only the panel within half a stage of StageIdF is shown. At 2.3, panel 2 gets
                // delta 0.3 and scale 1/1.027; a negative delta enlarges it instead.
                rt.gameObject.SetActive(activeManager == null && Mathf.Abs(delta) < 0.5f && prestigeTime < 0);
                if (rt.gameObject.activeSelf)
                    rt.localScale = Vector3.one / (1 + Mathf.Pow(delta, 3));
            }
        }

		// Update display data
        LevelUp.SetLevel(Game.Rank.LevelF);

        var level = LevelUp.Level;
        var timeSinceLevel = LevelUp.TimeSinceLevel;

        // SubManagers needs at least two entries. The rank button also needs at least one prestige
        // or rank 1 or more.
        var showRank = activeManager != SubManagers[1] && ((Game.Stats.PrestigeCount > 0 || Game.Rank.LevelF >= 1) && prestigeTime < 0);
        var rt_Rank = (RectTransform)BTN_Rank.transform;
        if (BTN_Rank.gameObject.activeSelf != showRank)
        {
            BTN_Rank.gameObject.SetActive(showRank);
            // In the page's first second, the pivot drops to y 0, so the easing below slides the
            // button in.
            if (TimeSinceActivation < 1f)
                rt_Rank.pivot = rt_Rank.pivot.OY(0);
        }
        if (showRank)
        {
            var newPivot = rt_Rank.pivot;
            newPivot.y = Easing.PowerEase(newPivot.y, 1, 2, Time.deltaTime);
            rt_Rank.pivot = newPivot;
        }

        if (XPFill != null)
            XPFill.fillAmount = LevelUp.XPProgress;

        bool bonusesAvailable = Game.Rank.GetUnspentBonusCount() > 0;

        // For one second after a crossing, the glow flashes. The rise uses 0–0.6 s and the fade
        // uses 0.8–1 s, with a blend between them over 0–0.8 s, and the ring grows over 0.8–1 s.
        // LevelUpTime -1 keeps this off at startup.
        if (timeSinceLevel < 1f)
        {
            var newGlowA = Mathf.Lerp(Easing.PowerOut(0, 0.8f, 2, Mathf.InverseLerp(0, 0.6f, timeSinceLevel))
                                            , Easing.PowerIn(1, 0f, 3, Mathf.InverseLerp(0.8f, 1, timeSinceLevel))
                                            , Mathf.InverseLerp(0, 0.8f, timeSinceLevel));

            SetAlphaScale(LevelUp.Glow, newGlowA, 1);
            SetAlphaScale(LevelUp.GlowRing, newGlowA, Easing.PowerOut(1, 1.3f, 2, Mathf.InverseLerp(0.8f, 1, timeSinceLevel)));

            SetAlphaScale(LevelUp.GlowTrim, newGlowA, 1);
        }
        else if (bonusesAvailable && !TAB_Rank.IsActive)
        {
            // Unspent bonuses pulse the ring on a 2 s cycle, rising over the first 0.4 s. The
            // trim's alpha moves between 0 and 0.5 with the same period.
            var levelPeriod = ((timeSinceLevel - 1) / 2) % 1;
           
            SetAlphaScale(LevelUp.Glow, 0, 1);
            SetAlphaScale(LevelUp.GlowRing, 0.5f * (levelPeriod < 0.2f ? Easing.PowerInOut(0, 1, 2, Mathf.InverseLerp(0, 0.2f, levelPeriod))
                                                   : Mathf.Pow(Easing.PowerInOut(1, 0, 2, Mathf.InverseLerp(0.2f, 1, levelPeriod)), 2)), 1);

            SetAlphaScale(LevelUp.GlowTrim, (0.5f - Mathf.Cos((timeSinceLevel - 1) * Mathf.PI)*.5f)*0.5f, 1);
        }
        else
        {
            // -1 makes SetAlphaScale fade alpha toward 0 and scale toward 1.
            SetAlphaScale(LevelUp.Glow, -1, -1);
            SetAlphaScale(LevelUp.GlowRing, -1, -1);
            SetAlphaScale(LevelUp.GlowTrim, -1, -1);
        }

        UpdateFlagWave(LevelUp, true);

        {
            var achievements = Singleton<Game>.Instance.Achievements;
            var unclaimedAchievements = 0;
            for (int i = 0; i < achievements.Achievements.Length; i++)
            {
                unclaimedAchievements += achievements.Achievements[i].GetUnclaimed();
            }
            // achieveTime starts at 0, which counts as the unclaimed state, so the first frame
            // with none unclaimed stores -Time.time.
            if ((achieveTime >= 0) != unclaimedAchievements > 0)
                achieveTime = unclaimedAchievements <= 0 ? -Time.time : Time.time;

            var timeSinceAchievementLevelChange = Time.time - Mathf.Abs(achieveTime);
            if (unclaimedAchievements > 0)
            {
                SetAlphaScale(AchieveUp.GlowTrim, (0.5f - Mathf.Cos((timeSinceAchievementLevelChange - 1) * Mathf.PI) * .5f)*0.5f, 1);
            }
            else
            {
                SetAlphaScale(AchieveUp.GlowTrim, -1, -1);
            }

            // Offset 0 against LevelUp's default 0.2 keeps the two flags out of step.
            UpdateFlagWave(AchieveUp, true, 0);
        }

        // Sky keep - actual loaded is SCastle, so try and extract that instead
        var castleStage = world == null ? null : world.Stages[3] as SCastle;
        var eCastle = castleStage == null ? null : castleStage.Castle;

        var stage = world == null ? null : world.Stage;
        float stageDelta = 0f;
        if (world != null)
        {
            // The nearest whole stage is shown, clamped to the array, and the remainder is kept;
            // 2.3 gives stage 2 and delta 0.3.
            var stageI = Mathf.RoundToInt(world.StageIdF);
            stage = world.Stages[Mathf.Clamp(stageI, 0, world.Stages.Length - 1)];
            stageDelta = world.StageIdF - stageI;
        }

        // Text helpers are made the first time they are not valid and reused after that.
        if (!dtResources.IsValid)
            dtResources = new DT_GameResource(DynamicText);
        dtResources.SetValues(Game);

        // Update dyns here
        var stageName = stage != null ? stage.name : string.Empty;
        // A few known stage names are replaced with fixed localized text; any other name is shown
        // unchanged.
        if (stageName.Equals("Keep"))
            stageName = "城堡主楼";
        if (stageName.Equals("Trails"))
            stageName = "小道";
        if (stageName.Equals("Sky Keep"))
            stageName = "天空堡垒";
        if (stageName.Equals("Orctown"))
            stageName = "兽人镇";
        if (stageName.Equals("New Orc"))
            stageName = "新兽人";
        var dyn_StageName = DynamicText.GetDynamic("StageName");
        dyn_StageName.SetValue(stageName);
        dyn_StageName.SetPivot(new Vector2(0.5f, 0.5f - stageDelta));
        // At delta 0.3 the name's pivot y is 0.2 and its alpha 0.4; at ±0.5 it is fully
        // transparent.
        dyn_StageName.SetAlpha(1 - 2*Mathf.Abs(stageDelta));
        var dyn_R0I = DynamicText.GetDynamic("R0I");
        dyn_R0I.SetColor(!Game.Technology.HasRouletteBonus && !Game.Technology.HasAdvertBonus ? Color.gray : new Color(1f, 0.8f, 0.3f));

        if (!dtS4Level.IsValid)
            dtS4Level = new DT_Float(DynamicText.GetDynamic("S4Level"));
        dtS4Level.Set(eCastle != null ? eCastle.Level : 0);

        if (!dtLevel.IsValid)
            dtLevel = new DT_Float(DynamicText.GetDynamic("Level"));
        dtLevel.Set(level);

        if (!dtALevel.IsValid)
            dtALevel = new DT_Float(DynamicText.GetDynamic("ALevel"));
        dtALevel.Set(Game.Achievements.GetStarCount());

        if (!dtAMax.IsValid)
            dtAMax = new DT_Float(DynamicText.GetDynamic("AMax"));
        dtAMax.Set(Game.Achievements.GetTotalStarCount());

        DynamicText.Push();

		// Update navigation
        var maxStage = Game.GetMaxStage();

        // Prev needs StageId above 0, and Next needs it below Game.GetMaxStage().
        if (BTN_StagePrev != null)
            BTN_StagePrev.interactable = world.StageId > 0;
        if (BTN_StageNext != null)
            BTN_StageNext.interactable = world.StageId < maxStage;

        if (BoxDrop != null)
        {
            BoxSpawner boxSpawner = world.Stages[0].BoxSpawner;
            // The box drop shows only while the first stage's spawner has a positive interval.
            BoxDrop.SetActive(boxSpawner.Interval > 0);
        }

        if (BTN_Tavern != null)
            BTN_Tavern.gameObject.SetActive(Game.Stats.PrestigeCount > 0 && prestigeTime < 0);
    }

    /// <summary>
    /// With wave on, the flag's y scale and shadow follow FlagWaveCurve, looped over its last key's
    /// time. A value of 0 gives scale 1 and no shadow, a negative value gives a white shadow and a
    /// positive one black, at 0.3 alpha per unit. With wave off, both ease back to rest.
    /// </summary>
    private void UpdateFlagWave(LevelUpData item, bool wave, float timeOff = 0.2f)
    {
        var newScale = item.RT_Flag == null ? Vector3.zero : item.RT_Flag.localScale;
        var newShadow = item.IMG_Shadow == null ? Color.clear : item.IMG_Shadow.color;
        if (wave)
        {
            // The curve needs at least one key, because the last key's time is the loop length.
            var period = FlagWaveCurve.keys[FlagWaveCurve.length - 1].time;
            var waveValue = FlagWaveCurve.Evaluate((Time.time + timeOff)% period);
            newScale.y = Mathf.Cos(waveValue * 0.25f);

            newShadow = waveValue < 0 ? Color.white : Color.black;
            newShadow.a = Mathf.Abs(waveValue) * 0.3f;
        }
        else
        {
            newShadow.a = Easing.PowerEase(newShadow.a, 0, 2, Time.deltaTime);
            newScale.y = Easing.PowerEase(newScale.y, 1, 2, Time.deltaTime);
        }
        if (item.RT_Flag != null)
            item.RT_Flag.localScale = newScale;
        if (item.IMG_Shadow != null)
        {
            item.IMG_Shadow.color = newShadow;
            item.IMG_Shadow.gameObject.SetActive(newShadow.a > 0);
        }
    }

    /// <summary>
    /// -1 means move the current alpha toward 0 or the scale toward 1 by Time.deltaTime. A glow
    /// that is inactive and has no alpha is left alone; otherwise it stays active only while alpha
    /// exceeds float.Epsilon.
    /// </summary>
    private void SetAlphaScale(Image glow, float alpha, float scale)
    {
        if (alpha == -1)
            alpha = Mathf.MoveTowards(glow.color.a, 0, Time.deltaTime);
        if (scale == -1)
            scale = Mathf.MoveTowards(glow.transform.localScale.x, 1, Time.deltaTime);

        if (alpha > float.Epsilon || glow.gameObject.activeSelf)
        {
            glow.color = glow.color.SetA(alpha);
            glow.transform.localScale = Vector3.one * scale;
            glow.gameObject.SetActive(alpha > float.Epsilon);
        }
    }

    #endregion

    #region Interaction

    public void OpenLevel()
    {
        if (Game.IsNavLocked)
            return;

        TAB_Rank.ToggleSelf();
		// An Android Java class is called statically to show an interaction ad, and the using
		// block disposes the class handle.
		using (AndroidJavaClass jcAds = new AndroidJavaClass("com.quararix.toutiaoads.Ads"))
			jcAds.CallStatic("ShowInteractionAd");
    }

    public void Prestige()
    {
        if (Game.IsNavLocked)
            return;

        // If prestige is not allowed, a message shows the current and required castle levels
        // instead of opening the dialog.
        if (!Game.CanPrestige())
        {
            this.Game.ShowMessage(
                    "声望", "熔丝塔可以在提升声望之前将城堡夷为平地.\n城堡等级: " + Game.Stats.CastleLevel + " / " + Game.GetRequiredCastleLevel()
                    , null, null, "好");
            return;
        }

        Game.DialogBoxes.DLG_Prestige.Initialise();
        Game.DialogBoxes.DLG_Prestige.NavigateToSelf();
    }

    public void DeltaStage(int stageD)
    {
        if (Game.IsNavLocked)
            return;

        World.DeltaStage(  stageD, true);

        // Moving stages sends the shop and rank tab managers back.
        TAB_Shop.Manager.SendBack();
        TAB_Rank.Manager.SendBack();
		using (AndroidJavaClass jcAds = new AndroidJavaClass("com.quararix.toutiaoads.Ads"))
			jcAds.CallStatic("ShowInteractionAd");
    }

    public void SetStage(int stageId)
    {
        if (Game.IsNavLocked)
            return;
      
        // Unlike DeltaStage, this jumps to an absolute stage id and shows no ad.
        World.SetActiveStageId(stageId, false);
        TAB_Shop.Manager.SendBack();
        TAB_Rank.Manager.SendBack();
    }

    public void NavigateToTavern()
    {
        if (Game.IsNavLocked)
            return;

        Game.GameUI.NavigateToTavern();
        Game.Coordinator.NotifyButtonPressed(BTN_Tavern);
    }


    #endregion
}
