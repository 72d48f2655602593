/*
 * Checks marching-cubes mesh generation on volumes built with DicomImportTests.Volume, the OFF
 * writer, and the alpha of an IsoThreshold colour table. The mesh test asserts three things: the
 * surface is closed and consistently turned, every vertex lies inside the volume's extent, and the
 * OFF file has the header, counts and face lines the writer produces.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using GARREREL_ByteBitmap.GreyValueLookUpTables;
using GARREREL_DicomImport;
using GARREREL_DicomImport.GARREREL_MarchingCubes;
using GARREREL_Geometrie_IOFunctions;
using GARREREL_Geometrie_IOFunctions.Triangles;
using GARREREL_Geometrie_Source.SourceTriangle;
using Xunit;

namespace TorroLor.Tests
{
    public class MeshAndColourTests
    {
        [Fact]
        public void GenerateMesh_OfABrightCube_IsClosedInsideTheVolume_AndSavesAsOff()
        {
            // Voxels whose indices all lie in 2 to 5 form a cube 4 voxels wide, of value 200, in a
            // background of 0; the threshold 100, times the ByteDicom._cc8to12 factor, lies
            // between the two.
            ByteDicomList list = DicomImportTests.Volume(8, 8, 8, (x, y, z) => (byte)(new[] { x, y, z }.All(i => i >= 2 && i <= 5) ? 200 : 0));
            list.PixelDistance1 = 0.5f;
            list.PixelDistance3 = 2;

            List<GarrerelTriangle> triangles = new MarchingCubes<GarrerelTriangle>().GenerateMesh(ref list, (ushort)(ByteDicom._cc8to12 * 100));

            Assert.NotEmpty(triangles);
            // Closed and consistently turned: each edge is walked once in each direction.
            var directedEdges = triangles.SelectMany(t => new[] { (t.P1, t.P2), (t.P2, t.P3), (t.P3, t.P1) }).ToList();
            // Vertices are compared as exact Vector3 values, so triangles that share an edge must
            // give bit-identical points.
            Assert.Equal(directedEdges.Count, directedEdges.Distinct().Count());
            Assert.All(directedEdges, edge => Assert.Contains((edge.Item2, edge.Item1), directedEdges));
            // Indices run from 0 to 7, so the extent is 7 times the spacing: 3.5, then 7 along y,
            // where PixelDistance2 was not set, then 14.
            Vector3 extent = new Vector3(7 * 0.5f, 7, 7 * 2);
            // Every vertex starts some edge, so checking the first point of each edge checks all
            // vertices.
            Assert.All(directedEdges, edge => Assert.True(Vector3.Clamp(edge.Item1, Vector3.Zero, extent) == edge.Item1));

            string path = Path.GetTempFileName();
            GarrerelIoTrianglesFunctionsX<GarrerelTriangle>.Create().SaveTriangles(triangles, TriangleFileExtensions.off, new FileInfo(path));
            string[] lines = File.ReadAllLines(path);
            // The file is deleted before the asserts, so a failing check leaves no temp file
            // behind.
            File.Delete(path);
            int[] counts = lines[1].Split(' ').Select(int.Parse).ToArray();
            Assert.Equal("OFF", lines[0]);
            Assert.Equal(triangles.Count, counts[1]);
            // Two header lines, one line per vertex and one per face, with nothing after them.
            Assert.Equal(2 + counts[0] + counts[1], lines.Length);
            Assert.All(lines.Skip(2 + counts[0]), face => Assert.StartsWith("3 ", face));
        }

        [Fact]
        public void GenerateMesh_AboveEveryVoxel_GivesNoTriangles()
        {
            ByteDicomList list = DicomImportTests.Volume(4, 4, 4, (x, y, z) => 200);
            // Every voxel is 200 and the threshold is at 255, so no cube edge crosses the surface
            // and no triangle is produced.
            Assert.Empty(new MarchingCubes<GarrerelTriangle>().GenerateMesh(ref list, (ushort)(ByteDicom._cc8to12 * 255)));
        }

        [Fact]
        public void IsoThreshold_IsTransparentBelowAndOpaqueFromTheThreshold()
        {
            ColorTranslationTable table = ColorTranslationTable.IsoThreshold(100);
            // Shifting by 24 keeps the top byte, the alpha in the ARGB layout that RenderPanelGui
            // also relies on; grey 100 itself is already opaque.
            Assert.Equal(new uint[] { 0, 0, 255, 255 }, new byte[] { 0, 99, 100, 255 }.Select(grey => table[grey] >> 24));
        }
    }
}
