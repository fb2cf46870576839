// Stand-in for the CAD kernel's Breps: each face is a plain parametric surface (a sphere, an open
// cylinder tube, or what a transform makes of them). Quad remeshing samples the surface on a grid,
// pulling a curve to a face projects its points onto the surface.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Rhino.Geometry
{
    public class Surface : GeometryBase
    {
        internal Func<double, double, Point3d> Eval;
        internal Interval U, V;
        internal bool ClosedU, PolesV;

        internal Surface(Func<double, double, Point3d> eval, Interval u, Interval v, bool closedU, bool polesV)
        {
            Eval = eval; U = u; V = v; ClosedU = closedU; PolesV = polesV;
        }

        public Point3d PointAt(double u, double v) => Eval(u, v);
        public override bool Transform(Transform xform) { var e = Eval; Eval = (u, v) => xform * e(u, v); return true; }
        public override BoundingBox GetBoundingBox(bool accurate) =>
            new BoundingBox(from i in Enumerable.Range(0, 21) from j in Enumerable.Range(0, 21) select Eval(U.ParameterAt(i / 20.0), V.ParameterAt(j / 20.0)));
        public override GeometryBase Duplicate() => new Surface(Eval, U, V, ClosedU, PolesV);

        /// <summary>Parameters of the surface point closest to p: a grid search, then finer ones around the best.</summary>
        internal (double, double) ClosestParameters(Point3d p)
        {
            double bu = U.T0, bv = V.T0, du = U.Length, dv = V.Length;
            for (int level = 0; level < 6; level++)
            {
                double u0 = bu - du / 2, v0 = bv - dv / 2, best = double.MaxValue;
                if (level == 0) { u0 = U.T0; v0 = V.T0; }
                for (int i = 0; i <= 20; i++)
                    for (int j = 0; j <= 20; j++)
                    {
                        double u = Math.Max(U.T0, Math.Min(U.T1, u0 + du * i / 20)), v = Math.Max(V.T0, Math.Min(V.T1, v0 + dv * j / 20));
                        double d = Eval(u, v).DistanceToSquared(p);
                        if (d < best) { best = d; bu = u; bv = v; }
                    }
                du /= 10; dv /= 10;
            }
            return (bu, bv);
        }
    }

    public class BrepFace : Surface
    {
        internal BrepFace(Surface s) : base(s.Eval, s.U, s.V, s.ClosedU, s.PolesV) { }
    }

    public class BrepFaceList : List<BrepFace> { }

    public enum PipeCapMode { None = 0, Flat = 1, Round = 2 }

    public class Brep : GeometryBase
    {
        public BrepFaceList Faces { get; } = new BrepFaceList();

        /// <summary>For pipes along curves in a horizontal plane: their section in that plane, and its height.</summary>
        PathsD section;
        double sectionZ;

        /// <summary>A pipe around a curve in a horizontal plane; its section is the curve offset by
        /// the radius with round ends (Clipper2).</summary>
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians)
        {
            var path = new PathD(rail.DivideByCount(64, true).Select(t => rail.PointAt(t)).Select(p => new PointD(p.X, p.Y)));
            var ends = rail.IsClosed ? EndType.Polygon : cap == PipeCapMode.Round ? EndType.Round : EndType.Butt;
            return new[] { new Brep { section = Clipper.InflatePaths(new PathsD { path }, radius, JoinType.Round, ends, 2.0, 6), sectionZ = rail.PointAtStart.Z } };
        }

        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var all = breps.ToList();
            var paths = new PathsD(all.Where(b => b.section != null).SelectMany(b => b.section));
            return new[] { new Brep { section = Clipper.Union(paths, new PathsD(), FillRule.NonZero, 6), sectionZ = all.First().sectionZ } };
        }

        /// <summary>The closed outlines of a pipe's section, where the plane passes through it.</summary>
        public static Curve[] CreateContourCurves(Brep brepToContour, Plane sectionPlane)
        {
            if (brepToContour.section == null || Math.Abs(sectionPlane.Origin.Z - brepToContour.sectionZ) > 1e-9) return new Curve[0];
            return brepToContour.section.Select(path => (Curve)new PolylineCurve(path.Concat(new[] { path[0] })
                .Select(p => new Point3d(p.x, p.y, brepToContour.sectionZ)))).ToArray();
        }
        public bool IsSurface => Faces.Count == 1;

        public static Brep CreateFromSurface(Surface surface)
        {
            var b = new Brep();
            b.Faces.Add(new BrepFace((Surface)surface.Duplicate()));
            return b;
        }

        /// <summary>Breps here take any transform as they are.</summary>
        public bool MakeDeformable() => true;
        public override bool Transform(Transform xform) { foreach (var f in Faces) f.Transform(xform); return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Faces.SelectMany(f => new[] { f.GetBoundingBox(accurate).Min, f.GetBoundingBox(accurate).Max }));
        public override GeometryBase Duplicate()
        {
            var b = new Brep();
            b.Faces.AddRange(Faces.Select(f => new BrepFace(f)));
            return b;
        }
    }

    public partial struct Sphere
    {
        public Brep ToBrep()
        {
            var (c, r) = (Center, Radius);
            return Brep.CreateFromSurface(new Surface((u, v) => c + r * new Vector3d(Math.Cos(v) * Math.Cos(u), Math.Cos(v) * Math.Sin(u), Math.Sin(v)),
                new Interval(0, 2 * Math.PI), new Interval(-Math.PI / 2, Math.PI / 2), true, true));
        }
    }

    public partial struct Cylinder
    {
        /// <summary>The side of the cylinder; capping is not done by the stand-in.</summary>
        public Brep ToBrep(bool capBottom, bool capTop)
        {
            var (circle, h) = (BaseCircle, Height);
            return Brep.CreateFromSurface(new Surface((u, v) => circle.PointAt(u) + v * circle.Plane.ZAxis,
                new Interval(0, 2 * Math.PI), new Interval(0, h), true, false));
        }
    }

    public class QuadRemeshParameters
    {
        public int TargetQuadCount { get; set; } = 2000;
        public bool DetectHardEdges { get; set; }
        public int GuideCurveInfluence { get; set; }
    }

    public partial class Mesh
    {
        public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters) => QuadRemeshBrep(brep, parameters, new Curve[0]);

        /// <summary>Samples each face on a grid of about TargetQuadCount quads; a closed direction
        /// is joined at its seam and poles become single vertices. Guide curves are accepted.</summary>
        public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters, IEnumerable<Curve> guideCurves)
        {
            var m = new Mesh();
            foreach (var f in brep.Faces)
            {
                double lu = f.PointAt(f.U.T0, f.V.Mid()).DistanceTo(f.PointAt(f.U.Mid(), f.V.Mid())) * 2;
                double lv = f.PointAt(f.U.Mid(), f.V.T0).DistanceTo(f.PointAt(f.U.Mid(), f.V.T1));
                int nu = Math.Max(4, (int)Math.Round(Math.Sqrt(parameters.TargetQuadCount * lu / Math.Max(lv, 1e-9))));
                int nv = Math.Max(2, (int)Math.Round(parameters.TargetQuadCount / (double)nu));
                int cols = f.ClosedU ? nu : nu + 1, first = m.Vertices.Count;
                int j0 = f.PolesV ? 1 : 0, j1 = f.PolesV ? nv - 1 : nv;
                for (int j = j0; j <= j1; j++)
                    for (int i = 0; i < cols; i++) m.Vertices.Add(f.PointAt(f.U.ParameterAt(i / (double)nu), f.V.ParameterAt(j / (double)nv)));
                int V(int i, int j) => first + (j - j0) * cols + i % cols;
                for (int j = j0; j < j1; j++)
                    for (int i = 0; i < nu; i++) m.Faces.AddFace(V(i, j), V(i + 1, j), V(i + 1, j + 1), V(i, j + 1));
                if (!f.PolesV) continue;
                int south = m.Vertices.Add(f.PointAt(f.U.T0, f.V.T0)), north = m.Vertices.Add(f.PointAt(f.U.T0, f.V.T1));
                for (int i = 0; i < nu; i++)
                {
                    m.Faces.AddFace(south, V(i + 1, j0), V(i, j0));
                    m.Faces.AddFace(north, V(i, j1), V(i + 1, j1));
                }
            }
            return m;
        }
    }

    public abstract partial class Curve
    {
        /// <summary>The curve projected onto the face, point by point.</summary>
        public Curve[] PullToBrepFace(BrepFace face, double tolerance) =>
            new Curve[] { new PolylineCurve(DivideByCount(64, true).Select(t => { var (u, v) = face.ClosestParameters(PointAt(t)); return face.PointAt(u, v); })) };
    }

    static class IntervalExtensions
    {
        internal static double Mid(this Interval i) => i.ParameterAt(0.5);
    }
}
