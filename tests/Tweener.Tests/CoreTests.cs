/*
 * Builds small meshes (a polar annulus, the ExampleMesh tube, a single triangle) and checks the
 * scalar field TweenRegion3 solves on them against hand-computed values: boundary values, the
 * logarithmic profile on the annulus, the effect of editing rho or boundary values, solver sharing
 * between copies, rejection of bad regions, and the band colours TweenerG.StampVertexColors
 * writes.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Tweener;
using Xunit;

namespace Tweener.Tests
{
    public class CoreTests
    {
        /// <summary>A flat annulus between radii r0 and R, as a polar grid of quads.</summary>
        internal static Mesh Annulus(double r0, double R, int around = 64, int radial = 24)
        {
            var m = new Mesh();
            // Radii grow geometrically, r = r0·(R/r0)^(j/radial): with r0 = 1, R = 4 and radial =
            // 24, ring 12 has r = 2; vertex j*around+i is ring j at angle i.
            for (int j = 0; j <= radial; j++)
                for (int i = 0; i < around; i++)
                {
                    double r = r0 * Math.Pow(R / r0, j / (double)radial), a = 2 * Math.PI * i / around;
                    m.Vertices.Add(r * Math.Cos(a), r * Math.Sin(a), 0);
                }
            for (int j = 0; j < radial; j++)
                for (int i = 0; i < around; i++)
                    m.Faces.AddFace(j * around + i, j * around + (i + 1) % around, (j + 1) * around + (i + 1) % around, (j + 1) * around + i);
            return m;
        }

        [Fact]
        public void TubeLevelLineAtHalfLiesAtHalfHeightAndTextureHoldsTheField()
        {
            var working = new TR3WorkingMesh(new TweenRegion3(new ExampleMesh()), Transform.Identity);
            // The test expects the displayed values to equal texture X and to be half the vertex
            // height, so the 0.5 level lies at z = 1.
            working.SolveIntoWorkingTextureCoordinates();
            var u = working.tr.Displayed();
            for (int i = 0; i < u.Length; i++)
            {
                Assert.Equal(u[i], working.WorkingABM2.TextureCoordinates[i].X, 5);
                Assert.Equal(working.WorkingABM2.Vertices[i].Z / 2, u[i], 0.02);
            }
            var lines = working.Isolines(new[] { 0.5 });
            var loop = Assert.Single(lines);
            Assert.True(loop.Item1.IsClosed);
            foreach (var t in loop.Item1.DivideByCount(20, true)) Assert.Equal(1.0, loop.Item1.PointAt(t).Z, 2);
            Assert.Empty(working.Isolines(new[] { 1.5 }));
        }

        [Fact]
        public void AnnulusFollowsTheLogarithm()
        {
            var tr = new TweenRegion3(Annulus(1, 4));
            Assert.True(tr.IsValid);
            Assert.Equal(0, tr.Info);
            var u = tr.Displayed();
            // The expected value ln(r/4)/ln(1/4) is 1 on the inner ring r = 1, 0 on the outer ring
            // r = 4 and 0.5 at r = 2.
            for (int i = 0; i < u.Length; i++)
            {
                var p = tr.ABM2.Vertices[i];
                double r = Math.Sqrt(p.X * p.X + p.Y * p.Y);
                Assert.Equal(Math.Log(r / 4) / Math.Log(1 / 4.0), u[i], 0.01);
            }
        }

        [Fact]
        public void CurvesOnAMeshGiveZeroAtAAndOneAtB()
        {
            var mesh = new ExampleMesh();
            var tr = new TweenRegion3(mesh, new Circle(new Point3d(0, 0, 0.5), 1).ToNurbsCurve(), new Circle(new Point3d(0, 0, 1.5), 1.05).ToNurbsCurve());
            Assert.True(tr.IsValid, tr.IsValidWhyNot);
            Assert.Equal(2, tr.nboundcomp);
            Assert.Equal(tr.nbound, tr.GetBoundary(0).Length + tr.GetBoundary(1).Length);
            var u = tr.Displayed();
            // Vertices on the z = 0.5 circle must hold 0, those on the z = 1.5 circle must hold 1,
            // and those below z = 0.5 must stay near 0.
            for (int i = 0; i < u.Length; i++)
            {
                double z = tr.ABM2.Vertices[i].Z;
                if (Math.Abs(z - 0.5) < 0.01) Assert.Equal(0, u[i], 6);
                if (Math.Abs(z - 1.5) < 0.01) Assert.Equal(1, u[i], 6);
                if (z < 0.5) Assert.Equal(0, u[i], 3);
            }
            // An empty first curve set must make the region invalid.
            Assert.False(new TweenRegion3(mesh, new Curve[0], new[] { new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)) }).IsValid);
        }

        [Fact]
        public void RhoBumpMovesTheFieldNearItButNotOnTheBoundaryAndRestampsTheColours()
        {
            var tr = new TweenRegion3(Annulus(1, 4));
            tr.SetTexture(1, 9, false, false);
            var before = tr.Displayed();
            // A non-negative map entry marks a boundary vertex, so rho changes only at interior
            // vertices.
            var map = tr.ABM2boundin2boundplcin1;
            double factor = tr.gaugeRhoScale(0.25, 1) / 120.0;
            for (int i = 0; i < tr.rho.Length; i++)
            {
                if (map[i] >= 0) continue;
                var p = tr.ABM2.Vertices[i];
                // Gaussian dip centred at (2.5, 0): exp(-d²/0.25) is 1 there and about 0.37 at d =
                // 0.5, scaled by 5·factor.
                tr.rho[i] -= 5.0 * factor * Math.Exp(-((p.X - 2.5) * (p.X - 2.5) + p.Y * p.Y) / 0.25);
            }
            tr.BoundaryToScalarField();
            var after = tr.Displayed();
            int near = Enumerable.Range(0, after.Length).OrderBy(i => Math.Pow(tr.ABM2.Vertices[i].X - 2.5, 2) + Math.Pow(tr.ABM2.Vertices[i].Y, 2)).First();
            Assert.True(Math.Abs(after[near] - before[near]) > 0.01);
            for (int i = 0; i < after.Length; i++) if (map[i] >= 0) Assert.Equal(before[i], after[i]);
            // Stamping the new values onto a copy must match ABM2's colours, so re-solving is
            // expected to restamp them.
            var shown = tr.ABM2.DuplicateMesh();
            TweenerG.StampVertexColors(shown, after, tr.Gradient, 255);
            Assert.Equal(shown.VertexColors.Select(c => c.ToArgb()), tr.ABM2.VertexColors.Select(c => c.ToArgb()));
        }

        [Fact]
        public void SetBoundaryThenSolveChangesTheField()
        {
            var tr = new TweenRegion3(Annulus(1, 4));
            // The annulus gives the inner ring the value 1, so the component whose first value is
            // 1 is the inner one.
            int inner = tr.GetBoundary(0)[0] == 1 ? 0 : 1;
            var values = tr.GetBoundary(inner);
            Assert.Equal(tr.BoundaryPolylines[inner].Item1.Count, values.Length);
            tr.SetBoundary(inner, values.Select(v => v + 1).ToArray());
            tr.BoundaryToScalarField();
            // Raising the inner values by 1 must show as 2 at the first vertex mapped to that
            // component.
            int v0 = Array.IndexOf(tr.ABM2boundin2boundplcin1, inner);
            Assert.Equal(2, tr.Displayed()[v0], 9);
            Assert.Equal(2, tr.GetBoundary(inner)[0], 9);
            Assert.True(tr.Displayed().Max() > 1.9);
        }

        [Fact]
        public void CopiesShareOrOwnTheSolverAndDisposeInvalidates()
        {
            var tr = new TweenRegion3(new ExampleMesh());
            // True shares the solver (same Handle, use count 2); false gives the copy its own
            // solver with count 1.
            var shallow = new TweenRegion3(tr, true);
            Assert.Equal(tr.Handle, shallow.Handle);
            Assert.Equal(2, tr.UseCount);
            var deep = new TweenRegion3(tr, false);
            Assert.NotEqual(tr.Handle, deep.Handle);
            Assert.Equal(1, deep.UseCount);
            // Disposing the shared copy lowers the count and invalidates only that copy, which
            // still keeps its mesh.
            shallow.Dispose();
            Assert.Equal(1, tr.UseCount);
            Assert.False(shallow.IsValid);
            Assert.NotEmpty(shallow.IsValidWhyNot);
            Assert.Equal(tr.ABM2.Vertices.Count, shallow.ABM2.Vertices.Count);
            Assert.True(tr.IsValid);
        }

        [Fact]
        public void OneNakedLoopIsNotValid()
        {
            var m = new Mesh();
            m.Vertices.Add(0, 0, 0); m.Vertices.Add(1, 0, 0); m.Vertices.Add(0, 1, 0);
            // A single triangle has only one naked loop, which the region is expected to reject.
            m.Faces.AddFace(0, 1, 2);
            var tr = new TweenRegion3(m);
            Assert.False(tr.IsValid);
            Assert.Contains("naked", tr.IsValidWhyNot);
        }

        [Fact]
        public void StampVertexColorsMakesDiscreteAndZebraBands()
        {
            var m = new Mesh();
            double[] values = { 0.1, 0.3, 0.35, 0.6, 0.9 };
            foreach (var v in values) m.Vertices.Add(v, 0, 0);
            var g = new TweenGradient(3, new[] { 0.25, 0.5, 0.75 }, true, false);
            TweenerG.StampVertexColors(m, values, g, 200);
            Assert.Equal(values.Length, m.VertexColors.Count);
            // With levels 0.25, 0.5 and 0.75 and the third argument true, 0.3 and 0.35 fall in one
            // band and share a colour, while 0.1 lies below 0.25.
            Assert.Equal(m.VertexColors[1], m.VertexColors[2]);
            Assert.NotEqual(m.VertexColors[0], m.VertexColors[1]);
            Assert.Equal(200, m.VertexColors[0].A);
            TweenerG.StampVertexColors(m, values, new TweenGradient(3, new[] { 0.25, 0.5, 0.75 }, false, true), 255);
            // With the fourth argument true the bands alternate: 0.25 to 0.5 (0.3) and above 0.75
            // (0.9) are black, while below 0.25 (0.1) and 0.5 to 0.75 (0.6) are not.
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), m.VertexColors[1].ToArgb());
            Assert.NotEqual(System.Drawing.Color.Black.ToArgb(), m.VertexColors[3].ToArgb());
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), m.VertexColors[4].ToArgb());
            Assert.NotEqual(System.Drawing.Color.Black.ToArgb(), m.VertexColors[0].ToArgb());
        }
    }
}
