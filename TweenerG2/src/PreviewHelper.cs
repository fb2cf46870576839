/*
 * Copies a working mesh and colours its vertices from the values of Displayed() when their count
 * matches the vertex count. It then tags the copy with one metadata entry and writes it to the
 * given output.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;

namespace TweenerG2
{
    internal static class PreviewHelper
    {
        public static void Emit(IDataAccess access, int outputIdx, Tweener.TR3WorkingMesh working)
        {
            // Nothing is written when either the object or its mesh is null.
            if (working?.WorkingABM2 == null) return;

            Rhino.Geometry.Mesh mesh = working.WorkingABM2.DuplicateMesh();
            double[] values = working.tr.Displayed();
            // A null or mismatched value array skips colouring, and the copy is still emitted
            // without colours.
            if (values != null && values.Length == mesh.Vertices.Count)
                Tweener.TweenerG.StampVertexColors(mesh, values, Tweener.TweenerG.DefaultBlueRamp, null, false, false, 240);

            MetaValue.TryCreate(false, out MetaValue shadeFalseColour, out string error);
            var meta = new MetaData(new (MetaName, MetaValue)[]
            {
                (new MetaName("ShadeFalseColour"), shadeFalseColour)
            });
            access.SetItem(outputIdx, Garden.Pear(mesh, meta));
        }
    }
}
