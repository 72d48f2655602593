// Replacement for the outside library GARREREL_DicomImport, which no registry serves: the iso surface of a
// volume, by marching tetrahedra (each cube cut into six along its main diagonal).
using System.Collections.Generic;
using System.Numerics;
using GARREREL_Geometrie_Source;

namespace GARREREL_DicomImport.GARREREL_MarchingCubes
{
    public class MarchingCubes<T> where T : ITriangle, new()
    {
        // The six orders in which a tetrahedron walks the axes from corner (0,0,0) to (1,1,1).
        private static readonly int[][] AxisOrders = { new[] { 0, 1, 2 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 }, new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 2, 1, 0 } };

        /// <summary>
        /// The triangles where grey value times ByteDicom._cc8to12 crosses the threshold, in mm, facing
        /// from the inside (at or above the threshold) to the outside.
        /// </summary>
        public List<T> GenerateMesh(ref ByteDicomList dicomList, ushort threshold)
        {
            List<T> triangles = new List<T>();
            Vector3 distances = new Vector3(dicomList.PixelDistance1, dicomList.PixelDistance2, dicomList.PixelDistance3);
            for (int z = 0; z + 1 < dicomList.Pixels3; z++)
            {
                for (int y = 0; y + 1 < dicomList.Pixels2; y++)
                {
                    for (int x = 0; x + 1 < dicomList.Pixels1; x++)
                    {
                        // A cube with all eight corners on one side holds no surface.
                        if (CornersInside(dicomList, x, y, z, threshold) % 8 == 0)
                        {
                            continue;
                        }
                        foreach (int[] order in AxisOrders)
                        {
                            int[][] corners = new int[4][];
                            corners[0] = new[] { x, y, z };
                            for (int i = 1; i < 4; i++)
                            {
                                corners[i] = (int[])corners[i - 1].Clone();
                                corners[i][order[i - 1]]++;
                            }
                            AddTetrahedron(dicomList, corners, threshold, distances, triangles);
                        }
                    }
                }
            }
            return triangles;
        }

        private static void AddTetrahedron(ByteDicomList dicomList, int[][] corners, ushort threshold, Vector3 distances, List<T> triangles)
        {
            List<int[]> inside = new List<int[]>(), outside = new List<int[]>();
            foreach (int[] corner in corners)
            {
                (Value(dicomList, corner) >= threshold ? inside : outside).Add(corner);
            }
            if (inside.Count == 0 || outside.Count == 0)
            {
                return;
            }
            List<Vector3> points = new List<Vector3>();
            if (inside.Count == 2)
            {
                // The crossing is a quad, cut into two triangles.
                Vector3[] quad = { Cross(dicomList, inside[0], outside[0], threshold, distances), Cross(dicomList, inside[0], outside[1], threshold, distances),
                    Cross(dicomList, inside[1], outside[1], threshold, distances), Cross(dicomList, inside[1], outside[0], threshold, distances) };
                points.AddRange(new[] { quad[0], quad[1], quad[2], quad[0], quad[2], quad[3] });
            }
            else
            {
                // One corner lies apart from the other three: one triangle on the edges from it.
                foreach (int[] insideCorner in inside)
                {
                    foreach (int[] outsideCorner in outside)
                    {
                        points.Add(Cross(dicomList, insideCorner, outsideCorner, threshold, distances));
                    }
                }
            }
            Vector3 outward = Centre(outside, distances) - Centre(inside, distances);
            for (int i = 0; i < points.Count; i += 3)
            {
                bool facesOut = Vector3.Dot(Vector3.Cross(points[i + 1] - points[i], points[i + 2] - points[i]), outward) >= 0;
                triangles.Add(new T { P1 = points[i], P2 = facesOut ? points[i + 1] : points[i + 2], P3 = facesOut ? points[i + 2] : points[i + 1] });
            }
        }

        private static int CornersInside(ByteDicomList dicomList, int x, int y, int z, ushort threshold)
        {
            int count = 0;
            for (int corner = 0; corner < 8; corner++)
            {
                if (Value(dicomList, new[] { x + (corner & 1), y + (corner >> 1 & 1), z + (corner >> 2) }) >= threshold)
                {
                    count++;
                }
            }
            return count;
        }

        private static int Value(ByteDicomList dicomList, int[] corner)
        {
            return dicomList[corner[0], corner[1], corner[2]] * ByteDicom._cc8to12;
        }

        private static Vector3 Centre(List<int[]> corners, Vector3 distances)
        {
            Vector3 sum = Vector3.Zero;
            corners.ForEach(c => sum += new Vector3(c[0], c[1], c[2]));
            return sum * distances / corners.Count;
        }

        // The point between an inside and an outside corner where the value crosses the threshold. Both
        // cubes at an edge compute it from the same corners in the same order, so their points are equal.
        private static Vector3 Cross(ByteDicomList dicomList, int[] inside, int[] outside, ushort threshold, Vector3 distances)
        {
            float fraction = (float)(Value(dicomList, inside) - threshold) / (Value(dicomList, inside) - Value(dicomList, outside));
            Vector3 a = new Vector3(inside[0], inside[1], inside[2]), b = new Vector3(outside[0], outside[1], outside[2]);
            return (a + (b - a) * fraction) * distances;
        }
    }
}
