/*
 * Meshes a planar region between an outer curve and the curves inside it, and shows the tween
 * curves of the field solved on that mesh. ExtractRegion samples the curves into polygons and
 * places points along the curves and on a jittered triangular lattice inside. It triangulates them
 * with its own Bowyer-Watson Delaunay routine and keeps only triangles whose centroid lies in the
 * region. The base class then takes the mesh's naked loops as boundary components, gives 0 to the
 * loop with the largest bounding box and 1 to the others, and solves. The tween curves are level
 * lines of that field at the gradient's factors, held in a list that a conduit draws and that
 * BakeIsolines adds to the document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Tweener
{
    /// <summary>
    /// A planar tween region between an outer curve (tweened from) and the curves inside it
    /// (tweened to), shown in the document with its mesh and its tween curves.
    /// </summary>
    public class TweenRegion : TweenRegion3
    {
        readonly Curve outer;
        readonly List<Curve> inners;
        readonly RhinoDoc doc;
        readonly CurvesConduit curvesConduit;
        List<Curve> isolines = new List<Curve>();

        public TweenRegion(Curve outer, Guid outerId, IEnumerable<Curve> inners, IEnumerable<Guid> innerIds, RhinoDoc doc, PlugIn plugIn,
            int quality, int smoothness, int nrCurves) : base(ExtractRegion(outer, inners, quality))
        {
            this.outer = outer; this.inners = inners.ToList(); this.doc = doc;
            // Set up and enabled even when the region turns out invalid; its curve list is then
            // empty.
            curvesConduit = new CurvesConduit(this) { Enabled = true };
            // An invalid region, with fewer than two naked loops, gets no colours and no tween
            // curves.
            if (!IsValid) return;
            // Colour theme 1 with nrCurves factors evenly spaced inside (0, 1): nrCurves 4 gives
            // 0.2, 0.4, 0.6 and 0.8.
            SetTexture(1, nrCurves, false, false);
            CommitScalarFieldToIsolines(smoothness);
        }

        public IEnumerable<Curve> planarCurvesUnordered => new[] { outer }.Concat(inners);

        /// <summary>Rebuilds the shown tween curves at the gradient's factors, smoothed n times.</summary>
        public void CommitScalarFieldToIsolines(int n)
        {
            // Without a gradient the curves fall at 0.1 to 0.9 in steps of 0.1.
            var factors = Gradient?.Factors ?? new[] { .1, .2, .3, .4, .5, .6, .7, .8, .9 };
            isolines = TR3WorkingMesh.LevelLines(ABM2, Displayed(), factors, n).Select(t => t.Item1).ToList();
            doc.Views.Redraw();
        }

        /// <summary>Adds each tween curve to the document.</summary>
        public void BakeIsolines()
        {
            // Added to the document given at construction, not to the active one.
            foreach (var c in isolines) doc.Objects.AddCurve(c);
        }

        /// <summary>Lines through the boundary points of component i, lifted by their values.</summary>
        public Line[] PinkCurve(int i)
        {
            var pts = BoundaryPolylines[i].Item1;
            var v = GetBoundary(i);
            // Lifted in Z by value × Scale / 10: on a region whose bounding-box diagonal is 20, a
            // vertex of value 1 rises by 2 and one of value 0 stays put.
            var lifted = pts.Select((p, k) => p + new Vector3d(0, 0, v[k] * Scale / 10)).ToList();
            // Joins consecutive points only. A closed component does not repeat its first vertex,
            // so no segment closes it.
            return Enumerable.Range(1, lifted.Count - 1).Select(k => new Line(lifted[k - 1], lifted[k])).ToArray();
        }

        public void DisableConduits()
        {
            // The mesh conduit is turned off without a redraw here. EnableConduits turns the
            // curves on first, so the single redraw in EnableMeshConduit shows both.
            DisableMeshConduitWithoutRedraw();
            curvesConduit.Enabled = false;
        }

        public void EnableConduits()
        {
            curvesConduit.Enabled = true;
            EnableMeshConduit();
        }

        public override void Dispose()
        {
            base.Dispose();
            curvesConduit.Enabled = false;
        }

        public override void Hide(Mode m)
        {
            base.Hide(m);
            curvesConduit.Enabled = false;
        }

        public override bool UnHide()
        {
            // A region that is invalid or disposed stays hidden, and its curves stay hidden with
            // it.
            if (!base.UnHide()) return false;
            curvesConduit.Enabled = true;
            return true;
        }

        /// <summary>
        /// A triangle mesh of the planar region inside outer and outside every inner curve (inner
        /// curves that overlap make one hole). The finer the quality (0 to Maxqual), the more
        /// vertices; the naked loops of the mesh lie on the curves.
        /// </summary>
        public static Mesh ExtractRegion(Curve outer, IEnumerable<Curve> inners, int quality)
        {
            // The whole mesh lies at the height of the outer curve's start point; the curves are
            // flattened to X and Y for meshing.
            double z = outer.PointAtStart.Z;
            var outerPoly = Outline(outer, 400);
            var innerPolys = inners.Select(c => Outline(c, 400)).ToList();
            double area = Math.Abs(SignedArea(outerPoly));
            // h is the lattice spacing that puts about 150 × 1.6^quality lattice points in the
            // area, because each point of a triangular lattice of spacing h covers √3/2 · h².
            // Quality 0 gives about 150 points and quality 2 about 384.
            double h = Math.Sqrt(2 * area / (Math.Sqrt(3) * 150 * Math.Pow(1.6, quality)));
            bool InRegion(Point2d p) => Inside(outerPoly, p) && !innerPolys.Any(q => Inside(q, p));

            var points = new List<Point2d>();
            foreach (var (c, i) in new[] { outer }.Concat(inners).Select((c, i) => (c, i)))
            {
                // Each curve gets points about h apart, with at least 12.
                int n = Math.Max(12, (int)Math.Ceiling(c.GetLength() / h));
                foreach (double t in c.DivideByCount(n, true))
                {
                    var p = c.PointAt(t);
                    var q = new Point2d(p.X, p.Y);
                    // A point of an inner curve is dropped when it lies inside another inner
                    // curve; k != i - 1 skips its own polygon. Overlapping inner curves therefore
                    // leave one merged hole.
                    if (i == 0 || !innerPolys.Where((_, k) => k != i - 1).Any(poly => Inside(poly, q))) points.Add(q);
                }
            }
            var edges = new[] { outerPoly }.Concat(innerPolys).ToList();
            var box = outer.GetBoundingBox(false);
            // Rows are h·√3/2 apart and odd rows shift by h/2, which gives near-equilateral
            // triangles.
            for (int row = 0; box.Min.Y + row * h * Math.Sqrt(3) / 2 < box.Max.Y; row++)
                for (int col = 0; box.Min.X + (col + 0.5 * (row % 2)) * h < box.Max.X; col++)
                {
                    // The tiny offset, a thousandth of h, keeps four lattice points from lying
                    // exactly on one circle, where the Delaunay choice between two diagonals would
                    // be undecided.
                    var q = new Point2d(box.Min.X + (col + 0.5 * (row % 2)) * h + 1e-3 * h * Math.Sin(7 * col + 3 * row),
                                        box.Min.Y + row * h * Math.Sqrt(3) / 2 + 1e-3 * h * Math.Cos(5 * col + row));
                    // Lattice points closer than 0.6 h to any curve are left out, so they do not
                    // crowd the points placed on the curves.
                    if (InRegion(q) && edges.All(poly => Distance(poly, q) > 0.6 * h)) points.Add(q);
                }

            // The triangulation covers the convex hull of all points, holes and concave bays
            // included.
            var triangles = Delaunay(points);
            var mesh = new Mesh();
            var index = new Dictionary<int, int>();
            foreach (var t in triangles)
            {
                var centroid = new Point2d((points[t[0]].X + points[t[1]].X + points[t[2]].X) / 3, (points[t[0]].Y + points[t[1]].Y + points[t[2]].Y) / 3);
                // Testing each centroid removes triangles that span a hole or lie outside a
                // concave outer curve.
                if (!InRegion(centroid)) continue;
                foreach (int v in t)
                    if (!index.ContainsKey(v)) index[v] = mesh.Vertices.Add(points[v].X, points[v].Y, z);
                mesh.Faces.AddFace(index[t[0]], index[t[1]], index[t[2]]);
            }
            return mesh;
        }

        /// <summary>
        /// DivideByCount without ends, followed by the domain start, gives a closed polygon of
        /// samples; its last point, the curve start, joins the first by wrap-around.
        /// </summary>
        static Point2d[] Outline(Curve c, int n) => c.DivideByCount(n, false).Concat(new[] { c.Domain.T0 })
            .Select(t => c.PointAt(t)).Select(p => new Point2d(p.X, p.Y)).ToArray();

        /// <summary>
        /// Shoelace formula. Only its magnitude is used, so the orientation of the curve does not
        /// matter.
        /// </summary>
        static double SignedArea(Point2d[] p) =>
            0.5 * Enumerable.Range(0, p.Length).Sum(i => p[i].X * p[(i + 1) % p.Length].Y - p[(i + 1) % p.Length].X * p[i].Y);

        /// <summary>
        /// Even-odd ray test towards +X: each edge that straddles q's Y and crosses to the right of
        /// q flips the answer. Points exactly on an edge may fall either way.
        /// </summary>
        static bool Inside(Point2d[] poly, Point2d q)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > q.Y) != (poly[j].Y > q.Y) &&
                    q.X < (poly[j].X - poly[i].X) * (q.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }

        static double Distance(Point2d[] poly, Point2d q)
        {
            double best = double.MaxValue;
            for (int i = 0; i < poly.Length; i++)
            {
                Point2d a = poly[i], b = poly[(i + 1) % poly.Length];
                double dx = b.X - a.X, dy = b.Y - a.Y, l = dx * dx + dy * dy;
                // The projection parameter is clamped to the segment; a zero-length segment is
                // measured to its start.
                double t = l > 0 ? Math.Max(0, Math.Min(1, ((q.X - a.X) * dx + (q.Y - a.Y) * dy) / l)) : 0;
                best = Math.Min(best, Math.Pow(a.X + t * dx - q.X, 2) + Math.Pow(a.Y + t * dy - q.Y, 2));
            }
            return Math.Sqrt(best);
        }

        /// <summary>Bowyer-Watson: the Delaunay triangles of the points, counter-clockwise.</summary>
        static List<int[]> Delaunay(List<Point2d> input)
        {
            // The input must not be empty, because Min and Max throw on an empty sequence. Three
            // super-triangle points are appended after the s input points.
            var p = new List<Point2d>(input);
            double minX = p.Min(q => q.X), maxX = p.Max(q => q.X), minY = p.Min(q => q.Y), maxY = p.Max(q => q.Y);
            // The super-triangle reaches far beyond the points, since d is ten times the larger
            // extent plus 1. It is counter-clockwise, and every triangle made later keeps that
            // orientation.
            double d = 10 * Math.Max(maxX - minX, maxY - minY) + 1, cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            int s = p.Count;
            p.Add(new Point2d(cx - 2 * d, cy - d)); p.Add(new Point2d(cx + 2 * d, cy - d)); p.Add(new Point2d(cx, cy + 2 * d));
            var tri = new List<int[]> { new[] { s, s + 1, s + 2 } };
            // nb[t][e] is the triangle across the edge opposite corner e of t, or -1 where there
            // is none.
            var nb = new List<int[]> { new[] { -1, -1, -1 } };
            var circle = new List<(double x, double y, double r2)> { Circumcircle(p, tri[0]) };
            var dead = new List<bool> { false };
            double Orient(int a, int b, Point2d c) => (p[b].X - p[a].X) * (c.Y - p[a].Y) - (p[b].Y - p[a].Y) * (c.X - p[a].X);
            // Counts only points strictly inside, with a small relative margin, so points on or
            // very near a circumcircle do not grow the cavity.
            bool InCircle(int t, Point2d q) => Math.Pow(q.X - circle[t].x, 2) + Math.Pow(q.Y - circle[t].y, 2) < circle[t].r2 * (1 - 1e-12);
            int last = 0;
            for (int v = 0; v < s; v++)
            {
                var q = p[v];
                int t = last, steps = 0;
                while (true)
                {
                    // Walk: cross the first edge that has q strictly on its outer, right-hand side
                    // and has a neighbour. k == 3 means no such edge exists, so t contains q.
                    int k = Enumerable.Range(0, 4).First(e => e == 3 || (Orient(tri[t][(e + 1) % 3], tri[t][(e + 2) % 3], q) < 0 && nb[t][e] >= 0));
                    if (k == 3) break;
                    t = nb[t][k];
                    // If the walk takes more steps than there are triangles, a linear search takes
                    // the first live triangle whose circumcircle holds q.
                    if (++steps > tri.Count) { t = Enumerable.Range(0, tri.Count).First(i => !dead[i] && InCircle(i, q)); break; }
                }
                // The cavity is found by flood fill from the located triangle through neighbours
                // whose circumcircles hold q.
                var bad = new HashSet<int> { t };
                var stack = new Stack<int>(); stack.Push(t);
                while (stack.Count > 0)
                    foreach (int n in nb[stack.Pop()])
                        if (n >= 0 && !bad.Contains(n) && InCircle(n, q)) { bad.Add(n); stack.Push(n); }
                var starting = new Dictionary<int, int>(); var ending = new Dictionary<int, int>();
                var created = new List<int>();
                foreach (int b in bad)
                    for (int e = 0; e < 3; e++)
                    {
                        // An edge whose neighbour is outside the cavity, or missing, bounds it and
                        // gets a new triangle (a0, a1, v), counter-clockwise because v lies
                        // inside. That triangle's edge opposite v keeps the neighbour, whose back
                        // link is moved to the new triangle.
                        int outside = nb[b][e];
                        if (outside >= 0 && bad.Contains(outside)) continue;
                        int a0 = tri[b][(e + 1) % 3], a1 = tri[b][(e + 2) % 3];
                        int nt = tri.Count;
                        tri.Add(new[] { a0, a1, v }); nb.Add(new[] { -1, -1, outside }); dead.Add(false);
                        circle.Add(Circumcircle(p, tri[nt]));
                        if (outside >= 0) for (int f = 0; f < 3; f++) if (nb[outside][f] == b) nb[outside][f] = nt;
                        // The cavity boundary is one loop, so each vertex on it starts exactly one
                        // boundary edge and ends exactly one.
                        starting[a0] = nt; ending[a1] = nt; created.Add(nt);
                    }
                foreach (int nt in created)
                {
                    // Edge (a1, v), opposite corner 0, is shared with the new triangle whose edge
                    // starts at a1. Edge (v, a0), opposite corner 1, is shared with the new
                    // triangle whose edge ends at a0.
                    nb[nt][0] = starting[tri[nt][1]];
                    nb[nt][1] = ending[tri[nt][0]];
                }
                foreach (int b in bad) dead[b] = true;
                // The next walk starts from a triangle just made, near the point last inserted.
                last = created[0];
            }
            // Triangles that touch a super-triangle point are dropped, leaving the triangulation
            // of the input points' hull.
            return Enumerable.Range(0, tri.Count).Where(i => !dead[i] && tri[i].All(v => v < s)).Select(i => tri[i]).ToList();
        }

        static (double, double, double) Circumcircle(List<Point2d> p, int[] t)
        {
            Point2d a = p[t[0]], b = p[t[1]], c = p[t[2]];
            // d is twice the signed area of the triangle, and it is zero for collinear points.
            double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            double x = (a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d;
            double y = (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d;
            // The third value is the squared radius, compared with squared distances in InCircle.
            return (x, y, (a.X - x) * (a.X - x) + (a.Y - y) * (a.Y - y));
        }

        /// <summary>Draws the tween curves.</summary>
        sealed class CurvesConduit : DisplayConduit
        {
            readonly TweenRegion tr;
            internal CurvesConduit(TweenRegion tr) { this.tr = tr; }
            protected override void PostDrawObjects(DrawEventArgs e)
            {
                // Slate blue, width 2, drawn after the document's objects.
                foreach (var c in tr.isolines) e.Display.DrawCurve(c, Color.SlateBlue, 2);
            }
        }
    }
}
