/*
 * Tweener_Apply ends a running tweener. It first checks that the tweener is not expired, exists,
 * is valid, is not already hidden and is not locked by another operation. It then asks whether to
 * export as lines or as a mesh: Enter bakes isolines or a mesh and hides the tweener, while Cancel
 * only hides it. Every path that hides the tweener records a custom undo event whose tag pairs a
 * redo flag with the hide mode. OnUndoApply reads that tag to unhide or re-hide the shared
 * TweenerPlugIn.Tw, then records the opposite tag, so undo and redo keep alternating.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using static Tweener.Atom;
using static Tweener.Atoms;

namespace TweenerPI
{
    public class TweenerApplyCommand : Command
    {
        public override string EnglishName
        { get { return "Tweener_Apply"; } }

        protected override string CommandContextHelpUrl => "https://tweener-plugin.example/Tweeners";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // When expired, the second item of Li is printed and the command does nothing further.
            if (Tweener.TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(Tweener.TweenerG.Li.Item2);
                return Result.Nothing;
            }
            if (TweenerPlugIn.Tw == null || TweenerPlugIn.Tw.IsValid == false)
            {
                RhinoApp.WriteLine("No tweener is running. Please start a tweener with the TweenerStart or Tweener_StartExample command. Then you can apply it successfully.");
                return Result.Failure;
            }
            // A hidden tweener counts as already applied; the undo handler's UnHide call is what
            // makes it usable again.
            if (TweenerPlugIn.Tw.Hidden == true)
            {
                RhinoApp.WriteLine("You've already applied the tweener. Undo the Tweener_Apply first, and then you can run Tweener_Apply again.");
                return Result.Failure;
            }
            // The lock flag is shared with the other Tweener commands, so applying is refused
            // while an operation holds it.
            if (TweenerPlugIn.TweenerLocked == true)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Please wait until it finishes, then you can a the tweener.");
                RhinoApp.WriteLine("If the operation takes a long time the reason might be a very high quality setting.");
                RhinoApp.Write("If it's not due to a high quality setting, it is a bug. Please report to support@tweener-plugin.example.");
                return Result.Failure;
            }

            GetOption go = new GetOption();
            go.SetCommandPrompt("Tweener_Apply: Choose if you want to export to mesh/lines or hit Enter or Cancel.");
            // False is "Lines" and is the default, so pressing Enter without touching the option
            // bakes isolines.
            OptionToggle expmesh = new OptionToggle(false, "Lines", "Mesh");
            go.AddOptionToggle("Apply_tweener_by_exporting_to", ref expmesh);
            // Accepting nothing makes Enter return GetResult.Nothing, which is the apply signal
            // below.
            go.AcceptNothing(true);
            bool apply_tweener = false;
            bool delete_button = false;
            // Loops until Enter or Cancel; option changes just toggle expmesh and ask again.
            while (true)
            {
                GetResult res = go.Get();
                // Results not listed here leave both flags false, so the loop prompts again.
                switch (res)
                {
                    // Cancel hides the tweener without baking anything, but still records an undo
                    // step.
                    case GetResult.Cancel:
                        delete_button = true;
                        break;
                    case GetResult.Nothing:
                        apply_tweener = true;
                        break;
                    // Exiting Rhino returns before anything is hidden or any undo event is
                    // recorded.
                    case GetResult.ExitRhino:
                        return Result.Cancel;
                }
                if (apply_tweener || delete_button) break;
            }
            if (delete_button)
            {
                TweenerPlugIn.Tw.Hide(Tweener.Mode.NoneJustPlanar);
                Tuple<bool, Tweener.Mode> undoTag = new Tuple<bool, Tweener.Mode>(false, Tweener.Mode.NoneJustPlanar);
                doc.AddCustomUndoEvent("TweenerUndoApply", OnUndoApply, undoTag);
                return Result.Success;
            }
            else if (expmesh.CurrentValue == false)
            {
                (TweenerPlugIn.Tw as Tweener.TweenRegion)?.BakeIsolines();
                // BakeIsolines runs only for a planar TweenRegion, because the null-conditional
                // skips other kinds; either way the tweener is hidden in NoneJustPlanar mode.
                if (TweenerPlugIn.Tw is Tweener.TweenRegion activetweenregion)
                    activetweenregion.Hide(Tweener.Mode.NoneJustPlanar);
                else
                    TweenerPlugIn.Tw.Hide(Tweener.Mode.NoneJustPlanar);
                Tuple<bool, Tweener.Mode> undoTag = new Tuple<bool, Tweener.Mode>(false, Tweener.Mode.NoneJustPlanar);
                doc.AddCustomUndoEvent("TweenerUndoApply", OnUndoApply, undoTag);
            }
            else
            {
                // The mesh path bakes for any region kind and hides with ReverseGradient; the undo
                // tag stores that mode so a redo hides the same way.
                TweenerPlugIn.Tw.BakeMesh();
                if (TweenerPlugIn.Tw is Tweener.TweenRegion activetweenregion)
                    activetweenregion.Hide(Tweener.Mode.ReverseGradient);
                else
                    TweenerPlugIn.Tw.Hide(Tweener.Mode.ReverseGradient);
                Tuple<bool, Tweener.Mode> undoTag = new Tuple<bool, Tweener.Mode>(false, Tweener.Mode.ReverseGradient);
                doc.AddCustomUndoEvent("TweenerUndoApply", OnUndoApply, undoTag);
            }
            // The Cancel path returns earlier, so only baking applies add this record of ABM2's
            // vertex count and the command's type name.
            atoms.Add(new Tweener.Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));
            return Result.Success;

        }
        private void OnUndoApply(object sender, CustomUndoEventArgs e)
        {
            // Returning here records no new undo event, so this step cannot be redone afterwards.
            if (TweenerPlugIn.TweenerLocked == true)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Cannot undo.");
                return;
            }
            if (TweenerPlugIn.Tw == null || TweenerPlugIn.Tw.IsValid == false)
            {
                RhinoApp.WriteLine("No tweener active. Couldn't undo your last tweening operation.");
                return;
            }

            // Item1 true means the stored step is a redo (hide again); false means undo (unhide);
            // each branch records the opposite step.
            Tuple<bool, Tweener.Mode> undoTag = (Tuple<bool, Tweener.Mode>)e.Tag;
            if (undoTag.Item1 == true)
            {
                TweenerPlugIn.Tw.Hide(undoTag.Item2);
                // The hidden display needs a shaded pipeline to show.
                e.Document.Views.ActiveView.ActiveViewport.DisplayMode.ShadedPipelineRequired = true;
                RhinoApp.WriteLine("Tweener_Apply successfully redone.");
                // The follow-up step carries false, so the next undo unhides again.
                e.Document.AddCustomUndoEvent("TweenerUndoApply", OnUndoApply, new Tuple<bool, Tweener.Mode>(false, undoTag.Item2));
            }
            else
            {
                // When UnHide reports failure, no redo event is recorded.
                if (TweenerPlugIn.Tw.UnHide())
                {
                    RhinoApp.WriteLine("Tweener_Apply successfully undone.");
                    RhinoApp.WriteLine("To try it again with another color theme, call the Tweener_Apply again.");
                    e.Document.AddCustomUndoEvent("TweenerUndoApply", OnUndoApply, new Tuple<bool, Tweener.Mode>(true, undoTag.Item2));
                }
                else
                {
                    RhinoApp.WriteLine("Could not undo TweenerApply ... no active tweening region found anymore."); // Will probably never happen.
                }
            }
        }
    }
}
