// Stand-in for the trading platform's chart GUI types (plots, colour persistence, the chart),
// which belong to the platform that loads the indicator: not that code.
using System;
using System.Globalization;
using System.Windows.Media;

namespace NinjaTrader.Gui
{
    public enum PlotStyle { Dot, Line, TriangleDown, TriangleUp }

    // The stand-in base draws no plots, so a plot keeps only its name and width.
    public class Stroke
    {
        public Stroke(Brush brush, float width) { Width = width; }

        public float Width { get; private set; }
    }

    public class Plot
    {
        public Plot(Stroke stroke, PlotStyle plotStyle, string name) { Width = stroke.Width; Name = name; }

        public float Width { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>Keeps a solid colour in a workspace as "#AARRGGBB" text.</summary>
    public static class Serialize
    {
        public static string BrushToString(Brush brush)
        {
            return ((SolidColorBrush)brush).Color.ToString();
        }

        public static Brush StringToBrush(string text)
        {
            if (text == null || text.Length != 9 || text[0] != '#'
                || !uint.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint argb))
                throw new FormatException("not a colour of the form #AARRGGBB: " + text);
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            brush.Freeze();
            return brush;
        }
    }

    public static class DxExtensions
    {
        /// <summary>A Direct2D brush of the same colour and alpha.</summary>
        public static SharpDX.Direct2D1.Brush ToDxBrush(this Brush brush, SharpDX.Direct2D1.RenderTarget renderTarget)
        {
            Color c = ((SolidColorBrush)brush).Color;
            return new SharpDX.Direct2D1.Brush(renderTarget, new SharpDX.Color(c.R, c.G, c.B, c.A));
        }
    }
}

namespace NinjaTrader.Gui.Chart
{
    public enum ScaleJustification { Right }

    /// <summary>The bars shown, by index.</summary>
    public class ChartBars
    {
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
    }

    public class ChartPanel
    {
        public int Y { get; set; }
        public int H { get; set; }
    }

    /// <summary>Lays bars left to right, BarSpacing pixels apart, the first shown bar one spacing in.</summary>
    public class ChartControl
    {
        public ChartControl(float barSpacing) { BarSpacing = barSpacing; }

        public float BarSpacing { get; private set; }

        public float GetXByBarIndex(ChartBars chartBars, int index)
        {
            return (index - chartBars.FromIndex + 1) * BarSpacing;
        }
    }

    /// <summary>Maps prices linearly over the panel, MaxValue at its top and MinValue at its bottom.</summary>
    public class ChartScale
    {
        private readonly double minValue, maxValue;

        public ChartScale(ChartPanel panel, double minValue, double maxValue)
        {
            Panel = panel; this.minValue = minValue; this.maxValue = maxValue;
        }

        public ChartPanel Panel { get; private set; }

        public float GetYByValue(double value)
        {
            return (float)(Panel.Y + Panel.H * (maxValue - value) / (maxValue - minValue));
        }
    }
}
