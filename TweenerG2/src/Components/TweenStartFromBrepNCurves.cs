/*
 * Builds a Tweener working mesh from a Brep or surface and two curve lists. The input is
 * quad-remeshed at a chosen quality, and a TweenRegion3 is built from that mesh and the A and B
 * curves. Its working mesh is then solved and output together with a coloured preview. Process
 * installs the solution's cancellation token on the shared Cancel holder and clears it afterwards,
 * while ProcessCore checks the token between the costly steps. Each failure path adds an error and
 * returns without setting outputs.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Documentation;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.UI.Icon;
using Tweener;

using static Rhino.Runtime.HostUtils;



namespace TweenerG2.Components
{
    [IoId("c3e8a1d5-6f4b-4d27-91a8-3b5e7c8d2f49")]
    public sealed class TweenStartFromBrepNCurves : ModularComponent
    {
        public TweenStartFromBrepNCurves() : base(new Nomen(
            "  Start From Brep + Curves",
            "Construct a Tweener region from a Brep and two curve lists. Quad-remeshes the Brep first.",
            "Tweener",
            "Main",
            0,
            Grasshopper2.UI.Rank.S00_Alpha))
        {
        }

        public TweenStartFromBrepNCurves(IReader r) : base(r)
        {
        }

        protected override IIcon IconInternal => AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("1C"));

        /// <summary>
        /// Returns a unit sphere and two circles of radius 1/√2 ≈ 0.7071 centred at z = ±0.7071.
        /// Since r² + r² = 1, every point of each circle is at distance 1 from the origin, giving a
        /// ready-made region between the two circles.
        /// </summary>
        private static (Brep Brep, Curve A, Curve B) DefaultInputs()
        {
            // Unit sphere of radius 1.
            var sphere = new Sphere(Point3d.Origin, radius: 1.0);

            // Two equal circles (radius r = 1/√2) placed at z = ±r, both fully on the sphere.
            double r = 1.0 / Math.Sqrt(2.0);
            var circleA = new Circle(r);
            circleA.Transform(Transform.Translation(new Vector3d(0, 0, r)));   // top circle
            var circleB = new Circle(r);
            circleB.Transform(Transform.Translation(new Vector3d(0, 0, -r)));  // bottom circle

            // The circles are converted to NURBS curves so they can seed the Curve-typed A and B
            // inputs.
            Curve curveA = circleA.ToNurbsCurve();
            Curve curveB = circleB.ToNurbsCurve();

            return (sphere.ToBrep(), curveA, curveB);
        }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            var (defaultBrep, defaultA, defaultB) = DefaultInputs();

            var surfInput = inputs.RegularAdder.AddSurface("Surface", "S",
                "The Brep / surface defining the Tweener region.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            surfInput.Set(defaultBrep);

            var aInput = inputs.RegularAdder.AddCurve("A", "A",
                "Curves to tween from (need not be closed; should lie close to the surface).",
                Grasshopper2.Parameters.Access.List, Requirement.Required);
            aInput.Set(defaultA);

            var bInput = inputs.RegularAdder.AddCurve("B", "B",
                "Curves to tween to (need not be closed; should lie close to the surface).",
                Grasshopper2.Parameters.Access.List, Requirement.Required);
            bInput.Set(defaultB);

            var qInput = inputs.RegularAdder.AddInteger("Quality", "Q",
                $"Quad-remesh quality, 0 (coarsest) to {TweenerG.Maxqual} (finest). Default 8.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            qInput.Set(8);

            // The bound 4 matches the four inputs added above; each of them is hidden from
            // viewport display.
            for (int i = 0; i < 4; i++)
                inputs[i].Display = Grasshopper2.Doc.ObjectDisplay.Hidden;
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddGeneric("Tweener", "T",
                "The Tweener working mesh — feed to downstream View or Modify components.",
                Grasshopper2.Parameters.Access.Item);

            outputs.RegularAdder.AddMesh("Preview", "M",
                "Coloured preview mesh (blue → turquoise vertex colours).",
                Grasshopper2.Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            var token = access.Solution.Token;
            // The finally block clears the token even when ProcessCore returns early or throws, so
            // the shared Cancel state does not outlive this run.
            Cancel.SetToken(token);
            try { ProcessCore(access, token); }
            finally { Cancel.ClearToken(); }
        }

        private void ProcessCore(IDataAccess access, System.Threading.CancellationToken token)
        {
            Brep? brep = null;
            // The input is tried as a Brep first; only when that fails is it read as a Surface and
            // wrapped in a single-face Brep.
            if (access.GetItem(0, out Brep? b) && b is not null)
                brep = b;
            else if (access.GetItem(0, out Surface? surface) && surface is not null)
                brep = Brep.CreateFromSurface(surface);

            if (brep is null)
            {
                access.AddError("Invalid surface", "The surface input is missing or could not be converted to a Brep.");
                return;
            }

            // Pull real values from the input adapters via the twig API.
            Grasshopper2.Data.Twig<Curve> aTwig;
            Grasshopper2.Data.Twig<Curve> bTwig;
            access.GetTwig(1, out aTwig);
            access.GetTwig(2, out bTwig);
            var aItems = aTwig.Items.ToArray();
            var bItems = bTwig.Items.ToArray();

            // Null and invalid curves are dropped silently; the run only fails when A or B ends up
            // empty.
            var aCurves = aItems.Where(static c => c is not null && c.IsValid).ToArray();
            var bCurves = bItems.Where(static c => c is not null && c.IsValid).ToArray();
            if (aCurves.Length == 0 || bCurves.Length == 0)
            {
                access.AddError("Empty curve list", "Need at least one curve in each of A and B.");
                return;
            }

            int quality; access.GetItem(3, out quality);
            var maxq = TweenerG.Maxqual;
            // Quality is range-checked before it feeds TweenerG.quadCount, whose result becomes
            // the target quad count for the remesh.
            if (quality < 0 || quality > maxq)
            {
                access.AddError("Quality out of range", $"Quality must be between 0 and {maxq}; got {quality}.");
                return;
            }
            QuadRemeshParameters qrmp = new QuadRemeshParameters
            {
                TargetQuadCount = TweenerG.quadCount(quality, true),
                DetectHardEdges = true
            };

            var workingModel = Rhino.RhinoDoc.ActiveDoc;
            var tol = 1.0E-6;
            // The pull tolerance is the active document's absolute tolerance when a document is
            // open, and 1e-6 otherwise.
            if (workingModel is not null) tol = workingModel.ModelAbsoluteTolerance;

            Mesh quadmesh;
            // If this is a one face, then pull the curves onto the surface.
            if (brep.IsSurface && brep.Faces.Count > 0)
            {
                // Each curve may yield several pulled pieces, hence SelectMany. The pulled pieces
                // only steer the remesh as guide curves with influence 2; the region built later
                // still receives the unpulled aCurves and bCurves.
                var aCurvesOnSurface = aCurves.SelectMany(c => c.PullToBrepFace(brep.Faces[0], tol));
                var bCurvesOnSurface = bCurves.SelectMany(c => c.PullToBrepFace(brep.Faces[0], tol));
                qrmp.GuideCurveInfluence = 2;
                quadmesh = Mesh.QuadRemeshBrep(brep, qrmp, aCurvesOnSurface.Concat(bCurvesOnSurface));
            }
            else
            {
                // Breps that are not a single surface are remeshed without guide curves.
                quadmesh = Mesh.QuadRemeshBrep(brep, qrmp);
            }


            // A null, invalid or vertex-less mesh counts as a meshing failure, and nothing
            // downstream is attempted.
            if (quadmesh is null || !quadmesh.IsValid || quadmesh.Vertices.Count == 0)
            {
                access.AddError("Meshing failed", "Could not quad-remesh the supplied Brep.");
                return;
            }

            if (token.IsCancellationRequested) return;

            TweenRegion3 tr;
            try
            {
                // Exceptions from the TweenRegion3 constructor become a component error instead of
                // escaping Process.
                tr = new TweenRegion3(quadmesh, aCurves, bCurves);
            }
            catch (Exception ex)
            {
                access.AddError("Solver construction failed", ex.Message);
                return;
            }

            if (token.IsCancellationRequested) return;

            // A region that constructs without throwing but reports itself invalid is surfaced
            // with its IsValidWhyNot text.
            if (!tr.IsValid)
            {
                access.AddError("Invalid Tweener region", tr.IsValidWhyNot);
                return;
            }

            // The working mesh starts with the identity transform. Its texture coordinates are
            // solved before output, so both the Tweener output and the preview carry the solved
            // values.
            var workingMesh = new TR3WorkingMesh(tr, Transform.Identity);
            workingMesh.SolveIntoWorkingTextureCoordinates();

            if (token.IsCancellationRequested) return;

            access.SetItem(0, workingMesh);
            // The preview goes to output 1 and is built from the same working mesh that is placed
            // on output 0.
            PreviewHelper.Emit(access, 1, workingMesh);
            Atoms.atoms.Add(new Atom(workingMesh.tr.ABM2.Vertices.Count, GetType().Name));
        }


    }
}
