/*
 * Changes the gradient settings of the active tween and applies them again, with undo and redo.
 * RunCommand needs a valid, visible TweenerPlugIn.Tw and no lock held. It fills the four options
 * from the current gradient and lets the user edit them until Enter. It then clones the old
 * gradient and, while TweenerLocked and trc.Enabled are set, applies the new texture and, for a
 * TweenRegion, commits isolines again. The clone becomes the tag of an undo event.
 * OnUndoSetTexture puts it back and registers the gradient it replaced, so undo and redo alternate
 * through one handler.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Tweener;

namespace TweenerPI
{
    public class TweenerSetTextureCommand : Command
    {
        /// <summary>
        /// Option fields live on the command instance and keep their last values between runs, but
        /// RunCommand overwrites them from the current gradient before each prompt. Rhino clamps
        /// subdivisions to 2..100.
        /// </summary>
        private OptionInteger nrsubdivs = new OptionInteger(15, 2, 100);
        /// <summary>
        /// Themes 1 to 58 are used as entered; 59 is read as a request for a random theme.
        /// </summary>
        private OptionInteger colorTheme = new OptionInteger(1, 1, 59);
        private OptionToggle discrete = new OptionToggle(false, "DiscreteOff", "DiscreteOn");
        private OptionToggle zebra = new OptionToggle(false, "ZebraOff", "ZebraOn");

        public TweenerSetTextureCommand()
        {
        }


        public override string EnglishName => "Tweener_SetGradient";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(TweenerG.Li.Item2!);
                return Result.Nothing;
            }

            if (TweenerPlugIn.Tw == null || !TweenerPlugIn.Tw.IsValid || TweenerPlugIn.Tw.Hidden)
            {
                RhinoApp.WriteLine("The tweener has not yet started, or was already concluded.");
                RhinoApp.WriteLine("Please either start a new Tweener with the TweenerStart command, or undo your Tweener_Apply first.");
                return Result.Nothing;
            }

            if (TweenerPlugIn.TweenerLocked)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Wait until it finishes and then increase the subdivisions.");
                return Result.Failure;
            }

            // Request and verify input
            var go = new GetOption();
            go.SetCommandPrompt("Please specify your tweening textures preferences. Press enter when done.");

            // Filling from the existing gradient means that pressing Enter at once keeps its
            // settings. With no gradient the fallbacks are 10 subdivisions, theme 1 and both
            // toggles off.
            nrsubdivs.CurrentValue = TweenerPlugIn.Tw.Gradient?.Factors?.Length ?? 10;
            colorTheme.CurrentValue = TweenerPlugIn.Tw.Gradient?.ColorTheme ?? 1;
            discrete.CurrentValue = (TweenerPlugIn.Tw.Gradient?.Discrete) ?? false;
            zebra.CurrentValue = TweenerPlugIn.Tw.Gradient?.Zebra ?? false;
            go.AddOptionInteger("NrSubdivs", ref nrsubdivs, "Please choose number of subdivisions between 5 and 40");
            go.AddOptionInteger("ColorTheme", ref colorTheme, "Please choose your preferred color theme, 59 for random");
            go.AddOptionToggle("Discrete", ref discrete);
            go.AddOptionToggle("Zebra", ref zebra);
            // Enter with no option returns GetResult.Nothing, the only exit that goes on to apply.
            // Picking an option only updates its field and prompts again.
            go.AcceptNothing(true);
            while (true)
            {
                var getResult = go.Get();
                if (getResult == GetResult.Nothing)
                    break;

                if (getResult == GetResult.Cancel || getResult == GetResult.ExitRhino)
                    return Result.Cancel;
            }

            // This clone is taken before the change and becomes the undo tag. It is null when
            // there was no gradient yet.
            var textureTween = TweenerPlugIn.Tw.Gradient?.Clone(); //backup

            //Lock out parallel threads in the plugin:
            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;

            if (colorTheme.CurrentValue == 59)
            {
                // Random.Next excludes its upper bound, so this yields 1 to 58 and never 59
                // itself.
                var rnd1 = new Random().Next(1, 59);
                colorTheme.CurrentValue = rnd1;
                RhinoApp.WriteLine("Chose random color theme " + rnd1.ToString());
            }

            TweenerPlugIn.Tw.SetTexture(colorTheme.CurrentValue, nrsubdivs.CurrentValue, discrete.CurrentValue, zebra.CurrentValue);
            var gt = TweenerPlugIn.Tw as TweenRegion;
            if (gt != null)
            {
                gt.CommitScalarFieldToIsolines(7);
            }

            TweenerPlugIn.TweenerLocked = false;
            TweenerPlugIn.trc.Enabled = false;
            doc.Views.Redraw();
            RhinoApp.WriteLine("Tween subdivision operation finished sucessfully.");
            RhinoApp.WriteLine("You can now try to control your tween curves using the Tweener_AddControl command, or export the result with the Tweener_Apply command.");

            //Enable Undo
            doc.AddCustomUndoEvent("UndoTweenerSetTexture", OnUndoSetTexture, textureTween);
            // Records a usage entry holding the ABM2 vertex count and this command's type name.
            Atoms.atoms.Add(new Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));
            return Result.Success;
        }

        /// <summary>
        /// Serves both undo and redo. e.Tag holds the gradient to restore. The current gradient is
        /// cloned first, and the handler registers itself again with that clone, so the next undo
        /// or redo swaps back.
        /// </summary>
        private void OnUndoSetTexture(object? sender, CustomUndoEventArgs e)
        {
            if (TweenerPlugIn.TweenerLocked)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Cannot undo.");
                return;
            }

            if (TweenerPlugIn.Tw == null || !TweenerPlugIn.Tw.IsValid || TweenerPlugIn.Tw.Hidden)
            {
                RhinoApp.WriteLine("No tweener active. Couldn't undo your last tweening operation.");
                return;
            }

            var backup = TweenerPlugIn.Tw.Gradient?.Clone();

            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;
            // A null tag, left by a run that began with no gradient, matches no pattern.
            // SetTexture is then skipped, but isolines are still committed and the handler still
            // registers itself again.
            if (e.Tag is TweenGradient vor) //redo
            {
                TweenerPlugIn.Tw.SetTexture(vor);
            }

            var gt = TweenerPlugIn.Tw as TweenRegion;
            if (gt != null)
            {
                gt.CommitScalarFieldToIsolines(7);
            }

            TweenerPlugIn.TweenerLocked = false;
            TweenerPlugIn.trc.Enabled = false;

            e.Document.Views.Redraw();
            RhinoApp.WriteLine("Tween undo/redo subdivision.");

            e.Document.AddCustomUndoEvent("UndoTweenerSetTexture", OnUndoSetTexture, backup);
        }
    }
}
