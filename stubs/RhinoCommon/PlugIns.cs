// Stand-in for Rhino's plug-in base class.
namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
    }
}
