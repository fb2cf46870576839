/*
 * Loads icons from embedded resources. Bitmaps are matched by a name fragment or by a suffix, and
 * vector icons come either from a Grasshopper2 loader found by reflection or from the SVG parser
 * here. The parser sizes the canvas from the root element, then walks child elements in document
 * order, merging each element's style and attributes into the presentation it inherits before
 * drawing it through one Builder. Path data is tokenised into absolute line and cubic segments,
 * grouped one list per subpath. Any exception while an SvgIcon is built leaves it with no inner
 * icon, so it draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Eto.Drawing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace TweenerG2
{
    // Runtime SVG -> Grasshopper2.UI.Icon.Vector.VectorIcon loader.
    //
    // Subset supported:
    //   rect      -> Builder.Box
    //   circle    -> Builder.Circle
    //   ellipse   -> Builder.Ellipse
    //   line      -> Builder.Line
    //   polyline  -> Builder.Polyline  (points attribute)
    //   polygon   -> Builder.Polyline  (auto-closed)
    //   path      -> Builder.Curve     (Q -> Bow, all arcs approximated by Lin)
    //   g         -> recursive descent, presentation attributes cascade
    //
    // Presentation attributes: fill , stroke , stroke-width , fill-opacity ,
    // stroke-opacity . Colors accept whatever Eto.Drawing.Color.TryParse
    // accepts, "none" , "currentColor" , or the "gh:" / "gh-special:" prefixed
    // names which map to SpecialColour .
    //
    // Known limitations:
    //   * <text> is skipped silently.
    //   * Transform attributes on any node are ignored.
    //   * Alternate fill rules (evenodd) are ignored.
    internal static class Tinf
    {
        /// <summary>
        /// Takes the first manifest resource whose name contains the fragment, ignoring case. When
        /// the fragment occurs in several names, whichever the assembly lists first wins. Unlike
        /// GetTweenerBitmap, this throws when nothing matches or the stream cannot be opened.
        /// </summary>
        public static Bitmap GetEmbeddedResourceAsBitmap(string baseResourceName)
        {
            var asm = typeof(Tinf).Assembly;
            var full = asm.GetManifestResourceNames()
                          .FirstOrDefault(n => n.Contains(baseResourceName, StringComparison.OrdinalIgnoreCase));
            if (full == null)
                throw new InvalidOperationException(
                    "Embedded resource matching '" + baseResourceName + "' not found in " + "TweenerG2.");

            using var stream = asm.GetManifestResourceStream(full)
                            ?? throw new InvalidOperationException(
                                   "Embedded resource '" + full + "' could not be opened.");
            return new Bitmap(stream);
        }

        /// <summary>
        /// Load a PNG / JPEG by its plain <c>BaseResourceName</c>, looking it
        /// up in the Tweener assembly.
        ///
        /// Returns null rather than throwing so callers can keep their
        /// fallback path engaged when the image is missing.
        /// </summary>
        public static Bitmap GetTweenerBitmap(string baseResourceName)
        {
            // Searches the assembly that holds Tweener.TweenerG rather than this one. The name
            // must end with a dot, the base name and one of three extensions, so 'icon' matches
            // 'A.icon.png' but not 'A.myicon.png'.
            var asm = typeof(Tweener.TweenerG).Assembly;
            var full = asm.GetManifestResourceNames()
                          .FirstOrDefault(n =>
                              n.EndsWith("." + baseResourceName + ".png", StringComparison.OrdinalIgnoreCase)
                              || n.EndsWith("." + baseResourceName + ".jpg", StringComparison.OrdinalIgnoreCase)
                              || n.EndsWith("." + baseResourceName + ".jpeg", StringComparison.OrdinalIgnoreCase));
            if (full == null) return null;

            using var stream = asm.GetManifestResourceStream(full);
            return stream == null ? null : new Bitmap(stream);
        }
    }

    /// <summary>
    /// Load an SVG file (embedded as a resource in its assembly) and convert
    /// it to a Grasshopper2.UI.Icon.Vector.VectorIcon, which this icon draws.
    /// </summary>
    public sealed class SvgIcon : AbstractIcon
    {
        /// <summary>
        /// Null when no loader produced an icon; DrawInternal then draws nothing.
        /// </summary>
        private readonly VectorIcon _inner;

        public SvgIcon(string baseResourceName) : base(IconType.General)
        {
            try
            {
                // Both loaders look in the assembly that contains this code.
                var asm = typeof(Tinf).Assembly;

                // Prefer Grasshopper2's own SVG loader when it exists (looked up
                // by reflection); otherwise fall back to the local parser below.
                _inner = TryUpstream(asm, baseResourceName) ?? LoadLocal(asm, baseResourceName);
            }
            catch
            {
                // An exception from the upstream loader also lands here, so in that case the local
                // parser is never tried. XML and argument errors from FromXml end here too.
                _inner = null;
            }
        }

        /// <summary>Ask Grasshopper2.UI.Icon.Vector.SvgIcon.FromResource. Null when the type or method is absent.</summary>
        private static VectorIcon TryUpstream(System.Reflection.Assembly asm, string nameFragment)
        {
            // Type.GetType returns null instead of throwing when the assembly or the type cannot
            // be resolved.
            var t = Type.GetType("Grasshopper2.UI.Icon.Vector.SvgIcon, Grasshopper2");
            if (t == null) return null;
            // Only a public static method with exactly the (Assembly, string) signature is
            // accepted; other overloads are not picked.
            var m = t.GetMethod("FromResource", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                                null, new[] { typeof(System.Reflection.Assembly), typeof(string) }, null);
            // A result that is not a VectorIcon becomes null through the as cast, which sends the
            // constructor to the local parser.
            return m == null ? null : m.Invoke(null, new object[] { asm, nameFragment }) as VectorIcon;
        }

        private static VectorIcon LoadLocal(System.Reflection.Assembly asm, string nameFragment)
        {
            // The first name containing the fragment is taken, ignoring case and with no check of
            // the extension.
            var resName = asm.GetManifestResourceNames()
                             .FirstOrDefault(n => n.IndexOf(nameFragment, StringComparison.OrdinalIgnoreCase) >= 0);
            if (resName == null) return null;
            using var stream = asm.GetManifestResourceStream(resName);
            if (stream == null) return null;
            using var reader = new StreamReader(stream);
            // The whole resource is read as text with StreamReader's default UTF-8 and
            // byte-order-mark detection, then parsed in one go.
            return FromXml(reader.ReadToEnd());
        }

        protected override void DrawInternal(IconContext context)
        {
            _inner?.Draw(context);
        }

        // ---- XML -> Vector ------------------------------------------------

        /// <summary>Parse an SVG document (as a string) directly into a VectorIcon.</summary>
        public static VectorIcon FromXml(string svg)
        {
            if (string.IsNullOrWhiteSpace(svg))
                throw new ArgumentException("SVG content is empty.", nameof(svg));

            // Malformed XML makes XDocument.Parse throw an XmlException, which propagates to the
            // caller.
            var doc  = XDocument.Parse(svg);
            var root = doc.Root ?? throw new ArgumentException("SVG document has no root element.", nameof(svg));

            // The size becomes the Builder's canvas, so shape coordinates are read in that space.
            ReadSize(root, out int w, out int h);

            var b = new Builder(w, h);
            var pres = Pres.Default;
            // Only the root's children are walked. Presentation attributes on the root element
            // itself are never applied and do not cascade.
            ProcessChildren(root, b, pres);
            return new VectorIcon(b);
        }

        // ---- presentation -------------------------------------------------

        private struct Pres
        {
            /// <summary>
            /// The special flag travels with the paint to children, so opacity is judged against
            /// the paint actually inherited.
            /// </summary>
            public Kel Fill;
            public bool HasFill;
            public bool FillSpecial;

            public Kel Stroke;
            public bool HasStroke;
            public bool StrokeSpecial;

            /// <summary>
            /// Read from the leading number of stroke-width, with any unit dropped; it starts at 1.
            /// </summary>
            public float StrokeWidth;

            // Default is fill-only.
            public static Pres Default => new Pres
                                          {
                                              Fill        = Kel.Make(SpecialColour.DimmestGrey),
                                              HasFill     = true,
                                              FillSpecial = true,
                                              Stroke      = Kel.Make(Eto.Drawing.Colors.Black),
                                              HasStroke   = false,
                                              StrokeWidth = 1f,
                                          };
        }

        /// <summary>
        /// Pres is a struct passed by value, so changes made here reach only the returned copy and
        /// never leak into siblings or the parent. Values in the style attribute win over
        /// same-named attributes.
        /// </summary>
        private static Pres ApplyPresentation(XElement el, Pres p)
        {
            var style = ParseStyle((string)el.Attribute("style"));
            // A style declaration shadows the attribute even when both are present. Keys match
            // without regard to case inside style, but attribute names must match exactly.
            string av(string key) => style.TryGetValue(key, out var sv) ? sv : (string)el.Attribute(key);

            var fillVal = av("fill");
            // Whether the paint is special is inherited with the paint itself.
            bool fillSpecial = p.FillSpecial;
            // An absent fill keeps the inherited paint and flag. 'none' only clears HasFill,
            // leaving the inherited colour and special flag in place.
            if (fillVal != null)
            {
                fillVal = fillVal.Trim();
                if (IsNone(fillVal))                { p.HasFill = false; }
                else
                {
                    // The local copy of the flag follows the new paint, so the opacity check below
                    // sees this element's paint, not the parent's.
                    p.FillSpecial = fillSpecial = IsSpecialPaint(fillVal);
                    p.Fill     = ParsePaint(fillVal);
                    p.HasFill  = true;
                }
            }

            var stVal = av("stroke");
            bool stSpecial = p.StrokeSpecial;
            if (stVal != null)
            {
                stVal = stVal.Trim();
                if (IsNone(stVal))                  { p.HasStroke = false; }
                else
                {
                    p.StrokeSpecial = stSpecial = IsSpecialPaint(stVal);
                    p.Stroke   = ParsePaint(stVal);
                    p.HasStroke = true;
                }
            }

            var sw = av("stroke-width");
            // A stroke-width without a leading number is ignored and the inherited width stays;
            // '2px' gives 2.
            if (sw != null && TryParseLength(sw, out float swv)) p.StrokeWidth = swv;

            // Opacity applies only on plain colour paints. Special paints carry
            // an alpha of their own, so multiplying there would double-apply.
            var fo = av("fill-opacity");
            // With a plain paint of alpha 1 and fill-opacity 0.5, the new alpha is 1 × 0.5 = 0.5.
            // '50%' reads as 50 and is clamped to 1, leaving alpha unchanged. Opacities compound
            // down the tree: a group at 0.5 with a child at 0.5 gives 0.25, because the child
            // starts from the already scaled colour.
            if (fo != null && p.HasFill && !fillSpecial && TryParseLength(fo, out float fov))
                p.Fill = Kel.Make(new Color(p.Fill.Value, p.Fill.Value.A * Clamp01(fov)));

            var so = av("stroke-opacity");
            if (so != null && p.HasStroke && !stSpecial && TryParseLength(so, out float sov))
                p.Stroke = Kel.Make(new Color(p.Stroke.Value, p.Stroke.Value.A * Clamp01(sov)));

            return p;
        }

        // ---- element emission --------------------------------------------

        private static void Emit(Builder b, Pres p, bool allowFill, Action draw)
        {
            // Fill is dropped when the caller disallows it or the presentation has none, and the
            // edge is dropped when there is no stroke. A null value is handed to the Builder
            // either way.
            var fill = allowFill && p.HasFill ? Fill.Make(p.Fill) : null;
            var edge = p.HasStroke ? Edge.Make(p.Stroke, p.StrokeWidth) : null;

            // The three using scopes are disposed in reverse order as soon as draw returns, so
            // they wrap exactly one element's drawing with FillTop ordering.
            using (b.WithOrder(FillEdgeOrder.FillTop))
            using (b.WithFill(fill))
            using (b.WithEdge(edge))
                draw();
        }

        /// <summary>
        /// Later elements are drawn after earlier ones because elements are visited in document
        /// order. Names not in the switch, text included, fall through, and their children are
        /// never visited; metadata, title and style are skipped the same way.
        /// </summary>
        private static void ProcessChildren(XElement parent, Builder b, Pres inherited)
        {
            foreach (var el in parent.Elements())
            {
                var p = ApplyPresentation(el, inherited);
                switch (el.Name.LocalName)
                {
                    case "g":        ProcessChildren(el, b, p); break;
                    case "rect":     EmitRect (el, b, p);       break;
                    case "circle":   EmitCircle(el, b, p);      break;
                    case "ellipse":  EmitEllipse(el, b, p);     break;
                    case "line":     EmitLine(el, b, p);        break;
                    case "polyline": EmitPoly(el, b, p, false); break;
                    case "polygon":  EmitPoly(el, b, p, true);  break;
                    case "path":     EmitPath(el, b, p);        break;
                    case "metadata":
                    case "title":
                    case "style":
                        break;
                }
            }
        }

        /// <summary>
        /// A missing x or y reads as 0, and a zero, negative or absent width or height draws
        /// nothing. Box takes two corners, so x=2 y=3 width=10 height=4 becomes (2,3)-(12,7); rx
        /// and ry are not read.
        /// </summary>
        private static void EmitRect(XElement el, Builder b, Pres p)
        {
            float x = F(el, "x"), y = F(el, "y");
            float w = F(el, "width"), h = F(el, "height");
            if (w <= 0 || h <= 0) return;
            Emit(b, p, allowFill: true, () => b.Box(x, y, x + w, y + h));
        }

        private static void EmitCircle(XElement el, Builder b, Pres p)
        {
            // An absent r reads as 0, which skips the circle.
            float cx = F(el, "cx"), cy = F(el, "cy"), r = F(el, "r");
            if (r <= 0) return;
            Emit(b, p, allowFill: true, () => b.Circle(cx, cy, r));
        }

        private static void EmitEllipse(XElement el, Builder b, Pres p)
        {
            float cx = F(el, "cx"), cy = F(el, "cy");
            float rx = F(el, "rx"), ry = F(el, "ry");
            if (rx <= 0 || ry <= 0) return;
            Emit(b, p, allowFill: true, () => b.Ellipse(cx, cy, rx, ry));
        }

        private static void EmitLine(XElement el, Builder b, Pres p)
        {
            float x1 = F(el, "x1"), y1 = F(el, "y1");
            float x2 = F(el, "x2"), y2 = F(el, "y2");
            // A line never takes fill, and a missing coordinate reads as 0.
            Emit(b, p, allowFill: false, () => b.Line(x1, y1, x2, y2));
        }

        private static void EmitPoly(XElement el, Builder b, Pres p, bool close)
        {
            // ParsePoints drops a trailing odd number, and fewer than two points draws nothing.
            var pts = ParsePoints((string)el.Attribute("points"));
            if (pts.Count < 2) return;
            if (close) pts.Add(pts[0]);              // close the ring explicitly.

            // The repeated first point makes the last edge of a polygon explicit. Only polygons
            // may fill; polylines draw only their stroke.
            Emit(b, p, allowFill: close, () => b.Polyline(pts.ToArray()));
        }

        private static void EmitPath(XElement el, Builder b, Pres p)
        {
            // Each non-empty subpath becomes its own Curve call, and all of them share one fill
            // and edge setting.
            var subpaths = ParsePathData((string)el.Attribute("d"));
            if (subpaths.Count == 0) return;

            Emit(b, p, allowFill: true, () =>
            {
                foreach (var shapes in subpaths)
                    if (shapes.Count > 0) b.Curve(new Que(shapes.ToArray()));
            });
        }

        // ---- path data: M L H V C S Q T A Z, relative and absolute --------

        static readonly Regex PathToken = new Regex(
            @"[MmLlHhVvCcSsQqTtAaZz]|[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?",
            RegexOptions.Compiled);

        /// <summary>
        /// Tokens are command letters or numbers; commas and whitespace are simply never matched.
        /// Each loop pass either reads a new letter or re-runs the last command on further numbers,
        /// so 'L 1 2 3 4' gives two lines. Every point is stored in absolute coordinates. A command
        /// given too few numbers makes Num read past the end and throw, which aborts the whole
        /// document.
        /// </summary>
        private static List<List<IShape>> ParsePathData(string d)
        {
            var subpaths = new List<List<IShape>>();
            if (string.IsNullOrWhiteSpace(d)) return subpaths;

            var tokens = new List<string>();
            // The number pattern splits compact data, so '10-5' yields 10 and -5, and '.5.5'
            // yields .5 and .5.
            foreach (Match m in PathToken.Matches(d)) tokens.Add(m.Value);

            int i = 0;
            char cmd = '\0', prev = '\0';
            var cur   = new PointF(0, 0);      // current pen, absolute
            var start = new PointF(0, 0);      // last M, for Z
            var ctrl  = new PointF(0, 0);      // last C/S second control pt, for S reflection
            var qctl  = new PointF(0, 0);      // last Q/T control pt, for T reflection
            var segs  = new List<IShape>();

            // Hands the finished segment list to subpaths and starts a fresh one. An empty list is
            // never added, so a lone M or back-to-back Ms add no subpath.
            void Flush()
            {
                if (segs.Count > 0)
                {
                    subpaths.Add(segs);
                    segs = new List<IShape>();
                }
            }

            float Num()
            {
                return float.Parse(tokens[i++], NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            // Arc flags are single digits that may be packed with what follows: "0110" reads 0, 1, 10.
            float Flag() { var t = tokens[i]; if (t.Length == 1 || t[0] is not ('0' or '1')) return Num(); tokens[i] = t.Substring(1); return t[0] - '0'; }

            // True when the next token is a number. A command letter or the end of the tokens ends
            // the implicit repeat.
            bool MoreNums() => i < tokens.Count && !(tokens[i].Length == 1 && char.IsLetter(tokens[i][0]));

            while (i < tokens.Count)
            {
                var tok = tokens[i];
                // A number seen before any command is skipped one token at a time.
                if (tok.Length == 1 && char.IsLetter(tok[0])) { cmd = tok[0]; i++; }
                else if (cmd == 0)                            { i++; continue;    }

                // Relative points are offset from the pen as it stands at the start of the
                // segment; in C all three points share that pen.
                bool rel = char.IsLower(cmd);
                switch (char.ToUpperInvariant(cmd))
                {
                    case 'M':
                        if (MoreNums())
                        {
                            float x = Num(), y = Num();
                            cur   = rel ? new PointF(cur.X + x, cur.Y + y) : new PointF(x, y);
                            // A moveto closes off the previous subpath even without Z, so each one
                            // starts a separate curve.
                            Flush();
                            start = cur;
                            // 'M 0 0 5 5' therefore moves to (0,0) and then draws a line to (5,5),
                            // and a lowercase m keeps later pairs relative.
                            cmd   = rel ? 'l' : 'L';   // implicit lineto after first pair
                        }
                        break;

                    case 'L':
                        if (MoreNums())
                        {
                            var to = ReadPoint(Num, rel, cur);
                            segs.Add(Lin.Make(new LineF(cur, to)));
                            cur = to;
                        }
                        break;

                    case 'H':
                        if (MoreNums())
                        {
                            float x = Num();
                            // Only x changes and the pen's y is kept, so from (2,3) 'h 4' goes to
                            // (6,3).
                            var to  = new PointF(rel ? cur.X + x : x, cur.Y);
                            segs.Add(Lin.Make(new LineF(cur, to)));
                            cur = to;
                        }
                        break;

                    case 'V':
                        if (MoreNums())
                        {
                            float y = Num();
                            var to  = new PointF(cur.X, rel ? cur.Y + y : y);
                            segs.Add(Lin.Make(new LineF(cur, to)));
                            cur = to;
                        }
                        break;

                    case 'C':
                        if (MoreNums())
                        {
                            var p1 = ReadPoint(Num, rel, cur);
                            var p2 = ReadPoint(Num, rel, cur);
                            var p3 = ReadPoint(Num, rel, cur);
                            segs.Add(Bow.Make(new BezierF(cur, p1, p2, p3)));
                            // The second control point is kept so a following S can mirror it.
                            ctrl = p2; cur = p3;
                        }
                        break;

                    case 'S':
                        if (MoreNums())
                        {
                            // The control point is mirrored only when the previous command was C
                            // or S; otherwise the first control equals the pen. With the pen at
                            // (10,10) and last control (8,6), Reflect gives (12,14).
                            var p1 = char.ToUpperInvariant(prev) is 'C' or 'S'
                                ? Reflect(ctrl, cur) : cur;
                            var p2 = ReadPoint(Num, rel, cur);
                            var p3 = ReadPoint(Num, rel, cur);
                            segs.Add(Bow.Make(new BezierF(cur, p1, p2, p3)));
                            ctrl = p2; cur = p3;
                        }
                        break;

                    case 'Q':
                        if (MoreNums())
                        {
                            var qc = ReadPoint(Num, rel, cur);
                            var to = ReadPoint(Num, rel, cur);
                            // The original quadratic control is kept in qctl, so a following T
                            // mirrors that point and not one of the cubic's controls.
                            segs.Add(Bow.Make(QuadToCubic(cur, qc, to)));
                            qctl = qc; cur = to;
                        }
                        break;

                    case 'T':
                        if (MoreNums())
                        {
                            // Without a preceding Q or T the control equals the pen, which makes
                            // the segment a straight run stored as a cubic.
                            var qc = char.ToUpperInvariant(prev) is 'Q' or 'T'
                                ? Reflect(qctl, cur) : cur;
                            var to = ReadPoint(Num, rel, cur);
                            segs.Add(Bow.Make(QuadToCubic(cur, qc, to)));
                            qctl = qc; cur = to;
                        }
                        break;

                    case 'A':
                        if (MoreNums())
                        {
                            // rx ry x-axis-rotation large-arc sweep are read and ignored;
                            // the arc is approximated by a straight line to its endpoint.
                            Num(); Num(); Num(); Flag(); Flag();
                            float x = Num(), y = Num();
                            // A relative endpoint is added to the pen, just as for L.
                            var to  = rel ? new PointF(cur.X + x, cur.Y + y) : new PointF(x, y);
                            segs.Add(Lin.Make(new LineF(cur, to)));
                            cur = to;
                        }
                        break;

                    case 'Z':
                        // The closing edge is added only when the pen is away from the subpath
                        // start, so a path that already returned gets no zero-length line. Later
                        // relative commands measure from the restored start, in a new subpath.
                        if (!cur.Equals(start)) segs.Add(Lin.Make(new LineF(cur, start)));
                        cur = start;
                        Flush();
                        // Z takes no numbers: a stray one after it is skipped, so the loop moves on.
                        if (MoreNums()) i++;
                        break;

                    // Unsupported command -- advance past it.
                    default:
                        i++;
                        break;
                }
                // Stores the command just run, including its case, so S and T can tell whether the
                // last segment was a curve of the matching kind.
                prev = cmd;
            }

            // The trailing subpath is kept as drawn; it is not closed here.
            Flush();
            return subpaths;
        }

        /// <summary>
        /// Each call reads x and then y through the caller's Num, advancing the shared token index
        /// by two.
        /// </summary>
        private static PointF ReadPoint(Func<float> num, bool rel, PointF cur)
        {
            float x = num(), y = num();
            return rel ? new PointF(cur.X + x, cur.Y + y) : new PointF(x, y);
        }

        /// <summary>
        /// Vector.Bow takes a cubic BezierF; SVG also speaks quadratics. Elevate a quad to the
        /// equivalent cubic -- no shape information lost.
        /// </summary>
        private static BezierF QuadToCubic(PointF p0, PointF qc, PointF p1)
        {
            // For p0 (0,0), qc (3,3) and p1 (6,0), the controls come out at c1 (2,2) and c2 (4,2):
            // each endpoint moves two thirds of the way toward the quadratic control.
            const float two3 = 2f / 3f;
            var c1 = new PointF(p0.X + two3 * (qc.X - p0.X), p0.Y + two3 * (qc.Y - p0.Y));
            var c2 = new PointF(p1.X + two3 * (qc.X - p1.X), p1.Y + two3 * (qc.Y - p1.Y));
            return new BezierF(p0, c1, c2, p1);
        }

        // ---- paint parsing ------------------------------------------------

        private static bool IsNone(string s) =>
            string.Equals(s, "none", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True for "gh:" / "gh-special:" prefixed values and for currentColor,
        /// all of which map to a SpecialColour.
        /// </summary>
        private static bool IsSpecialPaint(string s) =>
            s.StartsWith(SpecialPrefixShort, StringComparison.OrdinalIgnoreCase)
         || s.StartsWith(SpecialPrefixLong,  StringComparison.OrdinalIgnoreCase)
         || string.Equals(s, "currentColor", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// currentColor maps to the same special grey as the default fill. Prefixed values take the
        /// text after the first colon as an enum name, ignoring case, so 'gh: dimmestgrey' resolves
        /// to SpecialColour.DimmestGrey.
        /// </summary>
        private static Kel ParsePaint(string s)
        {
            s = s.Trim();
            if (string.Equals(s, "currentColor", StringComparison.OrdinalIgnoreCase))
                return Kel.Make(SpecialColour.DimmestGrey);

            if (IsSpecialPaint(s))
            {
                var raw = s.Substring(s.IndexOf(':') + 1).Trim();
                // An unknown name and the FakeOut value both fall to DeepPink.
                return Enum.TryParse<SpecialColour>(raw, ignoreCase: true, out var sc) && sc != SpecialColour.FakeOut
                    ? Kel.Make(sc)
                    : /* visibly wrong on purpose so bad swatches get noticed. */
                       Kel.Make(Eto.Drawing.Colors.DeepPink);
            }

            if (Eto.Drawing.Color.TryParse(s, out var et))
                return Kel.Make(et);

            // Any text Eto cannot parse as a colour also becomes DeepPink, so one bad value never
            // stops the icon from loading.
            return Kel.Make(Eto.Drawing.Colors.DeepPink);
        }

        // ---- helpers -----------------------------------------------------

        private static Dictionary<string, string> ParseStyle(string style)
        {
            // Splits on ';' and then on the first ':' of each declaration, so 'fill: red;
            // stroke:none' gives fill→red and stroke→none. A declaration with no key or no value
            // is dropped, and a repeated key keeps its last value.
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(style)) return d;
            foreach (var decl in style.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon <= 0) continue;
                var k = decl.Substring(0, colon).Trim();
                var v = decl.Substring(colon + 1).Trim();
                if (k.Length > 0 && v.Length > 0) d[k] = v;
            }
            return d;
        }

        private static List<PointF> ParsePoints(string s)
        {
            var pts = new List<PointF>();
            if (string.IsNullOrWhiteSpace(s)) return pts;
            // Pairs numbers in order whatever the separators are: '1,2 3,4 5' gives (1,2) and
            // (3,4), and the odd 5 is dropped.
            var nums = Regex.Matches(s, @"[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?");
            for (int i = 0; i + 1 < nums.Count; i += 2)
            {
                float x = float.Parse(nums[i    ].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                float y = float.Parse(nums[i + 1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                pts.Add(new PointF(x, y));
            }
            return pts;
        }

        // F -> float with default 0 and no exceptions -- used on numeric geometry
        // attributes.
        private static float F(XElement el, string name, float fallback = 0f) =>
            TryParseLength((string)el.Attribute(name), out float v) ? v : fallback;

        // TryParseLength keeps unit handling out of call sites. Only the leading
        // number is read; any unit suffix ("px", "em", "%" etc.) is ignored.
        private static bool TryParseLength(string s, out float value)
        {
            // Matches only at the start of the trimmed text, so ' 12.5px' gives 12.5 and 'auto'
            // fails, leaving value at 0.
            value = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;
            var m = Regex.Match(s.Trim(), @"^[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?");
            return m.Success && float.TryParse(m.Value, NumberStyles.Float,
                                               CultureInfo.InvariantCulture, out value);
        }

        private static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;

        /// <summary>
        /// A viewBox with exactly four numbers sets the size from its third and fourth numbers,
        /// rounded and at least 1, and ignores its offset; '0 0 23.6 0.2' gives 24 by 1. Otherwise
        /// the width and height attributes are read the same way, and each falls back to 24 on its
        /// own.
        /// </summary>
        private static void ReadSize(XElement root, out int width, out int height)
        {
            var vb = (string)root.Attribute("viewBox");
            if (!string.IsNullOrWhiteSpace(vb))
            {
                var nums = Regex.Matches(vb, @"[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?");
                if (nums.Count == 4)
                {
                    width  = Math.Max(1, (int)Math.Round(double.Parse(nums[2].Value, CultureInfo.InvariantCulture)));
                    height = Math.Max(1, (int)Math.Round(double.Parse(nums[3].Value, CultureInfo.InvariantCulture)));
                    return;
                }
            }

            width  = TryParseLength((string)root.Attribute("width" ), out float w) ? Math.Max(1, (int)Math.Round(w)) : 24;
            height = TryParseLength((string)root.Attribute("height"), out float h) ? Math.Max(1, (int)Math.Round(h)) : 24;
        }

        /// <summary>
        /// The result lies as far past about as ctrl lies before it.
        /// </summary>
        private static PointF Reflect(PointF ctrl, PointF about) =>
            new PointF(2 * about.X - ctrl.X, 2 * about.Y - ctrl.Y);

        /// <summary>
        /// IsSpecialPaint matches these prefixes without regard to case, and ParsePaint cuts at the
        /// first colon for both.
        /// </summary>
        private const string SpecialPrefixShort = "gh:";
        private const string SpecialPrefixLong  = "gh-special:";
    }
}
