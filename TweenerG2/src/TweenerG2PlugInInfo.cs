/*
 * Registers the plugin with Grasshopper 2 by supplying fixed descriptive strings and an icon.
 * Constructing it writes one line to the Rhino command line.
 */
using Eto.Drawing;
using Grasshopper2.UI.Icon;

namespace TweenerG2
{
    public sealed class TweenerG2PlugInInfo : Grasshopper2.Framework.Plugin
    {
        public TweenerG2PlugInInfo()
        {
            Rhino.RhinoApp.WriteLine($"Scoping Tweener {Version} as a G2 plugin.");
        }

        public override string Author => "Example Author";

        public override string LicenceDescription => "commercial";

        public override string Contact => "contact@vendor.example";

        public override string Website => "https://vendor.example/tweener";

        /// <summary>
        /// The bitmap icon is built again on every read of this property, and the read throws if no
        /// resource name contains the fragment.
        /// </summary>
        public override IIcon Icon =>
            AbstractIcon.FromBitmap(new Bitmap[] { Tinf.GetEmbeddedResourceAsBitmap("tweener_icon") });

        public override string Copyright => "Copyright Example Author 2021 - 2026";

        public override string LicenceAgreement => "Drop the Tweener License component on the canvas to view status.";
    }
}
