// Stand-in for Grasshopper 2's icons: bitmap icons, and vector icons whose Builder records each
// shape it is given (with its fill and edge) instead of drawing it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Eto.Drawing;

namespace Grasshopper2.UI.Icon
{
    public enum IconType { General }

    public class IconContext { }

    public interface IIcon
    {
        void Draw(IconContext context);
    }

    public abstract class AbstractIcon : IIcon
    {
        protected AbstractIcon(IconType type) { }
        /// <summary>
        /// Nothing is drawn for any icon in this stub, because both DrawInternal bodies are empty,
        /// whereas Grasshopper 2 icons paint themselves into the given context.
        /// </summary>
        public void Draw(IconContext context) => DrawInternal(context);
        protected abstract void DrawInternal(IconContext context);
        /// <summary>
        /// The bitmaps are ignored in this stub, so every call returns an icon that draws nothing,
        /// while Grasshopper 2 builds the icon from them.
        /// </summary>
        public static IIcon FromBitmap(params Bitmap[] bitmaps) => new BitmapIcon();

        sealed class BitmapIcon : AbstractIcon
        {
            internal BitmapIcon() : base(IconType.General) { }
            protected override void DrawInternal(IconContext context) { }
        }
    }
}

namespace Grasshopper2.UI.Icon.Vector
{
    public enum SpecialColour { FakeOut, DimmestGrey, DimGrey, Grey, BrightGrey, Black, White }

    public enum FillEdgeOrder { FillTop, EdgeTop }

    /// <summary>A plain colour or a special one.</summary>
    public sealed class Kel
    {
        Kel(Color value, string name) { Value = value; this.name = name; }
        readonly string name;
        public Color Value { get; }
        public static Kel Make(Color colour) => new Kel(colour, colour.ToHex(true));
        public static Kel Make(SpecialColour colour) => new Kel(Colors.Gray, colour.ToString());
        public override string ToString() => name;
    }

    public sealed class Fill
    {
        Fill(Kel colour) { Colour = colour; }
        public Kel Colour { get; }
        public static Fill Make(Kel colour) => new Fill(colour);
        public override string ToString() => "fill " + Colour;
    }

    public sealed class Edge
    {
        Edge(Kel colour, float width) { Colour = colour; Width = width; }
        public Kel Colour { get; }
        public float Width { get; }
        public static Edge Make(Kel colour, float width) => new Edge(colour, width);
        public override string ToString() => "edge " + Colour + " " + Width.ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct LineF
    {
        public LineF(PointF a, PointF b) { A = a; B = b; }
        public PointF A { get; }
        public PointF B { get; }
    }

    public readonly struct BezierF
    {
        public BezierF(PointF a, PointF b, PointF c, PointF d) { Points = new[] { a, b, c, d }; }
        public PointF[] Points { get; }
    }

    public interface IShape { }

    public sealed class Lin : IShape
    {
        readonly LineF line;
        Lin(LineF line) { this.line = line; }
        public static Lin Make(LineF line) => new Lin(line);
        public override string ToString() => "L " + Builder.Format(line.A, line.B);
    }

    public sealed class Bow : IShape
    {
        readonly BezierF bezier;
        Bow(BezierF bezier) { this.bezier = bezier; }
        public static Bow Make(BezierF bezier) => new Bow(bezier);
        public override string ToString() => "C " + Builder.Format(bezier.Points);
    }

    /// <summary>A chain of segments.</summary>
    public sealed class Que
    {
        public Que(IShape[] shapes) { Shapes = shapes; }
        public IShape[] Shapes { get; }
    }

    /// <summary>Records the shapes of a vector icon, each with the fill and edge in force.</summary>
    public sealed class Builder
    {
        Fill fill;
        Edge edge;
        FillEdgeOrder order;

        public Builder(int width, int height) { }
        public List<string> Shapes { get; } = new List<string>();

        public IDisposable WithFill(Fill f) { var old = fill; fill = f; return new Scope(() => fill = old); }
        public IDisposable WithEdge(Edge e) { var old = edge; edge = e; return new Scope(() => edge = old); }
        public IDisposable WithOrder(FillEdgeOrder o) { var old = order; order = o; return new Scope(() => order = old); }

        public void Box(float x0, float y0, float x1, float y1) => Record("Box " + Format(x0, y0, x1, y1));
        public void Circle(float cx, float cy, float r) => Record("Circle " + Format(cx, cy, r));
        public void Ellipse(float cx, float cy, float rx, float ry) => Record("Ellipse " + Format(cx, cy, rx, ry));
        public void Line(float x0, float y0, float x1, float y1) => Record("Line " + Format(x0, y0, x1, y1));
        public void Polyline(PointF[] points) => Record("Polyline " + Format(points));
        public void Curve(Que que) => Record("Curve " + string.Join(" ", que.Shapes.Select(s => s.ToString())));

        void Record(string shape) => Shapes.Add(shape + " | " + (fill?.ToString() ?? "no fill") + " | " + (edge?.ToString() ?? "no edge"));

        internal static string Format(params float[] v) => string.Join(",", v.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        internal static string Format(params PointF[] p) => string.Join(" ", p.Select(q => Format(q.X, q.Y)));

        sealed class Scope : IDisposable
        {
            readonly Action undo;
            internal Scope(Action undo) { this.undo = undo; }
            public void Dispose() => undo();
        }
    }

    public sealed class VectorIcon : AbstractIcon
    {
        public VectorIcon(Builder builder) : base(IconType.General) { Shapes = builder.Shapes.ToList(); }
        public IReadOnlyList<string> Shapes { get; }
        protected override void DrawInternal(IconContext context) { }
    }
}
