// Replacement for the outside library GARREREL_DicomImport, which no registry serves: a volume of 8-bit slices.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;

namespace GARREREL_DicomImport
{
    public class ByteDicomList : List<ByteDicom>
    {
        public ByteDicomList(int pixels1, int pixels2)
        {
            Pixels1 = pixels1;
            Pixels2 = pixels2;
        }

        /// <summary>Columns of each slice.</summary>
        public int Pixels1 { get; }

        /// <summary>Rows of each slice.</summary>
        public int Pixels2 { get; }

        /// <summary>Slices.</summary>
        public int Pixels3 => Count;

        /// <summary>Voxel sizes in mm along columns, rows and slices.</summary>
        public float PixelDistance1 { get; set; } = 1;
        public float PixelDistance2 { get; set; } = 1;
        public float PixelDistance3 { get; set; } = 1;

        /// <summary>Position of the first voxel in mm.</summary>
        public Vector3 Origin { get; set; }

        /// <summary>Maps a voxel index (column, row, slice) to space in mm.</summary>
        public Matrix4x4 TransMatrixPicToSpace =>
            Matrix4x4.CreateScale(PixelDistance1, PixelDistance2, PixelDistance3) * Matrix4x4.CreateTranslation(Origin);

        /// <summary>Gradient magnitude of each voxel, slice by slice; null until CreateGradientMapParallel.</summary>
        public byte[][] GradiantMap { get; private set; }

        public byte this[int x, int y, int z] => this[z].Pixels[y * Pixels1 + x];

        public void SetOriginToZero()
        {
            Origin = Vector3.Zero;
        }

        public ByteDicom[] GetDicomImages8Bit()
        {
            return ToArray();
        }

        public void CreateGradientMapParallel()
        {
            byte[][] map = new byte[Count][];
            Parallel.For(0, Count, z =>
            {
                map[z] = new byte[Pixels1 * Pixels2];
                for (int y = 0; y < Pixels2; y++)
                {
                    for (int x = 0; x < Pixels1; x++)
                    {
                        // Central differences, one-sided at the borders; the magnitude stays below 221.
                        float gx = (this[Math.Min(x + 1, Pixels1 - 1), y, z] - this[Math.Max(x - 1, 0), y, z]) / 2f;
                        float gy = (this[x, Math.Min(y + 1, Pixels2 - 1), z] - this[x, Math.Max(y - 1, 0), z]) / 2f;
                        float gz = (this[x, y, Math.Min(z + 1, Count - 1)] - this[x, y, Math.Max(z - 1, 0)]) / 2f;
                        map[z][y * Pixels1 + x] = (byte)Math.Sqrt(gx * gx + gy * gy + gz * gz);
                    }
                }
            });
            GradiantMap = map;
        }

        /// <summary>
        /// A new list resampled (trilinear, voxel centres kept in place) to the given sizes; the distances
        /// are scaled so that the physical extent stays.
        /// </summary>
        public ByteDicomList CreateSubSamplingDicomList(int pixels1, int pixels2, int pixels3)
        {
            ByteDicomList result = new ByteDicomList(pixels1, pixels2)
            {
                PixelDistance1 = PixelDistance1 * Pixels1 / pixels1,
                PixelDistance2 = PixelDistance2 * Pixels2 / pixels2,
                PixelDistance3 = PixelDistance3 * Pixels3 / pixels3,
                Origin = Origin
            };
            int[] x0, x1, y0, y1, z0, z1;
            float[] fx = Samples(Pixels1, pixels1, out x0, out x1);
            float[] fy = Samples(Pixels2, pixels2, out y0, out y1);
            float[] fz = Samples(Pixels3, pixels3, out z0, out z1);
            for (int z = 0; z < pixels3; z++)
            {
                ByteDicom slice = new ByteDicom(pixels1, pixels2);
                for (int y = 0; y < pixels2; y++)
                {
                    for (int x = 0; x < pixels1; x++)
                    {
                        float v0 = Lerp(Lerp(this[x0[x], y0[y], z0[z]], this[x1[x], y0[y], z0[z]], fx[x]),
                            Lerp(this[x0[x], y1[y], z0[z]], this[x1[x], y1[y], z0[z]], fx[x]), fy[y]);
                        float v1 = Lerp(Lerp(this[x0[x], y0[y], z1[z]], this[x1[x], y0[y], z1[z]], fx[x]),
                            Lerp(this[x0[x], y1[y], z1[z]], this[x1[x], y1[y], z1[z]], fx[x]), fy[y]);
                        slice.Pixels[y * pixels1 + x] = (byte)(Lerp(v0, v1, fz[z]) + 0.5f);
                    }
                }
                result.Add(slice);
            }
            return result;
        }

        private static float Lerp(float a, float b, float f)
        {
            return a + (b - a) * f;
        }

        // For each new index: the two source indexes around its centre and the weight of the second.
        private static float[] Samples(int from, int to, out int[] first, out int[] second)
        {
            first = new int[to];
            second = new int[to];
            float[] weight = new float[to];
            for (int i = 0; i < to; i++)
            {
                float source = Math.Max(0, Math.Min(from - 1, (i + 0.5f) * from / to - 0.5f));
                first[i] = (int)source;
                second[i] = Math.Min(first[i] + 1, from - 1);
                weight[i] = source - first[i];
            }
            return weight;
        }
    }
}
