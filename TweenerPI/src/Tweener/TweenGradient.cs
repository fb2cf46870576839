using System;
using System.Drawing;

namespace Tweener
{
    /// <summary>
    /// The colours of a tween: a colour theme (1 to 58), the tween factors that split it into
    /// bands, and whether the bands are discrete and every other band black (zebra).
    /// </summary>
    public class TweenGradient
    {
        public TweenGradient(int colorTheme, double[] factors, bool discrete, bool zebra)
        {
            ColorTheme = colorTheme; Factors = factors; Discrete = discrete; Zebra = zebra;
        }

        public int ColorTheme { get; }
        public double[] Factors { get; }
        public bool Discrete { get; }
        public bool Zebra { get; }

        public TweenGradient Clone() => new TweenGradient(ColorTheme, (double[])Factors?.Clone(), Discrete, Zebra);

        /// <summary>Each theme ramps between two hues of its own.</summary>
        internal Color ColorAt(double t)
        {
            double h0 = ColorTheme * 137.5 % 360, h1 = h0 + 90 + ColorTheme * 7 % 180;
            return Hsv(h0 + t * (h1 - h0), 0.85, 0.55 + 0.4 * t);
        }

        static Color Hsv(double h, double s, double v)
        {
            h = (h % 360 + 360) % 360 / 60;
            double c = v * s, x = c * (1 - Math.Abs(h % 2 - 1)), m = v - c;
            var (r, g, b) = (int)h switch { 0 => (c, x, 0d), 1 => (x, c, 0d), 2 => (0d, c, x), 3 => (0d, x, c), 4 => (x, 0d, c), _ => (c, 0d, x) };
            return Color.FromArgb((int)(255 * (r + m)), (int)(255 * (g + m)), (int)(255 * (b + m)));
        }
    }
}
