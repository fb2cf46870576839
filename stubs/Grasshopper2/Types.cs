// Stand-in for Grasshopper 2's gradients, extensions and plug-in description.
using System;
using Eto.Drawing;

namespace Grasshopper2.Types.Colour
{
    /// <summary>Colours blended linearly between stops at even spacing.</summary>
    public sealed class Gradient
    {
        readonly Color[] stops;
        public Gradient(params Color[] stops) { this.stops = stops; }
        public Color ColourAt(double t)
        {
            t = Math.Max(0, Math.Min(1, t)) * (stops.Length - 1);
            int i = Math.Min((int)t, stops.Length - 2);
            float f = (float)(t - i);
            Color a = stops[i], b = stops[i + 1];
            return new Color(a.R + f * (b.R - a.R), a.G + f * (b.G - a.G), a.B + f * (b.B - a.B), a.A + f * (b.A - a.A));
        }
    }

    public static class StandardGradients
    {
        public static Gradient Fire { get; } = new Gradient(Colors.Black, Colors.Red, Colors.Yellow, Colors.White);
    }
}

namespace Grasshopper2.Extensions
{
    public static class ColourExtensions
    {
        public static System.Drawing.Color ToGdi(this Color colour) => System.Drawing.Color.FromArgb(colour.ToArgb());
    }
}

namespace Grasshopper2.Framework
{
    public abstract class Plugin
    {
        public Version Version => GetType().Assembly.GetName().Version;
        public virtual string Author => "";
        public virtual string LicenceDescription => "";
        public virtual string Contact => "";
        public virtual string Website => "";
        public virtual UI.Icon.IIcon Icon => null;
        public virtual string Copyright => "";
        public virtual string LicenceAgreement => "";
    }
}
