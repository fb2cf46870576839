// Stand-in for Rhino's display conduits and pipeline: conduits keep their Enabled state and the
// pipeline accepts every draw call the Tweener code makes, drawing nothing (no renderer here).
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public double Transparency { get; set; }
    }

    public class DisplayPipeline
    {
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface) { }
        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface) { }
        public void DrawMeshFalseColors(Mesh mesh) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawLines(IEnumerable<Line> lines, Color color) { }
        public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) { }
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawCylinder(Cylinder cylinder, Color color) { }
        public void DrawSphere(Sphere sphere, Color color) { }
    }

    public class DrawEventArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
    }

    public class DisplayConduit
    {
        /// <summary>
        /// Setting Enabled only stores the flag. No draw event ever calls the overrides below,
        /// whereas Rhino calls them on each redraw while the conduit is enabled.
        /// </summary>
        public bool Enabled { get; set; }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }
        protected virtual void DrawOverlay(DrawEventArgs e) { }
    }
}
