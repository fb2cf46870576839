// Rhino host example, a stand-in for the Rhino application: loads the plug-in assemblies named on
// its command line, calls OnLoad, runs each command typed on standard input (Undo and Redo step
// through the document's custom undo events) and calls OnShutdown at the end of input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace RhinoHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var plugIns = new List<PlugIn>();
            var commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in args)
            {
                var types = TypesOf(Assembly.LoadFrom(Path.GetFullPath(path))).Where(t => !t.IsAbstract).ToList();
                foreach (var t in types.Where(t => typeof(PlugIn).IsAssignableFrom(t)))
                {
                    var plugIn = (PlugIn)Activator.CreateInstance(t);
                    string error = "";
                    Console.WriteLine("Loading " + t.Name + ": " + plugIn.HostLoad(ref error) + " " + error);
                    plugIns.Add(plugIn);
                }
                foreach (var t in types.Where(t => typeof(Command).IsAssignableFrom(t)))
                {
                    var command = (Command)Activator.CreateInstance(t);
                    commands[command.EnglishName] = command;
                }
            }
            var doc = RhinoDoc.ActiveDoc;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("Command: " + line);
                if (line.Equals("Undo", StringComparison.OrdinalIgnoreCase)) Console.WriteLine(doc.Undo() ? "Undone." : "Nothing to undo.");
                else if (line.Equals("Redo", StringComparison.OrdinalIgnoreCase)) Console.WriteLine(doc.Redo() ? "Redone." : "Nothing to redo.");
                else if (commands.TryGetValue(line, out var command)) Console.WriteLine(line + ": " + command.HostRun(doc, RunMode.Interactive));
                else Console.WriteLine("Unknown command: " + line);
            }
            foreach (var plugIn in plugIns) plugIn.HostShutdown();
        }

        /// <summary>The types that load; those needing an absent assembly are left out.</summary>
        static Type[] TypesOf(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }
    }
}
