// Replacement for the outside library GARREREL_Geometrie_IOFunctions, which no registry serves: writes triangle meshes.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using GARREREL_Geometrie_Source;

namespace GARREREL_Geometrie_IOFunctions
{
    public enum TriangleFileExtensions
    {
        off
    }
}

namespace GARREREL_Geometrie_IOFunctions.Triangles
{
    public class GarrerelIoTrianglesFunctionsX<T> where T : ITriangle
    {
        public static GarrerelIoTrianglesFunctionsX<T> Create()
        {
            return new GarrerelIoTrianglesFunctionsX<T>();
        }

        /// <summary>Writes the triangles as an OFF file, each shared vertex once.</summary>
        public void SaveTriangles(List<T> triangles, TriangleFileExtensions extension, FileInfo file)
        {
            Dictionary<Vector3, int> indexes = new Dictionary<Vector3, int>();
            List<string> vertices = new List<string>(), faces = new List<string>();
            foreach (T triangle in triangles)
            {
                int[] face = new int[3];
                Vector3[] points = { triangle.P1, triangle.P2, triangle.P3 };
                for (int i = 0; i < 3; i++)
                {
                    if (!indexes.TryGetValue(points[i], out face[i]))
                    {
                        face[i] = indexes[points[i]] = vertices.Count;
                        vertices.Add(string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", points[i].X, points[i].Y, points[i].Z));
                    }
                }
                faces.Add("3 " + string.Join(" ", face));
            }
            using (StreamWriter writer = new StreamWriter(file.FullName))
            {
                writer.WriteLine("OFF");
                writer.WriteLine(vertices.Count + " " + faces.Count + " 0");
                vertices.ForEach(writer.WriteLine);
                faces.ForEach(writer.WriteLine);
            }
        }
    }
}
