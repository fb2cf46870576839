using Grasshopper2.Components;
using Rhino.Geometry;

namespace TweenerG2
{
    public static class DataAccessExtensions
    {
        /// <summary>Reads a transform input; false when it holds none.</summary>
        public static bool GetTransform(this IDataAccess access, int index, ref Transform x)
        {
            if (!access.GetItem(index, out Transform t)) return false;
            x = t;
            return true;
        }
    }
}
