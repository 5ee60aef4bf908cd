/*
 * xUnit tests that build the indicator through Host from "Name=value" settings, feed it small
 * hand-made bar tables, and compare its public series bar by bar, rounded to six places by
 * Host.Column. Short-side cases reuse the long tables through Host.Mirror, which turns every price
 * p into 20 - p, so one table checks both sides with the sign of each signal flipped. Settings
 * outside their range must throw ArgumentException.
 */
using System;
using System.Linq;
using System.Windows.Media;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.DorleBex;
using Xunit;

public class IndicatorTests
{
    // CCI over 2 bars has the sign of the close's change; with no ATR offset the line ratchets on the bars' lows and highs.
    static readonly string[] Fast = { "TmCciPeriod=2", "TmAtrPeriod=1", "TmAtrMult=0" };

    // Line: seeded 10, 10 (warm-up), rises to 10.5, held on an up and a down bar, falls to 10.2.
    static readonly double[][] Trend =
    {
        new[] { 10, 10.5, 9.5, 10 }, new[] { 10, 10.5, 9.5, 10 }, new[] { 10.6, 11.5, 10.5, 11 },
        new[] { 11, 11.5, 10.2, 11.2 }, new[] { 11.2, 11.4, 9.8, 10 }, new[] { 10, 10.2, 9.0, 9.2 },
    };

    // Red-green pivot low 9.0, then a higher one (9.3) on bar 3 after a run of 0.3 above the green close 9.7 (size 0.7).
    static readonly double[][] HigherLow =
    {
        new[] { 10, 10.2, 9.0, 9.2 }, new[] { 9.2, 9.8, 9.1, 9.7 }, new[] { 9.7, 10.0, 9.5, 9.6 }, new[] { 9.6, 9.9, 9.3, 9.8 },
    };

    // Line rises to 9.6 on bar 2; bar 3 closes under it, bar 4 is a higher-low green bar closing over it
    // with 87.5% of its body above: a long entry on bar 4, off again on bar 5.
    static readonly double[][] Cross =
    {
        new[] { 10, 10.3, 9.7, 10 }, new[] { 10, 10.3, 9.2, 9.4 }, new[] { 9.7, 10.2, 9.6, 10.1 },
        new[] { 10.1, 10.3, 9.4, 9.5 }, new[] { 9.5, 10.4, 9.45, 10.3 }, new[] { 10.3, 10.6, 10.2, 10.5 },
    };

    /// <summary>
    /// Fast's three settings come first and the test's own follow, each applied in turn by
    /// Host.Create.
    /// </summary>
    static string[] With(params string[] more) { return Fast.Concat(more).ToArray(); }

    [Fact]
    public void DefaultsAndSettingsByNameWithinRange()
    {
        // No settings, so every value read below is what SetDefaults left.
        TSTrendScalper ind = Host.Create();
        Assert.Equal("TSTrendScalper", ind.DisplayName);
        // Values and PlotBrushes follow this order, so index 6 is the TrendMagic plot and 0 to 3
        // are the entry and exit markers that later tests read.
        Assert.Equal(new[] { "LongEntry", "ShortEntry", "LongExit", "ShortExit", "LongFilter", "ShortFilter", "TrendMagic" },
            ind.Plots.ConvertAll(p => p.Name));
        Assert.Equal(7, ind.Values.Count);
        Assert.Equal((20, 14, 1.0, 2.0, 50.0), (ind.TmCciPeriod, ind.TmAtrPeriod, ind.TmAtrMult, ind.TsRewardRisk, ind.BodyPercentBeyondTrend));
        Assert.Equal(TSTrendScalperSizeMode.HighToLow, ind.TsSizeMode);
        Assert.Same(Brushes.SteelBlue, ind.LongColor);

        Program.Apply(ind, "TsSizeMode=Body");
        Program.Apply(ind, "BackgroundOpacity=255");
        Assert.Equal((TSTrendScalperSizeMode.Body, 255), (ind.TsSizeMode, ind.BackgroundOpacity));
        // A rejected value must leave the property untouched, so MarkerGap is still its default 4
        // after the failed 101.
        Assert.Contains("MarkerGap must be between 0 and 100", Assert.Throws<ArgumentException>(() => Program.Apply(ind, "MarkerGap=101")).Message);
        Assert.Throws<ArgumentException>(() => Program.Apply(ind, "TsRewardRisk=0.05"));
        Assert.Throws<ArgumentException>(() => Program.Apply(ind, "TmCciPeriod=0"));
        Assert.Equal(4, ind.MarkerGap);
    }

