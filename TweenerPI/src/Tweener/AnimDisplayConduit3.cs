using Rhino.Display;
using Rhino.Geometry;

namespace Tweener
{
    /// <summary>Shows a copy of a tweener's coloured mesh that fades with the transparency set.</summary>
    public class AnimDisplayConduit3 : DisplayConduit
    {
        readonly Mesh mesh;
        readonly DisplayMaterial material = new DisplayMaterial();

        public AnimDisplayConduit3(TweenRegion3 tr) { mesh = tr.ABM2.DuplicateMesh(); }

        public void SetTransp(double t) => material.Transparency = t;

        protected override void PostDrawObjects(DrawEventArgs e) => e.Display.DrawMeshShaded(mesh, material);
    }
}
