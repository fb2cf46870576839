/*
 * Runs each Grasshopper 2 component by loading its inputs, calling HostSolve and reading back its
 * outputs and messages, then checks the results and the single error each bad input raises. Solve
 * is the shared entry, and inputs are matched by position. A null argument leaves that input as it
 * is, so a test can skip early inputs and still set later ones. Planar gives a fresh working mesh
 * from the planar start on its own inputs, and most tests tween, move or query that mesh. The SVG
 * test also puts a time limit on parsing a malformed path.
 */
using System;
using System.Linq;
using System.Threading;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Rhino.Geometry;
using TweenerG2;
using TweenerG2.Components;
using Xunit;

namespace Tweener.Tests
{
    /// <summary>The Grasshopper 2 components through Process with the stand-in's data access.</summary>
    public class Grasshopper2Tests
    {
        /// <summary>
        /// Returns the same component so a test can read its outputs straight from the call.
        /// </summary>
        static Component Solve(Component c, params object[] inputs)
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                // A null skips this input and keeps whatever data it already holds, which lets a
                // test set input 2 without touching inputs 0 and 1.
                if (inputs[i] == null) continue;
                // Clearing first means a repeated Solve on one component replaces the input's data
                // rather than adding to it.
                c.Inputs[i].Data.Clear();
                // An object[] spreads into several items of one input; any other value becomes a
                // single item.
                if (inputs[i] is object[] many) c.Inputs[i].Data.AddRange(many); else c.Inputs[i].Data.Add(inputs[i]);
            }
            c.HostSolve();
            return c;
        }

        /// <summary>
        /// The items are wrapped in an object[] so Solve puts them all into one input. List() with
        /// no items still clears and empties that input, which a null would not do.
        /// </summary>
        static object List(params object[] items) => items;
        /// <summary>
        /// Assert.Single fails unless exactly one message was raised, so every error check also
        /// proves that no other message came with it.
        /// </summary>
        static string Error(Component c) => Assert.Single(c.Messages).Title;
        /// <summary>
        /// No arguments are passed, so the working mesh comes from the component's own inputs;
        /// Single fails unless output 0 holds exactly one item.
        /// </summary>
        static TR3WorkingMesh Planar() => (TR3WorkingMesh)Solve(new TweenStartFromPlanarCurves()).Outputs[0].Data.Single();

        [Fact]
        public void PlanarStartOnItsDefaultsAndItsErrors()
        {
            var c = Solve(new TweenStartFromPlanarCurves());
            Assert.Empty(c.Messages);
            // Three boundary components come from the defaults alone.
            Assert.Equal(3, ((TR3WorkingMesh)c.Outputs[0].Data[0]).tr.nboundcomp);
            Assert.Equal(((Pear)c.Outputs[1].Data[0]).Meta.Entries[0].Item1.Name, "ShadeFalseColour");
            var (outer, _) = PlanarTests.Example();
            // A single outer curve is refused as too few.
            Assert.Equal("Too few curves", Error(Solve(new TweenStartFromPlanarCurves(), List(outer))));
            // A circle centred at x 20 with radius 1 lies wholly outside the 0..10 by 0..4
            // rectangle, so it is reported as disjoint.
            Assert.Equal("Disjoint curve", Error(Solve(new TweenStartFromPlanarCurves(), List(outer, new Circle(new Point3d(20, 0, 0), 1).ToNurbsCurve()))));
            // The null skips the curve input, so only the second input changes, to 12, which is
            // reported as out of range.
            Assert.Equal("Quality out of range", Error(Solve(new TweenStartFromPlanarCurves(), null, 12)));
        }

        [Fact]
        public void TheOtherStartsOnTheirDefaults()
        {
            // Each of the four other starts is solved on its own inputs and must give a valid
            // tweener with no messages.
            foreach (var c in new Component[] { new TweenStartFromCylindricalMesh(), new TweenStartFromCylindricalBrep(), new TweenStartFromBrepNCurves(), new TweenStartFromMeshNCurves() })
            {
                Solve(c);
                Assert.Empty(c.Messages);
                Assert.True(((TR3WorkingMesh)c.Outputs[0].Data[0]).tr.IsValid);
            }
            // A quad-remeshed sphere is closed and has no naked edges, and the cylindrical mesh
            // start refuses it as the wrong topology.
            var closed = Mesh.QuadRemeshBrep(new Sphere(Point3d.Origin, 1).ToBrep(), new QuadRemeshParameters { TargetQuadCount = 200 });
            Assert.Equal("Wrong topology", Error(Solve(new TweenStartFromCylindricalMesh(), closed)));
        }

        [Fact]
        public void PreviewRescalesFactorsAndRefusesConstantOnes()
        {
            var working = Planar();
            // Both factor lists have three entries. Equal output 1 counts show that the -1..1 list
            // is rescaled rather than rejected.
            var rescaled = Solve(new TweenerPreview(), working, null, List(-1.0, 0.0, 1.0));
            var plain = Solve(new TweenerPreview(), working, null, List(0.0, 0.5, 1.0));
            Assert.Equal(plain.Outputs[1].Data.Count, rescaled.Outputs[1].Data.Count);
            Assert.NotEmpty(rescaled.Outputs[1].Data);
            // Output 0 holds a Pear that wraps the preview mesh.
            var mesh = (Mesh)((Pear)rescaled.Outputs[0].Data[0]).Item;
            Assert.Equal(242, mesh.VertexColors[0].A);
            // Two equal factors have no range to rescale over, so they are refused.
            Assert.Equal("Factors constant", Error(Solve(new TweenerPreview(), working, null, List(3.0, 3.0))));
        }

        [Fact]
        public void CurvesWithGammaAndTopoHeights()
        {
            var working = Planar();
            // Input 1 is the level list (0.5) and input 2 is the gamma (2.0). The curves match
            // plain isolines at 0.25, which is 0.5 squared, so the gamma is applied to the level
            // before the isolines are taken.
            var curves = Solve(new TweenExportCurves(), working, List(0.5), 2.0).Outputs[0].Data.Cast<Curve>().ToList();
            var quarter = working.Isolines(new[] { 0.25 });
            Assert.Equal(quarter.Count, curves.Count);
            Assert.Equal(quarter[0].Item1.PointAtStart, curves[0].PointAtStart);
            // With the height interval 0..10, every topo curve starts at Z 5, the middle of that
            // interval.
            var topo = Solve(new TweenExportTopoFromPlanar(), working, new Interval(0, 10), 1, 1.0).Outputs[0].Data.Cast<Curve>().ToList();
            Assert.NotEmpty(topo);
            Assert.All(topo, c => Assert.Equal(5, c.PointAtStart.Z, 6));
            // A gamma of 0 is refused.
            Assert.Equal("Gamma too small", Error(Solve(new TweenExportTopoFromPlanar(), working, new Interval(0, 10), 1, 0.0)));
        }

        [Fact]
        public void TransformAndResetCurvesEmitNewTweeners()
        {
            var working = Planar();
            // The translation moves the output's bounding box to Min Z 3 while the input stays at
            // 0, so the transform gives a new tweener and leaves its input alone.
            var moved = (TR3WorkingMesh)Solve(new TweenerTransform(), working, Transform.Translation(0, 0, 3)).Outputs[0].Data.Single();
            Assert.Equal(3, moved.BoundingBox.Min.Z, 5);
            Assert.Equal(0, working.BoundingBox.Min.Z, 5);
            // Two concentric circles reset the curves to two boundary components, while the input
            // keeps its three.
            var reset = (TR3WorkingMesh)Solve(new TweenerResetCurves(), working, new Circle(new Point3d(5, 2, 0), 1.6).ToNurbsCurve(),
                new Circle(new Point3d(5, 2, 0), 0.5).ToNurbsCurve()).Outputs[0].Data.Single();
            Assert.Equal(2, reset.tr.nboundcomp);
            Assert.Equal(3, working.tr.nboundcomp);
            // Empty lists, unlike nulls, do reach the component and are refused.
            Assert.Equal("Empty curve list", Error(Solve(new TweenerResetCurves(), working, List(), List())));
        }

        [Fact]
        public void InfoBoundaryAndNakedEdges()
        {
            var working = Planar();
            var info = Solve(new TweenerInfo(), working);
            // Outputs are read by index. Output 4 equals the ABM2 vertex count and output 6 equals
            // the three boundary components.
            Assert.Equal(1, info.Outputs[0].Data[0]);
            Assert.Equal(working.tr.ABM2.Vertices.Count, info.Outputs[4].Data[0]);
            Assert.Equal(3, info.Outputs[6].Data[0]);
            // With no tweener input, the info component reports an invalid tweener.
            Assert.Equal("Invalid Tweener", Error(Solve(new TweenerInfo())));
            Assert.Equal(3, Solve(new TweenerExtractBoundary(), working).Outputs[0].Data.Count);
            // ExampleMesh has two naked edges, and each one gives one curve.
            Assert.Equal(2, Solve(new TweenExtractNakedEdges(), new ExampleMesh()).Outputs[0].Data.Count);
            // A closed sphere mesh gives no curves and raises no message.
            var closed = Mesh.QuadRemeshBrep(new Sphere(Point3d.Origin, 1).ToBrep(), new QuadRemeshParameters { TargetQuadCount = 200 });
            var none = Solve(new TweenExtractNakedEdges(), closed);
            Assert.Empty(none.Messages);
            Assert.Empty(none.Outputs[0].Data);
        }

        [Fact]
        public void ClosedCurveContourOfCrossingLines()
        {
            // Two 10-unit lines cross at (5, 0).
            var lines = List( new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new LineCurve(new Point3d(5, -5, 0), new Point3d(5, 5, 0)));
            var outline = (Curve)Solve(new TweenClosedCurveContour(), lines).Outputs[0].Data.Single();
            Assert.True(outline.IsClosed);
            // The expected length fits an outline at distance 1. Each of the eight straight sides
            // runs 5 - 1 = 4, and the four half-circle end caps add 4·π·1 in all.
            Assert.Equal(8 * 4 + 4 * Math.PI, outline.GetLength(), 0.1);
            // A radius of 0 is refused.
            Assert.Equal("Invalid radius", Error(Solve(new TweenClosedCurveContour(), lines, 0.0)));
        }

        [Fact]
        public void LicenseAndThePlugIns()
        {
            // A five-character key is refused for its length.
            Assert.Equal("License key length", Error(Solve(new TweenerLicense(), "short")));
            // With no key, outputs 1 and 2 carry the two items of TweenerG.Li.
            var c = Solve(new TweenerLicense());
            Assert.Equal(TweenerG.Li.Item2, c.Outputs[2].Data[0]);
            Assert.Equal(TweenerG.Li.Item1, c.Outputs[1].Data[0]);
            string output = PlugInTests.Output(() =>
            {
                Assert.Equal("commercial", new TweenerG2PlugInInfo().LicenceDescription);
                string error = "";
                new TweenerG2RhinoPlugin().HostLoad(ref error);
                // The pause keeps Console.Out redirected for half a second after HostLoad, so the
                // loaded message is caught even if it is written after the call returns.
                Thread.Sleep(500);
            });
            Assert.Contains("Tweener for Grasshopper 2 loaded.", output);
        }

        [Fact]
        public void SvgIconRecordsTheShapes()
        {
            // Six elements are given, but the text element is skipped, so five shapes result.
            var icon = SvgIcon.FromXml(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 24 24'>
                <rect x='2' y='2' width='4' height='4' fill='#ff0000'/>
                <circle cx='12' cy='12' r='3' stroke='black' stroke-width='2'/>
                <polygon points='0,0 4,0 4,4'/>
                <path d='M 0 0 C 1 1 2 1 3 0 Q 4 2 6 0 A 1 1 0 0 1 8 0 Z'/>
                <g fill='#00ff00'><rect x='1' y='1' width='2' height='2' stroke='#0000ff'/></g>
                <text>skipped</text></svg>");
            Assert.Equal(5, icon.Shapes.Count);
            // The rect with x 2 and width 4 is recorded by its corners 2,2 to 6,6, and its red
            // fill gets full alpha.
            Assert.StartsWith("Box 2,2,6,6 | fill #FFFF0000 | no edge", icon.Shapes[0]);
            // A shape with no fill gets DimmestGrey, and its black stroke of width 2 becomes the
            // edge.
            Assert.Equal("Circle 12,12,3 | fill DimmestGrey | edge #FF000000 2", icon.Shapes[1]);
            // The polygon is closed by repeating its first point.
            Assert.Equal("Polyline 0,0 4,0 4,4 0,0 | fill DimmestGrey | no edge", icon.Shapes[2]);
            // The quadratic Q is raised to a cubic. From 3,0 the first control point is 3,0 +
            // 2/3·(1, 2) = 3.667,1.333, and from 6,0 the second is 6,0 + 2/3·(-2, 2) =
            // 4.667,1.333. The arc becomes a line to 8,0, and Z adds a line back to 0,0.
            Assert.StartsWith("Curve C 0,0 1,1 2,1 3,0 C 3,0 3.6666667,1.3333334 4.6666665,1.3333334 6,0 L 6,0 8,0 L 8,0 0,0 |", icon.Shapes[3]);
            // The rect takes its fill from the enclosing g, and a stroke with no width gets edge
            // width 1.
            Assert.Equal("Box 1,1,3,3 | fill #FF00FF00 | edge #FF0000FF 1", icon.Shapes[4]);
            // Parsing runs on a task with a ten-second wait, so a parse that never ends fails the
            // test instead of hanging it.
            var strayNumber = System.Threading.Tasks.Task.Run(() => SvgIcon.FromXml("<svg viewBox='0 0 24 24'><path d='M 0 0 L 2 0 Z 5 5'/></svg>"));
            Assert.True(strayNumber.Wait(10000));
            // The numbers after Z add nothing, and only the line and the closing line remain.
            Assert.StartsWith("Curve L 0,0 2,0 L 2,0 0,0 |", Assert.Single(strayNumber.Result.Shapes));
        }
    }
}
