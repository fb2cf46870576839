/*
 * Wraps tween geometry in Grasshopper goo types so curves, tween regions and their working meshes
 * can pass between components. TweenCurve tags a curve with a flag and a level. TR3Goo exposes a
 * TweenRegion3 as goo and logs native handle use counts whenever it is copied. TR3WorkingMeshGoo
 * pairs a working mesh with its TR3Goo, colors the mesh from the region's displayed values before
 * it is drawn or baked, and turns base isolines into TweenCurves. Neither goo wrapper casts or
 * serializes: those members return false.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;
using Tweener;

namespace TweenerGH
{
    class TweenCurve : GH_Curve
    {
        public readonly bool precious;
        public readonly double level;

        /// <summary>
        /// Leaves precious false and level 0.
        /// </summary>
        public TweenCurve() { }

        public TweenCurve(Curve c, bool p, double level) : base(c)
        {
            this.precious = p;
            this.level = level;
        }
    }

    class TR3Goo : TweenRegion3, IGH_Goo
    {
        public TR3Goo(Mesh m) : base(m) { }

        public TR3Goo(Mesh m, Curve[] froms, Curve[] tos) : base(m, froms, tos) { }

        public TR3Goo(TweenRegion3 other, bool shallow) : base(other, shallow) { }


        /// <summary>
        /// Casting is unsupported: both cast members return false, as do Read and Write, and
        /// EmitProxy returns null.
        /// </summary>
        public bool CastFrom(object source) => false;
        public bool CastTo<T>(out T target)
        {
            target = default(T);
            return false;
        }

        /// <summary>
        /// Deep copy: passes shallow = false to the base copy constructor. It writes both handles
        /// and both use counts to the Rhino command line so sharing of the native handle can be
        /// checked.
        /// </summary>
        public Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            RhinoApp.WriteLine("Handle before deep copying: " + this.Handle);
            TR3Goo dup = new TR3Goo(this, false);
            RhinoApp.WriteLine("Original / copied native handles after deep copying: " + this.Handle + " / " + dup.Handle);
            RhinoApp.WriteLine("TweenGoo was deep-copied, {0} / {1} users of original/copied native handle are now in use.", UseCount, dup.UseCount);
            return dup;
        }
        /// <summary>
        /// Same as Duplicate but passes shallow = true; TR3WorkingMeshGoo.DuplicateShallow builds
        /// on it.
        /// </summary>
        public TR3Goo DuplicateShallow()
        {
            RhinoApp.WriteLine("Handle before shallow copying: " + this.Handle);
            TR3Goo dup = new TR3Goo(this, true);
            RhinoApp.WriteLine("Original / copied native handles after shallow copying: " + this.Handle + " / " + dup.Handle);
            RhinoApp.WriteLine("TweenGoo was shallow-copied, {0} / {1} users of original/copied native handle are now in use.", UseCount, dup.UseCount);
            return dup;
        }

        public IGH_GooProxy EmitProxy() => null;
        public bool Read(GH_IReader reader) => false;
        /// <summary>
        /// Scripts receive the base's ABM2 value rather than the goo itself.
        /// </summary>
        public object ScriptVariable() => ABM2;
        public bool Write(GH_IWriter writer) => false;
        /// <summary>
        /// Explicit IGH_Goo members forward to the base implementations.
        /// </summary>
        bool IGH_Goo.IsValid => base.IsValid;
        string IGH_Goo.IsValidWhyNot => base.IsValidWhyNot;

        string IGH_Goo.TypeName => base.TypeName;

        string IGH_Goo.TypeDescription => base.TypeDescription;
    }

    class TR3WorkingMeshGoo : TR3WorkingMesh, IGH_Goo, IGH_PreviewData
    {
        public TR3Goo tr;

        /// <summary>
        /// Invalid when no region is attached.
        /// </summary>
        public bool IsValid => tr != null && tr.IsValid;
        public string IsValidWhyNot => tr.IsValidWhyNot;
        public string TypeName => "Tweener working mesh";
        public string TypeDescription => "A textured mesh referencing a tween solver";

        /// <summary>
        /// Used when the region has no gradient of its own (HasColors false); its nine values run
        /// from .1 to .9.
        /// </summary>
        static readonly TweenGradient FALLBACK_GRADIENT = new TweenGradient(10, new double[] { .1, .2, .3, .4, .5, .6, .7, .8, .9 }, true, false);

        public bool MadeByPlanarComponent;

        public TR3WorkingMeshGoo(TR3Goo tg, Transform xx) : base(tg, xx)
        {
            this.tr = tg;
        }

        /// <summary>
        /// Colors are stamped only when needed. It exits if the mesh is missing or empty, if it
        /// already has one color per vertex, or if the displayed values are missing or do not match
        /// the vertex count. For example, 120 values for a 120-vertex mesh are stamped, while 119
        /// leave the mesh uncolored.
        /// </summary>
        private void EnsureVertexColorsStamped()
        {
            if (WorkingABM2 == null || WorkingABM2.Vertices.Count == 0) return;
            if (WorkingABM2.VertexColors.Count == WorkingABM2.Vertices.Count) return;

            double[] vals = tr.Displayed();
            if (vals == null || vals.Length != WorkingABM2.Vertices.Count) return;

            var gr = tr.HasColors ? tr.Gradient : FALLBACK_GRADIENT;
            Tweener.TweenerG.StampVertexColors(WorkingABM2, vals, gr, 255);
        }

        public bool CastFrom(object source) => false;
        public bool CastTo<T>(out T target)
        {
            target = default(T);
            return false;
        }

        /// <summary>
        /// Stamps first so the false-color draw has per-vertex colors; wires draw nothing.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            EnsureVertexColorsStamped();
            args.Pipeline.DrawMeshFalseColors(WorkingABM2);
        }
        public void DrawViewportWires(GH_PreviewWireArgs args) { }

        public BoundingBox ClippingBox => this.BoundingBox;

        /// <summary>
        /// Both copies keep the same WorkingXform; only the region is copied, shallow or deep.
        /// </summary>
        public TR3WorkingMeshGoo DuplicateShallow() => new TR3WorkingMeshGoo(tr.DuplicateShallow(), WorkingXform);
        public IGH_Goo Duplicate() => new TR3WorkingMeshGoo((this.tr.Duplicate()) as TR3Goo, WorkingXform);

        public IGH_GooProxy EmitProxy() => null;
        public bool Read(GH_IReader reader) => false;
        public object ScriptVariable() => WorkingABM2;
        public bool Write(GH_IWriter writer) => false;

        /// <summary>
        /// Stamps colors so the baked mesh carries them, adds the working mesh to the document and
        /// always reports success.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid)
        {
            EnsureVertexColorsStamped();
            obj_guid = doc.Objects.AddMesh(WorkingABM2, att);
            return true;
        }
        /// <summary>
        /// Each (curve, level) pair from the base becomes a TweenCurve with precious set and that
        /// level.
        /// </summary>
        public List<TweenCurve> Isolines(IEnumerable<double> factors) => base.Isolines(factors).Select(c => new TweenCurve(c.Item1, true, c.Item2)).ToList();
    }
}
