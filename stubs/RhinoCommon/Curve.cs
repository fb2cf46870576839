// Stand-in for RhinoCommon's curves (Rhino.Geometry.Curve and kin). Every curve is evaluated as
// points along it; lengths, divisions, closest points, planarity, areas, containment and
// self-intersections are computed on a fine polyline through those points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct ComponentIndex { }

    public abstract class GeometryBase
    {
        public virtual bool IsValid => true;
        public abstract bool Transform(Transform xform);
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract GeometryBase Duplicate();
    }

    public enum RegionContainment { Disjoint = 0, MutualIntersection = 1, AInsideB = 2, BInsideA = 3 }

    public abstract partial class Curve : GeometryBase
    {
        public abstract Interval Domain { get; }
        public abstract Point3d PointAt(double t);
        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) < 1e-9;
        public override bool IsValid => Domain.Length > 0 && PointAtStart.IsValid;

        /// <summary>Points along the curve, as fine as the stand-in measures with.</summary>
        internal virtual Polyline Sampled()
        {
            // GetLength, GetBoundingBox and the planarity checks use these 400 chords. So a smooth
            // curve's length comes out slightly short, and its box can miss bulges between
            // samples. RhinoCommon measures the true curve to tolerance instead.
            const int n = 400;
            return new Polyline(Enumerable.Range(0, n + 1).Select(i => PointAt(Domain.ParameterAt(i / (double)n))));
        }

        public double GetLength() => Sampled().Length;
        public Curve DuplicateCurve() => (Curve)Duplicate();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Sampled());
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(DuplicateCurve().PointAt, Domain, IsClosed);

        public Vector3d TangentAt(double t)
        {
            double h = 1e-6 * Domain.Length;
            double a = Math.Max(Domain.T0, t - h), b = Math.Min(Domain.T1, t + h);
            var v = PointAt(b) - PointAt(a);
            v.Unitize();
            return v;
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            const int n = 2000;
            var ts = Enumerable.Range(0, n + 1).Select(i => Domain.ParameterAt(i / (double)n)).ToArray();
            var acc = new double[n + 1];
            for (int i = 1; i <= n; i++) acc[i] = acc[i - 1] + PointAt(ts[i - 1]).DistanceTo(PointAt(ts[i]));
            var result = new List<double>();
            int k = 0;
            for (int j = includeEnds ? 0 : 1; j <= (includeEnds ? segmentCount : segmentCount - 1); j++)
            {
                if (j == segmentCount && IsClosed && includeEnds) break;
                double target = acc[n] * j / segmentCount;
                while (k < n - 1 && acc[k + 1] < target) k++;
                double f = acc[k + 1] > acc[k] ? (target - acc[k]) / (acc[k + 1] - acc[k]) : 0;
                result.Add(ts[k] + Math.Max(0, Math.Min(1, f)) * (ts[k + 1] - ts[k]));
            }
            return result.ToArray();
        }

        /// <summary>
        /// This always returns true here. It takes the nearest of 1001 samples and narrows the
        /// bracket around it by 60 ternary steps. RhinoCommon can return false when it finds no
        /// closest point.
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            const int n = 1000;
            double best = double.MaxValue; int bi = 0;
            for (int i = 0; i <= n; i++)
            {
                double d = PointAt(Domain.ParameterAt(i / (double)n)).DistanceToSquared(testPoint);
                if (d < best) { best = d; bi = i; }
            }
            double lo = Domain.ParameterAt(Math.Max(0, bi - 1) / (double)n), hi = Domain.ParameterAt(Math.Min(n, bi + 1) / (double)n);
            for (int it = 0; it < 60; it++)
            {
                double m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (PointAt(m1).DistanceToSquared(testPoint) < PointAt(m2).DistanceToSquared(testPoint)) hi = m2; else lo = m1;
            }
            t = 0.5 * (lo + hi);
            return true;
        }

        public bool IsInPlane(Plane testPlane) => IsInPlane(testPlane, 1e-6);
        public bool IsInPlane(Plane testPlane, double tolerance) => Sampled().All(p => Math.Abs(testPlane.DistanceTo(p)) <= tolerance);

        public bool IsValidWithLog(out string log)
        {
            // The log text is fixed here and is empty for a valid curve. RhinoCommon instead
            // writes a description of the specific problems it finds.
            log = IsValid ? "" : "The curve has an empty domain or points that are not set.";
            return IsValid;
        }

        public static RegionContainment PlanarClosedCurveRelationship(Curve curveA, Curve curveB, Plane testPlane, double tolerance)
        {
            var a = Planar.Project(curveA.Sampled(), testPlane);
            var b = Planar.Project(curveB.Sampled(), testPlane);
            if (Planar.Crossings(a, b, tolerance, false) > 0) return RegionContainment.MutualIntersection;
            if (Planar.Inside(a, b[0])) return RegionContainment.BInsideA;
            if (Planar.Inside(b, a[0])) return RegionContainment.AInsideB;
            return RegionContainment.Disjoint;
        }
    }

    public class PolylineCurve : Curve
    {
        readonly Polyline points;
        public PolylineCurve(IEnumerable<Point3d> points) { this.points = new Polyline(points); }
        public override Interval Domain => new Interval(0, Math.Max(1, points.Count - 1));
        public override Point3d PointAt(double t) => points.PointAt(t);
        internal override Polyline Sampled() => new Polyline(points);
        public override bool Transform(Transform xform) { points.Transform(xform); return true; }
        public override GeometryBase Duplicate() => new PolylineCurve(points);
        public override bool IsValid => points.Count > 1 && points.Length > 0;
    }

    public class LineCurve : Curve
    {
        public LineCurve(Line line) { Line = line; }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public Line Line { get; private set; }
        public override Interval Domain => new Interval(0, 1);
        public override Point3d PointAt(double t) => Line.PointAt(t);
        internal override Polyline Sampled() => new Polyline(new[] { Line.From, Line.To });
        public override bool Transform(Transform xform) { var l = Line; l.Transform(xform); Line = l; return true; }
        public override GeometryBase Duplicate() => new LineCurve(Line);
        public override bool IsValid => Line.Length > 0;
    }

    /// <summary>Stand-in NURBS curve: it keeps the evaluator of what it was made from.</summary>
    public class NurbsCurve : Curve
    {
        Func<double, Point3d> eval;
        readonly Interval domain;
        readonly bool closed;
        internal NurbsCurve(Func<double, Point3d> eval, Interval domain, bool closed) { this.eval = eval; this.domain = domain; this.closed = closed; }
        internal NurbsCurve(Polyline p) : this(p.PointAt, new Interval(0, p.Count - 1), p.IsClosed) { }
        public override Interval Domain => domain;
        public override bool IsClosed => closed;
        public override Point3d PointAt(double t) => eval(t);
        public override bool Transform(Transform xform) { var e = eval; eval = t => xform * e(t); return true; }
        public override GeometryBase Duplicate() => new NurbsCurve(eval, domain, closed);
    }

    public class AreaMassProperties
    {
        /// <summary>
        /// Only Area is provided in this stub. RhinoCommon's class also carries the centroid,
        /// moments and error estimates.
        /// </summary>
        public double Area { get; private set; }

        /// <summary>Area of a closed planar curve; null when the curve is open or not planar.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
            var pts = closedPlanarCurve.Sampled();
            var n = Planar.Normal(pts);
            double twiceArea = n.Length;
            if (twiceArea <= 0) return null;
            var plane = new Plane(pts[0], n);
            if (pts.Any(p => Math.Abs(plane.DistanceTo(p)) > 1e-6 * Math.Max(1, Math.Sqrt(twiceArea)))) return null;
            return new AreaMassProperties { Area = 0.5 * twiceArea };
        }
    }

    /// <summary>Helpers of the stand-in for closed polylines in a plane.</summary>
    internal static class Planar
    {
        /// <summary>Newell's normal; its length is twice the enclosed area.</summary>
        internal static Vector3d Normal(IList<Point3d> p)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < p.Count; i++)
            {
                var a = p[i]; var b = p[(i + 1) % p.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z); y += (a.Z - b.Z) * (a.X + b.X); z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3d(x, y, z);
        }

        internal static Point2d[] Project(IList<Point3d> p, Plane plane) =>
            p.Select(q => new Point2d((q - plane.Origin) * plane.XAxis, (q - plane.Origin) * plane.YAxis)).ToArray();

        internal static bool Inside(Point2d[] poly, Point2d q)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > q.Y) != (poly[j].Y > q.Y) &&
                    q.X < (poly[j].X - poly[i].X) * (q.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }

        /// <summary>Counts crossings of the segments of a with those of b; with same, a with itself
        /// (neighbouring segments left out).</summary>
        internal static int Crossings(Point2d[] a, Point2d[] b, double tolerance, bool same)
        {
            int count = 0;
            for (int i = 0; i + 1 < a.Length; i++)
                for (int j = same ? i + 2 : 0; j + 1 < b.Length; j++)
                {
                    if (same && i == 0 && j + 2 == b.Length && a[0].DistanceTo(a[a.Length - 1]) < 1e-12) continue;
                    if (SegmentsMeet(a[i], a[i + 1], b[j], b[j + 1], same ? 0 : tolerance)) count++;
                }
            return count;
        }

        static bool SegmentsMeet(Point2d p, Point2d p2, Point2d q, Point2d q2, double tol)
        {
            double d1 = Cross(q, q2, p), d2 = Cross(q, q2, p2), d3 = Cross(p, p2, q), d4 = Cross(p, p2, q2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return tol > 0 && (SegDist(q, q2, p) <= tol || SegDist(q, q2, p2) <= tol || SegDist(p, p2, q) <= tol || SegDist(p, p2, q2) <= tol);
        }

        static double Cross(Point2d a, Point2d b, Point2d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        static double SegDist(Point2d a, Point2d b, Point2d p)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l = dx * dx + dy * dy;
            double t = l > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l)) : 0;
            return new Point2d(a.X + t * dx, a.Y + t * dy).DistanceTo(p);
        }
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public double DistanceTo(Point2d o) => Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y));
    }
}

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// Events carry no data in this stub. RhinoCommon's events hold the points and parameters of
    /// each intersection.
    /// </summary>
    public class IntersectionEvent { }

    public class CurveIntersections : List<IntersectionEvent> { }

    public static class Intersection
    {
        /// <summary>Finds where a curve crosses itself; one event per crossing.</summary>
        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            var pts = curve.Sampled();
            var p = Planar.Project(pts, new Plane(pts[0], Planar.Normal(pts).IsZero ? Vector3d.ZAxis : Planar.Normal(pts)));
            var events = new CurveIntersections();
            // Crossings is given zero tolerance when a curve is tested against itself, so the
            // tolerance passed here is ignored. A curve that touches itself without properly
            // crossing yields no event, unlike RhinoCommon, which reports hits within tolerance.
            // The curve is also flattened onto the plane of its Newell normal first.
            for (int i = Planar.Crossings(p, p, tolerance, true); i > 0; i--) events.Add(new IntersectionEvent());
            return events;
        }
    }
}
