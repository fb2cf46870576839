/*
 * Keeps a transformed duplicate of a tweener's mesh with its own copy of boundary values and rho,
 * and turns per-vertex field values into level-line curves. The copy's values reach the tweener's
 * solver state only when it solves, so several working copies of one tweener can hold different
 * settings, and the one that solved last leaves its values in that state. The solved field comes
 * back through the texture X coordinate of each vertex, which Isolines then reads. LevelLines and
 * its smoothing are static, and the planar region class calls them as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Tweener
{
    /// <summary>
    /// A transformed working copy of a tweener's mesh with its own boundary values and rho; the
    /// field solved for them lies in the texture X coordinate of each vertex.
    /// </summary>
    public class TR3WorkingMesh
    {
        public TweenRegion3 tr;

        public TR3WorkingMesh(TweenRegion3 tr, Transform x)
        {
            this.tr = tr;
            // Indices into the tweener's components and field are used unchanged on this
            // duplicate; only its positions are moved.
            WorkingABM2 = tr.ABM2.DuplicateMesh();
            WorkingABM2.Transform(x);
            WorkingXform = x;
            // One (u, 0) pair per vertex, u being the tweener's current field value.
            foreach (double u in tr.Displayed()) WorkingABM2.TextureCoordinates.Add(u, 0);
            WorkingBoundaryValuesAsArrays = Enumerable.Range(0, tr.nboundcomp).Select(tr.GetBoundary).ToList();
            WorkingRho = (double[])tr.rho.Clone();
        }

        public Mesh WorkingABM2 { get; set; }
        public Transform WorkingXform { get; set; }
        public List<double[]> WorkingBoundaryValuesAsArrays { get; set; }
        public double[] WorkingRho { get; set; }
        public BoundingBox BoundingBox => WorkingABM2.GetBoundingBox(false);

        /// <summary>Solves the tweener for this copy's values and writes the field into texture X.</summary>
        public void SolveIntoWorkingTextureCoordinates()
        {
            // These writes replace the tweener's own boundary values and rho, which any shallow
            // copy sharing its state sees too. Array.Copy needs WorkingRho to be at least as long
            // as tr.rho.
            for (int i = 0; i < WorkingBoundaryValuesAsArrays.Count; i++) tr.SetBoundary(i, WorkingBoundaryValuesAsArrays[i]);
            Array.Copy(WorkingRho, tr.rho, tr.rho.Length);
            tr.BoundaryToScalarField();
            // Cleared before refilling so the count stays equal to the vertex count, which
            // Isolines checks.
            WorkingABM2.TextureCoordinates.Clear();
            foreach (double u in tr.Displayed()) WorkingABM2.TextureCoordinates.Add(u, 0);
        }

        public void Transform(Transform x)
        {
            WorkingABM2.Transform(x);
            // x is applied after the transform already held, so the product x * WorkingXform still
            // maps the tweener's mesh onto this copy.
            WorkingXform = x * WorkingXform;
        }

        /// <summary>New curves to tween from (0) and to (1), placed on this copy's mesh, solved again.</summary>
        public void ResetBoundary(IEnumerable<Curve> A, IEnumerable<Curve> B)
        {
            // Curves are matched against the transformed positions, so they are given in this
            // copy's space. On failure the tweener's components stay as they were, and the message
            // is thrown as an ArgumentException.
            string whyNot = tr.SetCurves(WorkingABM2, A, B);
            if (whyNot != null) throw new ArgumentException(whyNot);
            // Read again because SetCurves replaced the tweener's components, whose count and
            // lengths may now differ.
            WorkingBoundaryValuesAsArrays = Enumerable.Range(0, tr.nboundcomp).Select(tr.GetBoundary).ToList();
            SolveIntoWorkingTextureCoordinates();
        }

        /// <summary>The level lines of the field at each level, one entry per piece.</summary>
        public List<Tuple<Curve, double>> Isolines(IEnumerable<double> levels)
        {
            // The solved texture X is used only when there is one value per vertex; otherwise the
            // tweener's current field is read.
            double[] f = WorkingABM2.TextureCoordinates.Count == WorkingABM2.Vertices.Count
                ? WorkingABM2.TextureCoordinates.Select(t => (double)t.X).ToArray() : tr.Displayed();
            return LevelLines(WorkingABM2, f, levels, 0);
        }

        /// <summary>Level lines of per-vertex values on a mesh, as polyline curves smoothed by the
        /// given number of passes.</summary>
        internal static List<Tuple<Curve, double>> LevelLines(Mesh mesh, double[] f, IEnumerable<double> levels, int smoothing)
        {
            var result = new List<Tuple<Curve, double>>();
            var triangles = FieldState.Triangles(mesh).ToList();
            foreach (double c in levels)
            {
                // Cut points are keyed by mesh edge, lower index first, so the two triangles
                // sharing an edge meet at one point and can be linked through ends.
                var ends = new Dictionary<(int, int), List<int>>();
                var segments = new List<(int, int)[]>();
                var points = new Dictionary<(int, int), Point3d>();
                foreach (var t in triangles)
                {
                    var cut = new List<(int, int)>();
                    for (int k = 0; k < 3; k++)
                    {
                        int a = t[k], b = t[(k + 1) % 3];
                        // An edge is cut when exactly one end is at or above the level. Three
                        // vertices split into two classes always differ on an even number of
                        // edges, so a triangle has either no cut edges or two.
                        if ((f[a] >= c) == (f[b] >= c)) continue;
                        var key = (Math.Min(a, b), Math.Max(a, b));
                        // Linear interpolation along the edge: f[a] = 0.2, f[b] = 0.6 and level
                        // 0.5 give s = 0.75, three quarters of the way to b. The two values lie on
                        // opposite sides of c, so the denominator is never zero.
                        double s = (c - f[a]) / (f[b] - f[a]);
                        points[key] = (Point3d)mesh.Vertices[a] + s * (mesh.Vertices[b] - (Point3d)mesh.Vertices[a]);
                        cut.Add(key);
                    }
                    if (cut.Count != 2) continue;
                    segments.Add(cut.ToArray());
                    foreach (var key in cut)
                    {
                        if (!ends.ContainsKey(key)) ends[key] = new List<int>();
                        ends[key].Add(segments.Count - 1);
                    }
                }
                // Each unused segment starts a chain. The chain grows first from its last end and
                // then from its first, stepping to an unused segment that shares the end edge and
                // adding that segment's other edge.
                var used = new bool[segments.Count];
                for (int s0 = 0; s0 < segments.Count; s0++)
                {
                    if (used[s0]) continue;
                    used[s0] = true;
                    var chain = new LinkedList<(int, int)>(segments[s0]);
                    for (int dir = 0; dir < 2; dir++)
                        while (true)
                        {
                            var end = dir == 0 ? chain.Last.Value : chain.First.Value;
                            int next = ends[end].FirstOrDefault(i => !used[i]);
                            // Stops at a mesh boundary edge, which has one segment, or on coming
                            // back to the start. A closed loop ends with its first edge key
                            // repeated, so its polyline comes out closed.
                            if (ends[end].All(i => used[i])) break;
                            used[next] = true;
                            var other = segments[next][0].Equals(end) ? segments[next][1] : segments[next][0];
                            if (dir == 0) chain.AddLast(other); else chain.AddFirst(other);
                        }
                    var pl = new Polyline(chain.Select(k => points[k]));
                    Smooth(pl, smoothing);
                    result.Add(Tuple.Create((Curve)pl.ToPolylineCurve(), c));
                }
            }
            return result;
        }

        static void Smooth(Polyline pl, int passes)
        {
            bool closed = pl.IsClosed;
            for (int p = 0; p < passes; p++)
            {
                var old = pl.ToArray();
                // A closed polyline repeats its first point as its last, so n counts distinct
                // points, neighbours wrap around, and the last point is reset to the first
                // afterwards. An open polyline keeps both end points where they are.
                int n = closed ? old.Length - 1 : old.Length;
                // Each pass reads only the previous pass's points: a middle point at (1,1) between
                // (0,0) and (2,0) moves to (1, 0.5).
                for (int i = closed ? 0 : 1; i < (closed ? n : n - 1); i++)
                    pl[i] = 0.5 * old[i] + 0.25 * old[(i - 1 + n) % n] + 0.25 * old[(i + 1) % n];
                if (closed) pl[n] = pl[0];
            }
        }
    }
}
