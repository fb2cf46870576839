// Stand-in for Grasshopper 1: components with their parameter managers, data access with the goo
// conversions the Tweener components rely on, runtime messages, goo, preview interfaces and the
// assembly info. CollectData and ComputeData are the host's side: copy the sources' data in, solve
// (what a component throws becomes its error message).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace GH_IO.Serialization
{
    public interface GH_IReader { }
    public interface GH_IWriter { }
}

// Namespaces the components import; nothing in them is called.
namespace Grasshopper
{
    public static class Instances { }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes { }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GooProxy { }

    public interface IGH_Goo
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        IGH_GooProxy EmitProxy();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
        bool Read(GH_IReader reader);
        bool Write(GH_IWriter writer);
    }

    public class GH_Curve : IGH_Goo
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) { Value = curve; }
        public Curve Value { get; set; }
        public bool IsValid => Value != null && Value.IsValid;
        public string IsValidWhyNot => IsValid ? "" : "No valid curve";
        public string TypeName => "Curve";
        public string TypeDescription => "Contains a collection of generic curves";
        public IGH_Goo Duplicate() => new GH_Curve(Value?.DuplicateCurve());
        public IGH_GooProxy EmitProxy() => null;

        /// <summary>Curves, curve goo, lines, polylines and circles become this goo's curve.</summary>
        public bool CastFrom(object source)
        {
            Curve c = source switch
            {
                GH_Curve g => g.Value, Curve curve => curve, Line l => new LineCurve(l),
                Polyline p => p.ToPolylineCurve(), Circle ci => ci.ToNurbsCurve(), _ => null
            };
            if (c == null) return false;
            Value = c.DuplicateCurve();
            return true;
        }

        public bool CastTo<T>(out T target)
        {
            bool ok = Value is T;
            target = ok ? (T)(object)Value : default;
            return ok;
        }

        public object ScriptVariable() => Value;
        /// <summary>
        /// Reading and writing do nothing and report success in this stub, whereas Grasshopper's
        /// curve goo stores its curve in the file and restores it from there.
        /// </summary>
        public bool Read(GH_IReader reader) => true;
        public bool Write(GH_IWriter writer) => true;

        /// <summary>Transforms the curve in place.</summary>
        public GH_Curve Transform(Transform xform) { Value?.Transform(xform); return this; }
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }
    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
    public enum GH_LibraryLicense { unset = 0, free = 1, opensource = 2, commercial = 3, expiring = 4, developer = 5 }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual string AssemblyName => "";
        public virtual Bitmap Icon => null;
        public virtual Bitmap AssemblyIcon => null;
        public virtual string Description => "";
        public virtual string AssemblyDescription => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => "";
        public virtual string AssemblyVersion => "";
        public virtual GH_LibraryLicense AssemblyLicense => GH_LibraryLicense.unset;
        public virtual GH_LibraryLicense License => GH_LibraryLicense.unset;
    }

    /// <summary>A component's parameter: its settings, its sources, and the data it holds.</summary>
    public class GH_Param
    {
        public GH_Param(string name, string nickName, GH_ParamAccess access, object[] defaults)
        {
            Name = name; Access = access; PersistentData = defaults;
        }
        public string Name { get; }
        public GH_ParamAccess Access { get; }
        public bool Optional { get; set; }
        internal object[] PersistentData;
        public List<GH_Param> Sources { get; } = new List<GH_Param>();
        public List<object> VolatileData { get; } = new List<object>();
        public void AddSource(GH_Param source) => Sources.Add(source);
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public abstract class GH_ParamManager
    {
        protected readonly List<GH_Param> list;
        internal GH_ParamManager(List<GH_Param> list) { this.list = list; }
        public GH_Param this[int index] => list[index];
        protected int Add(string name, string nickName, GH_ParamAccess access, params object[] defaults)
        {
            list.Add(new GH_Param(name, nickName, access, defaults));
            return list.Count - 1;
        }
        /// <summary>
        /// The description is ignored in this stub, while Grasshopper keeps it on the parameter it
        /// creates.
        /// </summary>
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(List<GH_Param> list) : base(list) { }
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(name, nickname, access, @default);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(name, nickname, access, @default);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> @default) => Add(name, nickname, access, @default.Cast<object>().ToArray());
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(name, nickname, access, @default);
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default) => Add(name, nickname, access, @default);
        public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(List<GH_Param> list) : base(list) { }
        public int AddTimeParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, access);
        public void Register_StringParam(string name, string nickname, string description) => Add(name, nickname, GH_ParamAccess.item);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public DisplayPipeline Pipeline { get; } = new DisplayPipeline();
    }

    public class GH_PreviewWireArgs
    {
        public DisplayPipeline Pipeline { get; } = new DisplayPipeline();
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
        void DrawViewportWires(GH_PreviewWireArgs args);
    }

    public abstract class GH_Component
    {
        readonly List<(GH_RuntimeMessageLevel, string)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        /// <summary>
        /// Only the name is kept here: the nickname, description, category and subcategory are
        /// dropped, unlike Grasshopper, where the component stores and shows all of them.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string Message { get; set; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public virtual bool IsBakeCapable => false;
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void AfterSolveInstance() { }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));
        public void ClearRuntimeMessages() => messages.Clear();
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();
        public double DocumentTolerance() => RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        /// <summary>Host side: each input takes the data of its sources.</summary>
        public void CollectData()
        {
            foreach (var p in Params.Input)
                if (p.Sources.Count > 0)
                {
                    p.VolatileData.Clear();
                    p.VolatileData.AddRange(p.Sources.SelectMany(s => s.VolatileData));
                }
        }

        /// <summary>Host side: solves once with the inputs' data (or their defaults); what the
        /// component throws becomes its error message.</summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (var p in Params.Output) p.VolatileData.Clear();
            // SolveInstance runs exactly once here, even when an input that is not optional has no
            // data and when item inputs hold several items. Optional is never read. Grasshopper
            // instead skips the solve and warns when a required input collected nothing, and
            // otherwise solves once per item combination.
            try { SolveInstance(new DataAccess(this)); }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
            AfterSolveInstance();
        }

        sealed class DataAccess : IGH_DataAccess
        {
            readonly GH_Component c;
            internal DataAccess(GH_Component c) { this.c = c; }

            List<object> Data(int index)
            {
                var p = c.Params.Input[index];
                return p.VolatileData.Count > 0 || p.Sources.Count > 0 ? p.VolatileData : p.PersistentData.ToList();
            }

            public bool GetData<T>(int index, ref T destination)
            {
                // GetData always takes the first item of the input. In Grasshopper an item input
                // gives the item of the current iteration.
                var data = Data(index);
                if (data.Count == 0 || data[0] == null) return false;
                if (!Convert(data[0], out T value))
                {
                    c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + data[0].GetType().Name + " to " + typeof(T).Name);
                    return false;
                }
                destination = value;
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                foreach (var item in Data(index))
                    if (item != null && Convert(item, out T value)) list.Add(value);
                    else c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed to " + typeof(T).Name);
                return true;
            }

            public bool SetData(int index, object data)
            {
                c.Params.Output[index].VolatileData.Add(data);
                return true;
            }

            public bool SetDataList(int index, IEnumerable data)
            {
                if (data == null) return false;
                c.Params.Output[index].VolatileData.AddRange(data.Cast<object>());
                return true;
            }

            static bool Convert<T>(object source, out T value)
            {
                value = default;
                if (source is T t) { value = t; return true; }
                if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
                {
                    var goo = (IGH_Goo)Activator.CreateInstance(typeof(T));
                    if (goo.CastFrom(source)) { value = (T)goo; return true; }
                }
                if (source is IGH_Goo g) return g.CastTo(out value) || Convert(g.ScriptVariable(), out value);
                if (typeof(T) == typeof(Curve))
                {
                    var curve = new GH_Curve();
                    if (curve.CastFrom(source)) { value = (T)(object)curve.Value; return true; }
                }
                if (source is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                {
                    value = (T)System.Convert.ChangeType(source, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                return false;
            }
        }
    }
}