    [Fact]
    public void TrendMagicRatchetsWithColourAndDirection()
    {
        TSTrendScalper ind = Host.Run(Host.Create(Fast), Host.Bars(Trend));
        Assert.Equal(new[] { 10, 10, 10.5, 10.5, 10.5, 10.2 }, Host.Column(ind.TrendMagicLine, 6));
        Assert.Equal(new double[] { 0, 0, 1, 1, 1, -1 }, Host.Column(ind.TrendMagicDirection, 6));
        // Values[6] is the drawn plot, kept apart from TrendMagicLine, which holds 10 even during
        // warm-up.
        Assert.False(ind.Values[6].IsValidDataPointAt(1));     // no line during warm-up
        Assert.Equal(10.5, ind.Values[6].GetValueAt(4));
        // Bar 4's line equals bar 3's 10.5, so the direction stays 1 and so does the bull colour.
        Assert.Same(Brushes.Lime, ind.PlotBrushes[6].GetValueAt(4)); // a flat bar keeps the rising colour
        Assert.Same(Brushes.Red, ind.PlotBrushes[6].GetValueAt(5));
    }

    [Fact]
    public void TrendMagicCciColourAndHiddenLine()
    {
        // Under CCI colouring the direction follows the close's change: bar 4 closes at 10, under
        // bar 3's 11.2, so it reads -1 although the line is flat.
        TSTrendScalper ind = Host.Run(Host.Create(With("TmUseCciColor=true", "ShowTrendLine=false")), Host.Bars(Trend));
        Assert.Equal(new double[] { 0, 0, 1, 1, -1, -1 }, Host.Column(ind.TrendMagicDirection, 6));
        Assert.Equal(new[] { 10, 10, 10.5, 10.5, 10.5, 10.2 }, Host.Column(ind.TrendMagicLine, 6));
        // Hiding the line still computes it; only the plot has no valid value on any bar.
        for (int i = 0; i < 6; i++)
            Assert.False(ind.Values[6].IsValidDataPointAt(i));
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, -1)]
    [InlineData(false, 1, "Calculate=OnEachTick")]     // the signal bar's later ticks keep it
    [InlineData(true, -1, "Calculate=OnEachTick")]
    public void ScalperSignalsHigherLowAndLowerHigh(bool mirrored, double signal, params string[] settings)
    {
        // Mirroring turns the higher low into a lower high, so the expected signal sign flips with
        // it.
        TSTrendScalper ind = Host.Run(Host.Create(settings), Host.Bars(mirrored ? Host.Mirror(HigherLow) : HigherLow));
        Assert.Equal(new[] { 0, 0, 0, signal }, Host.Column(ind.ScalperSignal, 4));
    }

    [Theory]
    [InlineData(1, 9.3, false, "TsRewardRisk=0.5")]                      // run 0.3 within 0.5 x 0.7
    [InlineData(0, 9.3, false, "TsRewardRisk=0.4")]                      // run 0.3 beyond 0.4 x 0.7
    [InlineData(0, 9.3, true, "TsRewardRisk=0.4")]
    [InlineData(0, 9.3, false, "TsRewardRisk=0.5", "TsSizeMode=Body")]   // run 0.3 beyond 0.5 x body 0.5
    [InlineData(0, 8.9, false)]                                          // a lower low
    public void ScalperRefusals(double signal, double low, bool mirrored, params string[] settings)
    {
        // Only bar 3's low varies, so a low under bar 0's 9.0 stops being a higher low.
        double[][] bars = { HigherLow[0], HigherLow[1], HigherLow[2], new[] { 9.6, 9.9, low, 9.8 } };
        TSTrendScalper ind = Host.Run(Host.Create(settings), Host.Bars(mirrored ? Host.Mirror(bars) : bars));
        // A refusal expects 0, which stays 0 when negated for the mirrored case.
        Assert.Equal(mirrored ? -signal : signal, ind.ScalperSignal.GetValueAt(3));
    }

    [Fact]
    public void ScalperDojiMakesNoPivot()
    {
        // Bar 3 opens and closes at 9.6, and bar 4 is added after it; none of the five bars may
        // signal.
        double[][] bars = { HigherLow[0], HigherLow[1], HigherLow[2], new[] { 9.6, 9.9, 9.3, 9.6 }, new[] { 9.6, 9.9, 9.4, 9.8 } };
        TSTrendScalper ind = Host.Run(Host.Create(), Host.Bars(bars));
        Assert.Equal(new double[5], Host.Column(ind.ScalperSignal, 5));
    }

    [Theory]
    [InlineData(false, 4, 5)]
    [InlineData(true, 4, 5)]
    [InlineData(false, 4, 4, "ExitOnLastTrueBar=true")]
    [InlineData(false, -1, -1, "BodyPercentBeyondTrend=90")]
    [InlineData(true, -1, -1, "BodyPercentBeyondTrend=90")]
    [InlineData(false, -1, -1, "TsRewardRisk=0.1")]          // no Trend Scalper signal on the crossing bar
    [InlineData(true, 4, 5, "BodyPercentBeyondTrend=90", "UseBodyFilter=false")]
    public void FilterEdgesAreEntriesAndExits(bool shortSide, int entry, int exit, params string[] settings)
    {
        // An entry of -1 means no entry and no exit at all, so every expected column stays zero.
        TSTrendScalper ind = Host.Run(Host.Create(With(settings)), Host.Bars(shortSide ? Host.Mirror(Cross) : Cross));
        double[] expectEntry = new double[6], expectExit = new double[6], none = new double[6];
        if (entry >= 0) { expectEntry[entry] = 1; expectExit[exit] = 1; }
        Assert.Equal(expectEntry, Host.Column(shortSide ? ind.ShortEntrySignal : ind.LongEntrySignal, 6));
        // In these cases the filter is on only on the entry bar, so it matches the entry column.
        Assert.Equal(expectEntry, Host.Column(shortSide ? ind.ShortFilterOn : ind.LongFilterOn, 6));
        Assert.Equal(expectExit, Host.Column(shortSide ? ind.ShortExitSignal : ind.LongExitSignal, 6));
        // The opposite side must never fire on these bars.
        Assert.Equal(none, Host.Column(shortSide ? ind.LongEntrySignal : ind.ShortEntrySignal, 6));
        if (entry >= 0)
        {
            // The marker plots carry the side as a sign: +1 for a long marker in Values[0] or [2],
            // -1 for a short one in Values[1] or [3].
            Assert.Equal(shortSide ? -1 : 1, ind.Values[shortSide ? 1 : 0].GetValueAt(entry));
            Assert.Equal(shortSide ? -1 : 1, ind.Values[shortSide ? 3 : 2].GetValueAt(exit));
        }
    }

    [Fact]
    public void FilterNeedsTheLineRising()
    {
        // as Cross, but the line falls on bar 2 and is held there, so bar 4 crosses a falling line
        double[][] bars = (double[][])Cross.Clone();
        bars[2] = new[] { 9.0, 9.35, 8.9, 9.3 };
        bars[3] = new[] { 9.3, 9.36, 9.0, 9.1 };
        bars[4] = new[] { 9.1, 9.8, 9.05, 9.7 };
        TSTrendScalper ind = Host.Run(Host.Create(Fast), Host.Bars(bars));
        // The Scalper signal fires and the line is falling, and no entry follows, so a falling
        // line alone is enough to block it.
        Assert.Equal((1, -1), (ind.ScalperSignal.GetValueAt(4), ind.TrendMagicDirection.GetValueAt(4)));
        Assert.Equal(new double[6], Host.Column(ind.LongEntrySignal, 6));
    }

    [Fact]
    public void PublicSeriesCatchUpThroughUpdate()
    {
        Bars bars = Host.Bars(Cross);
        // Runs bars 0 to 4 only, so bar 5 is left for the property reads below.
        TSTrendScalper ind = Host.Run(Host.Create(Fast), bars, 4);
        bars.CurrentBar = 5;                         // the platform moved on; the indicator has not run bar 5 yet
        // Reading the series must first run bar 5, which CurrentBar then confirms; 10.2 is bar 5's
        // low with no ATR offset.
        Assert.Equal(10.2, ind.TrendMagicLine[0]);
        Assert.Equal(5, ind.CurrentBar);
        Assert.Equal(1, ind.LongExitSignal[0]);
    }

    [Fact]
    public void ColourRestoredThroughSerializableProperty()
    {
        TSTrendScalper saved = Host.Create();
        // An alpha of 0x80 checks that the round trip keeps transparency as well as the colour.
        saved.TmBullBrush = new SolidColorBrush(Color.FromArgb(0x80, 1, 2, 3));
        // The saved brush's "#AARRGGBB" text goes in as a plain setting, just as a workspace
        // restores it.
        TSTrendScalper ind = Host.Run(Host.Create(With("TmBullBrushSerializable=" + saved.TmBullBrushSerializable)), Host.Bars(Trend));
        // Bar 2 is Trend's first rising bar, so its TrendMagic brush is the restored bull brush.
        Assert.Equal("#80010203", ((SolidColorBrush)ind.PlotBrushes[6].GetValueAt(2)).Color.ToString());
        Assert.Equal(saved.TmBullBrushSerializable, ind.TmBullBrushSerializable);
    }
}
