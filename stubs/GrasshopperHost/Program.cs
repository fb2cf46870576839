// Grasshopper 1 host example, a stand-in for Grasshopper's canvas: loads the TweenerGH assembly
// named on the command line, prints its assembly info, wires a small definition from the
// project's example components into its start components and on into the result components,
// solves it and prints every output and runtime message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace GrasshopperHost
{
    public static class Program
    {
        static Assembly plugIn;

        public static void Main(string[] args)
        {
            plugIn = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugIn.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine($"Assembly: {info.Name} {info.Version} by {info.AuthorName} ({info.AuthorContact}), licence {info.License}: {info.Description}");

            var planar = Solve("TweenStartFromPlanarCurvesComponent", Solve("TweenCurvesExample").Params.Output[0]);
            var tube = Solve("TweenCylindricalMeshExampleComponent").Params.Output[0];
            Solve("TweenStartFromCylindricalMeshComponent", tube);
            Solve("TweenStartFromCylindricalBrepComponent", Solve("TweenCylindricalBrepExampleComponent").Params.Output[0]);
            var brep = Solve("TweenBrepNCurveExampleComponent").Params.Output;
            Solve("TweenStartFromBrepNCurvesComponent", brep[0], brep[1], brep[2]);
            var mesh = Solve("TweenMeshNCurveExampleComponent").Params.Output;
            Solve("TweenStartFromMeshNCurvesComponent", mesh[0], mesh[1], mesh[2]);

            var tweener = planar.Params.Output[0];
            Solve("TweenPreviewMeshComponent2", tweener);
            var curves = Solve("TweenExportCurves", tweener).Params.Output[0];
            Solve("TweenExportTopoFromPlanar", tweener, Value(new Interval(0, 3)));
            Solve("TweenerInfoComponent", tweener);
            Solve("TweenerToMeshComponent", tweener);
            Solve("TweenerCurveDisplayComponent", curves);
            Solve("TweenerExtractNakedEdgesComponent", tube);
            Solve("TweenerTransform", tweener, Value(Transform.Translation(0, 0, 1)));
            Solve("TweenerResetCurvesComponent", tweener, Value(new Circle(new Point3d(5, 2, 0), 1.6).ToNurbsCurve()), Value(new Circle(new Point3d(5, 2, 0), 0.5).ToNurbsCurve()));
            Solve("TweenLicenseStatus");
        }

        /// <summary>A parameter holding one value, to wire into an input.</summary>
        static GH_Param Value(object value)
        {
            var p = new GH_Param("value", "v", GH_ParamAccess.item, new object[0]);
            p.VolatileData.Add(value);
            return p;
        }

        /// <summary>
        /// Unlike a Grasshopper document, which orders a solution by its wires and re-solves
        /// components when they expire, this solves each component once, at the moment it is
        /// called. Every source passed in must therefore already have been solved by an earlier
        /// call.
        /// </summary>
        static GH_Component Solve(string name, params GH_Param[] sources)
        {
            var c = (GH_Component)Activator.CreateInstance(plugIn.GetType("TweenerGH." + name));
            for (int i = 0; i < sources.Length; i++) c.Params.Input[i].AddSource(sources[i]);
            c.CollectData();
            c.ComputeData();
            Console.WriteLine(c.Name.Trim() + (string.IsNullOrEmpty(c.Message) ? "" : " [" + c.Message + "]"));
            foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark, GH_RuntimeMessageLevel.Blank })
                foreach (var m in c.RuntimeMessages(level)) Console.WriteLine("  " + level + ": " + m);
            foreach (var o in c.Params.Output)
                Console.WriteLine("  " + o.Name + ": " + string.Join(", ", o.VolatileData.Select(v => v?.ToString() ?? "null")));
            return c;
        }
    }
}
