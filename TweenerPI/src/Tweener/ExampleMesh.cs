using System;
using Rhino.Geometry;

namespace Tweener
{
    /// <summary>An open tube of radius 1 and height 2: its naked edges are two circles.</summary>
    public class ExampleMesh : Mesh
    {
        public ExampleMesh()
        {
            const int around = 32, up = 12;
            for (int j = 0; j <= up; j++)
                for (int i = 0; i < around; i++)
                    Vertices.Add(Math.Cos(2 * Math.PI * i / around), Math.Sin(2 * Math.PI * i / around), 2.0 * j / up);
            for (int j = 0; j < up; j++)
                for (int i = 0; i < around; i++)
                    Faces.AddFace(j * around + i, j * around + (i + 1) % around, (j + 1) * around + (i + 1) % around, (j + 1) * around + i);
        }
    }

    /// <summary>
    /// A bent sheet between the two example lines of the mesh-and-curves example: one side runs
    /// along the upright line, the other along the level one.
    /// </summary>
    public class ExampleMesh2 : Mesh
    {
        public ExampleMesh2()
        {
            var a = new Line(2.81544, 6.024081, -0.158797, 2.856058, 6.039851, 1.142101);
            var b = new Line(4.079282, 3.740451, -0.023329, 4.003495, 3.946091, -0.023329);
            const int across = 24, along = 12;
            for (int j = 0; j <= along; j++)
                for (int i = 0; i <= across; i++)
                {
                    double s = i / (double)across, t = j / (double)along;
                    Vertices.Add(a.PointAt(t) + s * (b.PointAt(t) - a.PointAt(t)) + new Vector3d(0, 0, 0.3 * Math.Sin(Math.PI * s)));
                }
            for (int j = 0; j < along; j++)
                for (int i = 0; i < across; i++)
                    Faces.AddFace(j * (across + 1) + i, j * (across + 1) + i + 1, (j + 1) * (across + 1) + i + 1, (j + 1) * (across + 1) + i);
        }
    }
}
