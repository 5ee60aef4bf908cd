// Stand-in for Direct2D (SharpDX.Direct2D1), a Windows renderer that does not run here: not that code.
// The render target draws nothing; it records each filled shape with its points and brush, so a host
// can list what was drawn. Vector2, RectangleF and Color come from the real SharpDX.Mathematics package.
using System;
using System.Collections.Generic;

namespace SharpDX.Direct2D1
{
    public enum AntialiasMode { PerPrimitive, Aliased }

    public enum FigureBegin { Filled, Hollow }

    public enum FigureEnd { Open, Closed }

    public class Factory { }

    public class Brush : IDisposable
    {
        public Brush(RenderTarget renderTarget, Color color) { RenderTarget = renderTarget; Color = color; }

        public RenderTarget RenderTarget { get; private set; }
        public Color Color { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose() { IsDisposed = true; }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", Color.A, Color.R, Color.G, Color.B); }
    }

    public struct Ellipse
    {
        public Ellipse(Vector2 center, float radiusX, float radiusY) { Point = center; RadiusX = radiusX; RadiusY = radiusY; }

        public Vector2 Point;
        public float RadiusX, RadiusY;
    }

    public class PathGeometry : IDisposable
    {
        public PathGeometry(Factory factory) { }

        /// <summary>The points of the figures, in the order they were added.</summary>
        public List<Vector2> Points { get; } = new List<Vector2>();

        public GeometrySink Open() { return new GeometrySink(this); }

        public void Dispose() { }
    }

    public class GeometrySink : IDisposable
    {
        private readonly PathGeometry geometry;

        public GeometrySink(PathGeometry geometry) { this.geometry = geometry; }

        public void BeginFigure(Vector2 startPoint, FigureBegin figureBegin) { geometry.Points.Add(startPoint); }

        public void AddLine(Vector2 point) { geometry.Points.Add(point); }

        public void EndFigure(FigureEnd figureEnd) { }

        public void Close() { }

        public void Dispose() { }
    }

    /// <summary>One filled shape: "rectangle" (top-left, bottom-right), "geometry" (its points) or "ellipse" (centre, radii).</summary>
    public class Shape
    {
        public Shape(string kind, Brush brush, params Vector2[] points) { Kind = kind; Brush = brush; Points = points; }

        public string Kind { get; private set; }
        public Brush Brush { get; private set; }
        public Vector2[] Points { get; private set; }
    }

    public class RenderTarget
    {
        public AntialiasMode AntialiasMode { get; set; }

        public List<Shape> Shapes { get; } = new List<Shape>();

        public void FillRectangle(RectangleF rect, Brush brush)
        {
            Shapes.Add(new Shape("rectangle", brush, new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom)));
        }

        public void FillGeometry(PathGeometry geometry, Brush brush)
        {
            Shapes.Add(new Shape("geometry", brush, geometry.Points.ToArray()));
        }

        public void FillEllipse(Ellipse ellipse, Brush brush)
        {
            Shapes.Add(new Shape("ellipse", brush, ellipse.Point, new Vector2(ellipse.RadiusX, ellipse.RadiusY)));
        }
    }
}

namespace NinjaTrader.Core
{
    public static class Globals
    {
        public static readonly SharpDX.Direct2D1.Factory D2DFactory = new SharpDX.Direct2D1.Factory();
    }
}
