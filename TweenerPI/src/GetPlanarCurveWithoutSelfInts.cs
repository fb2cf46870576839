using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;

namespace TweenerPI
{
    /// <summary>
    /// Custom GetObject that disallows curves
    /// with self-intersections.
    /// </summary>
    class GetPlanarCurveWithoutSelfInts : GetObject
    {
        /// <summary>
        /// Only closed curves reach the custom filter below, and Enter ends the selection.
        /// </summary>
        public GetPlanarCurveWithoutSelfInts()
        {
            // Limit selecting to curve objects, 
            GeometryFilter = ObjectType.Curve;

            // Limit curve selecting to closed curves
            GeometryAttributeFilter = GeometryAttributeFilter.ClosedCurve;

            // Let the user finish the selection with Enter.
            AcceptEnterWhenDone(true);
        }

        /// <summary>
        /// Method that applies a custom curve selection filter.
        /// </summary>
        public override bool CustomGeometryFilter(RhinoObject rhObject,
          GeometryBase geometry, ComponentIndex componentIndex)
        {
            // Any non-curve geometry is rejected before the curve checks run.
            if (!(geometry is Curve crv))
                return false; // Limits selection to curves

            // The validity log is printed so the user can see why a curve was refused.
            if (!crv.IsValidWithLog(out var log))
            {
                RhinoApp.WriteLine("Invalid curve detected: " + log);
                return false;
            }

            // The tween works only in the world XY plane, so curves in other planes are rejected.
            if (!crv.IsInPlane(Plane.WorldXY))
            {
                RhinoApp.WriteLine("The input curves must be planar and in the world XY plane. Please project your input curves to the XY plane.");
                return false;
            }

            // Use RhinoCommon to find self-intersections of the curve
            var events = Intersection.CurveSelf(crv, rhObject.Document.ModelAbsoluteTolerance);

            // If any exist, return false to filter out this curve
            if (events.Count > 0)
            {
                RhinoApp.WriteLine("One of the curves has self-intersections. We can't tween very well in this case.");
                return false;
            }

            // Return true to allow this curve to be a valid selection.
            return true;
        }
    }
}
