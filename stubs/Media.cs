// Stand-in for WPF's System.Windows.Media, which does not run on Linux: not that code.
// Only the colour values that the indicator passes around.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        public static Color FromRgb(byte r, byte g, byte b) { return FromArgb(255, r, g, b); }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public abstract class Brush
    {
        // The brushes here never change once made, so there is nothing to freeze.
        public void Freeze() { }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }

        public Color Color { get; private set; }

        public override string ToString() { return Color.ToString(); }
    }

    public static class Brushes
    {
        public static readonly Brush Transparent = Make(0, 255, 255, 255);
        public static readonly Brush SteelBlue = Make(255, 70, 130, 180);
        public static readonly Brush DarkOrange = Make(255, 255, 140, 0);
        public static readonly Brush Goldenrod = Make(255, 218, 165, 32);
        public static readonly Brush Lime = Make(255, 0, 255, 0);
        public static readonly Brush Red = Make(255, 255, 0, 0);
        public static readonly Brush Orange = Make(255, 255, 165, 0);

        private static Brush Make(byte a, byte r, byte g, byte b)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
