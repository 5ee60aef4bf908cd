// The start: does the platform's part for TSTrendScalper and no more. It loads bars from a CSV, creates the
// indicator, applies Name=Value settings as the platform's property grid does, runs it bar by bar, prints
// what a strategy reads, then renders the chart once and prints what was drawn.
//   dotnet run --project example -- BARS.csv [Name=Value ...]
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Reflection;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.DorleBex;
using SharpDX.Direct2D1;

public static class Program
{
    public static int Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Exit codes are 2 for a missing CSV argument, 1 for a CSV or setting the program rejects,
        // and 0 once both the series and the chart are printed.
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- BARS.csv [Name=Value ...]");
            return 2;
        }
        TSTrendScalper indicator = new TSTrendScalper();
        // The indicator enters SetDefaults before any Name=Value setting is applied, so every
        // setting from the command line lands after that state, and the bars are attached only
        // after all settings.
        indicator.SetState(State.SetDefaults);
        Bars bars;
        try
        {
            bars = ReadBars(args[0]);
            for (int i = 1; i < args.Length; i++)
                Apply(indicator, args[i]);
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }

        indicator.Bars = bars;
        indicator.SetState(State.DataLoaded);
        // Each bar is made current and then updated, from bar 0 upward, so on every Update the
        // indicator sees only bars up to CurrentBar, as it would while running live.
        for (int i = 0; i < bars.Count; i++)
        {
            bars.CurrentBar = i;
            indicator.Update();
        }
        PrintSeries(indicator, bars);
        PrintChart(indicator, bars);
        return 0;
    }

    /// <summary>Bars from a CSV with a header line, then Time,Open,High,Low,Close a line.</summary>
    public static Bars ReadBars(string path)
    {
        Bars bars = new Bars();
        string[] lines = File.ReadAllLines(path);
        for (int n = 1; n < lines.Length; n++)
        {
            if (lines[n].Trim().Length == 0)
                continue;
            // A plain comma split with no quoting, so a trailing comma makes six fields and the
            // line is rejected.
            string[] f = lines[n].Split(',');
            double open = 0, high = 0, low = 0, close = 0;
            if (f.Length != 5
                || !DateTime.TryParse(f[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)
                || !double.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out open)
                || !double.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out high)
                || !double.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out low)
                || !double.TryParse(f[4], NumberStyles.Float, CultureInfo.InvariantCulture, out close))
                throw new FormatException(string.Format("{0} line {1}: expected Time,Open,High,Low,Close, got '{2}'", path, n + 1, lines[n]));
            // Bars are added in file order; neither time order nor High >= Low is checked here.
            bars.Add(time, open, high, low, close);
        }
        return bars;
    }

    /// <summary>Sets Name=Value on the public property of that name, within its [Range].</summary>
    public static void Apply(object target, string setting)
    {
        // Only the first '=' splits name from value, and eq > 0 rejects both "=5" and text without
        // '='; the case-sensitive name must match a public property with a public setter.
        int eq = setting.IndexOf('=');
        PropertyInfo property = eq > 0 ? target.GetType().GetProperty(setting.Substring(0, eq)) : null;
        if (property == null || property.GetSetMethod() == null)
            throw new ArgumentException("not a setting: " + setting);
        string text = setting.Substring(eq + 1);
        Type type = property.PropertyType;
        object value;
        try
        {
            // Enums parse by name or numeric text, anything else through Convert with invariant
            // culture, so "true" becomes a bool and "1.5" a double; empty text for a number fails
            // and is reported below.
            value = type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
        {
            throw new ArgumentException(string.Format("{0}: '{1}' is not a {2}", property.Name, text, type.Name));
        }
        // Enum.Parse accepts any number, so "99" parses even when no member has that value;
        // IsDefined turns that case into the list of valid names.
        if (type.IsEnum && !Enum.IsDefined(type, value))
            throw new ArgumentException(string.Format("{0}: '{1}' is not one of {2}", property.Name, text, string.Join(", ", Enum.GetNames(type))));
        // RangeAttribute.IsValid compares the converted value against the property's bounds, so an
        // out-of-range number is refused before the setter ever runs.
        RangeAttribute range = property.GetCustomAttribute<RangeAttribute>();
        if (range != null && !range.IsValid(value))
            throw new ArgumentException(range.FormatErrorMessage(property.Name));
        try
        {
            // SetValue wraps a setter's exception in TargetInvocationException; unwrapping it to
            // an ArgumentException lets Main report the setter's own message and exit 1.
            property.SetValue(target, value);
        }
        catch (TargetInvocationException e)
        {
            throw new ArgumentException(property.Name + ": " + e.InnerException.Message);
        }
    }

    private static void PrintSeries(TSTrendScalper ind, Bars bars)
    {
        Console.WriteLine("bar  time              close     TMLine TMDir Scalp  LE SE LX SX  LF SF  TrendMagic plot");
        for (int i = 0; i < bars.Count; i++)
        {
            // Series 6 feeds the last column, filled only on bars where it holds a valid point,
            // and shows that bar's value with its plot brush.
            string plot = ind.Values[6].IsValidDataPointAt(i)
                ? string.Format("{0:F2} {1}", ind.Values[6].GetValueAt(i), ind.PlotBrushes[6].GetValueAt(i))
                : "";
            Console.WriteLine("{0,3}  {1:yyyy-MM-dd HH:mm}  {2,8:F2}  {3,8:F2} {4,5} {5,5}  {6,2} {7,2} {8,2} {9,2}  {10,2} {11,2}  {12}",
                i, bars.GetTime(i), bars.GetClose(i), ind.TrendMagicLine.GetValueAt(i), ind.TrendMagicDirection.GetValueAt(i),
                ind.ScalperSignal.GetValueAt(i), ind.LongEntrySignal.GetValueAt(i), ind.ShortEntrySignal.GetValueAt(i),
                ind.LongExitSignal.GetValueAt(i), ind.ShortExitSignal.GetValueAt(i), ind.LongFilterOn.GetValueAt(i),
                ind.ShortFilterOn.GetValueAt(i), plot);
        }
    }

    /// <summary>Lays all bars on one panel, renders once as the platform does, and lists each shape drawn.</summary>
    private static void PrintChart(TSTrendScalper ind, Bars bars)
    {
        // The lowest low and highest high of all bars bound the price scale, so every bar fits the
        // 400 px panel.
        double min = double.MaxValue, max = double.MinValue;
        for (int i = 0; i < bars.Count; i++)
        {
            min = Math.Min(min, bars.GetLow(i));
            max = Math.Max(max, bars.GetHigh(i));
        }
        ChartControl control = new ChartControl(10);
        ChartScale scale = new ChartScale(new ChartPanel { Y = 0, H = 400 }, min, max);
        ind.ChartPanel = scale.Panel;
        ind.ChartBars = new ChartBars { FromIndex = 0, ToIndex = bars.Count - 1 };
        // A new render target collects every shape drawn in this single render, read back below.
        ind.RenderTarget = new RenderTarget();
        ind.Render(control, scale);

        Console.WriteLine();
        Console.WriteLine("chart: {0} bars, {1} px apart, panel {2} px high", bars.Count, control.BarSpacing, scale.Panel.H);
        foreach (Shape s in ind.RenderTarget.Shapes)
        {
            string colour = s.Brush.ToString();
            // Inverts an x of (bar+1)*BarSpacing; with a spacing of 10, x = 820 gives 82 - 1 = bar
            // 81.
            int bar = (int)Math.Round(s.Points[0].X / control.BarSpacing) - 1;
            if (s.Kind == "rectangle")
            {
                // the run is widened by half a bar on each side
                int first = (int)Math.Round(s.Points[0].X / control.BarSpacing + 0.5) - 1;
                int last = (int)Math.Round(s.Points[1].X / control.BarSpacing - 0.5) - 1;
                Console.WriteLine("background  bars {0}-{1}  {2}", first, last, colour);
                continue;
            }
            float y = s.Points[0].Y;
            // Screen y grows downward, so a point at or past the y of the bar's low lies below the
            // bar.
            string side = y >= scale.GetYByValue(bars.GetLow(bar)) ? "below" : "above";
            if (s.Kind == "ellipse")
                Console.WriteLine("dot         bar {0}  {1}  y={2:F1}  {3}", bar, side, y, colour);
            else
                Console.WriteLine("triangle    bar {0}  {1}  tip y={2:F1} pointing {3}  {4}", bar, side, y, s.Points[1].Y > y ? "up" : "down", colour);
        }
    }
}
