/*
 * Feeds Grasshopper 1 components through their VolatileData, runs ComputeData, and exercises the
 * goo types that wrap a tweener and its working mesh. Solve appends each non-null argument to the
 * input at the same position and captures the console while the component runs. Working builds a
 * working-mesh goo whose preview is turned off and whose texture coordinates are already solved,
 * and the transform, copy and bake tests start from it. Native handles and use counts tell shared
 * tweeners from copies. The licence test writes, and then removes, a key file under the user's
 * application data folder.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using TweenerGH;
using Xunit;

namespace Tweener.Tests
{
    /// <summary>The Grasshopper 1 components and goo as Grasshopper joins them; gated ones behind their gate.</summary>
    public class GrasshopperTests
    {
        /// <summary>
        /// Unlike the Grasshopper 2 version, this Solve never clears an input, so solving one
        /// component twice appends to its inputs unless the test clears them first.
        /// </summary>
        static GH_Component Solve(GH_Component c, params object[] inputs)
        {
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] != null) c.Params.Input[i].VolatileData.Add(inputs[i]);
            // Output swaps Console.Out for the run and restores it even if ComputeData throws.
            PlugInTests.Output(c.ComputeData);
            return c;
        }

        /// <summary>
        /// Hide and DisableMeshConduitWithoutRedraw keep the tweener off the display. The working
        /// texture coordinates are solved here so callers can take isolines at once.
        /// </summary>
        static TR3WorkingMeshGoo Working(Mesh mesh)
        {
            var t = new TR3Goo(mesh);
            t.Hide(Mode.byFaceColour);
            t.DisableMeshConduitWithoutRedraw();
            var sol = new TR3WorkingMeshGoo(t, Transform.Identity);
            sol.SolveIntoWorkingTextureCoordinates();
            return sol;
        }

        [Fact]
        public void LicenseStatusStoresAFilteredKey()
        {
            // The file is deleted before the test so an earlier key cannot affect the result, and
            // again in finally.
            string file = Environment.ExpandEnvironmentVariables("%appdata%\\Tweener.lic");
            File.Delete(file);
            try
            {
                // A three-character key gives one warning, writes no file and leaves output 0
                // empty.
                var c = Solve(new TweenLicenseStatus(), "abc");
                Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
                Assert.False(File.Exists(file));
                Assert.Empty(c.Params.Output[0].VolatileData);
                // Ten "ab12-" groups make 50 characters. The stored file and output 2 both hold
                // the 40 characters left once the dashes are removed.
                string key = string.Concat(Enumerable.Repeat("ab12-", 10));
                c = Solve(new TweenLicenseStatus(), key);
                Assert.Equal(key.Replace("-", ""), File.ReadAllText(file));
                Assert.Equal(TweenerG.Li.Item2, c.Params.Output[0].VolatileData[0]);
                Assert.Equal(key.Replace("-", ""), c.Params.Output[2].VolatileData[0]);
                Assert.Equal("0.7.7002.1019", c.Params.Output[5].VolatileData[0]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheLicenceGateHolds()
        {
            // A component with no inputs gets a null, so nothing is added to it.
            foreach (var c in new GH_Component[] { new TweenCurvesExample(), new TweenStartFromCylindricalMeshComponent(), new TweenerInfoComponent() })
            {
                Solve(c, c.Params.Input.Count > 0 ? new ExampleMesh() : null);
                // Each component raises exactly one error, which is the licence text, and leaves
                // every output empty.
                Assert.Equal(TweenerG.Li.Item2, Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
                Assert.All(c.Params.Output, o => Assert.Empty(o.VolatileData));
            }
        }

        [Fact]
        public void TransformAndResetCurvesLeaveTheirInputAlone()
        {
            var sol = Working(new ExampleMesh());
            var moved = (TR3WorkingMeshGoo)Solve(new TweenerTransform(), sol, Transform.Translation(0, 0, 5)).Params.Output[0].VolatileData[0];
            Assert.Equal(5, moved.BoundingBox.Min.Z, 5);
            Assert.Equal(0, sol.BoundingBox.Min.Z, 5);
            // The moved goo shares the input's native handle, so the translation lives in the goo
            // and the input's box stays at Z 0.
            Assert.Equal(sol.tr.Handle, moved.tr.Handle);
            var resetter = new TweenerResetCurvesComponent();
            // Inputs are the tweener, a from-circle at Z 0.5 and a to-line.
            var reset = (TR3WorkingMeshGoo)Solve(resetter, sol,
                new Circle(new Point3d(0, 0, 0.5), 1).ToNurbsCurve(), new Line(1, 0, 1.5, 1, 0, 2)).Params.Output[0].VolatileData[0];
            // A reset builds a new native tweener with two boundary components and one isoline at
            // 0.5. The input's first boundary still has its 32 values.
            Assert.NotEqual(sol.tr.Handle, reset.tr.Handle);
            Assert.Equal(2, reset.tr.nboundcomp);
            Assert.Single(reset.Isolines(new[] { 0.5 }));
            Assert.Equal(32, sol.tr.GetBoundary(0).Length);
            // Only input 2 is cleared. The nulls keep the tweener and circle, and a new to-line is
            // added, which gives a new goo rather than the earlier one.
            resetter.Params.Input[2].VolatileData.Clear();
            Assert.NotSame(reset, Solve(resetter, null, null, new Line(-1, 0, 1.5, -1, 0, 2)).Params.Output[0].VolatileData[0]);
            foreach (var c in new GH_Component[] { resetter, Solve(new TweenerTransform(), sol) })
            {
                // Clearing input 0 and solving with no arguments gives the same "not a Tweener"
                // error and an empty output on both components.
                c.Params.Input[0].VolatileData.Clear();
                Assert.Equal("The input parameter is not a Tweener", Assert.Single(Solve(c).RuntimeMessages(GH_RuntimeMessageLevel.Error)));
                Assert.Empty(c.Params.Output[0].VolatileData);
            }
            // The null at position 1 leaves no from-curves, which the component names in its
            // error.
            var nothingFrom = Solve(new TweenerResetCurvesComponent(), sol, null, new Line(1, 0, 1.5, 1, 0, 2));
            Assert.Contains("curves to tween from and to", Assert.Single(nothingFrom.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
        }

        [Fact]
        public void PlanarStartGivesPreciousTweenCurvesAndTopoLevels()
        {
            var (outer, inners) = PlanarTests.Example();
            // Four levels give at least four isolines, each one marked precious and closed.
            var sol = Working(TweenRegion.ExtractRegion(outer, inners, 2));
            var isolines = sol.Isolines(new[] { 0.2, 0.4, 0.6, 0.8 });
            Assert.True(isolines.Count >= 4);
            Assert.All(isolines, c => Assert.True(c.precious && c.Value.IsClosed));
            // Transforming curves taken from one call leaves the next call's curves at Z 0. The
            // value Transform returns is the one that moves, as the 1.5 lift shows.
            foreach (var z in sol.Isolines(new[] { 0.25 }))
                z.Transform(Transform.Translation(0, 0, 3 * Math.Pow(z.level, 1.0 / 2)));
            Assert.All(sol.Isolines(new[] { 0.25 }), z => Assert.Equal(0, z.Value.PointAtStart.Z, 6));
            var lifted = sol.Isolines(new[] { 0.25 }).First().Transform(Transform.Translation(0, 0, 1.5));
            Assert.Equal(1.5, lifted.Value.PointAtStart.Z, 6);
        }

        [Fact]
        public void BrepStartsRemeshTheExamples()
        {
            var brep = new Cylinder(new Circle(1), 1).ToBrep(false, false);
            var x = Transform.Identity;
            // M12 shears x by 1.5·y and M23 shears y by 0.3·z, turning the unit cylinder into a
            // slanted tube.
            x.M12 = 1.5; x.M23 = 0.3;
            brep.MakeDeformable();
            brep.Transform(x);
            var tube = Mesh.QuadRemeshBrep(brep, new QuadRemeshParameters { TargetQuadCount = TweenerG.quadCount(4, true) });
            // The uncapped tube has two naked edges, one at each open end, and TR3Goo accepts it
            // as valid.
            Assert.Equal(2, tube.GetNakedEdges().Length);
            Assert.True(new TR3Goo(tube).IsValid);

            var sphere = new Sphere(new Point3d(0, 0, 0), 1).ToBrep();
            // Circles of radius r = 1/√2 at heights ±r lie on the unit sphere, since r² + r² = 1.
            // They are pulled onto the face as remesh guides.
            double r = 1 / Math.Sqrt(2);
            Curve a = new Circle(r).ToNurbsCurve(), b = new Circle(r).ToNurbsCurve();
            a.Transform(Transform.Translation(0, 0, r)); b.Transform(Transform.Translation(0, 0, -r));
            var guides = a.PullToBrepFace(sphere.Faces[0], 0.001).Concat(b.PullToBrepFace(sphere.Faces[0], 0.001));
            var mesh = Mesh.QuadRemeshBrep(sphere, new QuadRemeshParameters { TargetQuadCount = TweenerG.quadCount(4, true), GuideCurveInfluence = 2 }, guides);
            // The tween runs from the upper circle to the lower one, so its 0.5 isoline is the
            // equator. All 16 sample points must lie within 0.05 of Z 0.
            var sol = new TR3WorkingMeshGoo(new TR3Goo(mesh, new[] { a }, new[] { b }), Transform.Identity);
            sol.SolveIntoWorkingTextureCoordinates();
            var equator = Assert.Single(sol.Isolines(new[] { 0.5 })).Value;
            foreach (var t in equator.DivideByCount(16, true)) Assert.Equal(0, equator.PointAt(t).Z, 0.05);
        }

        [Fact]
        public void MeshAndCurvesStartOnTheExampleMesh()
        {
            // One from-line and one to-line on ExampleMesh2 give a valid tweener with two boundary
            // components.
            var t = new TR3Goo(new ExampleMesh2(), new Curve[] { new LineCurve(new Line(2.81544, 6.024081, -0.158797, 2.856058, 6.039851, 1.142101)) },
                new Curve[] { new LineCurve(new Line(4.079282, 3.740451, -0.023329, 4.003495, 3.946091, -0.023329)) });
            Assert.True(t.IsValid, t.IsValidWhyNot);
            Assert.Equal(2, t.nboundcomp);
        }

        [Fact]
        public void GooCopiesPreviewAndBake()
        {
            var sol = Working(new ExampleMesh());
            // DuplicateShallow shares the native handle and raises its use count to 2.
            var shallow = sol.DuplicateShallow();
            Assert.Equal(sol.tr.Handle, shallow.tr.Handle);
            Assert.Equal(2, sol.tr.UseCount);
            TR3WorkingMeshGoo deep = null;
            // Duplicate builds a new native tweener with use count 1 and copies the texture
            // coordinates unchanged.
            PlugInTests.Output(() => deep = (TR3WorkingMeshGoo)sol.Duplicate());
            Assert.NotEqual(sol.tr.Handle, deep.tr.Handle);
            Assert.Equal(1, deep.tr.UseCount);
            Assert.Equal(sol.WorkingABM2.TextureCoordinates, deep.WorkingABM2.TextureCoordinates);

            var preview = sol.WorkingABM2.DuplicateMesh();
            // StampVertexColors must give exactly one colour per vertex.
            TweenerG.StampVertexColors(preview, preview.TextureCoordinates.Select(c => (double)c.X).ToArray(), new TweenGradient(12, new[] { 0.5 }, false, true), 242);
            Assert.Equal(preview.Vertices.Count, preview.VertexColors.Count);

            int objects = RhinoDoc.ActiveDoc.Objects.Count;
            // Baking adds exactly one mesh object, which carries one colour per vertex.
            Assert.True(sol.BakeGeometry(RhinoDoc.ActiveDoc, new Rhino.DocObjects.ObjectAttributes(), out Guid id));
            var baked = (Mesh)RhinoDoc.ActiveDoc.Objects.Find(id).Geometry;
            Assert.Equal(baked.Vertices.Count, baked.VertexColors.Count);
            Assert.Equal(objects + 1, RhinoDoc.ActiveDoc.Objects.Count);
        }
    }
}
