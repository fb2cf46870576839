// Stand-in for Rhino's interactive getters. There is no user to pick anything here: they hold the
// options they are given and every get answers Cancel.
using System;
using System.Drawing;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Point = 8, Object = 12, ExitRhino = 0x0FFFFFFF }
}

namespace Rhino.Input.Custom
{
    public enum GeometryAttributeFilter { ClosedCurve = 1 << 17 }

    public class OptionInteger
    {
        public OptionInteger(int initialValue, int lowerLimit, int upperLimit) { CurrentValue = initialValue; }
        public int CurrentValue { get; set; }
    }

    public class OptionToggle
    {
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; }
        public bool CurrentValue { get; set; }
    }

    public class ObjRef
    {
        readonly RhinoObject obj;
        internal ObjRef(RhinoObject obj) { this.obj = obj; }
        public Guid ObjectId => obj.Id;
        public Curve Curve() => obj.Geometry as Curve;
        public Mesh Mesh() => obj.Geometry as Mesh;
    }

    public abstract class GetBaseClass : IDisposable
    {
        int options;
        public void SetCommandPrompt(string prompt) { }
        /// <summary>
        /// Indexes here simply count up from 1 per getter and the option objects are ignored; in
        /// Rhino the option is also offered to the user to choose.
        /// </summary>
        public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => ++options;
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => ++options;
        public int AddOptionEnumList<T>(string englishOptionName, T defaultValue) where T : struct => ++options;
        public T GetSelectedEnumValue<T>() where T : struct => default;
        public void AcceptNothing(bool enable) { }
        public void EnableTransparentCommands(bool enable) { }
        public int OptionIndex() => -1;
        /// <summary>
        /// Always Cancel here; in Rhino it gives the outcome of the last get as a command result.
        /// </summary>
        public Result CommandResult() => Result.Cancel;
        public void Dispose() { }
    }

    public class GetOption : GetBaseClass
    {
        public GetResult Get() => GetResult.Cancel;
    }

    public class GetObject : GetBaseClass
    {
        public ObjectType GeometryFilter { get; set; }
        public GeometryAttributeFilter GeometryAttributeFilter { get; set; }
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; }
        public bool DeselectAllBeforePostSelect { get; set; }
        public bool ObjectsWerePreselected => false;
        public int ObjectCount => 0;
        public void AcceptEnterWhenDone(bool enable) { }
        public void EnableClearObjectsOnEntry(bool enable) { }
        public void EnableUnselectObjectsOnExit(bool enable) { }
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }
        public virtual bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex) => true;
        public GetResult Get() => GetResult.Cancel;
        public GetResult GetMultiple(int minimumNumber, int maximumNumber) => GetResult.Cancel;
        public ObjRef[] Objects() => new ObjRef[0];
        public ObjRef Object(int index) => Objects()[index];
    }

    public class GetPointMouseEventArgs : EventArgs
    {
        public Point3d Point { get; }
        public Point WindowPoint { get; }
        public bool ShiftKeyDown { get; }
    }

    public class GetPointDrawEventArgs : EventArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
        public Point3d CurrentPoint { get; }
    }

    public class GetPoint : GetBaseClass
    {
        public event EventHandler<GetPointMouseEventArgs> MouseMove;
        public event EventHandler<GetPointDrawEventArgs> DynamicDraw;
        public Color DynamicDrawColor { get; set; }
        /// <summary>
        /// Both overloads report success without constraining anything; in Rhino later picks are
        /// held to the plane or mesh.
        /// </summary>
        public bool Constrain(Plane plane, bool allowElevator) => true;
        public bool Constrain(Mesh mesh, bool allowPickingPointOffObject) => true;
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) { }
        public void SetDefaultPoint(Point3d point) { }
        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }
        public bool InterruptMouseMove() => false;
        protected virtual void OnMouseMove(GetPointMouseEventArgs e) => MouseMove?.Invoke(this, e);
        protected virtual void OnDynamicDraw(GetPointDrawEventArgs e) => DynamicDraw?.Invoke(this, e);
        public GetResult Get() => GetResult.Cancel;
        public GetResult Get(bool onMouseUp) => GetResult.Cancel;
        public Point3d Point() => Point3d.Unset;
    }
}

namespace Rhino.UI
{
    public enum ShowMessageButton { OK = 0 }
    public enum ShowMessageIcon { Information = 0x40 }

    public static class Dialogs
    {
        /// <summary>No dialogs here: the message goes to the console.</summary>
        public static void ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) =>
            Console.WriteLine("[" + title + "] " + message);
    }
}

namespace Rhino.Runtime
{
    public static class HostUtils { }
}
