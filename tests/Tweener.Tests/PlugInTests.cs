/*
 * Runs the Rhino plug-in and its commands against the active document with console output
 * captured, and checks the undo handlers the commands register. A test makes a command's edit
 * directly on the plug-in's tweener, registers that command's private handler through AddUndo,
 * then calls Undo or Redo and checks that the edit is reversed. StartExample replaces the
 * plug-in's static tweener, so each test begins from a fresh example whatever order the tests run
 * in. Output is shared with the other test classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Tweener;
using TweenerPI;
using Xunit;

namespace Tweener.Tests
{
    /// <summary>The Rhino plug-in as the host joins it; gated commands are tried behind their gate.</summary>
    public class PlugInTests
    {
        /// <summary>
        /// One plug-in instance serves every test in this class.
        /// </summary>
        static readonly TweenerPlugIn plugIn = new TweenerPlugIn();
        static RhinoDoc Doc => RhinoDoc.ActiveDoc;

        /// <summary>
        /// Console.Out is restored in finally even when the action throws. The text written until
        /// then is still returned.
        /// </summary>
        internal static string Output(Action action)
        {
            var old = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { action(); } finally { Console.SetOut(old); }
            return w.ToString();
        }

        /// <summary>Registers a command's own undo handler as the command does after its gate.</summary>
        static void AddUndo(Command command, string handler, object tag) =>
            Doc.AddCustomUndoEvent(handler, (EventHandler<CustomUndoEventArgs>)command.GetType()
                .GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate(typeof(EventHandler<CustomUndoEventArgs>), command), tag);

        /// <summary>
        /// Any previous tweener is disposed before a new one from Example is made, with each curve
        /// added to the document and its id passed along.
        /// </summary>
        static TweenRegion StartExample()
        {
            TweenerPlugIn.Tw?.Dispose();
            var (outer, inners) = PlanarTests.Example();
            TweenerPlugIn.Tw = new TweenRegion(outer, Doc.Objects.Add(outer), inners, inners.Select(c => Doc.Objects.Add(c)), Doc, plugIn, 2, 6, 14);
            return (TweenRegion)TweenerPlugIn.Tw;
        }

        [Fact]
        public void LoadAndTheUngatedCommands()
        {
            string error = "";
            // The load message must name the version and mention the lease period.
            string load = Output(() => Assert.Equal(Rhino.PlugIns.LoadReturnCode.Success, plugIn.HostLoad(ref error)));
            Assert.Contains("Welcome to Tweener 0.7.7002.1019", load);
            Assert.Contains("lease period", load);
            Assert.Contains("0.7.7002.1019", Output(() => Assert.Equal(Result.Success, new TweenerVersionCommand().HostRun(Doc, RunMode.Interactive))));
            Assert.Contains(TweenerG.Li.Item2, Output(() => new TweenerLicenseStatusCommand().HostRun(Doc, RunMode.Interactive)));
            Assert.Contains(TweenerG.macaddress, Output(() => new TweenerMacAddressCommand().HostRun(Doc, RunMode.Interactive)));
            Assert.Contains("TweenerPI.rui", Output(() => Assert.Equal(Result.Success, new TweenerReloadToolbarCommand().HostRun(Doc, RunMode.Interactive))));
            string path = Environment.GetEnvironmentVariable("PATH");
            // The directory is prepended with a ':' separator so the help command can find a
            // program there. PATH is restored in finally.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath("../../../../../stubs/bin") + ":" + path);
            try { Assert.Equal(Result.Success, new TweenerHelpCommand().HostRun(Doc, RunMode.Interactive)); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            // After shutdown, Atoms.atoms is empty.
            Output(() => plugIn.HostShutdown());
            Assert.Empty(Atoms.atoms);
        }

        [Fact]
        public void TheLicenceGateHolds()
        {
            int objects = Doc.Objects.Count;
            foreach (var command in new Command[] { new TweenerExampleMesh(), new TweenerStartExampleCommand(), new TweenerStartCommand(),
                new TweenCurves2Command(), new TweenMeshCommand(), new TweenCurvesOnMeshCommand(), new TweenerSetTextureCommand(),
                new TweenerAddControl(), new TweenerFishEyeCommand(), new TweenerFishEyeOnMeshCommand(), new TweenerApplyCommand() })
                Assert.Contains(TweenerG.Li.Item2, Output(() => Assert.Equal(Result.Nothing, command.HostRun(Doc, RunMode.Interactive))));
            // The unchanged object count shows that no gated command added anything to the
            // document.
            Assert.Equal(objects, Doc.Objects.Count);
        }

        [Fact]
        public void StartExampleThenUndoAndRedo()
        {
            var tw = StartExample();
            Assert.True(tw.IsValid);
            // The tag true is handed to each handler. Undoing the start example hides the tweener,
            // redoing it shows the tweener again, and the start command's handler hides it too.
            AddUndo(new TweenerStartExampleCommand(), "OnUndoStartExample", true);
            Output(() => Doc.Undo());
            Assert.True(tw.Hidden);
            Output(() => Doc.Redo());
            Assert.False(tw.Hidden);
            AddUndo(new TweenerStartCommand(), "OnUndoStart", true);
            Output(() => Doc.Undo());
            Assert.True(tw.Hidden);
        }

        [Fact]
        public void SetGradientAndItsUndo()
        {
            var tw = StartExample();
            // The gradient is cloned before the change so the undo tag keeps the old 14 factors.
            var before = tw.Gradient.Clone();
            tw.SetTexture(7, 15, true, true);
            tw.CommitScalarFieldToIsolines(7);
            Assert.Equal(15, tw.Gradient.Factors.Length);
            AddUndo(new TweenerSetTextureCommand(), "OnUndoSetTexture", before);
            Output(() => Doc.Undo());
            // Undo restores the 14 factors, and redo brings back colour theme 7.
            Assert.Equal(14, tw.Gradient.Factors.Length);
            Output(() => Doc.Redo());
            Assert.Equal(7, tw.Gradient.ColorTheme);
        }

        [Fact]
        public void AddControlRaisesTheBoundaryAndUndoRestoresIt()
        {
            var tw = StartExample();
            // Every boundary is saved first so the undo handler has the values to restore.
            var saved = Enumerable.Range(0, tw.nboundcomp).Select(tw.GetBoundary).ToList();
            var before = tw.Displayed();
            int n = tw.BoundaryPolylines[0].Item1.Count, first = 3, range = 5;
            var vals = tw.GetBoundary(0).Select((v, count) =>
            {
                // The distance to vertex 3 wraps around the n boundary vertices, so vertices near
                // the end of the list count as neighbours of the start.
                int dist = Math.Min(Math.Abs(count - first), Math.Min(Math.Abs(count + n - first), Math.Abs(count - n - first)));
                // The bump is 0.5·exp(-d²/25). At d = 0 it adds 0.5, and at d = 5 it adds 0.5·e⁻¹
                // ≈ 0.18.
                return v + 0.5 * Math.Exp(-(double)(dist * dist) / (range * range));
            }).ToArray();
            tw.SetBoundary(0, vals);
            tw.BoundaryToScalarField();
            // The displayed field must move by at least 0.49, close to the 0.5 peak.
            Assert.True(tw.Displayed().Zip(before, (a, b) => Math.Abs(a - b)).Max() >= 0.49);
            AddUndo(new TweenerAddControl(), "OnUndoAddControl", saved);
            Output(() => Doc.Undo());
            // The undo must bring the field back within the 1e-6 tolerance of RoundedComparer.
            Assert.Equal(before, tw.Displayed(), new RoundedComparer());
        }

        [Fact]
        public void FishEyeBumpAndItsUndo()
        {
            var tw = StartExample();
            var rho0 = (double[])tw.rho.Clone();
            var before = tw.Displayed();
            int[] map1 = tw.ABM2boundin2boundplcin1;
            // The Gaussian width squared is (Scale/20)², and factor scales the depth through
            // gaugeRhoScale.
            double feBwSq = Math.Pow(tw.Scale / 20.0, 2), factor = tw.gaugeRhoScale(feBwSq, 1) / 120.0;
            for (int i = 0; i < tw.ABM2.Vertices.Count; i++)
            {
                // Vertices with a non-negative map entry are skipped, so only the others are
                // lowered.
                if (map1[i] >= 0) continue;
                var pt = tw.ABM2.Vertices[i];
                // The dip is centred at (4, 2) in the middle of the rectangle.
                tw.rho[i] = rho0[i] - 5.0 * factor * Math.Exp(-((pt.X - 4) * (pt.X - 4) + (pt.Y - 2) * (pt.Y - 2)) / feBwSq);
            }
            tw.BoundaryToScalarField();
            Assert.True(tw.Displayed().Zip(before, (a, b) => Math.Abs(a - b)).Max() > 0.01);
            // Both fish-eye commands use a handler of the same name. Each undo must restore the
            // saved rho exactly.
            AddUndo(new TweenerFishEyeCommand(), "OnUndoFishEye", rho0);
            Output(() => Doc.Undo());
            Assert.Equal(rho0, tw.rho);
            AddUndo(new TweenerFishEyeOnMeshCommand(), "OnUndoFishEye", rho0);
            Output(() => Doc.Undo());
            Assert.Equal(rho0, tw.rho);
        }

        [Fact]
        public void ApplyBakesAndHidesAndUndoShowsAgain()
        {
            var tw = StartExample();
            int objects = Doc.Objects.Count;
            // Baking the isolines adds at least 14 objects.
            tw.BakeIsolines();
            Assert.True(Doc.Objects.Count >= objects + 14);
            tw.Hide(Mode.NoneJustPlanar);
            // Undoing apply with the tag (false, NoneJustPlanar) shows the hidden tweener again.
            AddUndo(new TweenerApplyCommand(), "OnUndoApply", Tuple.Create(false, Mode.NoneJustPlanar));
            Output(() => Doc.Undo());
            Assert.False(tw.Hidden);
            objects = Doc.Objects.Count;
            // BakeMesh adds one mesh with one colour per ABM2 vertex.
            tw.BakeMesh();
            tw.Hide(Mode.ReverseGradient);
            Assert.Equal(objects + 1, Doc.Objects.Count);
            Assert.Equal(tw.ABM2.Vertices.Count, ((Mesh)Doc.Objects.GetObjectList(typeof(Mesh)).Last().Geometry).VertexColors.Count);
            // A fade conduit is enabled and set to half transparency before Dispose. Afterwards
            // the tweener is no longer valid.
            var fade = new AnimDisplayConduit3(tw) { Enabled = true };
            fade.SetTransp(0.5);
            tw.Dispose();
            Assert.False(tw.IsValid);
        }

        [Fact]
        public void TweenMeshAndTweenCurvesOnMeshOnTheExampleMesh()
        {
            var mesh = new ExampleMesh();
            // ExampleMesh has two naked edges, and they become the two boundary components.
            Assert.Equal(2, mesh.GetNakedEdges().Length);
            int objects = Doc.Objects.Count;
            var tw = new TweenRegion3(mesh);
            Assert.Equal(2, tw.nboundcomp);
            tw.BakeMesh();
            tw.Dispose();
            // The second tween runs from a circle at Z 0.3 to a short vertical line. With one bake
            // from each tween, the document gains exactly two objects.
            var onMesh = new TweenRegion3(mesh, new Circle(new Point3d(0, 0, 0.3), 1).ToNurbsCurve(), new LineCurve(new Point3d(1, 0, 1.5), new Point3d(1, 0, 2)));
            Assert.True(onMesh.IsValid);
            onMesh.BakeMesh();
            Assert.Equal(objects + 2, Doc.Objects.Count);
        }

        /// <summary>
        /// Doubles within 1e-6 of each other count as equal.
        /// </summary>
        class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-6;
            /// <summary>
            /// A constant hash puts every value in one bucket, so only Equals decides, and two
            /// near-equal values never differ by hash.
            /// </summary>
            public int GetHashCode(double a) => 0;
        }
    }
}
