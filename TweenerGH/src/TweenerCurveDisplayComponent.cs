/*
 * Draws input curves in the viewport with a chosen color and pixel thickness. SolveInstance stores
 * the curves, color and width in fields, and DrawViewportWires reads them on each redraw; the
 * component has no outputs.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Tweener;

namespace TweenerGH
{
    public class TweenerCurveDisplayComponent : GH_Component
    {
        /// <summary>
        /// Starts as an empty list, so a draw before the first solve has nothing to loop over.
        /// </summary>
        private List<Curve> _curves = new();
        private Color _col;
        private int _width;
        public TweenerCurveDisplayComponent() : base("TweenerCurveDisplay", "TweenerCurveDisplay", "A util to preview a curve with thickness and color", "Tweener", "TweenerUtils")
        {
        }
        
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_curves == null) return;
            if (!_curves.Any()) return;
            foreach (Curve curv in _curves)
            {
                args.Display.DrawCurve(curv, _col,_width);
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Some curve", GH_ParamAccess.list);
            pManager.AddColourParameter("Color", "Col", "A color", GH_ParamAccess.item, Color.DarkViolet);
            pManager.AddIntegerParameter("Radius in pixels", "R", "offset radius", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }

            List<Curve> s = new();
            DA.GetDataList(0, s);
            if(s==null)
            {
                return;
            }

            // A missing or empty curve list returns before the fields change, so the curves, color
            // and width of the last successful solve keep being drawn.
            if(!s.Any())
            {
                return;
            }

            _curves = s;

            Color col = Color.DarkViolet;
            DA.GetData(1,ref col);
            if (col.IsEmpty) col = Color.DarkViolet;
            _col= col;

            // Width stays 0 if the radius cannot be read; the value goes straight to DrawCurve as
            // a thickness in pixels.
            int width = 0;
            DA.GetData(2, ref width);
            _width = width;

            // Records the curve count, not a vertex count, as the size of the Atom.
            Atoms.atoms.Add(new Atom(s.Count, GetType().Name));
        }

        protected override Bitmap Icon => TweenerG.GetIcon("CurveDisplay", true);
        public override Guid ComponentGuid => new Guid("467C51BB-F1EC-4A3C-903A-C9A6F59A409A");
    }
}
