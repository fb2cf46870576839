/*
 * Holds the solver state of a tween region and the tweener class built on it. FieldState owns the
 * mesh, the boundary components with per-vertex values, the source term and the solved field, and
 * assembles a cotangent Laplacian once in compressed rows. Solve holds the boundary vertices at
 * their values and finds the others by Jacobi-preconditioned conjugate gradients. TweenRegion3
 * takes its components either from the mesh's naked loops or from the vertices nearest to given
 * curves, gives them 0 or 1, and lets callers edit boundary values and rho before calling
 * BoundaryToScalarField. Shallow copies share one FieldState and are counted in UseCount, and a
 * conduit draws the mesh in its vertex colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Tweener
{
    /// <summary>
    /// How a hidden tweener was concluded.
    /// </summary>
    public enum Mode { NoneJustPlanar, ReverseGradient, byFaceColour }

    /// <summary>
    /// The solver state a tweener works on: the mesh, its boundary components with their values,
    /// the source term rho and the solved field. Shallow copies of a tweener share one state.
    /// </summary>
    sealed class FieldState
    {
        /// <summary>
        /// Each state takes a new number from a counter that is incremented atomically; Handle
        /// holds this number, not an address.
        /// </summary>
        static long lastHandle;
        internal IntPtr Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
        /// <summary>
        /// Counts the tweeners sharing this state: shallow copies increment it and Dispose
        /// decrements it.
        /// </summary>
        internal int UseCount = 1;
        internal Mesh Mesh;
        internal int[][] Components = new int[0][];
        internal bool[] Closed = new bool[0];
        internal double[][] Values = new double[0][];
        /// <summary>
        /// Component index of each vertex, or -1 for a vertex in no component.
        /// </summary>
        internal int[] ComponentOf;
        internal double[] Rho, U;
        internal int Info;
        /// <summary>
        /// Compressed rows of the weight matrix: the neighbours and weights of row i are col and
        /// weight from rowStart[i] up to rowStart[i + 1].
        /// </summary>
        int[] rowStart, col;
        double[] weight, diag, area;

        internal FieldState(Mesh mesh)
        {
            Mesh = mesh;
            int n = mesh.Vertices.Count;
            Rho = new double[n]; U = new double[n]; ComponentOf = Enumerable.Repeat(-1, n).ToArray();
            Assemble();
        }

        FieldState() { }

        /// <summary>
        /// The mesh, components, values and field are copied, while the assembled matrix arrays are
        /// shared because only Assemble writes them. The object initializer also gives the copy a
        /// new Handle and UseCount 1.
        /// </summary>
        internal FieldState Clone() => new FieldState
        {
            Mesh = Mesh.DuplicateMesh(), Components = Components.Select(c => (int[])c.Clone()).ToArray(),
            Closed = (bool[])Closed.Clone(), Values = Values.Select(v => (double[])v.Clone()).ToArray(),
            ComponentOf = (int[])ComponentOf.Clone(), Rho = (double[])Rho.Clone(), U = (double[])U.Clone(), Info = Info,
            rowStart = rowStart, col = col, weight = weight, diag = diag, area = area
        };

        internal void SetComponents(List<int[]> components, List<bool> closed, List<double> values)
        {
            Components = components.ToArray();
            Closed = closed.ToArray();
            // Every vertex of a component starts at that component's single value.
            Values = components.Select((c, i) => Enumerable.Repeat(values[i], c.Length).ToArray()).ToArray();
            ComponentOf = Enumerable.Repeat(-1, Mesh.Vertices.Count).ToArray();
            for (int i = 0; i < Components.Length; i++)
                foreach (int v in Components[i]) ComponentOf[v] = i;
        }

        /// <summary>
        /// Quads are split along the A–C diagonal.
        /// </summary>
        internal static IEnumerable<int[]> Triangles(Mesh mesh) => mesh.Faces.SelectMany(f => f.IsQuad
            ? new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } } : new[] { new[] { f.A, f.B, f.C } });

        /// <summary>Cotangent weights of the mesh edges and the area around each vertex.</summary>
        void Assemble()
        {
            int n = Mesh.Vertices.Count;
            var rows = Enumerable.Range(0, n).Select(_ => new Dictionary<int, double>()).ToArray();
            area = new double[n];
            foreach (var t in Triangles(Mesh))
            {
                var p = t.Select(i => (Point3d)Mesh.Vertices[i]).ToArray();
                double twiceArea = Vector3d.CrossProduct(p[1] - p[0], p[2] - p[0]).Length;
                // Degenerate triangles add neither weight nor area, which avoids a division by
                // zero.
                if (twiceArea < 1e-300) continue;
                for (int k = 0; k < 3; k++)
                {
                    int a = t[(k + 1) % 3], b = t[(k + 2) % 3];
                    // Cotangent of the angle at corner k, the dot product over the cross-product
                    // length, is given to the opposite edge (a, b). In a right isosceles triangle
                    // with legs 1, each 45° corner gives cot 1, so each leg gets 0.5 and the
                    // hypotenuse gets 0.
                    double cot = ((p[(k + 1) % 3] - p[k]) * (p[(k + 2) % 3] - p[k])) / twiceArea;
                    rows[a][b] = (rows[a].TryGetValue(b, out double wa) ? wa : 0) + 0.5 * cot;
                    rows[b][a] = (rows[b].TryGetValue(a, out double wb) ? wb : 0) + 0.5 * cot;
                    // Each corner takes a third of the triangle's area (twiceArea / 6).
                    area[t[k]] += twiceArea / 6;
                }
            }
            rowStart = new int[n + 1];
            // Prefix sums: row i holds rows[i].Count entries starting at rowStart[i].
            for (int i = 0; i < n; i++) rowStart[i + 1] = rowStart[i] + rows[i].Count;
            col = new int[rowStart[n]]; weight = new double[rowStart[n]]; diag = new double[n];
            for (int i = 0; i < n; i++)
            {
                int k = rowStart[i];
                // The diagonal is the sum of the row's weights, so a constant field gives zero.
                foreach (var kv in rows[i]) { col[k] = kv.Key; weight[k] = kv.Value; diag[i] += kv.Value; k++; }
            }
        }

        /// <summary>
        /// Solves sum_j w_ij (u_i - u_j) = area_i rho_i for the free vertices by preconditioned
        /// conjugate gradients, with the boundary vertices fixed at their values.
        /// </summary>
        internal void Solve()
        {
            int n = U.Length;
            for (int c = 0; c < Components.Length; c++)
                for (int k = 0; k < Components[c].Length; k++) U[Components[c][k]] = Values[c][k];
            // Vertices in no component and with a positive weight sum are the unknowns; every
            // other vertex keeps its current U.
            bool[] free = Enumerable.Range(0, n).Select(i => ComponentOf[i] < 0 && diag[i] > 0).ToArray();
            var b = new double[n];
            for (int i = 0; i < n; i++)
            {
                if (!free[i]) continue;
                b[i] = area[i] * Rho[i];
                // Known neighbours move to the right-hand side as their weight times their value.
                for (int k = rowStart[i]; k < rowStart[i + 1]; k++) if (!free[col[k]]) b[i] += weight[k] * U[col[k]];
            }
            // Multiplies by the block between free vertices only; rows of fixed vertices give 0.
            void Apply(double[] x, double[] y)
            {
                for (int i = 0; i < n; i++)
                {
                    if (!free[i]) { y[i] = 0; continue; }
                    double s = diag[i] * x[i];
                    for (int k = rowStart[i]; k < rowStart[i + 1]; k++) if (free[col[k]]) s -= weight[k] * x[col[k]];
                    y[i] = s;
                }
            }
            var r = new double[n]; var z = new double[n]; var p = new double[n]; var q = new double[n];
            // Starts from the current U, so a solve after a small change begins near its answer.
            Apply(U, q);
            // Entries of r, z and p for fixed vertices stay 0, so the updates never move those
            // vertices.
            for (int i = 0; i < n; i++) if (free[i]) { r[i] = b[i] - q[i]; z[i] = r[i] / diag[i]; p[i] = z[i]; }
            double bNorm = Math.Sqrt(b.Sum(v => v * v)), rz = Dot(r, z);
            // Info stays 1 if the iteration limit is reached, becomes 0 on convergence and -1 on
            // cancellation. In every case U keeps the last iterate.
            Info = 1;
            for (int it = 0; it < 10 * n + 100; it++)
            {
                // Converged when the residual falls to 1e-10 of the right-hand side's norm; the
                // added 1e-14 makes a zero right-hand side end at once.
                if (Math.Sqrt(Dot(r, r)) <= 1e-10 * bNorm + 1e-14) { Info = 0; break; }
                // Checked once per iteration against the token set through Cancel.
                if (Cancel.IsCancelled) { Info = -1; break; }
                Apply(p, q);
                double alpha = rz / Dot(p, q);
                for (int i = 0; i < n; i++) { U[i] += alpha * p[i]; r[i] -= alpha * q[i]; z[i] = free[i] ? r[i] / diag[i] : 0; }
                double rzNew = Dot(r, z);
                // p becomes the new preconditioned residual plus rzNew / rz times the old
                // direction.
                for (int i = 0; i < n; i++) p[i] = z[i] + rzNew / rz * p[i];
                rz = rzNew;
            }
        }

        static double Dot(double[] a, double[] b) { double s = 0; for (int i = 0; i < a.Length; i++) s += a[i] * b[i]; return s; }
    }

    /// <summary>
    /// A tween region on a mesh: a field that is fixed on the boundary components (0 on the curves
    /// tweened from, 1 on those tweened to) and solved inside; its level lines are the tween curves.
    /// </summary>
    public class TweenRegion3 : IDisposable
    {
        internal FieldState S;
        string whyNot;
        bool disposed;
        readonly MeshConduit meshConduit;

        /// <summary>Components are the naked loops of the mesh: the one that holds the others (largest
        /// bounding box; a planar region's outer curve) gets 0, all others 1.</summary>
        public TweenRegion3(Mesh m) : this(new FieldState(m))
        {
            // A null from GetNakedEdges counts as no loops.
            var loops = m.GetNakedEdges() ?? new Polyline[0];
            if (loops.Length < 2)
            {
                // The tweener is invalid: no components are set and nothing is solved.
                whyNot = "The mesh has " + loops.Length + " naked edge loop(s); a tweener needs at least two boundary components.";
                return;
            }
            var index = new Dictionary<Point3f, int>();
            // Filling from the highest index down lets the lowest index win when vertices share a
            // position.
            for (int i = m.Vertices.Count - 1; i >= 0; i--) index[m.Vertices[i]] = i;
            // The loop with the longest bounding-box diagonal is taken as the one around the
            // others.
            int outermost = Enumerable.Range(0, loops.Length).OrderByDescending(i => new BoundingBox(loops[i]).Diagonal.Length).First();
            // A closed loop repeats its first point, which is dropped. Each point is looked up by
            // its single-precision position, so it must equal a vertex exactly.
            var comps = loops.Select(l => (l.IsClosed ? l.Take(l.Count - 1) : l)
                .Select(p => index[new Point3f((float)p.X, (float)p.Y, (float)p.Z)]).ToArray()).ToList();
            S.SetComponents(comps, loops.Select(l => l.IsClosed).ToList(), loops.Select((l, i) => i == outermost ? 0.0 : 1.0).ToList());
            S.Solve();
        }

        /// <summary>The vertices nearest to each curve form a component: 0 for A, 1 for B.</summary>
        public TweenRegion3(Mesh m, Curve[] A, Curve[] B) : this(new FieldState(m))
        {
            // On failure no solve runs and the tweener stays invalid.
            whyNot = SetCurves(m, A, B);
            if (whyNot == null) S.Solve();
        }

        public TweenRegion3(Mesh m, Curve A, Curve B) : this(m, new[] { A }, new[] { B }) { }

        /// <summary>A shallow copy shares the solver state with the original; a deep copy gets its own.</summary>
        public TweenRegion3(TweenRegion3 other, bool shallow)
        {
            // A shallow copy shares S, so edits and solves through either one show in both; a deep
            // copy can be changed on its own.
            if (shallow) { S = other.S; S.UseCount++; } else S = other.S.Clone();
            whyNot = other.whyNot;
            Gradient = other.Gradient?.Clone();
            Hidden = other.Hidden;
            // This conduit's Enabled is not set here, unlike in the private constructor.
            meshConduit = new MeshConduit(this);
        }

        TweenRegion3(FieldState state)
        {
            S = state;
            // Every tweener made from a fresh state draws its mesh from the start.
            meshConduit = new MeshConduit(this) { Enabled = true };
        }

        /// <summary>Makes the curves the boundary components; returns why not when it cannot.</summary>
        internal string SetCurves(Mesh positions, IEnumerable<Curve> A, IEnumerable<Curve> B)
        {
            // taken spans all curves, so a vertex belongs to the first curve that reaches it.
            var taken = new HashSet<int>();
            var comps = new List<int[]>(); var closed = new List<bool>(); var values = new List<double>();
            foreach (var (curve, value) in A.Select(c => (c, 0.0)).Concat(B.Select(c => (c, 1.0))))
            {
                var chain = new List<int>();
                // Divisions per curve are a tenth of the vertex count, kept between 50 and 2000:
                // 300 vertices give 50, 5000 give 500 and 50000 give 2000. The nearest vertex is
                // found by a full scan for each sample.
                foreach (double t in curve.DivideByCount(Math.Min(2000, Math.Max(50, positions.Vertices.Count / 10)), true))
                {
                    var p = curve.PointAt(t);
                    int best = 0; double d = double.MaxValue;
                    for (int i = 0; i < positions.Vertices.Count; i++)
                    {
                        double e = p.DistanceToSquared(positions.Vertices[i]);
                        if (e < d) { d = e; best = i; }
                    }
                    // Consecutive samples that land on one vertex add it once. A curve whose
                    // nearest vertices all belong to earlier curves gives no component.
                    if (taken.Add(best)) chain.Add(best);
                }
                if (chain.Count == 0) continue;
                comps.Add(chain.ToArray()); closed.Add(curve.IsClosed); values.Add(value);
            }
            // Nothing changes unless at least one curve tweened from and one tweened to found
            // vertices; no solve runs here.
            if (!values.Contains(0.0) || !values.Contains(1.0))
                return "Could not find mesh vertices near the curves to tween from and to.";
            S.SetComponents(comps, closed, values);
            return null;
        }

        public bool IsValid => !disposed && whyNot == null;
        public string IsValidWhyNot => disposed ? "This tweener was disposed." : whyNot ?? "";
        public string TypeName => "Tweener";
        public string TypeDescription => "A tween region: a field on a mesh between the curves tweened from and to";

        public Mesh ABM2 => S.Mesh;
        public double[] rho => S.Rho;
        public int[] ABM2boundin2boundplcin1 => S.ComponentOf;
        /// <summary>
        /// Total number of boundary vertices over all components.
        /// </summary>
        public int nbound => S.Components.Sum(c => c.Length);
        public int nboundcomp => S.Components.Length;
        public Tuple<Polyline, bool>[] BoundaryPolylines => S.Components
            .Select((c, i) => Tuple.Create(new Polyline(c.Select(v => (Point3d)S.Mesh.Vertices[v])), S.Closed[i])).ToArray();
        public double[] GetBoundary(int i) => (double[])S.Values[i].Clone();
        /// <summary>
        /// Copies exactly as many values as the component has vertices, so a shorter array throws.
        /// </summary>
        public void SetBoundary(int i, double[] values) => Array.Copy(values, S.Values[i], S.Values[i].Length);
        public void BoundaryToScalarField()
        {
            S.Solve();
            // Colours are stamped only once a gradient is set.
            if (HasColors) TweenerG.StampVertexColors(ABM2, S.U, Gradient, 255);
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the field through it.
        /// </summary>
        public double[] Displayed() => (double[])S.U.Clone();

        public IntPtr Handle => S.Handle;
        public int UseCount => S.UseCount;
        public int Info => S.Info;
        public Tuple<DateTime, DateTime> LeasePeriod => Tuple.Create(TweenerG.Li.Item3, TweenerG.Li.Item4);
        public bool Pro => TweenerG.Pro.Value;

        /// <summary>The size of the region: the diagonal of its bounding box.</summary>
        public double Scale => ABM2.GetBoundingBox(false).Diagonal.Length;

        /// <summary>Source strength that moves the field by about a fifth of strength for a bump of
        /// width squared widthSq.</summary>
        public double gaugeRhoScale(double widthSq, double strength) => 4.8 * strength / widthSq;

        public bool Hidden { get; private set; }
        public void Hide() => Hide(Mode.NoneJustPlanar);
        public virtual void Hide(Mode m)
        {
            // The mode is not read here.
            Hidden = true;
            DisableMeshConduit();
        }
        public virtual bool UnHide()
        {
            // A disposed or invalid tweener cannot be shown again.
            if (!IsValid) return false;
            Hidden = false;
            EnableMeshConduit();
            return true;
        }

        /// <summary>
        /// Both redraw the active document's views at once; DisableMeshConduitWithoutRedraw leaves
        /// the redraw to the caller.
        /// </summary>
        public void EnableMeshConduit() { meshConduit.Enabled = true; RhinoDoc.ActiveDoc.Views.Redraw(); }
        public void DisableMeshConduit() { meshConduit.Enabled = false; RhinoDoc.ActiveDoc.Views.Redraw(); }
        public void DisableMeshConduitWithoutRedraw() => meshConduit.Enabled = false;

        public TweenGradient Gradient { get; private set; }
        public bool HasColors => Gradient != null;

        /// <summary>
        /// Factors are evenly spaced inside (0, 1): nsubdivs 3 gives 0.25, 0.5 and 0.75.
        /// </summary>
        public void SetTexture(int colorTheme, int nsubdivs, bool discrete, bool zebra) =>
            SetTexture(new TweenGradient(colorTheme, Enumerable.Range(1, nsubdivs).Select(i => i / (nsubdivs + 1.0)).ToArray(), discrete, zebra));

        public void SetTexture(TweenGradient gradient)
        {
            // Stored as a clone, so later changes to the caller's factor array leave it untouched.
            Gradient = gradient.Clone();
            TweenerG.StampVertexColors(ABM2, S.U, Gradient, 255);
        }

        /// <summary>Adds the mesh, coloured by the field, to the active document.</summary>
        public void BakeMesh()
        {
            var m = ABM2.DuplicateMesh();
            // Without a gradient the duplicate is coloured with theme 1 at factors 0.1 to 0.9; the
            // tweener's own mesh is not recoloured.
            TweenerG.StampVertexColors(m, S.U, Gradient ?? new TweenGradient(1, new[] { .1, .2, .3, .4, .5, .6, .7, .8, .9 }, false, false), 255);
            RhinoDoc.ActiveDoc.Objects.AddMesh(m, new ObjectAttributes { Name = "Tweener mesh" });
        }

        public virtual void Dispose()
        {
            // Runs only once. The state is not freed, and other shallow copies keep using it.
            if (disposed) return;
            disposed = true;
            S.UseCount--;
            // Turned off without a redraw.
            meshConduit.Enabled = false;
        }

        /// <summary>Draws the region's mesh in its false colours.</summary>
        sealed class MeshConduit : DisplayConduit
        {
            readonly TweenRegion3 tr;
            internal MeshConduit(TweenRegion3 tr) { this.tr = tr; }
            /// <summary>
            /// Draws the shared mesh with its vertex colours as last stamped.
            /// </summary>
            protected override void PostDrawObjects(DrawEventArgs e) => e.Display.DrawMeshFalseColors(tr.ABM2);
        }
    }
}
