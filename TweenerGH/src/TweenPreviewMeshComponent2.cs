/*
 * Shows a tweener in the viewport as a false-color mesh. Each solve copies the tweener's working
 * mesh and reads each vertex's texture-coordinate X as its tween value. It colors the vertices
 * through a TweenGradient built from the theme, the factors and the discrete and zebra flags, and
 * applies the transparency as alpha. The colored copy is kept in _previewMesh, which
 * DrawViewportMeshes and ClippingBox read. Most error exits set it to null so that no stale
 * preview remains.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Tweener;
using static Tweener.TweenerG;

namespace TweenerGH
{
    public class TweenPreviewMeshComponent2 : GH_Component
    {
        private Mesh _previewMesh;
        public TweenPreviewMeshComponent2() : base("TweenerPreview", "TweenerPreview", "Preview the tween region", "Tweener", "TweenerResults")
        {
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if(_previewMesh!=null)
            {
                args.Display.DrawMeshFalseColors(_previewMesh);
            }
        }

        /// <summary>
        /// An empty box while there is no preview keeps this component from widening the view's
        /// clipping bounds.
        /// </summary>
        public override BoundingBox ClippingBox => _previewMesh?.GetBoundingBox(false) ?? BoundingBox.Empty;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "The meshed region whose boundaries you wish to tween", GH_ParamAccess.item);
            pManager.AddIntegerParameter("ColorTheme", "CT", "Color theme (between 1 and 58; 59 = pick random)", GH_ParamAccess.item, 12);
            pManager.AddNumberParameter("Factors", "F", "Tween factors", GH_ParamAccess.list);
            pManager[2].Optional = true;
            pManager.AddBooleanParameter("Discrete","d","discrete", GH_ParamAccess.item,false);
            pManager.AddBooleanParameter("Zebra", "z", "zebra", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Transparency", "t", "transparency (0=opaque, 1=fully transparent)", GH_ParamAccess.item,0.05);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// There is one generator per component instance, so repeated solves with theme 59 draw
        /// fresh themes.
        /// </summary>
        private readonly System.Random r = new();
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }
            TR3WorkingMeshGoo p = null;
            DA.GetData(0, ref p);

            if (p == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter was not a TweenMesh");
                _previewMesh = null;
                return;
            }

            if (!p.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid tweener supplied.");
                _previewMesh = null;
                return;
            }

            int coltheme = 0;
            DA.GetData(1, ref coltheme);
            // The upper bound of Next is exclusive, so the random theme is 1 through 58.
            if (coltheme == 59) coltheme = r.Next(1, 59);

            var va = new List<double>();
            DA.GetDataList(2, va);
            if (va == null || !va.Any())
            {
                // Defaults to ten ease-in-out factors sin²(f/11·90°) for f = 1..10.
                va = Enumerable.Range(1, 10).Select(f => Math.Pow(Math.Sin(f / 11.0 * Math.PI / 2), 2)).ToList();
            }

            var min = va.Min();
            var max = va.Max();
            // All-equal factors would make the rescale below divide by zero, so they are rejected.
            if(max < min + 0.0000001)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Factors were constant.");
                _previewMesh = null;
                return;
            }

            // Only lists reaching outside 0..1 are rescaled, to span exactly 0..1: [-1, 0, 3]
            // becomes [0, 0.25, 1]. Lists already inside stay as given.
            if(min<0||max>1)
            {
                for(int i=0;i<va.Count;i++)
                {
                    va[i] = (va[i] - min) / (max - min);
                }
            }

            bool discrete = false;
            DA.GetData(3, ref discrete);

            bool zebra = false;
            DA.GetData(4, ref zebra);

            double transparency = 0.05;
            DA.GetData(5, ref transparency);
            if (transparency < 0) transparency = 0;
            else if (transparency > 1) transparency = 1;
            // Transparency is clamped first, then alpha = round(255·(1−t)); the default 0.05 gives
            // 242.
            byte alpha = (byte)Math.Round(255.0 * (1.0 - transparency));

            var baseMesh = p.WorkingABM2;
            if (baseMesh == null || baseMesh.Vertices.Count == 0)
            {
                _previewMesh = null;
                return;
            }

            // Coloring works on a duplicate, so the tweener's own mesh is not given vertex colors.
            var mesh = baseMesh.DuplicateMesh();

            int vc = mesh.Vertices.Count;
            var tOrig = new double[vc];
            // Texture-coordinate X serves as each vertex's tween value; if the counts differ,
            // every vertex keeps 0.
            if (mesh.TextureCoordinates.Count == vc)
            {
                for (int i = 0; i < vc; i++) tOrig[i] = mesh.TextureCoordinates[i].X;
            }

            var grad = new TweenGradient(coltheme, va.ToArray(), discrete, zebra);
            // StampVertexColors comes in through the static import of TweenerG and receives the
            // copy, the per-vertex values, the gradient and the alpha.
            StampVertexColors(mesh, tOrig, grad, alpha);

            _previewMesh = mesh;

            Atoms.atoms.Add(new Atom(p.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("2B", true);

        public override bool IsBakeCapable => false;
        public override Guid ComponentGuid => new Guid("B6EF8DBE-8F9E-4834-AACF-CCBED043B698");
    }
}
