// Grasshopper 2 host example, a stand-in for Grasshopper 2: loads the TweenerG2 assembly named on
// the command line, creates its plug-in info, then solves every component: each start with its
// default inputs, the planar start into the view and modify components, the utilities on small
// inputs, and the licence component. It prints every output and message.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Rhino.Geometry;

namespace Grasshopper2Host
{
    public static class Program
    {
        static Assembly plugIn;

        public static void Main(string[] args)
        {
            plugIn = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            var info = (Grasshopper2.Framework.Plugin)Activator.CreateInstance(plugIn.GetTypes().First(t => typeof(Grasshopper2.Framework.Plugin).IsAssignableFrom(t)));
            Console.WriteLine($"Plug-in: TweenerG2 {info.Version} by {info.Author} ({info.Contact}, {info.Website}), {info.LicenceDescription}. {info.LicenceAgreement}");

            var planar = Solve("TweenStartFromPlanarCurves").Outputs[0];
            var tube = Solve("TweenStartFromCylindricalMesh");
            Solve("TweenStartFromCylindricalBrep");
            Solve("TweenStartFromBrepNCurves");
            Solve("TweenStartFromMeshNCurves");
            Solve("TweenerPreview", planar);
            Solve("TweenExportCurves", planar);
            Solve("TweenExportTopoFromPlanar", planar);
            Solve("TweenerInfo", planar);
            Solve("TweenerExtractBoundary", planar);
            Solve("TweenerTransform", planar, Value(Transform.Translation(0, 0, 2)));
            Solve("TweenerResetCurves", planar, Value(new Circle(new Point3d(5, 2, 0), 1.6).ToNurbsCurve()), Value(new Circle(new Point3d(5, 2, 0), 0.5).ToNurbsCurve()));
            Solve("TweenClosedCurveContour", Value(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new LineCurve(new Point3d(5, -5, 0), new Point3d(5, 5, 0))));
            Solve("TweenExtractNakedEdges", Value(tube.Inputs[0].Defaults[0]));
            Solve("TweenerLicense");
        }

        /// <summary>Data to wire into an input.</summary>
        static Parameter Value(params object[] values)
        {
            var holder = (Component)Activator.CreateInstance(plugIn.GetType("TweenerG2.Components.TweenerTransform"));
            var p = holder.Outputs[0];
            p.Data.AddRange(values);
            return p;
        }

        static Component Solve(string name, params Parameter[] sources)
        {
            var c = (Component)Activator.CreateInstance(plugIn.GetType("TweenerG2.Components." + name));
            for (int i = 0; i < sources.Length; i++) c.Inputs[i].Data.AddRange(sources[i].Data);
            c.HostSolve();
            Console.WriteLine(c.Nomen.Name.Trim());
            foreach (var m in c.Messages) Console.WriteLine("  " + m.Level + ": " + m.Title + ": " + m.Text);
            foreach (var o in c.Outputs) Console.WriteLine("  " + o.Name + ": " + string.Join(", ", o.Data.Select(v => v?.ToString() ?? "null")));
            return c;
        }
    }
}
