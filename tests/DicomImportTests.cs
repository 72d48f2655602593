/*
 * Checks the DICOM import in three ways: reading Part 10 files into a ByteDicomList sorted by
 * slice height, a round trip through the .garrerel format that DicomWriter.SaveDicom writes, and
 * resampling to a 16 by 16 grid. Each test gets its own folder under the temp path, made in the
 * field initialiser and deleted with its contents in Dispose. xUnit builds a new instance for
 * every test, so no two tests share a folder. WriteDicom and Element write the DICOM files byte by
 * byte, and Volume builds synthetic volumes for these tests and for MeshAndColourTests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using GARREREL_DicomImport;
using Xunit;

namespace TorroLor.Tests
{
    public class DicomImportTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // The true also deletes the files each test wrote; without it Delete throws on a
            // folder that is not empty.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ReadDicomFiles_SortsSlicesAlongZ_AndRejectsFilesThatAreNotDicom()
        {
            // The upper slice comes first and is explicit VR; the lower one is implicit VR and holds a
            // sequence of undefined length whose nested Rows must not count.
            string upper = WriteDicom("upper.dcm", true, 5, new ushort[] { 0, 160, 4095, 17, 32, 48 });
            // The lower slice is written second, yet list[0] below holds its values, so the reader
            // orders slices by height, not by the order of the paths.
            string lower = WriteDicom("lower.dcm", false, 2, new ushort[] { 16, 16, 16, 16, 16, 1600 });

            ByteDicomList list;
            string info;
            Assert.True(DicomReader.ReadDicomFiles(new[] { upper, lower }, out list, out info), info);
            // Pixels1 is the column count 3, Pixels2 the row count 2 and Pixels3 the number of
            // files; the nested Rows of 99 in the lower file must not replace the 2.
            Assert.Equal(new[] { 3, 2, 2 }, new[] { list.Pixels1, list.Pixels2, list.Pixels3 });
            // Pixel Spacing "0.5\0.75" gives row spacing first, so the step along a row,
            // PixelDistance1, is 0.75. PixelDistance3 is the 5 minus 2 between the two positions,
            // not the 10 written as slice thickness in (0018,0050).
            Assert.Equal(new[] { 0.75f, 0.5f, 3f }, new[] { list.PixelDistance1, list.PixelDistance2, list.PixelDistance3 });
            // The origin is the Image Position of the lower slice, at z = 2.
            Assert.Equal(new Vector3(-10, -20, 2), list.Origin);
            // Each 8-bit value is the 16-bit value divided by 16 and truncated: 1600 gives 100,
            // 4095 gives 255 and 17 gives 1.
            Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 100 }, list[0].Pixels);
            Assert.Equal(new byte[] { 0, 10, 255, 1, 2, 3 }, list[1].Pixels);
            // GetPixel(1, 0) is column 1 of row 0, the second value, 10, drawn as opaque grey.
            Assert.Equal(Color.FromArgb(255, 10, 10, 10), list[1].Bitmap.GetPixel(1, 0));

            string text = Path.Combine(_folder, "notes.txt");
            File.WriteAllText(text, "not an image");
            // One file that is not DICOM fails the whole call, even though the upper file alone
            // would read, and leaves list null.
            Assert.False(DicomReader.ReadDicomFiles(new[] { upper, text }, out list, out info));
            Assert.Null(list);
            Assert.Contains("not a DICOM file", info);
        }

        [Fact]
        public void GarrerelFile_ReadsBackWhatSaveDicomWrote_AndRejectsOtherOrShortFiles()
        {
            // Each voxel value is x + 10y + 100z, so a swapped axis or slice changes the compared
            // sequence; the largest, 2 + 10 + 100, is 112.
            ByteDicomList saved = Volume(3, 2, 2, (x, y, z) => (byte)(x + 10 * y + 100 * z));
            saved.PixelDistance1 = 0.5f;
            saved.PixelDistance3 = 2.5f;
            saved.Origin = new Vector3(1, 2, 3);
            string path = Path.Combine(_folder, "volume.garrerel");
            string info;
            Assert.True(DicomWriter.SaveDicom(path, saved, out info), info);

            ByteDicomList read;
            Assert.True(DicomReader.ReadGarrerelDicomListFile(path, out read, out info), info);
            Assert.Equal(new[] { 3, 2, 2 }, new[] { read.Pixels1, read.Pixels2, read.Pixels3 });
            Assert.Equal(saved.TransMatrixPicToSpace, read.TransMatrixPicToSpace);
            Assert.Equal(saved.SelectMany(s => s.Pixels), read.SelectMany(s => s.Pixels));

            byte[] bytes = File.ReadAllBytes(path);
            // The file loses its last byte, and the read must fail and leave read null.
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 1).ToArray());
            Assert.False(DicomReader.ReadGarrerelDicomListFile(path, out read, out info));
            Assert.Null(read);
            // This text is longer than a header, so it must be rejected for what it holds, with a
            // message that says so.
            File.WriteAllText(path, "this is no volume, but long enough to hold a header");
            Assert.False(DicomReader.ReadGarrerelDicomListFile(path, out read, out info));
            Assert.Contains("not a .garrerel file", info);
        }

        [Fact]
        public void CreateSubSamplingDicomList_ToMultiplesOf16_KeepsExtentAndCorners()
        {
            ByteDicomList list = Volume(10, 7, 3, (x, y, z) => (byte)(20 * x + y + 50 * z));
            list.PixelDistance1 = 0.8f;
            list.PixelDistance2 = 1.6f;

            ByteDicomList padded = list.CreateSubSamplingDicomList(16, 16, list.Count);

            Assert.Equal(new[] { 16, 16, 3 }, new[] { padded.Pixels1, padded.Pixels2, padded.Pixels3 });
            // The in-plane extent must stay the same: 10 × 0.8 = 8 gives a new spacing of 0.5, and
            // 7 × 1.6 = 11.2 gives 0.7, checked to 4 decimal places.
            Assert.Equal(10 * 0.8f, 16 * padded.PixelDistance1, 4);
            Assert.Equal(7 * 1.6f, 16 * padded.PixelDistance2, 4);
            // PixelDistance3 was never set on the source, and the result must have 1.
            Assert.Equal(1f, padded.PixelDistance3);
            foreach (int z in new[] { 0, 2 })
            {
                Assert.Equal(list[0, 0, z], padded[0, 0, z]);
                Assert.Equal(list[9, 0, z], padded[15, 0, z]);
                Assert.Equal(list[0, 6, z], padded[0, 15, z]);
                Assert.Equal(list[9, 6, z], padded[15, 15, z]);
            }
        }

        /// <summary>
        /// Internal so that MeshAndColourTests can build its volumes with it too.
        /// </summary>
        internal static ByteDicomList Volume(int pixels1, int pixels2, int pixels3, Func<int, int, int, byte> value)
        {
            ByteDicomList list = new ByteDicomList(pixels1, pixels2);
            for (int z = 0; z < pixels3; z++)
            {
                // Slices are row-major: index i gives x = i % pixels1 and y = i / pixels1, so with
                // pixels1 = 3, i = 4 is x 1, y 1.
                list.Add(new ByteDicom(pixels1, pixels2, Enumerable.Range(0, pixels1 * pixels2).Select(i => value(i % pixels1, i / pixels1, z)).ToArray()));
            }
            return list;
        }

        // A Part 10 file of 2 rows and 3 columns of 16-bit values at height z.
        private string WriteDicom(string name, bool explicitVr, int z, ushort[] pixels)
        {
            string path = Path.Combine(_folder, name);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // A Part 10 file starts with a 128-byte preamble, here all zeros, followed by the
                // DICM prefix.
                writer.Write(new byte[128]);
                writer.Write(Encoding.ASCII.GetBytes("DICM"));
                // The transfer syntax belongs to the file meta group, which is always explicit VR,
                // so this call passes true whatever explicitVr is; the trailing \0 pads the UID to
                // an even length.
                Element(writer, true, 0x0002, 0x0010, "UI", Encoding.ASCII.GetBytes(explicitVr ? "1.2.840.10008.1.2.1\0" : "1.2.840.10008.1.2\0"));
                Element(writer, explicitVr, 0x0018, 0x0050, "DS", Encoding.ASCII.GetBytes("10"));
                // The trailing space pads the value to an even length, 10 bytes for a one-digit z,
                // since DICOM values need even lengths.
                Element(writer, explicitVr, 0x0020, 0x0032, "DS", Encoding.ASCII.GetBytes("-10\\-20\\" + z + " "));
                Element(writer, explicitVr, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)2));
                Element(writer, explicitVr, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)3));
                Element(writer, explicitVr, 0x0028, 0x0030, "DS", Encoding.ASCII.GetBytes("0.5\\0.75"));
                Element(writer, explicitVr, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)16));
                // BinaryWriter writes each ushort little-endian, and a 32-bit length takes two of
                // them, low word first: 0xFFFF, 0xFFFF is undefined length, and 2, 0 is a length
                // of 2.
                if (!explicitVr)
                {
                    // Request Attributes Sequence, one item, both of undefined length, holding Rows = 99.
                    writer.Write(new ushort[] { 0x0040, 0x0275, 0xFFFF, 0xFFFF, 0xFFFE, 0xE000, 0xFFFF, 0xFFFF, 0x0028, 0x0010, 2, 0, 99, 0xFFFE, 0xE00D, 0, 0, 0xFFFE, 0xE0DD, 0, 0 }
                        .SelectMany(BitConverter.GetBytes).ToArray());
                }
                Element(writer, explicitVr, 0x7FE0, 0x0010, "OW", pixels.SelectMany(BitConverter.GetBytes).ToArray());
            }
            return path;
        }

        /// <summary>
        /// Writes one little-endian element: the tag as group then element, then a 4-byte length
        /// for implicit VR; for explicit VR it writes the two VR letters and a 2-byte length,
        /// except for OW, which takes two zero bytes and a 4-byte length.
        /// </summary>
        private static void Element(BinaryWriter writer, bool explicitVr, ushort group, ushort element, string vr, byte[] value)
        {
            writer.Write(group);
            writer.Write(element);
            if (!explicitVr)
            {
                writer.Write(value.Length);
            }
            else if (vr == "OW")
            {
                writer.Write(Encoding.ASCII.GetBytes(vr + "\0\0"));
                writer.Write(value.Length);
            }
            else
            {
                writer.Write(Encoding.ASCII.GetBytes(vr));
                writer.Write((ushort)value.Length);
            }
            writer.Write(value);
        }
    }
}
