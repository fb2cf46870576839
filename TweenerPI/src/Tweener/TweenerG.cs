using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using Rhino;
using Rhino.Geometry;

namespace Tweener
{
    /// <summary>
    /// The licence state of this session, the limits the commands and components read, their
    /// icons, and the vertex colouring of tween meshes.
    /// </summary>
    public static class TweenerG
    {
        static Tuple<int, string, DateTime, DateTime> li;
        static readonly object gate = new object();

        /// <summary>The licence server's answer for this device: code, message, lease begin and end.
        /// Asked once per session.</summary>
        public static Tuple<int, string, DateTime, DateTime> Li
        {
            get
            {
                lock (gate)
                {
                    if (li == null)
                        using (var h = new SolverHandle(new List<string>(), null)) li = h.li();
                    return li;
                }
            }
        }

        /// <summary>Codes 15 and 16 are a valid pro licence, 18 and 19 a valid free one.</summary>
        public static bool? Expired => !(Li.Item1 == 15 || Li.Item1 == 16 || Li.Item1 == 18 || Li.Item1 == 19);
        public static bool? Pro => Li.Item1 == 15 || Li.Item1 == 16;

        /// <summary>This device's id: the address of its first network interface that has one.</summary>
        public static string macaddress => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().ToString()).FirstOrDefault(a => a.Length > 0) ?? "000000000000";

        /// <summary>Checks the session's uses in with the licence server and clears them; a refusal
        /// or a missing server is only logged.</summary>
        public static void doli()
        {
            try
            {
                SolverHandle.Ask("atoms?device=" + Uri.EscapeDataString(macaddress),
                    string.Join("\n", Atoms.atoms.Select(a => a.Count + " " + a.Name)));
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("Tweener could not check in its usage: " + e.Message);
            }
            Atoms.atoms.Clear();
        }

        public static int Maxqual => Pro == true ? 10 : 9;
        public static int Maxncurves(bool onMesh) => Pro == true ? 40 : 10;

        /// <summary>Target quad count of a remesh at the given quality.</summary>
        public static int quadCount(int quality, bool brep) => (int)(100 * Math.Pow(1.6, quality));

        /// <summary>The embedded icon of that name.</summary>
        public static Bitmap GetIcon(string name, bool large)
        {
            using (var s = typeof(TweenerG).Assembly.GetManifestResourceStream("Tweener.Icons." + name + ".png"))
                return s == null ? null : new Bitmap(s);
        }

        /// <summary>Blue to turquoise.</summary>
        public static readonly Func<double, Color> DefaultBlueRamp =
            t => Color.FromArgb((int)(64 * t), (int)(224 * t), (int)(255 - 47 * t));

        public static void StampVertexColors(Mesh mesh, double[] values, TweenGradient gradient, byte alpha) =>
            StampVertexColors(mesh, values, gradient.ColorAt, gradient.Factors, gradient.Discrete, gradient.Zebra, alpha);

        /// <summary>
        /// Colours each vertex by its value. The stops split the values into bands: discrete gives
        /// each band the colour at its start, zebra paints every other band black.
        /// </summary>
        public static void StampVertexColors(Mesh mesh, double[] values, Func<double, Color> colour, double[] stops, bool discrete, bool zebra, byte alpha)
        {
            var s = (stops ?? new double[0]).OrderBy(x => x).ToArray();
            mesh.VertexColors.Clear();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                double t = RhinoMath.Clamp(values[i], 0, 1);
                int band = s.Count(x => x <= t);
                Color c = zebra && band % 2 == 1 ? Color.Black : colour(discrete ? (band == 0 ? 0 : s[band - 1]) : t);
                mesh.VertexColors.Add(Color.FromArgb(alpha, c));
            }
        }
    }
}
