#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;
#endregion

// TSTrendScalper - one self-contained indicator file.
//
//   Trend Magic  : CCI(TmCciPeriod) + ATR(TmAtrPeriod) trend-following stop line.
//
//   Trend Scalper:
//     long  - a red candle followed by a green one marks a pivot low (the lower of
//       the two lows). If it is higher than the previous pivot low, and price has
//       not run more than [Reward:Risk] x the previous reversal candle's size above
//       that candle's close, the bar is a bullish signal.
//     short - the mirror image: green followed by red marks a pivot high, and a
//       lower high is a bearish signal.
//
//   The filter is on when Trend Magic is crossed in its own direction on a Trend
//   Scalper signal bar whose body passes the body filter. Entries mark where the
//   filter turns on (below the bar for longs, above it for shorts); exits mark
//   where it turns off.

namespace NinjaTrader.NinjaScript.Indicators.DorleBex
{
    public class TSTrendScalper : Indicator
    {
        // --- indicator instances ---------------------------------------------
        private CCI tmCci;
        private ATR tmAtr;

        // --- Trend Magic series (self-contained, no custom indicator dependency)
        private Series<double> tmTrend;   // Trend Magic line
        private Series<double> tmColor;   // 1 = up, -1 = down
        private Series<double> tmDir;     // sticky direction

        // --- Trend Scalper series
        //   1 = bullish higher-low signal, -1 = bearish lower-high signal
        private Series<double> tsSignal;

        // --- Trend Scalper working state --------------------------------------
        private double tsLastGreenClose;   // close of the green candle of the last pivot low
        private double tsLastGreenSize;    // its size
        private double tsHighSincePivotLow;// highest high since the last pivot low

        private double tsLastRedClose;     // close of the red candle of the last pivot high
        private double tsLastRedSize;      // its size
        private double tsLowSincePivotHigh;// lowest low since the last pivot high

        // --- entry/exit bookkeeping
        private bool longNow, longPrev;
        private bool shortNow, shortPrev;

        // --- per-bar background state for the renderer: 0 none, 1 long, 2 short, 3 both
        private Series<int> bgState;

        // --- cached D2D brushes ----------------------------------------------
        private SharpDX.Direct2D1.Brush dxLong;
        private SharpDX.Direct2D1.Brush dxShort;
        private SharpDX.Direct2D1.Brush dxBgLong;
        private SharpDX.Direct2D1.Brush dxBgShort;
        private SharpDX.Direct2D1.Brush dxBgBoth;

        // =====================================================================
        // NINJASCRIPT LIFECYCLE
        // =====================================================================

        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"Trend Magic cross + Trend Scalper higher-low / lower-high signal, with a candle-body filter. Stand-alone, single file." + "\r\n" +
                    @"⚡ Automate this Indicator with Predator X:   https://vendor.example/" + "\r\n" +
                    @"🎁 Compare Prop firms and enter giveaways:   https://giveaways.example/";
                Name                          = "TSTrendScalper";
                Calculate                     = Calculate.OnBarClose;
                IsOverlay                     = true;
                IsAutoScale                   = false;
                DisplayInDataBox              = true;
                DrawOnPricePanel              = false;
                DrawHorizontalGridLines       = true;
                DrawVerticalGridLines         = true;
                PaintPriceMarkers             = false;
                ScaleJustification            = ScaleJustification.Right;
                IsSuspendedWhileInactive      = true;
                // OnRender reads custom series with GetValueAt for any visible bar, and exits
                // write one bar back, so the full history must stay addressable.
                MaximumBarsLookBack           = MaximumBarsLookBack.Infinite;

            ShowEntries           = true;
            ShowExits             = false;
            ShowFilters           = false;
            ExitOnLastTrueBar     = false;
            MarkerGap             = 4;

            ColorBackground       = true;
            BackgroundOpacity     = 60;
            LongColor             = Brushes.SteelBlue;
            ShortColor            = Brushes.DarkOrange;
            BothColor             = Brushes.Goldenrod;

            UseBodyFilter         = true;
            BodyPercentBeyondTrend = 50;

            TmCciPeriod           = 20;
            TmAtrPeriod           = 14;
            TmAtrMult             = 1;
            TmUseCciColor         = false;
            ShowTrendLine         = true;
            TmBullBrush           = Brushes.Lime;
            TmBearBrush           = Brushes.Red;

            TsRewardRisk          = 2;
            TsSizeMode            = TSTrendScalperSizeMode.HighToLow;

                // transparent plots still show their values in the data box
                ShowTransparentPlotsInDataBox = true;

