using System.Reflection;
using System.Threading.Tasks;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

#nullable disable

namespace TweenerG2
{
    /// <summary>
    /// Rhino plug-in entry point; its load step only reports status and never refuses to load.
    /// </summary>
    public sealed class TweenerG2RhinoPlugin : PlugIn
    {
        public TweenerG2RhinoPlugin()
        {
        }

        /// <summary>
        /// Both branches return Success, so a missing Grasshopper 2 never fails the Rhino load; the
        /// user is told instead.
        /// </summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Grasshopper 2 is not available: tell the user that Rhino 9 is
            // required instead of failing silently. Falls back to the command
            // line when the dialog cannot be shown.
            if (!Init.Gh2Available)
            {
                // The dialog can throw when no UI is available; the catch falls back to the same
                // text on the command line.
                try
                {
                    Rhino.UI.Dialogs.ShowMessage(
                        Init.Gh2MissingMessage,
                        "Tweener for Grasshopper 2",
                        ShowMessageButton.OK,
                        ShowMessageIcon.Information);
                }
                catch
                {
                    RhinoApp.WriteLine(
                        "Tweener G2: " + Init.Gh2MissingMessage);
                }
                // Load still succeeds so Rhino does not list the plug-in as broken; the components
                // simply never appear.
                return LoadReturnCode.Success;
            }

            // Write the status output off the load path so it doesn't
            // compete with Rhino startup.
            Task.Run(() =>
            {
                // Failures in this background write are swallowed, since nothing on the load path
                // waits for the task.
                try
                {
                    RhinoApp.WriteLine("Tweener for Grasshopper 2 loaded.");
                    // GetAssembly can return null, hence the check before reading the location.
                    Assembly asm = Assembly.GetAssembly(typeof(TweenerG2RhinoPlugin));
                    if (asm != null)
                        RhinoApp.WriteLine("Plug-in loaded from " + asm.Location);
                    RhinoApp.WriteLine("Bug reports and feedback: feedback@plugin-support.example");
                }
                catch
                {
                }
            });

            return LoadReturnCode.Success;
        }
    }
}
