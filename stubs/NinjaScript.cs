// Stand-in for the part of the trading platform that loads an indicator and feeds it bars: not that code.
// The platform does not run on Linux; this base runs the same lifecycle (SetDefaults, DataLoaded, then one
// OnBarUpdate a bar through Update(), or one a tick under a per-tick calculation) for a host such as example/.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.Indicators;

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, DataLoaded }

    public enum Calculate { OnBarClose, OnEachTick }

    public enum MaximumBarsLookBack { Infinite }

    /// <summary>One value a bar, indexed bars ago from its owner's CurrentBar.</summary>
    public class Series<T>
    {
        private readonly Indicator owner;
        private readonly List<T> values = new List<T>();
        private readonly List<bool> valid = new List<bool>();

        public Series(Indicator owner) { this.owner = owner; }

        public T this[int barsAgo]
        {
            get { return GetValueAt(owner.CurrentBar - barsAgo); }
            set { SetAt(owner.CurrentBar - barsAgo, value, true); }
        }

        public T GetValueAt(int index)
        {
            if (index < 0 || index > owner.CurrentBar)
                throw new ArgumentOutOfRangeException(nameof(index), index, "no such bar yet");
            return index < values.Count ? values[index] : default(T);
        }

        /// <summary>False where nothing was set, or the value was reset (a plot with no value).</summary>
        public bool IsValidDataPointAt(int index)
        {
            return index >= 0 && index < valid.Count && valid[index];
        }

        /// <summary>Clears the current bar's value.</summary>
        public void Reset() { SetAt(owner.CurrentBar, default(T), false); }

        private void SetAt(int index, T value, bool isValid)
        {
            if (index < 0 || index > owner.CurrentBar)
                throw new ArgumentOutOfRangeException(nameof(index), index, "no such bar yet");
            while (values.Count <= index) { values.Add(default(T)); valid.Add(false); }
            values[index] = value;
            valid[index] = isValid;
        }
    }

    /// <summary>The loaded bars, and CurrentBar: the bar the platform has reached.</summary>
    public class Bars
    {
        private readonly List<DateTime> times = new List<DateTime>();
        private readonly List<double[]> prices = new List<double[]>();

        public int Count { get { return prices.Count; } }

        public int CurrentBar { get; set; } = -1;

        /// <summary>Ticks played so far: a change tells an indicator that the bar it reached is still forming.</summary>
        public int Ticks { get; private set; }

        public void Add(DateTime time, double open, double high, double low, double close)
        {
            times.Add(time);
            prices.Add(new[] { open, high, low, close });
        }

        /// <summary>
        /// Plays a loaded bar as four ticks, calling back after each: the open, the extreme away from the close
        /// (the low of a rising bar), the other extreme, then the close. The bar ends as it was loaded.
        /// </summary>
        public void Replay(int index, Action tick)
        {
            double[] bar = prices[index], loaded = (double[])bar.Clone();
            bool rising = loaded[3] > loaded[0];
            bar[1] = bar[2] = loaded[0];
            foreach (double price in new[] { loaded[0], rising ? loaded[2] : loaded[1], rising ? loaded[1] : loaded[2], loaded[3] })
            {
                bar[1] = Math.Max(bar[1], price);
                bar[2] = Math.Min(bar[2], price);
                bar[3] = price;
                Ticks++;
                tick();
            }
        }

        public DateTime GetTime(int index) { return times[index]; }
        public double GetOpen(int index) { return prices[index][0]; }
        public double GetHigh(int index) { return prices[index][1]; }
        public double GetLow(int index) { return prices[index][2]; }
        public double GetClose(int index) { return prices[index][3]; }
    }
}

namespace NinjaTrader.NinjaScript.Indicators
{
    public abstract class Indicator
    {
        private readonly Indicator owner;

        protected Indicator()
        {
            Open = new Series<double>(this);
            High = new Series<double>(this);
            Low = new Series<double>(this);
            Close = new Series<double>(this);
        }

        /// <summary>An indicator that another one created: it shares its owner's bars and keeps pace with it.</summary>
        protected Indicator(Indicator owner) : this()
        {
            this.owner = owner;
            Bars = owner.Bars;
        }

        // --- lifecycle ---------------------------------------------------------

        public State State { get; private set; }

        /// <summary>The platform's call: moves to a state and lets the indicator react to it.</summary>
        public void SetState(State state)
        {
            State = state;
            OnStateChange();
        }

        protected virtual void OnStateChange() { }

        protected virtual void OnBarUpdate() { }

        private int ticksSeen;

        /// <summary>
        /// Runs OnBarUpdate once for each bar not yet processed, up to the bar the platform has reached
        /// (for an indicator that another one created, up to its owner's current bar). Under a per-tick
        /// calculation each bar is played as ticks, one call a tick; an indicator that another one created
        /// runs its current bar again after each new tick.
        /// </summary>
        public void Update()
        {
            int target = owner != null ? owner.CurrentBar : Bars.CurrentBar;
            if (owner != null && ticksSeen != Bars.Ticks && CurrentBar == target)
                CurrentBar--;
            ticksSeen = Bars.Ticks;
            while (CurrentBar < target)
            {
                CurrentBar++;
                if (owner == null && Calculate != Calculate.OnBarClose)
                    Bars.Replay(CurrentBar, RunBar);
                else
                    RunBar();
            }
        }