                // plot 0-3 : entry/exit markers drawn at bar extremes, offset from the bar
                AddPlot(new Stroke(Brushes.Transparent, 10), PlotStyle.TriangleUp,   "LongEntry");
                AddPlot(new Stroke(Brushes.Transparent, 10), PlotStyle.TriangleDown, "ShortEntry");
                AddPlot(new Stroke(Brushes.Transparent, 7),  PlotStyle.TriangleDown, "LongExit");
                AddPlot(new Stroke(Brushes.Transparent, 7),  PlotStyle.TriangleUp,   "ShortExit");
                // plot 4-5 : filter dots
                AddPlot(new Stroke(Brushes.Transparent, 3),  PlotStyle.Dot, "LongFilter");
                AddPlot(new Stroke(Brushes.Transparent, 3),  PlotStyle.Dot, "ShortFilter");
                // plot 6 : Trend Magic
                AddPlot(new Stroke(Brushes.Orange, 2), PlotStyle.Line, "TrendMagic");
            }
            else if (State == State.DataLoaded)
            {
                tmCci = CCI(Close, TmCciPeriod);
                tmAtr = ATR(Close, TmAtrPeriod);

                tmTrend = new Series<double>(this);
                tmColor = new Series<double>(this);
                tmDir   = new Series<double>(this);
                tsSignal = new Series<double>(this);
                LongEntrySignal  = new Series<double>(this);
                ShortEntrySignal = new Series<double>(this);
                LongExitSignal   = new Series<double>(this);
                ShortExitSignal  = new Series<double>(this);
                LongFilterOn     = new Series<double>(this);
                ShortFilterOn    = new Series<double>(this);
                bgState          = new Series<int>(this);

                // Pivot state is reset on each data load, so a reload starts without a previous
                // pivot.
                tsLastPivotLow = double.NaN;
                tsLastPivotLowBar = -1;
                tsLastPivotHigh = double.NaN;
                tsLastPivotHighBar = -1;

                longNow = longPrev = shortNow = shortPrev = false;
                // -1 makes the very first call count as a new bar.
                lastEvalBar = -1;
            }
        }

        // =====================================================================
        // BAR UPDATE
        // =====================================================================

        // the signal flags are recomputed on EVERY bar - including the one still
        // forming in real time - so the filter reacts instantly instead of waiting
        // for the bar to close. The per-bar transition handling below still only
        // runs once per bar, on the first tick of a bar (see the guard in OnBarUpdate).
        protected override void OnBarUpdate()
        {
            // longPrev/shortPrev shift only on the first call for a bar index. Repeated calls on
            // the same bar re-evaluate against the previous bar's final state instead of their
            // own.
            // The Trend Scalper pivot state is likewise put back to where it stood before the bar,
            // so a later tick compares its pivot with the previous one, not with itself.
            bool newBar = CurrentBar != lastEvalBar;
            if (newBar)
            {
                lastEvalBar = CurrentBar;
                tsBarStart = (tsLastPivotLow, tsLastPivotLowBar, tsLastGreenClose, tsLastGreenSize, tsHighSincePivotLow,
                              tsLastPivotHigh, tsLastPivotHighBar, tsLastRedClose, tsLastRedSize, tsLowSincePivotHigh);
            }
            else
            {
                (tsLastPivotLow, tsLastPivotLowBar, tsLastGreenClose, tsLastGreenSize, tsHighSincePivotLow,
                 tsLastPivotHigh, tsLastPivotHighBar, tsLastRedClose, tsLastRedSize, tsLowSincePivotHigh) = tsBarStart;
            }
            // Both updates must run before EvaluateLong/EvaluateShort, which read tmTrend, tmDir
            // and tsSignal at index 0 for this bar.
            UpdateTrendMagic();
            UpdateTrendScalper();

            // clear per-bar outputs; they are re-drawn this tick
            LongEntrySignal[0] = ShortEntrySignal[0] = 0;
            LongExitSignal[0]  = ShortExitSignal[0]  = 0;
            LongFilterOn[0]    = ShortFilterOn[0]    = 0;
            for (int p = PLOT_LONG_ENTRY; p <= PLOT_SHORT_FILTER; p++)
                SetSignalPlot(p, 0);
            bgState[0] = 0;

            // Evaluation reads Close[1] and the line one bar back, so the first two bars never
            // evaluate.
            if (CurrentBar < 2)
                return;
            if (newBar)
            {
                longPrev  = longNow;
                shortPrev = shortNow;
            }
            longNow  = EvaluateLong();
            shortNow = EvaluateShort();
            // Entries and exits are edges, not states. Example: the filter true on bars 10-12 and
            // false on 13 gives one entry on 10 and one exit on 13.
            bool longStart = longNow && !longPrev;    // signal turned true
            bool longStop  = !longNow && longPrev;    // signal turned false
            bool shortStart = shortNow && !shortPrev;
            bool shortStop  = !shortNow && shortPrev;

            LongEntrySignal[0]  = longStart ? 1 : 0;
            ShortEntrySignal[0] = shortStart ? 1 : 0;
            LongFilterOn[0]     = longNow ? 1 : 0;
            ShortFilterOn[0]    = shortNow ? 1 : 0;

            SetSignalPlot(PLOT_LONG_ENTRY,  longStart  ? 1  : 0);
            SetSignalPlot(PLOT_SHORT_ENTRY, shortStart ? -1 : 0);
            SetSignalPlot(PLOT_LONG_FILTER,  longNow  ? 1  : 0);
            SetSignalPlot(PLOT_SHORT_FILTER, shortNow ? -1 : 0);

            // With ExitOnLastTrueBar the exit is written one bar back, on the last bar where the
            // filter was still on (bar 12 in the example above).
            int exitIdx = ExitOnLastTrueBar ? 1 : 0;
            if ((longStop || shortStop) && CurrentBar >= exitIdx)
            {
                if (longStop)
                {
                    LongExitSignal[exitIdx] = 1;
                    // Exit plot values keep the entry sign convention: +1 for the long side, -1
                    // for the short side.
                    Values[PLOT_LONG_EXIT][exitIdx] = 1;
                    PlotBrushes[PLOT_LONG_EXIT][exitIdx] = Brushes.Transparent;
                }
                if (shortStop)
                {
                    ShortExitSignal[exitIdx] = 1;
                    Values[PLOT_SHORT_EXIT][exitIdx] = -1;
                    PlotBrushes[PLOT_SHORT_EXIT][exitIdx] = Brushes.Transparent;
                }
            }

            // Encoding read by OnRender: 1 long, 2 short, 3 both, 0 none or shading disabled.
            int state = 0;
            if (ColorBackground)
            {
                if (longNow && shortNow) state = 3;
                else if (longNow) state = 1;
                else if (shortNow) state = 2;
            }
            bgState[0] = state;
        }

        // =====================================================================
        // TREND MAGIC  (CCI + ATR trend-following stop line)
        // =====================================================================

        private int TmWarmup
        {
            // Warm-up is the longer of the two periods, so both CCI and ATR have a full window
            // before the line is used.
            get { return Math.Max(TmCciPeriod, TmAtrPeriod); }
        }

        private void UpdateTrendMagic()
        {
            // During warm-up the line is seeded with Close so tmTrend[1] exists on the first real
            // bar. Colour and direction are 0, meaning none, and the plot is left empty.
            if (CurrentBar < TmWarmup)
            {
                tmTrend[0] = Close[0];
                tmColor[0] = 0;
                tmDir[0] = 0;
                Values[PLOT_TREND_MAGIC].Reset();
                return;
            }

            double cci = tmCci[0];
            double atr = tmAtr[0];
            double up = Low[0] - atr * TmAtrMult;    // long support
            double dn = High[0] + atr * TmAtrMult;   // short resistance

            // Ratchet rule. While CCI >= 0 the line can only rise: it takes the larger of the
            // ATR-offset low and the previous line. While CCI < 0 it can only fall. Example: ATR
            // 2, mult 1, Low 100 gives up 98. A previous line of 97 moves to 98; a previous line
            // of 99 stays at 99.
            if (cci >= 0)
            {
                tmTrend[0] = (up < tmTrend[1]) ? tmTrend[1] : up;
            }
            else
            {
                tmTrend[0] = (dn > tmTrend[1]) ? tmTrend[1] : dn;
            }

            if (TmUseCciColor)
            {
                tmColor[0] = (cci > 0) ? 1 : -1;
            }
            else
            {
                // Colour follows the line's slope. A flat bar keeps the previous colour, so a
                // ratchet hold does not flip it.
                tmColor[0] = (tmTrend[0] > tmTrend[1]) ? 1 :
                             (tmTrend[0] < tmTrend[1]) ? -1 : tmColor[1];
            }

            // Direction never returns to 0 once set: a 0 colour carries the previous direction
            // forward.
            tmDir[0] = (tmColor[0] == 1) ? 1 : (tmColor[0] == -1) ? -1 : tmDir[1];

            if (ShowTrendLine)
            {
                Values[PLOT_TREND_MAGIC][0] = tmTrend[0];
                PlotBrushes[PLOT_TREND_MAGIC][0] = (tmColor[0] == 1) ? TmBullBrush : TmBearBrush;
            }
            else
            {
                Values[PLOT_TREND_MAGIC].Reset();
            }
        }

        /// <summary>
        /// Bars inside warm-up return NaN, so the signal logic never compares against the Close
        /// seed.
        /// </summary>
        private double TmLine(int barsAgo)
        {
            if (CurrentBar - barsAgo < TmWarmup)
                return double.NaN;
            return tmTrend[barsAgo];
        }

        // =====================================================================
        // TREND SCALPER  (higher-low / lower-high pivot)
        // =====================================================================

        private double TsCandleSize(int barsAgo)
        {
            if (TsSizeMode == TSTrendScalperSizeMode.Body)
                return Math.Abs(Close[barsAgo] - Open[barsAgo]);
            return High[barsAgo] - Low[barsAgo];
        }

        private void UpdateTrendScalper()
        {
            // Cleared on every call, so a signal lives only on the bar that completes the reversal
            // pair.
            tsSignal[0] = 0;
            if (CurrentBar < 1)
                return;

            // Half a tick of tolerance for price comparisons. Example: TickSize 0.25 gives 0.125,
            // so a pivot must be more than 0.125 higher to count, and the run limit gets 0.125 of
            // slack.
            double halfTick = TickSize * 0.5;

            // track the new extreme over candles AFTER the pivot one
            if (tsLastPivotLowBar >= 0 && CurrentBar > tsLastPivotLowBar)
                tsHighSincePivotLow = Math.Max(tsHighSincePivotLow, High[0]);
            if (tsLastPivotHighBar >= 0 && CurrentBar > tsLastPivotHighBar)
                tsLowSincePivotHigh = Math.Min(tsLowSincePivotHigh, Low[0]);

            // candle colours from the candle pair - [1] is the candle BEFORE
            // [0] (the current one). A bearish reversal is a GREEN before RED,
            // a bullish reversal is a RED before GREEN.
            bool prevWasGreen = Close[1] > Open[1];
            bool prevWasRed   = Close[1] < Open[1];
            bool currIsGreen  = Close[0] > Open[0];
            bool currIsRed    = Close[0] < Open[0];

            // bullish reversal - RED before GREEN
            if (prevWasRed && currIsGreen)
            {
                double size = TsCandleSize(0);
                if (size > 0)
                {
                    // The pivot is the lower low of the red candle and the green candle after it.
                    double pivotLow = Math.Min(Low[0], Low[1]);
                    // LONG signal: this pivot low is HIGHER than the previous one
                    // and price has not run more than Reward:Risk x the previous
                    // reversal candle above that candle's close
                    if (!double.IsNaN(tsLastPivotLow)
                        && pivotLow - tsLastPivotLow > halfTick
                        && tsHighSincePivotLow - tsLastGreenClose <= TsRewardRisk * tsLastGreenSize + halfTick)
                    { tsSignal[0] = 1; }

                    // Pivot state is replaced on every qualifying pair, signalled or not. Each
                    // pair is therefore compared with the pair just before it.
                    tsLastPivotLow = pivotLow;
                    tsLastGreenClose = Close[0];
                    tsLastGreenSize = size;
                    tsHighSincePivotLow = Close[0];
                    tsLastPivotLowBar = CurrentBar;
                }
            }

            // bearish reversal - GREEN before RED
            if (prevWasGreen && currIsRed)
            {
                double size = TsCandleSize(0);
                if (size > 0)
                {
                    // The pivot is the higher high of the green candle and the red candle after
                    // it.
                    double pivotHigh = Math.Max(High[0], High[1]);
                    // SHORT signal: this pivot high is LOWER than the previous one
                    // and price has not run more than Reward:Risk x the previous
                    // reversal candle below that candle's close
                    if (!double.IsNaN(tsLastPivotHigh)
                        && tsLastPivotHigh - pivotHigh > halfTick
                        && tsLastRedClose - tsLowSincePivotHigh <= TsRewardRisk * tsLastRedSize + halfTick)
                    { tsSignal[0] = -1; }

                    tsLastPivotHigh = pivotHigh;
                    tsLastRedClose = Close[0];
                    tsLastRedSize = size;
                    tsLowSincePivotHigh = Close[0];
                    tsLastPivotHighBar = CurrentBar;
                }
            }
        }

        // =====================================================================
        // COMBINED FILTER
        // =====================================================================

        // long filter: Trend Magic UP + the candle BODY is mostly above the line
        // + Trend Scalper bullish.
        private bool EvaluateLong()
        {
            double tm = TmLine(0);
            double tm1 = TmLine(1);
            if (double.IsNaN(tm) || double.IsNaN(tm1))
                return false;

            bool tmLong = Close[0] > tm;
            bool tmFilter = tmDir[0] == 1;
            bool tsBull = tsSignal[0] == 1;
            // Crossover test: the previous close was below the previous line and the current close
            // is above the current line.
            bool align = Close[1] < tm1;                                // crossover bar
            bool bodyOk = !UseBodyFilter || BodyPctBeyond(tm, true) >= BodyPercentBeyondTrend;

            return tmLong && tmFilter && align && tsBull && bodyOk;
        }

        // short filter: Trend Magic DOWN + the candle BODY is mostly below the line
        // + Trend Scalper bearish.
        private bool EvaluateShort()
        {
            double tm = TmLine(0);
            double tm1 = TmLine(1);
            if (double.IsNaN(tm) || double.IsNaN(tm1))
                return false;

            bool tmShort = Close[0] < tm;
            bool tmFilter = tmDir[0] == -1;
            bool tsBear = tsSignal[0] == -1;
            bool align = Close[1] > tm1;                                // crossover bar
            bool bodyOk = !UseBodyFilter || BodyPctBeyond(tm, false) >= BodyPercentBeyondTrend;

            return tmShort && tmFilter && align && tsBear && bodyOk;
        }

        // percentage of the real body (open to close) that sits beyond the line,
        // on the correct side. Doji (no body) returns 0, so it can never pass.
        private double BodyPctBeyond(double line, bool above)
        {
            double hi = Math.Max(Open[0], Close[0]);
            double lo = Math.Min(Open[0], Close[0]);
            double body = hi - lo;
            if (body <= 0)
                return 0;
            double beyond = above ? hi - Math.Max(lo, line) : Math.Min(hi, line) - lo;
            if (beyond < 0) beyond = 0;
            return beyond / body * 100.0;
        }


        /// <summary>
        /// The plot keeps its value for the data box and strategies, while the transparent brush
        /// suppresses the built-in drawing. The visible markers come from OnRender.
        /// </summary>
        private void SetSignalPlot(int idx, double value)
        {
            Values[idx][0] = value;
            PlotBrushes[idx][0] = Brushes.Transparent;
        }

        // =====================================================================
        // RENDER
        // =====================================================================

        public override void OnRenderTargetChanged()
        {
            // Direct2D brushes belong to one render target, so they are released here and
            // recreated lazily on the next OnRender.
            DropBrushes();
            base.OnRenderTargetChanged();
        }

        private void DropBrushes()
        {
            if (dxLong != null) { dxLong.Dispose(); dxLong = null; }
            if (dxShort != null) { dxShort.Dispose(); dxShort = null; }
            DropBgBrushes();
        }

        private void DropBgBrushes()
        {
            if (dxBgLong != null) { dxBgLong.Dispose(); dxBgLong = null; }
            if (dxBgShort != null) { dxBgShort.Dispose(); dxBgShort = null; }
            if (dxBgBoth != null) { dxBgBoth.Dispose(); dxBgBoth = null; }
            // int.MinValue marks "no background brushes built", so the next render always
            // recomputes the key.
            bgBrushKey = int.MinValue;
        }

        protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            try
            {
                if (RenderTarget == null || ChartBars == null || Bars == null || bgState == null)
                    return;

                if (dxLong == null)
                    dxLong = LongColor.ToDxBrush(RenderTarget);
                if (dxShort == null)
                    dxShort = ShortColor.ToDxBrush(RenderTarget);

                // Clamped to a byte even though the property carries a 0-255 range.
                byte bgAlpha = (byte)Math.Max(0, Math.Min(255, BackgroundOpacity));

                // Fingerprint of opacity and the three colours. Whenever it differs from the
                // cached key, the tinted background brushes are rebuilt.
                int bgKey = bgAlpha ^ (BrushArgb(LongColor) * 16777619) ^ (BrushArgb(ShortColor) * 3) ^ (BrushArgb(BothColor) * 7);
                if (bgKey != bgBrushKey)
                {
                    DropBgBrushes();
                    bgBrushKey = bgKey;
                }
                if (dxBgLong == null)
                    dxBgLong = Tint(LongColor, bgAlpha).ToDxBrush(RenderTarget);
                if (dxBgShort == null)
                    dxBgShort = Tint(ShortColor, bgAlpha).ToDxBrush(RenderTarget);
                if (dxBgBoth == null)
                    dxBgBoth = Tint(BothColor, bgAlpha).ToDxBrush(RenderTarget);

                // Clamped to CurrentBar so bgState and the signal series are never read for bars
                // that have not been processed yet.
                int last = Math.Min(ChartBars.ToIndex, Bars.Count - 1);
                last = Math.Min(last, CurrentBar);    // never past the current bar
                int firstVisible = Math.Max(0, ChartBars.FromIndex);

                // background behind everything. Pixel snapping + no antialiasing makes
                // neighbouring bars join exactly, so a contiguous run never leaves a seam.
                if (ColorBackground && !IsInHitTest && last >= firstVisible)
                {
                    // bar width from the chart itself, so it tracks the bar spacing
                    float w = last > firstVisible
                        ? Math.Abs(chartControl.GetXByBarIndex(ChartBars, firstVisible + 1) - chartControl.GetXByBarIndex(ChartBars, firstVisible))
                        : 6f;
                    if (w < 1f) w = 1f;
                    float half = w / 2f;
                    float panelTop = ChartPanel.Y;
                    float panelH = ChartPanel.H;

                    var savedBgAA = RenderTarget.AntialiasMode;
                    RenderTarget.AntialiasMode = SharpDX.Direct2D1.AntialiasMode.Aliased;
                    int cur = 0; int startIdx = firstVisible;
                    // Run-length pass with one rectangle per contiguous run of the same state. The
                    // extra step at last + 1 reads state 0, which closes and paints the final run.
                    // Example: states 1,1,2,0 give one long rectangle over two bars, then one
                    // short rectangle.
                    for (int i = firstVisible; i <= last + 1; i++)
                    {
                        int s = i <= last ? bgState.GetValueAt(i) : 0;
                        if (s != cur)
                        {
                            if (cur != 0)
                            {
                                SharpDX.Direct2D1.Brush b = cur == 1 ? dxBgLong : cur == 2 ? dxBgShort : dxBgBoth;
                                if (b != null)
                                {
                                    // Each run is widened by half a bar on both sides, so adjacent
                                    // runs meet at the midpoint between bars.
                                    float l = chartControl.GetXByBarIndex(ChartBars, startIdx) - half;
                                    float r = chartControl.GetXByBarIndex(ChartBars, i - 1) + half;
                                    RenderTarget.FillRectangle(new SharpDX.RectangleF(l, panelTop, r - l, panelH), b);
                                }
                            }
                            cur = s; startIdx = i;
                        }
                    }
                    RenderTarget.AntialiasMode = savedBgAA;
                }

                // indicator plots
                base.OnRender(chartControl, chartScale);

                // markers: antialiased per primitive
                var savedAA = RenderTarget.AntialiasMode;
                RenderTarget.AntialiasMode = SharpDX.Direct2D1.AntialiasMode.PerPrimitive;

                float gap = Math.Max(0, MarkerGap);
                float wLe = Math.Max(1, Plots[PLOT_LONG_ENTRY].Width);
                float wSe = Math.Max(1, Plots[PLOT_SHORT_ENTRY].Width);
                float wLx = Math.Max(1, Plots[PLOT_LONG_EXIT].Width);
                float wSx = Math.Max(1, Plots[PLOT_SHORT_EXIT].Width);
                float wLF = Math.Max(1, Plots[PLOT_LONG_FILTER].Width);
                float wSF = Math.Max(1, Plots[PLOT_SHORT_FILTER].Width);

                for (int i = Math.Max(0, ChartBars.FromIndex); i <= last; i++)
                {
                    float x = chartControl.GetXByBarIndex(ChartBars, i);
                    float high = chartScale.GetYByValue(Bars.GetHigh(i));
                    float low = chartScale.GetYByValue(Bars.GetLow(i));

                    bool longEnt = ShowEntries && LongEntrySignal.GetValueAt(i) == 1;
                    bool shortEnt = ShowEntries && ShortEntrySignal.GetValueAt(i) == 1;
                    bool longEx = ShowExits && LongExitSignal.GetValueAt(i) == 1;
                    bool shortEx = ShowExits && ShortExitSignal.GetValueAt(i) == 1;
                    bool longFil = ShowFilters && LongFilterOn.GetValueAt(i) == 1;
                    bool shortFil = ShowFilters && ShortFilterOn.GetValueAt(i) == 1;

                    // below the bar: long entry, then short exit, then long filter
                    float y = low + gap;
                    if (longEnt) { Triangle(x, y, wLe, true, dxLong); y += wLe + gap; }
                    if (shortEx)  { Triangle(x, y, wSx, true, dxShort); y += wSx + gap; }
                    if (longFil)  { Dot(x, y + wLF / 2f, wLF, dxLong); }

                    // above the bar: short entry, then long exit, then short filter
                    float z = high - gap;
                    if (shortEnt) { Triangle(x, z, wSe, false, dxShort); z -= wSe + gap; }
                    if (longEx)    { Triangle(x, z, wLx, false, dxLong); z -= wLx + gap; }
                    if (shortFil)  { Dot(x, z - wSF / 2f, wSF, dxShort); }
                }

                RenderTarget.AntialiasMode = savedAA;
            }
            catch
            {
                DropBrushes();
            }
        }

        private void Triangle(float x, float edge, float size, bool up, SharpDX.Direct2D1.Brush brush)
        {
            // The triangle's base is 1.2 x size wide and its height equals size. The tip sits at
            // the edge nearest the bar and points toward it.
            float half = size * 0.6f;
            var tip = new SharpDX.Vector2(x, edge);
            var a = new SharpDX.Vector2(x - half, up ? edge + size : edge - size);
            var b = new SharpDX.Vector2(x + half, up ? edge + size : edge - size);

            using (var geo = new SharpDX.Direct2D1.PathGeometry(NinjaTrader.Core.Globals.D2DFactory))
            {
                using (var sink = geo.Open())
                {
                    sink.BeginFigure(tip, SharpDX.Direct2D1.FigureBegin.Filled);
                    sink.AddLine(a);
                    sink.AddLine(b);
                    sink.EndFigure(SharpDX.Direct2D1.FigureEnd.Closed);
                    sink.Close();
                }
                RenderTarget.FillGeometry(geo, brush);
            }
        }

        private void Dot(float x, float y, float size, SharpDX.Direct2D1.Brush brush)
        {
            float r = Math.Max(1, size / 2f);
            RenderTarget.FillEllipse(new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), r, r), brush);
        }

        // --- helpers -----------------------------------------------------------

        private static System.Windows.Media.Brush Tint(System.Windows.Media.Brush source, byte alpha)
        {
            System.Windows.Media.SolidColorBrush sb = source as System.Windows.Media.SolidColorBrush;
            // Brushes that are not solid colours tint to mid grey.
            System.Windows.Media.Color c = sb != null ? sb.Color : System.Windows.Media.Color.FromRgb(128, 128, 128);
            var result = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, c.R, c.G, c.B));
            result.Freeze();
            return result;
        }

        // packed ARGB fingerprint so a brush-cache key changes whenever any
        // colour changes, not just BackgroundOpacity
        private static int BrushArgb(System.Windows.Media.Brush brush)
        {
            System.Windows.Media.SolidColorBrush sb = brush as System.Windows.Media.SolidColorBrush;
            if (sb == null)
                return 0;
            System.Windows.Media.Color c = sb.Color;
            // Packed ARGB; a colour with alpha of 128 or more gives a negative int, which is still
            // a valid key.
            return (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
        }

        public override string DisplayName
        {
            // Only the bare name is shown, without the parameter list.
            get { return Name; }
        }

        // =====================================================================
        // PARAMETERS
        // =====================================================================

        [Display(Name = "Show entry markers", Order = 1, GroupName = "1. Signals")]
        public bool ShowEntries { get; set; }

        [Display(Name = "Show exit markers", Order = 2, GroupName = "1. Signals")]
        public bool ShowExits { get; set; }

        [Display(Name = "Show filter markers", Order = 3, GroupName = "1. Signals")]
        public bool ShowFilters { get; set; }

        [Display(Name = "Exit marks the last true bar", Order = 4, GroupName = "1. Signals")]
        public bool ExitOnLastTrueBar { get; set; }

        [Range(0, 100)]
        [Display(Name = "Marker gap from bar (pixels)", Order = 5, GroupName = "1. Signals")]
        public int MarkerGap { get; set; }

        [Display(Name = "Color background", Order = 1, GroupName = "2. Appearance")]
        public bool ColorBackground { get; set; }

        [Range(0, 255)]
        [Display(Name = "Background opacity", Order = 2, GroupName = "2. Appearance")]
        public int BackgroundOpacity { get; set; }

        [XmlIgnore]
        [Display(Name = "Long color", Order = 3, GroupName = "2. Appearance")]
        public Brush LongColor { get; set; }

        /// <summary>
        /// Brushes cannot be XML-serialised directly. This hidden string property persists the
        /// colour in their place.
        /// </summary>
        [Browsable(false)]
        public string LongColorSerializable
        { get { return Serialize.BrushToString(LongColor); } set { LongColor = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Short color", Order = 4, GroupName = "2. Appearance")]
        public Brush ShortColor { get; set; }

        [Browsable(false)]
        public string ShortColorSerializable
        { get { return Serialize.BrushToString(ShortColor); } set { ShortColor = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Both sides color", Order = 5, GroupName = "2. Appearance")]
        public Brush BothColor { get; set; }

        [Browsable(false)]
        public string BothColorSerializable
        { get { return Serialize.BrushToString(BothColor); } set { BothColor = Serialize.StringToBrush(value); } }

        [Display(Name = "Use body filter", Description = "Long: the candle body must be at least this % above Trend Magic. Short: at least this % below it.", Order = 1, GroupName = "3. Body Filter")]
        public bool UseBodyFilter { get; set; }

        [Range(0, 100)]
        [Display(Name = "Body % beyond Trend Magic", Description = "Minimum share of the candle body (open to close) that must be above Trend Magic for longs / below it for shorts. 50 = at least half.", Order = 2, GroupName = "3. Body Filter")]
        public double BodyPercentBeyondTrend { get; set; }

        [Range(1, int.MaxValue)]
        [Display(Name = "CCI period", Order = 1, GroupName = "4. Trend Magic")]
        public int TmCciPeriod { get; set; }

        [Range(1, int.MaxValue)]
        [Display(Name = "ATR period", Order = 2, GroupName = "4. Trend Magic")]
        public int TmAtrPeriod { get; set; }

        [Range(-20, double.MaxValue)]
        [Display(Name = "ATR multiplier", Order = 3, GroupName = "4. Trend Magic")]
        public double TmAtrMult { get; set; }

        [Display(Name = "Use CCI trend for line color", Description = "Also drives the up/down direction used by the signals.", Order = 4, GroupName = "4. Trend Magic")]
        public bool TmUseCciColor { get; set; }

        [Display(Name = "Show Trend Magic line", Order = 5, GroupName = "4. Trend Magic")]
        public bool ShowTrendLine { get; set; }

        [XmlIgnore]
        [Display(Name = "Bull line color", Order = 6, GroupName = "4. Trend Magic")]
        public Brush TmBullBrush { get; set; }

        [Browsable(false)]
        public string TmBullBrushSerializable
        { get { return Serialize.BrushToString(TmBullBrush); } set { TmBullBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Bear line color", Order = 7, GroupName = "4. Trend Magic")]
        public Brush TmBearBrush { get; set; }

        [Browsable(false)]
        public string TmBearBrushSerializable
        { get { return Serialize.BrushToString(TmBearBrush); } set { TmBearBrush = Serialize.StringToBrush(value); } }

        [Range(0.1, double.MaxValue)]
        [Display(Name = "Reward : Risk", Description = "Multiple of the reversal candle size. 2 = 2x the candle.", Order = 1, GroupName = "5. Trend Scalper")]
        public double TsRewardRisk { get; set; }

        [Display(Name = "Candle size", Description = "HighToLow = full candle range. Body = open to close.", Order = 2, GroupName = "5. Trend Scalper")]
        public TSTrendScalperSizeMode TsSizeMode { get; set; }

        // =====================================================================
        // STRATEGY FEED SERIES
        // =====================================================================

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> LongEntrySignal { get; private set; }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> ShortEntrySignal { get; private set; }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> LongExitSignal { get; private set; }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> ShortExitSignal { get; private set; }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> LongFilterOn { get; private set; }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> ShortFilterOn { get; private set; }

        // newest available Trend Magic line. Force-evaluates first, so a child
        // strategy that reads this BEFORE its own Update() still gets this bar.
        [Browsable(false)]
        [XmlIgnore]
        public Series<double> TrendMagicLine { get { Update(); return tmTrend; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> TrendMagicDirection { get { Update(); return tmDir; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> ScalperSignal { get { Update(); return tsSignal; } }

        // ---- Trend Scalper pivot working state
        private double tsLastPivotLow = double.NaN;                  // lower low of the last red-then-green pair
        private int tsLastPivotLowBar = -1;
        private double tsLastPivotHigh = double.NaN;                 // higher high of the last green-then-red pair
        private int tsLastPivotHighBar = -1;
        // all the Trend Scalper pivot state as it stood before the current bar
        private (double, int, double, double, double, double, int, double, double, double) tsBarStart;

        private int lastEvalBar = -1;

        // plot indices
        private const int PLOT_TREND_MAGIC    = 6;
        private const int PLOT_LONG_ENTRY     = 0;
        private const int PLOT_SHORT_ENTRY    = 1;
        private const int PLOT_LONG_EXIT      = 2;
        private const int PLOT_SHORT_EXIT     = 3;
        private const int PLOT_LONG_FILTER    = 4;
        private const int PLOT_SHORT_FILTER   = 5;

        // cache key for the background brushes - recreated only when opacity/colours change
        private int bgBrushKey = int.MinValue;
    }

    // candle size for the Trend Scalper: HighToLow = full candle range, Body = open to close
    public enum TSTrendScalperSizeMode { HighToLow, Body }
}
