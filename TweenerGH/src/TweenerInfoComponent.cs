/*
 * Reports a tweener's status and mesh statistics. After the license checks and input validation,
 * it copies eight values from the tweener's tr object to the outputs. These are the usage and
 * solver status, the lease period, the mesh and boundary counts, and the native handle.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Tweener;

namespace TweenerGH
{
    public class TweenerInfoComponent: GH_Component
    {
        private TR3WorkingMeshGoo p;
        public TweenerInfoComponent() : base("TweenerInfo", "TweenerInfo", "Get the current number of users of this tweener", "Tweener", "TweenerResults")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A tweener, made by a component from TweenerStart.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("UseCount", "UC", "number of users", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Info", "NumericalInfo", "numerical status of the solver", GH_ParamAccess.item);
            pManager.AddTimeParameter("BeginLease", "BL", "begin of lease period", GH_ParamAccess.item);
            pManager.AddTimeParameter("EndLease", "EL", "begin of lease period", GH_ParamAccess.item);
            pManager.AddIntegerParameter("NVertices", "NV", "number of vertices", GH_ParamAccess.item);
            pManager.AddIntegerParameter("NBoundaryVertices", "NBV", "number of boundary vertices", GH_ParamAccess.item);
            pManager.AddIntegerParameter("NBoundaryComponents", "NBC", "number of boundary components", GH_ParamAccess.item);
            pManager.AddTextParameter("Handle", "Handle", "The native handle used by this Tweener.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }
            // The field p is cleared first, so an input that GetData cannot read is reported, not
            // the previous solve's tweener.
            p = null;
            DA.GetData(0,ref p);
            if(p == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is not a Tweener");
                return;
            }

            if (!p.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is an invalid Tweener.");
                return;
            }
            // Each SetData index must match the order in which the outputs were registered; adding
            // or moving an output means renumbering these calls.
            DA.SetData(0, p.tr.UseCount);
            DA.SetData(1, p.tr.Info);
            // LeasePeriod is a pair: its first item goes out as the lease begin and its second as
            // the end.
            var tt = p.tr.LeasePeriod;
            DA.SetData(2, tt.Item1);
            DA.SetData(3, tt.Item2);
            // The vertex count comes from tr.ABM2, the same mesh count that the Atom record below
            // uses.
            DA.SetData(4, p.tr.ABM2.Vertices.Count);
            DA.SetData(5, p.tr.nbound);
            DA.SetData(6, p.tr.nboundcomp);
            DA.SetData(7, p.tr.Handle);

            // Every successful solve appends one Atom, tagged with this class's name, to the
            // shared Atoms.atoms list, as each component here does.
            Atoms.atoms.Add(new Atom(p.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("2A", true);
        public override Guid ComponentGuid => new Guid("5F1024CC-2451-4CE2-88B2-22B8842058BE");

    }
}
