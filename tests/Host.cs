using System;
using System.IO;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.DorleBex;

// Drives the indicator as the stand-in platform and example/ do: defaults, settings, bars, one Update a bar.
static class Host
{
    public static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "../../../../example/bars.csv");

    public static TSTrendScalper Create(params string[] settings)
    {
        TSTrendScalper ind = new TSTrendScalper();
        ind.SetState(State.SetDefaults);
        foreach (string setting in settings)
            Program.Apply(ind, setting);
        return ind;
    }

    public static Bars Bars(params double[][] ohlc)
    {
        Bars bars = new Bars();
        for (int i = 0; i < ohlc.Length; i++)
            bars.Add(new DateTime(2026, 12, 1).AddMinutes(5 * i), ohlc[i][0], ohlc[i][1], ohlc[i][2], ohlc[i][3]);
        return bars;
    }

    /// <summary>The same bars upside down (price p becomes 20 - p), so every long pattern becomes its short twin.</summary>
    public static double[][] Mirror(double[][] ohlc)
    {
        return Array.ConvertAll(ohlc, b => new[] { 20 - b[0], 20 - b[2], 20 - b[1], 20 - b[3] });
    }

    /// <summary>Hands the bars over, then runs bars 0 to lastBar (all by default).</summary>
    public static TSTrendScalper Run(TSTrendScalper ind, Bars bars, int lastBar = -1)
    {
        ind.Bars = bars;
        ind.SetState(State.DataLoaded);
        for (int i = 0; i <= (lastBar < 0 ? bars.Count - 1 : lastBar); i++)
        {
            bars.CurrentBar = i;
            ind.Update();
        }
        return ind;
    }

    public static double[] Column(Series<double> series, int count)
    {
        double[] values = new double[count];
        for (int i = 0; i < count; i++)
            values[i] = Math.Round(series.GetValueAt(i), 6);
        return values;
    }
}
