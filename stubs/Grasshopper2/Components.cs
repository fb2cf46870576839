// Stand-in for Grasshopper 2's components: names, input and output adders whose Set(...) gives
// the defaults, data access (items, twigs, errors, warnings, the solution's token), pears with
// metadata and gradients. Inputs, Outputs, Messages and HostSolve are the host's side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace GrasshopperIO
{
    public interface IReader { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IoIdAttribute : Attribute
    {
        public IoIdAttribute(string id) { Id = new Guid(id); }
        public Guid Id { get; }
    }
}

// Namespaces the components import; nothing in them is called.
namespace Grasshopper2.Documentation { static class Documentation { } }
namespace Grasshopper2.Utilities { static class Utilities { } }

namespace Grasshopper2.Doc
{
    public enum ObjectDisplay { Default, Name, Nickname, Hidden }
}

namespace Grasshopper2.UI
{
    public enum Rank { Hidden, S00_Alpha, Secondary, Primary }

    public sealed class Nomen
    {
        /// <summary>
        /// Only the name is kept. The info, chapter, section, position and rank are ignored here,
        /// unlike Grasshopper 2, where the nomen carries them.
        /// </summary>
        public Nomen(string name, string info, string chapter, string section, int position = 0, Rank rank = Rank.Secondary)
        {
            Name = name;
        }
        public string Name { get; }
    }
}

namespace Grasshopper2.Parameters
{
    public enum Access { Item, List, Tree }
    public enum Requirement { Mandatory, Required, Optional }

    /// <summary>An input or output: its defaults (from Set) and the data it holds.</summary>
    public class Parameter
    {
        internal Parameter(string name, string nickName, Access access) { Name = name; Access = access; }
        public string Name { get; }
        public Access Access { get; }
        public ObjectDisplay Display { get; set; }
        public List<object> Defaults { get; } = new List<object>();
        public List<object> Data { get; } = new List<object>();

        /// <summary>The default values; an array given as the one value counts as its items.</summary>
        public void Set(params object[] values)
        {
            Defaults.Clear();
            if (values.Length == 1 && values[0] is IEnumerable e && !(values[0] is string) && values[0].GetType().IsArray) Defaults.AddRange(e.Cast<object>());
            else Defaults.AddRange(values);
        }
    }
}

namespace Grasshopper2.Parameters.Standard
{
    public sealed class CurveParameter : Parameter
    {
        internal CurveParameter(string name, string nickName, Access access) : base(name, nickName, access) { }
    }
}

namespace Grasshopper2.Data
{
    public sealed class Twig<T>
    {
        internal Twig(T[] items) { Items = items; }
        public T[] Items { get; }
    }

    public sealed class Pear
    {
        internal Pear(object item, Meta.MetaData meta) { Item = item; Meta = meta; }
        public object Item { get; }
        public Meta.MetaData Meta { get; }
        public override string ToString() => Item + " " + Meta;
    }

    public static class Garden
    {
        public static Pear Pear(object item, Meta.MetaData meta) => new Pear(item, meta);
    }
}

namespace Grasshopper2.Data.Meta
{
    public readonly struct MetaName
    {
        public MetaName(string name) { Name = name; }
        public string Name { get; }
    }

    public readonly struct MetaValue
    {
        MetaValue(object value) { Value = value; }
        public object Value { get; }
        public static bool TryCreate(object value, out MetaValue result, out string error)
        {
            bool ok = value is bool || value is int || value is double || value is string;
            result = ok ? new MetaValue(value) : default;
            error = ok ? null : "Metadata cannot hold a " + value?.GetType().Name;
            return ok;
        }
    }

    public sealed class MetaData
    {
        public MetaData(params (MetaName, MetaValue)[] entries) { Entries = entries; }
        public (MetaName, MetaValue)[] Entries { get; }
        public override string ToString() => "{" + string.Join(", ", Entries.Select(e => e.Item1.Name + "=" + e.Item2.Value)) + "}";
    }
}

namespace Grasshopper2.Components
{
    public class Solution
    {
        internal Solution(CancellationToken token) { Token = token; }
        public CancellationToken Token { get; }
    }

    public interface IDataAccess
    {
        Solution Solution { get; }
        bool GetItem<T>(int index, out T value);
        bool GetTwig<T>(int index, out Twig<T> twig);
        void SetItem(int index, object value);
        void SetTwig<T>(int index, IEnumerable<T> values);
        void AddError(string title, string text);
        void AddWarning(string title, string text);
    }

    public class InputAdder
    {
        readonly List<Parameter> list;
        internal InputAdder(List<Parameter> list) { this.list = list; }
        T Add<T>(T p) where T : Parameter { list.Add(p); return p; }
        Parameter Add(string name, string nick, Access access) => Add(new Parameter(name, nick, access));
        public CurveParameter AddCurve(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(new CurveParameter(name, nick, access));
        public Parameter AddGeneric(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddInteger(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddNumber(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddBoolean(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddText(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddMesh(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddSurface(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddInterval(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddTransform(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
        public Parameter AddGradient(string name, string nick, string info, Access access, Requirement requirement = Requirement.Mandatory) => Add(name, nick, access);
    }

    public class OutputAdder
    {
        readonly List<Parameter> list;
        internal OutputAdder(List<Parameter> list) { this.list = list; }
        Parameter Add(string name, string nick, Access access) { var p = new Parameter(name, nick, access); list.Add(p); return p; }
        public Parameter AddGeneric(string name, string nick, string info, Access access) => Add(name, nick, access);
        public Parameter AddMesh(string name, string nick, string info, Access access) => Add(name, nick, access);
        public Parameter AddCurve(string name, string nick, string info, Access access) => Add(name, nick, access);
        public Parameter AddPolyline(string name, string nick, string info, Access access) => Add(name, nick, access);
        public Parameter AddInteger(string name, string nick, string info, Access access) => Add(name, nick, access);
        public Parameter AddText(string name, string nick, string info, Access access) => Add(name, nick, access);
        public Parameter AddDateTime(string name, string nick, string info, Access access) => Add(name, nick, access);
    }

    public class ModularInputAdder
    {
        readonly List<Parameter> list;
        internal ModularInputAdder(List<Parameter> list) { this.list = list; RegularAdder = new InputAdder(list); }
        public InputAdder RegularAdder { get; }
        public Parameter this[int index] => list[index];
    }

    public class ModularOutputAdder
    {
        internal ModularOutputAdder(List<Parameter> list) { RegularAdder = new OutputAdder(list); }
        public OutputAdder RegularAdder { get; }
    }

    public abstract class Component
    {
        readonly List<Parameter> inputs = new List<Parameter>(), outputs = new List<Parameter>();

        protected Component(Nomen nomen)
        {
            Nomen = nomen;
            AddParameters(inputs, outputs);
        }

        /// <summary>
        /// This constructor reads nothing from the reader and registers no inputs or outputs, so
        /// such a component has empty Inputs and Outputs and a null Nomen. Grasshopper 2 restores
        /// the component from the file at this point.
        /// </summary>
        protected Component(GrasshopperIO.IReader reader) { }

        public Nomen Nomen { get; }
        protected virtual IIcon IconInternal => null;
        public IReadOnlyList<Parameter> Inputs => inputs;
        public IReadOnlyList<Parameter> Outputs => outputs;
        public List<(string Level, string Title, string Text)> Messages { get; } = new List<(string, string, string)>();

        internal virtual void AddParameters(List<Parameter> inputs, List<Parameter> outputs)
        {
            AddInputs(new InputAdder(inputs));
            AddOutputs(new OutputAdder(outputs));
        }

        protected virtual void AddInputs(InputAdder inputs) { }
        protected virtual void AddOutputs(OutputAdder outputs) { }
        protected abstract void Process(IDataAccess access);

        /// <summary>Host side: solves once with the inputs' data, or their defaults where they have none.</summary>
        public void HostSolve(CancellationToken token = default)
        {
            Messages.Clear();
            foreach (var o in outputs) o.Data.Clear();
            // Process runs exactly once here, taking the first item of each input. Grasshopper 2
            // runs it once per item when inputs have item access.
            Process(new DataAccess(this, token));
        }

        sealed class DataAccess : IDataAccess
        {
            readonly Component c;
            internal DataAccess(Component c, CancellationToken token) { this.c = c; Solution = new Solution(token); }
            public Solution Solution { get; }
            List<object> Data(int i) => c.inputs[i].Data.Count > 0 ? c.inputs[i].Data : c.inputs[i].Defaults;

            public bool GetItem<T>(int index, out T value)
            {
                var data = Data(index);
                value = default;
                // Only an item that already is a T is returned, and no conversion is tried.
                // Grasshopper 2 converts between compatible types before giving up.
                if (data.Count == 0 || !(data[0] is T t)) return false;
                value = t;
                return true;
            }

            public bool GetTwig<T>(int index, out Twig<T> twig)
            {
                twig = new Twig<T>(Data(index).OfType<T>().ToArray());
                return true;
            }

            public void SetItem(int index, object value) => c.outputs[index].Data.Add(value);
            public void SetTwig<T>(int index, IEnumerable<T> values) => c.outputs[index].Data.AddRange(values.Cast<object>());
            public void AddError(string title, string text) => c.Messages.Add(("Error", title, text));
            public void AddWarning(string title, string text) => c.Messages.Add(("Warning", title, text));
        }
    }

    public abstract class ModularComponent : Component
    {
        protected ModularComponent(Nomen nomen) : base(nomen) { }
        protected ModularComponent(GrasshopperIO.IReader reader) : base(reader) { }

        internal override void AddParameters(List<Parameter> inputs, List<Parameter> outputs)
        {
            AddInputs(new ModularInputAdder(inputs));
            AddOutputs(new ModularOutputAdder(outputs));
        }

        protected abstract void AddInputs(ModularInputAdder inputs);
        protected abstract void AddOutputs(ModularOutputAdder outputs);
    }
}
