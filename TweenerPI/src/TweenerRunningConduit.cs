/*
 * Overlay conduit that, while enabled, draws one line of text in plum, 18 points high, at a fixed
 * screen position near the top-left of each view. The text is fixed at construction, with a
 * default initialising message.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;

namespace TweenerPI
{
    public class TweenerRunningConduit : DisplayConduit
    {
        private string text;
        public TweenerRunningConduit() => text = "Tweener initialising ...";
        public TweenerRunningConduit(string t) => text = t;

        protected override void DrawOverlay(DrawEventArgs e)
        {
            base.DrawOverlay(e);
            e.Display.Draw2dText(text, Color.Plum, new Point2d(30.0, 49), false, 18, "Helvetica");
        }
    }
}
