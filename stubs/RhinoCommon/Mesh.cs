// Stand-in for RhinoCommon's Mesh: vertices, faces, vertex colours, texture coordinates and the
// naked-edge loops, as the Tweener code calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsQuad => C != D;
    }

    public class MeshVertexList : IEnumerable<Point3f>
    {
        internal readonly List<Point3f> items = new List<Point3f>();
        public int Count => items.Count;
        public Point3f this[int index] { get => items[index]; set => items[index] = value; }
        public int Add(float x, float y, float z) { items.Add(new Point3f(x, y, z)); return items.Count - 1; }
        public int Add(double x, double y, double z) => Add((float)x, (float)y, (float)z);
        public int Add(Point3d p) => Add(p.X, p.Y, p.Z);
        public bool SetVertex(int index, Point3d p) { items[index] = new Point3f((float)p.X, (float)p.Y, (float)p.Z); return true; }
        public IEnumerator<Point3f> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        internal readonly List<MeshFace> items = new List<MeshFace>();
        public int Count => items.Count;
        public MeshFace this[int index] => items[index];
        public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
        public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));
        public int AddFace(MeshFace f) { items.Add(f); return items.Count - 1; }
        public IEnumerator<MeshFace> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexColorList : IEnumerable<Color>
    {
        internal readonly List<Color> items = new List<Color>();
        public int Count => items.Count;
        public Color this[int index] { get => items[index]; set => items[index] = value; }
        public int Add(Color c) { items.Add(c); return items.Count - 1; }
        public void Clear() => items.Clear();
        public IEnumerator<Color> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshTextureCoordinateList : IEnumerable<Point2f>
    {
        internal readonly List<Point2f> items = new List<Point2f>();
        public int Count => items.Count;
        public Point2f this[int index] { get => items[index]; set => items[index] = value; }
        public int Add(double s, double t) { items.Add(new Point2f(s, t)); return items.Count - 1; }
        public void Clear() => items.Clear();
        public IEnumerator<Point2f> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Mesh : GeometryBase
    {
        public Mesh() { }
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public MeshVertexColorList VertexColors { get; } = new MeshVertexColorList();
        public MeshTextureCoordinateList TextureCoordinates { get; } = new MeshTextureCoordinateList();

        public override bool IsValid => Vertices.Count > 0 && Faces.Count > 0 &&
            Faces.All(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < Vertices.Count));

        /// <summary>A grid of quads over the plane's area.</summary>
        public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
        {
            var m = new Mesh();
            for (int j = 0; j <= yCount; j++)
                for (int i = 0; i <= xCount; i++)
                    m.Vertices.Add(plane.PointAt(xInterval.ParameterAt(i / (double)xCount), yInterval.ParameterAt(j / (double)yCount)));
            for (int j = 0; j < yCount; j++)
                for (int i = 0; i < xCount; i++)
                    m.Faces.AddFace(j * (xCount + 1) + i, j * (xCount + 1) + i + 1, (j + 1) * (xCount + 1) + i + 1, (j + 1) * (xCount + 1) + i);
            return m;
        }

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Vertices.items.AddRange(Vertices.items);
            m.Faces.items.AddRange(Faces.items);
            m.VertexColors.items.AddRange(VertexColors.items);
            m.TextureCoordinates.items.AddRange(TextureCoordinates.items);
            return m;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices.SetVertex(i, xform * (Point3d)Vertices[i]);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Select(v => (Point3d)v));

        /// <summary>The closed loops of edges that belong to one face only; null when there are none.</summary>
        public Polyline[] GetNakedEdges()
        {
            // Edges are matched by vertex index, so coincident but unwelded vertices leave naked
            // edges here; Rhino matches them through its topology vertices, so such seams are not
            // naked there.
            var count = new Dictionary<(int, int), int>();
            foreach (var f in Faces)
            {
                var c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int i = 0; i < c.Length; i++)
                {
                    var key = (Math.Min(c[i], c[(i + 1) % c.Length]), Math.Max(c[i], c[(i + 1) % c.Length]));
                    count[key] = count.TryGetValue(key, out int n) ? n + 1 : 1;
                }
            }
            var next = new Dictionary<int, List<int>>();
            foreach (var e in count.Where(kv => kv.Value == 1).Select(kv => kv.Key))
            {
                if (!next.ContainsKey(e.Item1)) next[e.Item1] = new List<int>();
                if (!next.ContainsKey(e.Item2)) next[e.Item2] = new List<int>();
                next[e.Item1].Add(e.Item2); next[e.Item2].Add(e.Item1);
            }
            var loops = new List<Polyline>();
            foreach (int start in next.Keys.ToList())
            {
                while (next[start].Count > 0)
                {
                    var loop = new Polyline { Vertices[start] };
                    int prev = start, cur = next[start][0];
                    next[start].Remove(cur); next[cur].Remove(start);
                    while (cur != start)
                    {
                        loop.Add(Vertices[cur]);
                        if (next[cur].Count == 0) break;
                        int nx = next[cur][0];
                        next[cur].Remove(nx); next[nx].Remove(cur);
                        prev = cur; cur = nx;
                    }
                    if (cur == start) loop.Add(Vertices[start]);
                    loops.Add(loop);
                }
            }
            return loops.Count == 0 ? null : loops.ToArray();
        }
    }
}