        private void RunBar()
        {
            Open[0] = Bars.GetOpen(CurrentBar);
            High[0] = Bars.GetHigh(CurrentBar);
            Low[0] = Bars.GetLow(CurrentBar);
            Close[0] = Bars.GetClose(CurrentBar);
            OnBarUpdate();
        }

        // --- settings ----------------------------------------------------------

        public string Name { get; set; }
        public string Description { get; set; }
        public virtual string DisplayName { get { return Name; } }
        public Calculate Calculate { get; set; }
        public bool IsOverlay { get; set; }
        public bool IsAutoScale { get; set; }
        public bool DisplayInDataBox { get; set; }
        public bool DrawOnPricePanel { get; set; }
        public bool DrawHorizontalGridLines { get; set; }
        public bool DrawVerticalGridLines { get; set; }
        public bool PaintPriceMarkers { get; set; }
        public ScaleJustification ScaleJustification { get; set; }
        public bool IsSuspendedWhileInactive { get; set; }
        public MaximumBarsLookBack MaximumBarsLookBack { get; set; }
        public bool ShowTransparentPlotsInDataBox { get; set; }

        // --- plots -------------------------------------------------------------

        public List<Plot> Plots { get; } = new List<Plot>();
        public List<Series<double>> Values { get; } = new List<Series<double>>();
        public List<Series<Brush>> PlotBrushes { get; } = new List<Series<Brush>>();

        protected void AddPlot(Stroke stroke, PlotStyle plotStyle, string name)
        {
            Plots.Add(new Plot(stroke, plotStyle, name));
            Values.Add(new Series<double>(this));
            PlotBrushes.Add(new Series<Brush>(this));
        }

        // --- data --------------------------------------------------------------

        public Bars Bars { get; set; }
        public int CurrentBar { get; private set; } = -1;
        public double TickSize { get; set; } = 0.01;
        public Series<double> Open { get; private set; }
        public Series<double> High { get; private set; }
        public Series<double> Low { get; private set; }
        public Series<double> Close { get; private set; }

        protected CCI CCI(Series<double> input, int period) { return new CCI(this, input, period); }

        protected ATR ATR(Series<double> input, int period) { return new ATR(this, input, period); }

        // --- chart -------------------------------------------------------------

        public SharpDX.Direct2D1.RenderTarget RenderTarget { get; set; }
        public ChartBars ChartBars { get; set; }
        public ChartPanel ChartPanel { get; set; }
        public bool IsInHitTest { get; set; }

        /// <summary>The platform's call to draw the chart.</summary>
        public void Render(ChartControl chartControl, ChartScale chartScale) { OnRender(chartControl, chartScale); }

        /// <summary>Where the platform draws the plots; this stand-in draws none.</summary>
        protected virtual void OnRender(ChartControl chartControl, ChartScale chartScale) { }

        public virtual void OnRenderTargetChanged() { }
    }

    /// <summary>An indicator over a period of an input series, read by bars ago like a series.</summary>
    public abstract class PeriodIndicator : Indicator
    {
        protected PeriodIndicator(Indicator owner, Series<double> input, int period) : base(owner)
        {
            Input = input;
            Period = period;
            Value = new Series<double>(this);
        }

        protected Series<double> Input { get; private set; }
        protected int Period { get; private set; }
        protected Series<double> Value { get; private set; }

        /// <summary>Brings itself up to its owner's current bar first.</summary>
        public double this[int barsAgo] { get { Update(); return Value[barsAgo]; } }
    }

    /// <summary>Commodity Channel Index: (x - SMA(x)) / (0.015 x mean absolute deviation), over the bars there are.</summary>
    public class CCI : PeriodIndicator
    {
        public CCI(Indicator owner, Series<double> input, int period) : base(owner, input, period) { }

        protected override void OnBarUpdate()
        {
            int count = Math.Min(Period, CurrentBar + 1);
            double mean = 0;
            for (int i = 0; i < count; i++)
                mean += Input.GetValueAt(CurrentBar - i);
            mean /= count;
            double deviation = 0;
            for (int i = 0; i < count; i++)
                deviation += Math.Abs(Input.GetValueAt(CurrentBar - i) - mean);
            deviation /= count;
            Value[0] = deviation == 0 ? 0 : (Input.GetValueAt(CurrentBar) - mean) / (0.015 * deviation);
        }
    }

    /// <summary>Average True Range with Wilder's smoothing, from the bars behind its input.</summary>
    public class ATR : PeriodIndicator
    {
        public ATR(Indicator owner, Series<double> input, int period) : base(owner, input, period) { }

        protected override void OnBarUpdate()
        {
            double range = High[0] - Low[0];
            if (CurrentBar == 0)
            {
                Value[0] = range;
                return;
            }
            double trueRange = Math.Max(range, Math.Max(Math.Abs(High[0] - Close[1]), Math.Abs(Low[0] - Close[1])));
            Value[0] = CurrentBar < Period
                ? (Value[1] * CurrentBar + trueRange) / (CurrentBar + 1)
                : (Value[1] * (Period - 1) + trueRange) / Period;
        }
    }
}

// Namespaces that the indicator imports and uses nothing from: one type each makes them exist.
namespace NinjaTrader.Cbi { internal static class Anchor { } }
namespace NinjaTrader.Core.FloatingPoint { internal static class Anchor { } }
namespace NinjaTrader.NinjaScript.DrawingTools { internal static class Anchor { } }
