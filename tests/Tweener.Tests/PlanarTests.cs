/*
 * Builds tweens on planar regions through TweenRegion and checks mesh topology, boundary values,
 * baked isolines and the halfway curve of an annulus. The last test checks RhinoCommon's
 * containment, self-intersection and area calls directly. Example supplies a 10 by 4 rectangle
 * with two small circular holes, and the Grasshopper and plug-in tests reuse it.
 */
using System;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Xunit;

namespace Tweener.Tests
{
    public class PlanarTests
    {
        /// <summary>The input of Tweener_StartExample and TweenCurvesExample.</summary>
        internal static (Curve, Curve[]) Example() =>
            (new Rectangle3d(Plane.WorldXY, new Interval(0, 10), new Interval(0, 4)).ToPolyline().ToPolylineCurve(),
             new Curve[] { new Circle(Plane.WorldXY, new Point3d(0.5, 2, 0), 0.4).ToNurbsCurve(), new Circle(Plane.WorldXY, new Point3d(7, 0.5, 0), 0.2).ToNurbsCurve() });

        [Fact]
        public void ExampleRegionTweensIntoClosedCurvesInTheDocument()
        {
            var (outer, inners) = Example();
            // Three naked edges come from the outer rectangle and its two holes.
            var mesh = TweenRegion.ExtractRegion(outer, inners, 2);
            Assert.Equal(3, mesh.GetNakedEdges().Length);
            var doc = RhinoDoc.ActiveDoc;
            int before = doc.Objects.Count;
            var tr = new TweenRegion(outer, Guid.NewGuid(), inners, new[] { Guid.NewGuid(), Guid.NewGuid() }, doc, null, 2, 6, 14);
            Assert.True(tr.IsValid, tr.IsValidWhyNot);
            Assert.Equal(3, tr.nboundcomp);
            // After the texture is set and committed to seven isolines, baking adds at least seven
            // curves. Each must be closed and lie strictly inside the rectangle.
            tr.SetTexture(5, 7, false, false);
            tr.CommitScalarFieldToIsolines(7);
            tr.BakeIsolines();
            Assert.True(doc.Objects.Count - before >= 7);
            foreach (var o in doc.Objects.GetObjectList(typeof(Curve)).Skip(before))
            {
                var c = (Curve)o.Geometry;
                Assert.True(c.IsClosed);
                var box = c.GetBoundingBox(false);
                Assert.True(box.Min.X > 0 && box.Max.X < 10 && box.Min.Y > 0 && box.Max.Y < 4);
            }
            // Dispose must turn off the private curvesConduit, which is read by reflection because
            // it is not public.
            tr.Dispose();
            var conduit = typeof(TweenRegion).GetField("curvesConduit", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(((Rhino.Display.DisplayConduit)conduit.GetValue(tr)).Enabled);
        }

        [Fact]
        public void OuterCurveIsTweenedFromEvenWhenAHoleIsLonger()
        {
            var outer = new Rectangle3d(Plane.WorldXY, new Interval(0, 8), new Interval(0, 4)).ToPolyline().ToPolylineCurve();
            // Twenty-five points are used, and i % 24 makes the last one repeat the first, closing
            // the star. Even points sit at radius 1.7 and odd ones at 0.4, around (4, 2).
            var star = new Polyline(Enumerable.Range(0, 25).Select(i => new Point3d(
                4 + (i % 2 == 0 ? 1.7 : 0.4) * Math.Cos(i % 24 * Math.PI / 12), 2 + (i % 2 == 0 ? 1.7 : 0.4) * Math.Sin(i % 24 * Math.PI / 12), 0))).ToPolylineCurve();
            // Each star edge is about sqrt(1.7² + 0.4² - 2·1.7·0.4·cos 15°) ≈ 1.318, so 24 edges
            // give ≈ 31.6, more than the rectangle's 24.
            Assert.True(star.GetLength() > outer.GetLength());
            var tr = new TweenRegion(outer, Guid.Empty, new[] { star }, new[] { Guid.Empty }, RhinoDoc.ActiveDoc, null, 5, 0, 5);
            Assert.True(tr.IsValid, tr.IsValidWhyNot);
            Assert.Equal(2, tr.nboundcomp);
            for (int i = 0; i < 2; i++)
            {
                // A boundary counts as outer when every point lies on a rectangle side within
                // 1e-9. The outer one must hold 0 and the star 1, so the outer curve is tweened
                // from even though it is shorter.
                bool onOuter = tr.BoundaryPolylines[i].Item1.All(p => p.X < 1e-9 || p.X > 8 - 1e-9 || p.Y < 1e-9 || p.Y > 4 - 1e-9);
                Assert.All(tr.GetBoundary(i), v => Assert.Equal(onOuter ? 0 : 1, v));
            }
        }

        [Fact]
        public void AnnulusHalfwayCurveIsTheGeometricMeanCircle()
        {
            // The annulus has radii 4 and 1. The halfway curve is expected at radius 2 =
            // sqrt(4·1), within 0.03 at 40 samples, which fits a value linear in the log of the
            // radius, since ln 2 is halfway between ln 1 and ln 4.
            var tr = new TweenRegion(new Circle(4).ToNurbsCurve(), Guid.Empty, new[] { new Circle(1).ToNurbsCurve() }, new[] { Guid.Empty }, RhinoDoc.ActiveDoc, null, 6, 0, 1);
            var working = new TR3WorkingMesh(tr, Transform.Identity);
            working.SolveIntoWorkingTextureCoordinates();
            var half = Assert.Single(working.Isolines(new[] { 0.5 })).Item1;
            foreach (var t in half.DivideByCount(40, true))
                Assert.Equal(2.0, half.PointAt(t).DistanceTo(Point3d.Origin), 0.03);
        }

        [Fact]
        public void ContainmentAndSelfIntersection()
        {
            Curve Circle(double x, double r) => new Circle(new Point3d(x, 0, 0), r).ToNurbsCurve();
            // A radius-1 circle centred 1 away reaches at most 2 from the origin, so it lies
            // inside the radius-3 circle.
            Assert.Equal(RegionContainment.BInsideA, Curve.PlanarClosedCurveRelationship(Circle(0, 3), Circle(1, 1), Plane.WorldXY, 0.001));
            Assert.Equal(RegionContainment.AInsideB, Curve.PlanarClosedCurveRelationship(Circle(1, 1), Circle(0, 3), Plane.WorldXY, 0.001));
            Assert.Equal(RegionContainment.Disjoint, Curve.PlanarClosedCurveRelationship(Circle(0, 1), Circle(5, 1), Plane.WorldXY, 0.001));
            // The centres are 1.5 apart, less than the sum of the radii, so the circles cross.
            Assert.Equal(RegionContainment.MutualIntersection, Curve.PlanarClosedCurveRelationship(Circle(0, 1), Circle(1.5, 1), Plane.WorldXY, 0.001));
            // The figure eight crosses itself once, at (1, 1).
            var eight = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(2, 2, 0), new Point3d(2, 0, 0), new Point3d(0, 2, 0), new Point3d(0, 0, 0) }).ToPolylineCurve();
            Assert.Single(Intersection.CurveSelf(eight, 0.001));
            Assert.Empty(Intersection.CurveSelf(Circle(0, 1), 0.001));
            // An open line curve has no area, so Compute returns null.
            Assert.Null(AreaMassProperties.Compute(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0))));
            Assert.Equal(Math.PI * 9, AreaMassProperties.Compute(Circle(0, 3)).Area, 0.01);
        }
    }
}
