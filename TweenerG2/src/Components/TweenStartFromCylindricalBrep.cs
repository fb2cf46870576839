/*
 * Turns a Brep or surface with two boundary loops into a solved Tweener working mesh. Process
 * installs the solution's cancellation token on Cancel. ProcessCore then reads the geometry and
 * the quality, quad-remeshes the Brep and checks that the mesh has exactly two naked-edge loops.
 * It then builds a TweenRegion3 from that mesh, wraps it in a TR3WorkingMesh and solves it. Each
 * failed check adds an error and returns before any output is set, and the token is checked
 * between the costly steps. On success the working mesh, a preview and an Atom record are emitted.
 */
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Tweener;

namespace TweenerG2.Components;

/// <summary>
/// Construct a Tweener region from a Brep with two boundary components
/// (mesh topology with two naked-edge components).
/// </summary>
[GrasshopperIO.IoId("d92c5e87-3f1a-4b56-8d24-7a6c9e3f8b15")]
public sealed class TweenStartFromCylindricalBrep : ModularComponent
{
    public TweenStartFromCylindricalBrep() : base(
        new Nomen(
            "    Start From Cylindrical Brep",
            "Construct a Tweener region from a Brep with two boundary components (cylinder topology). Quad-remeshes first.",
            "Tweener", "Main", 0, Rank.Primary))
    { }

    public TweenStartFromCylindricalBrep(GrasshopperIO.IReader r) : base(r) { }

    protected override IIcon IconInternal =>
        AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("1D"));
    
    // Sheared open cylinder Brep,
    // used as the input default so the component has useful geometry to work with.
    private static Brep DefaultBrep() {
        // Radius-1 circle on the world XY plane with height 1; ToBrep(false, false) leaves both
        // ends uncapped, so the Brep keeps its two open boundary loops.
        Cylinder cyl = new(new Circle(1.0), 1.0);
        Brep b = cyl.ToBrep(false, false);
        Transform xf = Transform.Identity;
        // M12 adds 1.5 times z to y and M23 adds 0.3 to z, so the cylinder is sheared rather than
        // simply moved; a point at (0, 1, 1) goes to (0, 2.5, 1.3).
        xf.M12 = 1.5;
        xf.M23 = 0.3;
        // MakeDeformable converts the faces so the non-uniform shear below can be applied to them
        // by Transform.
        b.MakeDeformable();
        b.Transform(xf);
        return b;
    }

    protected override void AddInputs(ModularInputAdder inputs)
    {
        inputs.RegularAdder.AddSurface("Surface", "S",
            "Cylinder-topology Brep / surface to tween across.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(DefaultBrep());
        // Quality defaults to 8, and the description shows the upper bound taken from
        // TweenerG.Maxqual.
        inputs.RegularAdder.AddInteger("Quality", "Q",
            "Quad-remesh quality, 0 (coarsest) to " + TweenerG.Maxqual +
            " (finest). Default 8.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(8);
        // Both inputs, S and Q, show their nicknames on the canvas.
        for (int i = 0; i < 2; i++) {
            inputs[i].Display = Grasshopper2.Doc.ObjectDisplay.Nickname;
        }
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

    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
        CancellationToken ct = access.Solution.Token;
        Cancel.SetToken(ct);
        // The finally clears the token whether ProcessCore finishes, returns early or throws, so
        // it doesn't stay set past this solve.
        try { ProcessCore(access, ct); }
        finally { Cancel.ClearToken(); }
    }

    private void ProcessCore(Grasshopper2.Components.IDataAccess access, CancellationToken token)
    {
        // ---- Input: Brep (or Surface) → Brep -------------------------------------
        Brep? brep = null;
        // The input is read as a Brep first; if that fails it is read again as a Surface and
        // wrapped into a single-face Brep.
        if (access.GetItem(0, out Brep? b) && b is not null) {
            brep = b;
        } else if (access.GetItem(0, out Surface? s) && s is not null) {
            brep = Brep.CreateFromSurface(s);
        }
        if (brep is null) {
            access.AddError("Invalid surface",
                "The surface input is missing or could not be converted to a Brep.");
            return;
        }

        access.GetItem(1, out int quality);
        int maxqual = TweenerG.Maxqual;
        // Bounds are inclusive: 0 and Maxqual pass, while -1 or Maxqual + 1 are rejected before
        // any meshing.
        if (quality < 0 || quality > maxqual) {
            access.AddError("Quality out of range",
                $"Quality must be between 0 and {maxqual}; got {quality}.");
            return;
        }

        // The target quad count comes from TweenerG.quadCount for this quality; DetectHardEdges
        // lets the remesher follow creases in the Brep.
        QuadRemeshParameters qp = new() {
            TargetQuadCount = TweenerG.quadCount(quality, true),
            DetectHardEdges = true,
        };
        Mesh? m = Mesh.QuadRemeshBrep(brep, qp);
        if (m is null || !m.IsValid || m.Vertices.Count == 0) {
            access.AddError("Meshing failed", "Could not quad-remesh the supplied Brep.");
            return;
        }
        // GetNakedEdges gives one polyline per naked-edge loop, or null when there are none, in
        // which case ?.Count() is null and the test fails too; an open cylinder gives two loops
        // and passes.
        if (m.GetNakedEdges()?.Count() != 2) {
            access.AddError("Wrong topology",
                "The Brep does not remesh to a surface with two naked-edge components (like a cylinder).");
            return;
        }

        if (token.IsCancellationRequested) return;

        // ---- Process: construct region -------------------------------------------
        TweenRegion3 region;
        // Constructor exceptions become a component error carrying their message, instead of
        // escaping from the solve.
        try {
            region = new TweenRegion3(m);
        } catch (Exception ex) {
            access.AddError("Solver construction failed", ex.Message);
            return;
        }

        if (token.IsCancellationRequested) return;
        // A region can construct without being usable; IsValidWhyNot supplies the reason shown to
        // the user.
        if (!region.IsValid) {
            access.AddError("Invalid Tweener region", region.IsValidWhyNot);
            return;
        }

        // ---- Process: solve + atom record ----------------------------------------
        TR3WorkingMesh working = new(region, Transform.Identity);
        working.SolveIntoWorkingTextureCoordinates();

        if (token.IsCancellationRequested) return;

        // ---- Output --------------------------------------------------------------
        access.SetItem(0, working);
        PreviewHelper.Emit(access, 1, working);
        // One Atom is recorded per successful run, holding the vertex count of working.tr.ABM2 and
        // this component's type name; failed or cancelled runs return earlier and record nothing.
        Atoms.atoms.Add(new Atom(working.tr.ABM2.Vertices.Count, GetType().Name));
    }
}
