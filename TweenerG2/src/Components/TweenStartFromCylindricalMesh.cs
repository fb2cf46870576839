/*
 * Builds a solved Tweener working mesh directly from a mesh with two boundary loops, without
 * remeshing. ProcessCore rejects a missing, invalid or empty mesh, and any mesh whose naked edges
 * don't form exactly two loops. It then copies the mesh, builds a TweenRegion3 from the copy,
 * checks that it is valid and solves a TR3WorkingMesh. Cancellation is checked between these
 * steps. On success the working mesh, a preview and an Atom record are emitted.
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
/// Construct a Tweener region from a Mesh with two boundary components.
/// </summary>
[GrasshopperIO.IoId("7a4f1c63-d5e2-4b87-9214-6e3a8f5d2c91")]
public sealed class TweenStartFromCylindricalMesh : ModularComponent
{
    public TweenStartFromCylindricalMesh() : base(
        new Nomen(
            " Start From Cylindrical Mesh",
            "Construct a Tweener region from a mesh with two connected naked-edge components (cylinder topology).",
            "Tweener", "Main", 0, Rank.Primary))
    { }

    public TweenStartFromCylindricalMesh(GrasshopperIO.IReader r) : base(r) { }

    protected override IIcon IconInternal =>
        AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("1A"));

    protected override void AddInputs(ModularInputAdder inputs)
    {
        // The default is an ExampleMesh instance, so the component has geometry to work on before
        // anything is wired in.
        inputs.RegularAdder.AddMesh("Mesh", "M",
            "Cylinder-topology mesh — must have exactly two connected components of naked edges.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(new ExampleMesh());
        inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Nickname;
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
        // The token is cleared in finally, so it doesn't outlive this solve even when ProcessCore
        // throws or returns early.
        try { ProcessCore(access, ct); }
        finally { Cancel.ClearToken(); }
    }

    private void ProcessCore(Grasshopper2.Components.IDataAccess access, CancellationToken token)
    {
        if (!access.GetItem(0, out Mesh? workingMesh) || workingMesh is null
            || !workingMesh.IsValid || workingMesh.Vertices.Count == 0)
        {
            access.AddError("Invalid mesh", "The input mesh is missing or invalid.");
            return;
        }

        // A closed mesh gives null from GetNakedEdges, so ?.Count() is null and it fails this test
        // just as a mesh with one or three loops does.
        if (workingMesh.GetNakedEdges()?.Count() != 2)
        {
            access.AddError("Wrong topology", "This mesh does not have exactly two naked-edge components. A cylindrical mesh is required for this component.");
            return;
        }

        if (token.IsCancellationRequested) return;
        // The region is built on a copy, so it works on its own mesh rather than on the instance
        // held by the input parameter.
        workingMesh = workingMesh.DuplicateMesh();
        TweenRegion3 region;
        try
        {
            // Exceptions from the constructor are caught and turned into a component error with
            // their message.
            region = new TweenRegion3(workingMesh);
        }
        catch (Exception ex)
        {
            access.AddError("Solver construction failed", ex.Message);
            return;
        }

        if (token.IsCancellationRequested) return;
        // Construction can succeed with an unusable region; IsValidWhyNot gives the reason
        // reported.
        if (!region.IsValid)
        {
            access.AddError("Invalid Tweener region", region.IsValidWhyNot);
            return;
        }

        TR3WorkingMesh working = new(region, Transform.Identity);
        working.SolveIntoWorkingTextureCoordinates();

        if (token.IsCancellationRequested) return;

        access.SetItem(0, working);
        PreviewHelper.Emit(access, 1, working);
        // Only runs that reach this point add an Atom, with the vertex count of working.tr.ABM2
        // and the type name.
        Atoms.atoms.Add(new Atom(working.tr.ABM2.Vertices.Count, GetType().Name));
    }
}
