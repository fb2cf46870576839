// Stand-in for RhinoApp: the command line is the console.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void WriteLine(string format, object arg0, object arg1) => Console.WriteLine(format, arg0, arg1);
        public static void Write(string message) => Console.Write(message);
        /// <summary>
        /// Does nothing in this stub, whereas in Rhino it pauses so that pending window messages
        /// are processed.
        /// </summary>
        public static void Wait() { }
        public static bool IsRunningAutomated => false;
        public static bool IsRunningHeadless => false;
        public static UI.ToolbarFileCollection ToolbarFiles { get; } = new UI.ToolbarFileCollection();
    }
}

namespace Rhino.UI
{
    public class ToolbarFile
    {
        internal ToolbarFile(string path) { Path = path; }
        public string Path { get; }
    }

    public class ToolbarFileCollection
    {
        internal ToolbarFileCollection() { }

        /// <summary>Reads a toolbar (.rui) file and reports the toolbars and buttons it holds.</summary>
        public ToolbarFile Open(string path)
        {
            var doc = XDocument.Load(path);
            foreach (var bar in doc.Descendants("tool_bar"))
                RhinoApp.WriteLine("Toolbar '" + bar.Element("text")?.Value.Trim() + "' opened with " + bar.Elements("tool_bar_item").Count() + " buttons from " + path);
            return new ToolbarFile(path);
        }
    }
}
