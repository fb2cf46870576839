// Stand-in for RhinoApp: the command line is the console.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void WriteLine(string format, object arg0, object arg1) => Console.WriteLine(format, arg0, arg1);
        public static void Write(string message) => Console.Write(message);
        public static void Wait() { }
        public static bool IsRunningAutomated => false;
        public static bool IsRunningHeadless => false;
    }
}
