// Stand-in for Rhino commands and custom undo. HostRun is the host's side of running a command.
using System;
using System.Collections.Generic;
using Rhino.PlugIns;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, ExitRhino = 0x0FFFFFFF }

    public enum RunMode { Interactive = 0, Scripted = 1 }

    public class CustomUndoEventArgs : EventArgs
    {
        internal CustomUndoEventArgs(RhinoDoc doc, object tag) { Document = doc; Tag = tag; }
        public RhinoDoc Document { get; }
        public object Tag { get; }
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        protected virtual string CommandContextHelpUrl => "";
        public PlugIn PlugIn => PlugIn.Find(GetType().Assembly);
        /// <summary>
        /// Always false in this stub. In RhinoCommon it is true while the command runs from a
        /// script runner command.
        /// </summary>
        protected static bool InScriptRunnerCommand() => false;
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        public Result HostRun(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino
{
    public partial class RhinoDoc
    {
        readonly List<(string, EventHandler<Commands.CustomUndoEventArgs>, object)> undo = new List<(string, EventHandler<Commands.CustomUndoEventArgs>, object)>();
        readonly List<(string, EventHandler<Commands.CustomUndoEventArgs>, object)> redo = new List<(string, EventHandler<Commands.CustomUndoEventArgs>, object)>();
        bool undoing;

        /// <summary>Keeps the event; while an undo runs, what its handler adds is the redo step.</summary>
        public bool AddCustomUndoEvent(string description, EventHandler<Commands.CustomUndoEventArgs> handler, object tag)
        {
            (undoing ? redo : undo).Add((description, handler, tag));
            return true;
        }

        public bool Undo() => Step(undo, true);
        public bool Redo() => Step(redo, false);

        bool Step(List<(string, EventHandler<Commands.CustomUndoEventArgs>, object)> from, bool isUndo)
        {
            if (from.Count == 0) return false;
            var (_, handler, tag) = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            undoing = isUndo;
            try { handler(this, new Commands.CustomUndoEventArgs(this, tag)); }
            finally { undoing = false; }
            return true;
        }
    }
}
