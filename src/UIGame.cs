/*
 * Runs the main game page and the game's shared number and time formatting. Each frame Update
 * keeps the world or tavern sub-page open and lowers the page's top edge by the advert banner's
 * height, or by a fixed gap in developer mode. It also attaches the developer panel once developer
 * mode is on. NavigateToTavern and NavigateToEarth hand the chosen world to the transition
 * sequence. The static helpers turn numbers and time spans into short labels, sharing one static
 * StringBuilder that each formatter empties before returning, and ChangedValue updates a stored
 * value and reports whether it changed at display precision.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class UIGame : UIPage
{
    public Game Game { get { return Game.Instance; } }
    public UIWorld WorldUI;
    public UITavern TavernUI;
	public Sequence_TavernTransition TavernTransition;
	public UIDVLMD DeveloperUI;
	public Image AdDim;
    public UIMessages MessagesUI;
    public UIPage AchievementsUI;
    public UIAchievementBar AchievementBarUI;

	[NonSerialized]
	private GUIManager subManager;

    /// <summary>
    /// When a UIMenu is the manager's active page, this page is deactivated through
    /// Deactivate_NoDisable instead of the base path; any other active page gets the normal base
    /// deactivation.
    /// </summary>
    public override void Deactivate()
    {
        if (Manager.Active is UIMenu)
        {
            Deactivate_NoDisable();
        }
        else
        {
            base.Deactivate();
        }
    }

    public void Update()
    {
        // Disables the page once it has been inactive for more than 0.1 seconds.
        if (!IsActive && TimeSinceDeactivation > 0.1f)
        {
            Disable();
        }

        // The tavern page is used when the current world is the tavern, otherwise the world page;
        // whichever is chosen is navigated to if it is not already active.
        UIPage sub = Game.World == Game.Tavern ? (UIPage)TavernUI : WorldUI;
        if (subManager == null) { subManager = GetComponent<GUIManager>(); }
        if (!sub.IsActive) { sub.AttemptNavigateToSelf(); }

		bool developerMode = Scene.Instance.Settings.GetDeveloperMode();

		AdvertManager adManager = Scene.Instance.AdvertManager;
        // Banner height is multiplied by the display density to get screen pixels; a height of
        // zero leaves the target offset at 0.
        float bannerPixelHeight = adManager.BannerHeight * DisplayMetricsAndroid.Density;
		float minOffset = 0f;
		if (bannerPixelHeight > 0f)
		{
			var canvas = GetComponentInParent<Canvas>();
			RectTransform canvasRect = (RectTransform)canvas.transform;

			float bannerScreenSpaceHeight = minOffset + bannerPixelHeight;
			Vector2 bannerCanvasPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, new Vector2(0f, bannerScreenSpaceHeight), canvas.worldCamera, out bannerCanvasPos);
			var rect = canvasRect.rect;
			// The screen point sits the banner's height above the bottom of the screen; adding
			// rect.yMax to its local y turns that into a canvas-unit distance, and negating it
			// lowers the top edge by that much. E.g. a 1000-unit canvas centred on its pivot with
			// a 100-unit banner gives local y −400 and yMax 500, so minOffset is −100.
			minOffset = -(rect.yMax + bannerCanvasPos.y);
		}

		// Developer mode overrides the banner gap with a fixed 200-unit drop.
		if (developerMode) { minOffset = -200f; }

		Vector2 offsetMax = rectTransform.offsetMax;
		if (offsetMax.y != minOffset)
		{
			// Moves the top offset part of the way to the target each frame, with the step
			// fraction deltaTime × 20 clamped to 1 (about 0.33 at 60 frames per second), so the
			// edge slides instead of jumping.
			offsetMax.y = Easing.PowerEase(offsetMax.y, minOffset, 2, Mathf.Clamp01(Time.deltaTime * 20f));
			rectTransform.offsetMax = offsetMax;
		}

		// The developer panel is looked up only while the field is empty and developer mode is on;
		// once found it is reparented under this page with its local layout kept, and from then on
		// only its active state follows the setting.
		if (DeveloperUI == null)
		{
			if (developerMode)
			{
				SR_DVLMode.Require();
				SR_DVLMode instance = SR_DVLMode.GetInstance();
				DeveloperUI = instance == null ? null : instance.GetComponent<UIDVLMD>();
				if (DeveloperUI != null)
				{
					DeveloperUI.transform.SetParent(transform, false);
				}
			}
		}
		if (DeveloperUI != null)
		{
			DeveloperUI.gameObject.SetActive(developerMode);
		}

		// The dim overlay shows whenever the top edge is lowered, whether by a banner or by
		// developer mode.
		if (AdDim != null) { AdDim.gameObject.SetActive(offsetMax.y < -0.01f); }
    }

	public void NavigateToTavern()
	{
		// The tavern is required before the transition is initialised with it; the Earth route
		// skips this step.
		Game.Tavern.Require();

		TavernTransition.Initialise(Game.Tavern);
		TavernTransition.NavigateToSelf();
	}

	public void NavigateToEarth()
	{
		TavernTransition.Initialise(Game.Earth);
		TavernTransition.NavigateToSelf();
	}

    static StringBuilder builder = new StringBuilder();

    /// <summary>
    /// Tick lengths per unit from largest to smallest, indexed the same way as TimeFormat.Get and
    /// StringFormats: 0 years of 365 days, 1 days, 2 hours, 3 minutes, 4 seconds.
    /// </summary>
    static long[] t_timeSpans = new long[]
    {
        TimeSpan.FromDays(365d).Ticks, // year
		TimeSpan.FromDays(1d).Ticks,
		TimeSpan.FromMinutes(60d).Ticks,
		TimeSpan.FromSeconds(60d).Ticks,
		TimeSpan.FromSeconds(1d).Ticks
    };

    /// <summary>
    /// Per-unit visibility flags written and then read by StringifyTime, one per entry of
    /// t_timeSpans.
    /// </summary>
    static bool[] t_include = new bool[8];

    /// <summary>
    /// Divides by the magnitude, then chooses decimals from maxDecimals and the scaled size: two
    /// places only when maxDecimals is at least 2 and the value is below 10, one place when
    /// maxDecimals is at least 1 and the value is below 100, otherwise none. E.g. 1234 over 1000
    /// with maxDecimals 1 gives "1.2k", and 123456 gives "123k".
    /// </summary>
    static string StringifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
    {
        amnt = amnt / magnitude;
        return ((maxDecimals < 2 || amnt >= 10d) ? (maxDecimals < 1 || amnt >= 100d) ? amnt.ToString("0") : amnt.ToString("0.#") : amnt.ToString("0.##")) + magnitudeSuffix;
    }

    static double MinifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
    {
        amnt = amnt / magnitude;
        // Applies the same rounding as StringifyMagnitude without building text, then scales back
        // by the magnitude, so a change is only detected when the displayed value would differ.
        return ((maxDecimals < 2 || amnt >= 10d) ? (maxDecimals < 1 || amnt >= 100d) ? Math.Round(amnt) : Math.Round(amnt * 10d) / 10d : Math.Round(amnt * 100d) / 100d) * magnitude;
    }

    /// <summary>
    /// Picks the largest suffix whose threshold the value reaches and allows one decimal from 1000
    /// up. Below 1000 it shows whole numbers unless fraction is set, so 12.7 gives "13", or "12.7"
    /// with fraction. Negative values fall through to the unsuffixed branch.
    /// </summary>
    public static string StringifyValue(double amnt, bool fraction = false)
    {
        return
            amnt >= 1.0000000200408773e+21 ? StringifyMagnitude(amnt, 1.0000000200408773e+21, "s", 1) :
            amnt >= 9.999999843067494e+17 ? StringifyMagnitude(amnt, 9.999999843067494e+17, "Q", 1) :
            amnt >= 9.99999986991104e+14 ? StringifyMagnitude(amnt, 9.99999986991104e+14, "q", 1) :
            amnt >= 9.99999995904e+11 ? StringifyMagnitude(amnt, 9.99999995904e+11, "t", 1) :
            amnt >= 1000000000.0 ? StringifyMagnitude(amnt, 1000000000.0, "b", 1) :
            amnt >= 1000000.0 ? StringifyMagnitude(amnt, 1000000.0, "m", 1) :
            amnt >= 1000.0 ? StringifyMagnitude(amnt, 1000.0, "k", 1) :
            StringifyMagnitude(amnt, 1.0, "", fraction ? 1 : 0);
    }

    /// <summary>
    /// Same suffix ladder as StringifyValue but for float counts and with no decimals at any size,
    /// so 1700 gives "2k".
    /// </summary>
    public static string StringifyCount(float count)
    {
        return
            count >= 1e21f ? StringifyMagnitude(count, 1.0000000200408773e+21, "s", 0) :
            count >= 1e18f ? StringifyMagnitude(count, 9.999999843067494e+17, "Q", 0) :
            count >= 1e15f ? StringifyMagnitude(count, 9.99999986991104e+14, "q", 0) :
            count >= 1e12f ? StringifyMagnitude(count, 9.99999995904e+11, "t", 0) :
            count >= 1e9f ? StringifyMagnitude(count, 1000000000.0, "b", 0) :
            count >= 1e6f ? StringifyMagnitude(count, 1000000.0, "m", 0) :
            count >= 1000f ? StringifyMagnitude(count, 1000.0, "k", 0) :
            StringifyMagnitude(count, 1.0, "", 0);
    }

    public static string StringifyValueLarge(double value)
    {
        builder.Append(value.ToString("0"));
        // Inserts a comma every three digits from the right, e.g. 1234567 becomes "1,234,567". A
        // leading minus sign is not counted as a digit.
        for (int i = builder.Length - 3; i > (value < 0 ? 1 : 0); i -= 3)
        {
            // 1234 gets one comma at index 1; 123 gets none because the first index, 0, fails the
            // loop test.
            builder.Insert(i, ',');
        }
        string result = builder.ToString();
        // The text is read before the shared builder is cleared, leaving it empty for the next
        // formatter.
        builder.Length = 0;
        return result;
    }

    /// <summary>
    /// Describes which time units StringifyTime may show and how they are labelled; each setter
    /// changes the struct and returns a copy of it, so chains like those in the static constructor
    /// build the preset values.
    /// </summary>
    public struct TimeFormat
    {
        public ItemVis Seconds, Minutes, Hours, Days, Years;
        public int MaxItems;
        public LabelFormats LabelFormat;
        public string Separator;

        public static readonly TimeFormat TinySecondsPlus;
        public static readonly TimeFormat SmallSecondsPlus;
        public static readonly TimeFormat NormalSecondsPlus;
        public static readonly TimeFormat SmallConcise;

        /// <summary>
        /// The two- and three-argument forms give every larger unit the visibility of the last one
        /// passed; e.g. the minutes setting is reused for hours, days and years. Labels default to
        /// Normal with a space separator and up to three items.
        /// </summary>
        public TimeFormat(ItemVis seconds, ItemVis minutes) : this(seconds, minutes, minutes, minutes, minutes) { }
        public TimeFormat(ItemVis seconds, ItemVis minutes, ItemVis hours) : this(seconds, minutes, hours, hours, hours) { }
        public TimeFormat(ItemVis seconds, ItemVis minutes, ItemVis hours, ItemVis days, ItemVis years)
        {
            this.LabelFormat = LabelFormats.Normal;
            this.Separator = " ";
            this.Seconds = seconds;
            this.Minutes = minutes;
            this.Hours = hours;
            this.Days = days;
            this.Years = years;
            this.MaxItems = 3;
        }

        public TimeFormat SetLabel(LabelFormats label, string separator)
        {
            LabelFormat = label; Separator = separator; return this;
        }

        public TimeFormat SetItems(int count)
        {
            MaxItems = count; return this;
        }

        /// <summary>
        /// Sets every unit except Years.
        /// </summary>
        public TimeFormat SetVisibility(ItemVis vis)
        {
            Seconds = vis;
            Minutes = vis;
            Hours = vis;
            Days = vis;
            return this;
        }

        /// <summary>
        /// Index order runs from the largest unit to the smallest, matching t_timeSpans and
        /// StringFormats.
        /// </summary>
        public ItemVis Get(int i)
        {
            switch (i)
            {
                case 0: return Years;
                case 1: return Days;
                case 2: return Hours;
                case 3: return Minutes;
                case 4: return Seconds;
                default: throw new ArgumentOutOfRangeException("i");
            }
        }

        public enum ItemVis
        {
            Always, OptionalPlus, Optional, Never
        }

        public enum LabelFormats
        {
            Tiny, Small, Normal
        }

        public static StringFormat[] StringFormats;
        static TimeFormat()
        {
            // The tiny preset keeps at most two items; the other presets keep the constructor
            // default of three.
            TinySecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(LabelFormats.Tiny, " ").SetItems(2);
            SmallSecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(LabelFormats.Small, " ");
            NormalSecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(LabelFormats.Normal, " ");
            SmallConcise = new TimeFormat(ItemVis.Optional, ItemVis.Optional).SetLabel(LabelFormats.Small, " ");
            // Each entry holds the digit format and the tiny, short and normal suffix for one
            // unit; minutes and seconds pad to two digits.
            StringFormats = new StringFormat[] {
                new StringFormat("0", "y", " yrs", " years"),
                new StringFormat("0", "d", " days", " days"),
                new StringFormat("0", "h", " hrs", " hours"),
                new StringFormat("00", "m", " min", " minutes"),
                new StringFormat("00", "s", " sec", " seconds"),
            };
        }

        public struct StringFormat
        {
            public string DigitFmt, Tiny, Short, Normal;
            public StringFormat(string dgtFmt, string tiny, string shrt, string nrm)
            {
                this.DigitFmt = dgtFmt; this.Tiny = tiny; this.Short = shrt; this.Normal = nrm;
            }
        }
    }

    public static string StringifyTime(TimeSpan time)
    {
        return StringifyTime(time, TimeFormat.TinySecondsPlus);
    }

    public static string StringifyTime(TimeSpan time, TimeFormat format)
    {
        // TimeSpan.MaxValue is shown as "--" instead of being split into units.
        if (time == TimeSpan.MaxValue)
        {
            return "--";
        }

        int firstI = -1;
        TimeSpan descTime = time;

        // Determine Visible
        for (int i = 0; i < t_timeSpans.Length; i++)
        {
            // ShouldShow receives each unit's visibility, length and index, and can change
            // descTime and firstI through ref, so later units see the effect of earlier ones.
            t_include[i] = ShouldShow(format.Get(i), ref descTime, t_timeSpans[i], i, ref firstI);
        }

        // Append String
        int lastI = (firstI + format.MaxItems);

        // Units are appended from index firstI up to, but not including, firstI + MaxItems; e.g.
        // firstI 1 with MaxItems 2 allows only days and hours. StringifyTime_Item gets time by
        // ref, so each call can change what the next smaller unit sees.
        for (int i = 0; i < t_timeSpans.Length; i++)
        {
            if (!t_include[i]) { continue; }
            if (lastI <= i) { break; }
            StringifyTime_Item(builder, ref time, t_timeSpans[i], format, i);
        }

        // Finish off
        string result = builder.ToString();
        builder.Length = 0;
        return result;
    }

    #region Quick Mafs

    /// <summary>
    /// Stores amnt in dest and returns true only when it differs from the old value.
    /// </summary>
    public static bool ChangedValue(ref int dest, int amnt)
    {
        if (dest == amnt)
        {
            return false;
        }
        else
        {
            dest = amnt;
            return true;
        }
    }

    public static bool ChangedValue(ref float dest, float amnt, bool fraction = false)
    {
        // Rounds amnt to the precision the suffixed labels show, stores that rounded figure and
        // returns true only if it differs from dest. E.g. with dest 1200, an amnt of 1234 rounds
        // to 1200 and returns false, while 1260 becomes 1300 and returns true.
        float newValue = (float)
            (amnt >= 1e12f ? MinifyMagnitude(amnt, 1e12d, "t", 1) :
            amnt >= 1e9f ? MinifyMagnitude(amnt, 1e9d, "b", 1) :
            amnt >= 1e6f ? MinifyMagnitude(amnt, 1e6d, "m", 1) :
            amnt >= 1e3f ? MinifyMagnitude(amnt, 1e3d, "k", 1) :
            MinifyMagnitude(amnt, 1.0, "", fraction ? 1 : 0));
        if (newValue == dest) { return false; }
        else { dest = newValue; return true; }
    }
    #endregion
}
