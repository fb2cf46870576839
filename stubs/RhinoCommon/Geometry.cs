// Stand-in for RhinoCommon's basic geometry types (Rhino.Geometry): points, vectors, planes,
// intervals, transforms, bounding boxes, lines, polylines, circles and rectangles. Real maths,
// only the members the Tweener code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321E+308;
        public static double Clamp(double value, double bound1, double bound2)
        {
            double min = Math.Min(bound1, bound2), max = Math.Max(bound1, bound2);
            return value < min ? min : value > max ? max : value;
        }
    }
}

namespace Rhino.Geometry
{
    public struct Point2f
    {
        public Point2f(float x, float y) { X = x; Y = y; }
        public Point2f(double x, double y) { X = (float)x; Y = (float)y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d p) : this(p.X, p.Y, p.Z) { }
        public Point3d(Point3f p) : this(p.X, p.Y, p.Z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        /// <summary>
        /// Only X is compared with UnsetValue, so a point whose Y or Z alone is unset counts as
        /// valid here. RhinoCommon checks every coordinate. Because the test uses the sum X+Y+Z,
        /// large finite coordinates whose sum overflows to infinity, such as X = Y = 1e308, count
        /// as invalid.
        /// </summary>
        public bool IsValid => X != RhinoMath.UnsetValue && !double.IsNaN(X + Y + Z) && !double.IsInfinity(X + Y + Z);
        public double DistanceTo(Point3d o) => Math.Sqrt(DistanceToSquared(o));
        public double DistanceToSquared(Point3d o) => (X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y) + (Z - o.Z) * (Z - o.Z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(double t, Point3d a) => new Point3d(t * a.X, t * a.Y, t * a.Z);
        public static Point3d operator *(Point3d a, double t) => t * a;
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
        public bool Equals(Point3d o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool Unitize()
        {
            double l = Length;
            if (l <= 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            this = Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin) * this;
            return true;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(double t, Vector3d a) => new Vector3d(t * a.X, t * a.Y, t * a.Z);
        public static Vector3d operator *(Vector3d a, double t) => t * a;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        /// <summary>Dot product, as in RhinoCommon.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Length => T1 - T0;
        public bool IsValid => !double.IsNaN(T0) && !double.IsNaN(T1) && T0 != RhinoMath.UnsetValue && T1 != RhinoMath.UnsetValue;
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            var x = Math.Abs(normal.Z) > 0.999 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, normal);
            x.Unitize();
            Origin = origin; ZAxis = normal; XAxis = x; YAxis = Vector3d.CrossProduct(normal, x);
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            xDirection.Unitize();
            var z = Vector3d.CrossProduct(xDirection, yDirection); z.Unitize();
            Origin = origin; XAxis = xDirection; ZAxis = z; YAxis = Vector3d.CrossProduct(z, xDirection);
        }
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public Point3d PointAt(double u, double v) => Origin + u * XAxis + v * YAxis;
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        public bool Transform(Transform x)
        {
            var o = x * Origin;
            XAxis = x * (Origin + XAxis) - o; YAxis = x * (Origin + YAxis) - o;
            this = new Plane(o, XAxis, YAxis);
            return true;
        }
    }

    public struct Transform
    {
        public double M00 { get; set; } public double M01 { get; set; } public double M02 { get; set; } public double M03 { get; set; }
        public double M10 { get; set; } public double M11 { get; set; } public double M12 { get; set; } public double M13 { get; set; }
        public double M20 { get; set; } public double M21 { get; set; } public double M22 { get; set; } public double M23 { get; set; }
        public double M30 { get; set; } public double M31 { get; set; } public double M32 { get; set; } public double M33 { get; set; }

        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };
        public static Transform Translation(Vector3d v) => Translation(v.X, v.Y, v.Z);
        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity; t.M03 = dx; t.M13 = dy; t.M23 = dz; return t;
        }
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            axis.Unitize();
            double c = Math.Cos(angle), s = Math.Sin(angle), C = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
            var r = new Transform
            {
                M00 = x * x * C + c, M01 = x * y * C - z * s, M02 = x * z * C + y * s,
                M10 = y * x * C + z * s, M11 = y * y * C + c, M12 = y * z * C - x * s,
                M20 = z * x * C - y * s, M21 = z * y * C + x * s, M22 = z * z * C + c, M33 = 1
            };
            return Translation((Vector3d)center) * r * Translation(-(Vector3d)center);
        }
        double this[int r, int c] => (r * 4 + c) switch
        {
            0 => M00, 1 => M01, 2 => M02, 3 => M03, 4 => M10, 5 => M11, 6 => M12, 7 => M13,
            8 => M20, 9 => M21, 10 => M22, 11 => M23, 12 => M30, 13 => M31, 14 => M32, _ => M33
        };
        public static Transform operator *(Transform a, Transform b)
        {
            var m = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++) m[r * 4 + c] += a[r, k] * b[k, c];
            return new Transform
            {
                M00 = m[0], M01 = m[1], M02 = m[2], M03 = m[3], M10 = m[4], M11 = m[5], M12 = m[6], M13 = m[7],
                M20 = m[8], M21 = m[9], M22 = m[10], M23 = m[11], M30 = m[12], M31 = m[13], M32 = m[14], M33 = m[15]
            };
        }
        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33;
            if (w == 0) w = 1;
            return new Point3d((t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03) / w,
                               (t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13) / w,
                               (t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23) / w);
        }
        public static Vector3d operator *(Transform t, Vector3d v) =>
            new Vector3d(t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z, t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z, t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            Min = Point3d.Unset; Max = Point3d.Unset;
            foreach (var p in points) Union(p);
        }
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public static BoundingBox Empty => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => 0.5 * (Min + Max);
        public Vector3d Diagonal => IsValid ? Max - Min : new Vector3d(0, 0, 0);
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        public Point3d PointAt(double t) => From + t * (To - From);
        public bool Transform(Transform x) { From = x * From; To = x * To; return true; }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) < 1e-12;
        public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; } }
        public Point3d PointAt(double t)
        {
            if (Count == 1) return this[0];
            int i = (int)Math.Floor(Math.Max(0, Math.Min(t, Count - 1)));
            if (i >= Count - 1) i = Count - 2;
            double f = t - i;
            return this[i] + f * (this[i + 1] - this[i]);
        }
        public int ClosestIndex(Point3d testPoint)
        {
            int best = -1; double d = double.MaxValue;
            for (int i = 0; i < Count; i++) { double e = this[i].DistanceToSquared(testPoint); if (e < d) { d = e; best = i; } }
            return best;
        }
        public void Transform(Transform x) { for (int i = 0; i < Count; i++) this[i] = x * this[i]; }
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new Polyline(this));
    }

    public struct Circle
    {
        public Circle(double radius) : this(Plane.WorldXY, radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
        public Circle(Plane plane, Point3d center, double radius) : this(new Plane(center, plane.XAxis, plane.YAxis), radius) { }
        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public bool Transform(Transform x)
        {
            var p = Plane; p.Transform(x);
            Radius = (x * PointAt(0)).DistanceTo(p.Origin);
            Plane = p;
            return true;
        }
        public NurbsCurve ToNurbsCurve()
        {
            var c = this;
            return new NurbsCurve(c.PointAt, new Interval(0, 2 * Math.PI), true);
        }
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }
        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Point3d Corner(int i) => i switch
        {
            0 => Plane.PointAt(X.T0, Y.T0), 1 => Plane.PointAt(X.T1, Y.T0), 2 => Plane.PointAt(X.T1, Y.T1), _ => Plane.PointAt(X.T0, Y.T1)
        };
        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
        public NurbsCurve ToNurbsCurve() => ToPolyline().ToNurbsCurve();
        public BoundingBox BoundingBox => new BoundingBox(ToPolyline());
    }
}

namespace Rhino.Geometry
{
    public partial struct Sphere
    {
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
    }

    public partial struct Cylinder
    {
        public Cylinder(Circle baseCircle, double height) { BaseCircle = baseCircle; Height = height; }
        public Circle BaseCircle { get; set; }
        public double Height { get; set; }
    }
}
