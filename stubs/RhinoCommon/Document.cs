// Stand-in for the Rhino document: a real object table (add, find, delete), custom undo events
// kept in a list, and views and viewports that only hold their state (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectType : uint { None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, AnyObject = 0xFFFFFFFF }

    public class ObjectAttributes
    {
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class RhinoObject
    {
        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc; Geometry = geometry; Attributes = attributes ?? new ObjectAttributes(); Id = Guid.NewGuid();
        }
        public Guid Id { get; }
        public RhinoDoc Document { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
        readonly RhinoDoc doc;
        readonly List<RhinoObject> objects = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }
        public int Count => objects.Count;
        public Guid Add(GeometryBase geometry) => Add(geometry, null);
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var o = new RhinoObject(doc, geometry.Duplicate(), attributes);
            objects.Add(o);
            return o.Id;
        }
        public Guid AddCurve(Curve curve) => Add(curve);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddMesh(Mesh mesh) => Add(mesh);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public RhinoObject Find(Guid id) => objects.FirstOrDefault(o => o.Id == id);
        public bool Delete(Guid objectId, bool quiet) => objects.RemoveAll(o => o.Id == objectId) > 0;
        public IEnumerable<RhinoObject> GetObjectList(Type type) => objects.Where(o => type.IsInstanceOfType(o.Geometry)).ToList();
    }

    public class ViewTable
    {
        internal ViewTable() { }
        public RhinoView ActiveView { get; } = new RhinoView();
        public int RedrawCount { get; private set; }
        /// <summary>
        /// Only counts calls. RhinoCommon's Redraw redraws the views.
        /// </summary>
        public void Redraw() => RedrawCount++;
    }
}

namespace Rhino
{
    public partial class RhinoDoc
    {
        static RhinoDoc active;
        RhinoDoc() { Objects = new DocObjects.Tables.ObjectTable(this); }
        public static RhinoDoc ActiveDoc => active ??= new RhinoDoc();
        public DocObjects.Tables.ObjectTable Objects { get; }
        public DocObjects.Tables.ViewTable Views { get; } = new DocObjects.Tables.ViewTable();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
}

namespace Rhino.Display
{
    public class RhinoView
    {
        internal RhinoView() { }
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
    }

    public class RhinoViewport
    {
        internal RhinoViewport() { }
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.FindByName("Wireframe");
        public bool ConstructionGridVisible { get; set; } = true;
        public Point3d CameraLocation { get; private set; } = new Point3d(0, 0, 100);
        public Vector3d CameraDirection { get; private set; } = new Vector3d(0, 0, -1);
        public Point3d CameraTarget { get; private set; }
        /// <summary>
        /// Empty here. RhinoCommon saves the current projection so it can be restored.
        /// </summary>
        public void PushViewProjection() { }
        public bool SetToPlanView(Point3d planeOrigin, Vector3d planeXaxis, Vector3d planeYaxis, bool setConstructionPlane)
        {
            // The camera location stays put and setConstructionPlane is ignored. RhinoCommon also
            // moves the camera and can set the construction plane.
            CameraTarget = planeOrigin; CameraDirection = -Vector3d.CrossProduct(planeXaxis, planeYaxis);
            return true;
        }
        /// <summary>
        /// The update flags are ignored, so each setter changes only its own value. RhinoCommon
        /// moves the other point too when the flag asks for it.
        /// </summary>
        public void SetCameraTarget(Point3d target, bool updateCameraLocation) => CameraTarget = target;
        public void SetCameraLocation(Point3d location, bool updateTargetLocation) => CameraLocation = location;
        public void SetCameraDirection(Vector3d direction, bool updateTargetLocation) => CameraDirection = direction;
        /// <summary>
        /// Only recentres the target. Nothing is zoomed, unlike RhinoCommon.
        /// </summary>
        public bool ZoomBoundingBox(BoundingBox box) { CameraTarget = box.Center; return box.IsValid; }
        public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength) => true;
    }

    public class DisplayModeDescription
    {
        static readonly Dictionary<string, DisplayModeDescription> modes =
            new[] { "Wireframe", "Shaded", "Rendered" }.ToDictionary(n => n, n => new DisplayModeDescription { EnglishName = n });
        public string EnglishName { get; private set; }
        public bool ShadedPipelineRequired { get; set; }
        public static DisplayModeDescription FindByName(string englishName) => modes.TryGetValue(englishName, out var m) ? m : null;
    }
}
