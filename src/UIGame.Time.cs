using System;
using System.Text;

public partial class UIGame
{
    /// <summary>
    /// Decides whether a unit is shown: Always shows it and Never hides it; Optional shows it when it
    /// holds at least one whole unit; OptionalPlus also shows it once a larger unit is shown, so
    /// "1h 0m" keeps its zero. A shown unit's whole units are taken off remaining, and the first
    /// shown unit's index is recorded; a hidden unit's time is left for the smaller units.
    /// </summary>
    static bool ShouldShow(TimeFormat.ItemVis vis, ref TimeSpan remaining, long unitTicks, int unitIndex, ref int firstShownIndex)
    {
        long count = remaining.Ticks / unitTicks;
        bool show;
        switch (vis)
        {
            case TimeFormat.ItemVis.Always: show = true; break;
            case TimeFormat.ItemVis.OptionalPlus: show = count != 0 || firstShownIndex >= 0; break;
            case TimeFormat.ItemVis.Optional: show = count != 0; break;
            default: show = false; break;
        }

        if (show)
        {
            remaining = new TimeSpan(remaining.Ticks - count * unitTicks);
            if (firstShownIndex < 0) { firstShownIndex = unitIndex; }
        }
        return show;
    }

    /// <summary>
    /// Appends one unit: its whole count in the unit's digit format, then its label in the format's
    /// size (Tiny "h", Small " hrs", Normal " hours"), after the separator when the builder already
    /// holds a unit. The count is taken off time, leaving the rest for the smaller units.
    /// </summary>
    static void StringifyTime_Item(StringBuilder sb, ref TimeSpan time, long unitTicks, TimeFormat format, int unitIndex)
    {
        long count = time.Ticks / unitTicks;
        time = new TimeSpan(time.Ticks - count * unitTicks);

        TimeFormat.StringFormat names = TimeFormat.StringFormats[unitIndex];
        if (sb.Length > 0) { sb.Append(format.Separator); }
        sb.Append(count.ToString(names.DigitFmt));
        switch (format.LabelFormat)
        {
            case TimeFormat.LabelFormats.Tiny: sb.Append(names.Tiny); break;
            case TimeFormat.LabelFormats.Small: sb.Append(names.Short); break;
            default: sb.Append(names.Normal); break;
        }
    }
}
