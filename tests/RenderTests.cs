/*
 * Renders TSTrendScalper over the sample bars and checks the shapes it draws: background
 * rectangles for filter runs, entry triangles, and, when enabled, exit triangles and filter dots,
 * each identified by bar, side of the bar's low and colour. Render clears the target's shape list
 * and lays all bars on a 400 px panel scaled from 100 to 125, so each call returns only that
 * render's shapes. The last two tests check that changing opacity, colour or render target
 * disposes the earlier brushes and draws with fresh ones.
 */
using System;
using System.Linq;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.Indicators.DorleBex;
using SharpDX.Direct2D1;
using Xunit;

// On the sample the filter is long on bar 81 (exit 82) and short on bar 96 (exit 97).
public class RenderTests
{
    static readonly ChartControl Control = new ChartControl(10);

    static Shape[] Render(TSTrendScalper ind, RenderTarget target = null)
    {
        // An explicitly passed target wins, then the one from an earlier render, so repeated
        // renders reuse it unless a test swaps it.
        ind.RenderTarget = target ?? ind.RenderTarget ?? new RenderTarget();
        ind.RenderTarget.Shapes.Clear();
        ind.ChartBars = new ChartBars { FromIndex = 0, ToIndex = ind.Bars.Count - 1 };
        ind.ChartPanel = new ChartPanel { Y = 0, H = 400 };
        // Marker builds the same 100 to 125 scale, so its y comparison matches what was drawn.
        ind.Render(Control, new ChartScale(ind.ChartPanel, 100, 125));
        return ind.RenderTarget.Shapes.ToArray();
    }

    static TSTrendScalper Sample(params string[] settings)
    {
        return Host.Run(Host.Create(settings), Program.ReadBars(Host.Sample));
    }

    /// <summary>
    /// Inverts x = (bar+1)*BarSpacing, the same mapping the example program uses.
    /// </summary>
    static int Bar(float x) { return (int)Math.Round(x / Control.BarSpacing) - 1; }

    // "geometry"/"ellipse" at bar, below or above the bar (by the tip or centre against the bar's low), colour
    static string Marker(TSTrendScalper ind, Shape s)
    {
        int bar = Bar(s.Points[0].X);
        bool below = s.Points[0].Y > new ChartScale(ind.ChartPanel, 100, 125).GetYByValue(ind.Bars.GetLow(bar));
        return string.Format("{0} {1} {2} {3}", s.Kind, bar, below ? "below" : "above", s.Brush);
    }

    [Fact]
    public void BackgroundRunsAndEntryTriangles()
    {
        TSTrendScalper ind = Sample();
        Shape[] shapes = Render(ind);
        Shape[] runs = shapes.Where(s => s.Kind == "rectangle").ToArray();
        // Shifting each edge 5 inward undoes the half-bar widening, so a one-bar run reads as
        // equal first and last bars.
        Assert.Equal(new[] { "81-81 #3C4682B4", "96-96 #3CFF8C00" },      // opacity 60, long then short colour
            runs.Select(s => string.Format("{0}-{1} {2}", Bar(s.Points[0].X + 5), Bar(s.Points[1].X - 5), s.Brush)));
        // Background runs fill the whole panel height, from 0 to 400.
        Assert.All(runs, s => Assert.Equal((0f, 400f), (s.Points[0].Y, s.Points[1].Y)));
        Assert.Equal(new[] { "geometry 81 below #FF4682B4", "geometry 96 above #FFFF8C00" },
            shapes.Where(s => s.Kind != "rectangle").Select(s => Marker(ind, s)));
        Shape up = shapes.First(s => s.Kind == "geometry");
        Assert.True(up.Points[1].Y > up.Points[0].Y);                      // the long entry points up at its bar
    }

    [Fact]
    public void ExitAndFilterMarkers()
    {
        // With the background off, only markers remain, and each run gives its entry triangle,
        // filter dot, then exit triangle on the next bar.
        TSTrendScalper ind = Sample("ShowExits=true", "ShowFilters=true", "ColorBackground=false");
        Assert.Equal(new[]
            {
                "geometry 81 below #FF4682B4", "ellipse 81 below #FF4682B4", "geometry 82 above #FF4682B4",
                "geometry 96 above #FFFF8C00", "ellipse 96 above #FFFF8C00", "geometry 97 below #FFFF8C00",
            },
            Render(ind).Select(s => Marker(ind, s)));
    }

    [Fact]
    public void BackgroundBrushFollowsOpacityAndColour()
    {
        TSTrendScalper ind = Sample();
        Brush first = Render(ind)[0].Brush;
        ind.BackgroundOpacity = 120;
        Shape[] shapes = Render(ind);
        // Changing opacity makes the next render replace the brush and dispose the old one.
        Assert.True(first.IsDisposed);
        Assert.Equal("#784682B4", shapes[0].Brush.ToString());
        ind.LongColorSerializable = "#FF102030";
        // The new colour keeps the alpha of 120, which is 0x78, with the new red, green and blue.
        Assert.Equal("#78102030", Render(ind)[0].Brush.ToString());
    }

    [Fact]
    public void NewRenderTargetGetsNewBrushes()
    {
        TSTrendScalper ind = Sample();
        Shape[] before = Render(ind);
        // The change disposes every brush from the earlier render, and the next render binds its
        // brushes to the new target.
        ind.OnRenderTargetChanged();
        Assert.All(before, s => Assert.True(s.Brush.IsDisposed));
        RenderTarget target = new RenderTarget();
        Assert.All(Render(ind, target), s => Assert.Same(target, s.Brush.RenderTarget));
    }
}
