// Replacement for the outside library GARREREL_DicomImport, which no registry serves: reads .garrerel files
// and series of uncompressed DICOM files (explicit and implicit VR little endian).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace GARREREL_DicomImport
{
    public static class DicomReader
    {
        internal const string GarrerelMagic = "GARREREL";
        private const int GarrerelHeaderLength = 8 + 3 * 4 + 6 * 4;
        private const string ImplicitVrLittleEndian = "1.2.840.10008.1.2";
        private const string ExplicitVrLittleEndian = "1.2.840.10008.1.2.1";
        private const uint TransferSyntax = 0x00020010, Rows = 0x00280010, Columns = 0x00280011, PixelSpacing = 0x00280030,
            SliceThickness = 0x00180050, ImagePosition = 0x00200032, BitsAllocated = 0x00280100,
            PixelRepresentation = 0x00280103, PixelData = 0x7FE00010;
        private static readonly string[] LongLengthVrs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        public static bool ReadGarrerelDicomListFile(string path, out ByteDicomList dicomList, out string info)
        {
            dicomList = null;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    long length = reader.BaseStream.Length;
                    if (length < GarrerelHeaderLength || Encoding.ASCII.GetString(reader.ReadBytes(8)) != GarrerelMagic)
                    {
                        info = path + " is not a .garrerel file";
                        return false;
                    }
                    int pixels1 = reader.ReadInt32(), pixels2 = reader.ReadInt32(), pixels3 = reader.ReadInt32();
                    if (pixels1 <= 0 || pixels2 <= 0 || pixels3 <= 0 || length - GarrerelHeaderLength != (long)pixels1 * pixels2 * pixels3)
                    {
                        info = path + " is cut short or damaged: its sizes do not match its voxels";
                        return false;
                    }
                    ByteDicomList result = new ByteDicomList(pixels1, pixels2)
                    {
                        PixelDistance1 = reader.ReadSingle(),
                        PixelDistance2 = reader.ReadSingle(),
                        PixelDistance3 = reader.ReadSingle(),
                        Origin = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle())
                    };
                    for (int z = 0; z < pixels3; z++)
                    {
                        result.Add(new ByteDicom(pixels1, pixels2, reader.ReadBytes(pixels1 * pixels2)));
                    }
                    dicomList = result;
                    info = path + " read";
                    return true;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                info = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads DICOM files as one series: slices sorted along z by Image Position (Patient), the distance
        /// between slices from the position step (else Slice Thickness), the origin from the first slice,
        /// 16-bit values divided by ByteDicom._cc8to12 and clamped to 0..255.
        /// </summary>
        public static bool ReadDicomFiles(string[] paths, out ByteDicomList dicomList, out string info)
        {
            dicomList = null;
            try
            {
                List<Dictionary<uint, byte[]>> files = new List<Dictionary<uint, byte[]>>();
                foreach (string path in paths)
                {
                    Dictionary<uint, byte[]> elements;
                    info = ReadDicomFile(path, out elements);
                    if (info != null)
                    {
                        return false;
                    }
                    files.Add(elements);
                }
                if (files.Count == 0)
                {
                    info = "No DICOM files chosen";
                    return false;
                }
                files = files.OrderBy(f => Numbers(f, ImagePosition, 0, 0, 0)[2]).ToList();
                int columns = Number(files[0], Columns), rows = Number(files[0], Rows);
                if (files.Any(f => Number(f, Columns) != columns || Number(f, Rows) != rows))
                {
                    info = "The DICOM files have different image sizes";
                    return false;
                }
                float[] spacing = Numbers(files[0], PixelSpacing, 1, 1);
                float[] origin = Numbers(files[0], ImagePosition, 0, 0, 0);
                float step = files.Count > 1 ? Math.Abs(Numbers(files[1], ImagePosition, 0, 0, 0)[2] - origin[2]) : 0;
                ByteDicomList result = new ByteDicomList(columns, rows)
                {
                    PixelDistance1 = spacing[1],
                    PixelDistance2 = spacing[0],
                    PixelDistance3 = step > 0 ? step : Numbers(files[0], SliceThickness, 1)[0],
                    Origin = new Vector3(origin[0], origin[1], origin[2])
                };
                foreach (Dictionary<uint, byte[]> file in files)
                {
                    byte[] data = file[PixelData];
                    bool eightBit = Number(file, BitsAllocated) == 8, signed = Number(file, PixelRepresentation) == 1;
                    ByteDicom slice = new ByteDicom(columns, rows);
                    for (int i = 0; i < slice.Pixels.Length; i++)
                    {
                        int value = eightBit ? data[i]
                            : (signed ? BitConverter.ToInt16(data, 2 * i) : (int)BitConverter.ToUInt16(data, 2 * i)) / ByteDicom._cc8to12;
                        slice.Pixels[i] = (byte)Math.Max(0, Math.Min(255, value));
                    }
                    result.Add(slice);
                }
                dicomList = result;
                info = files.Count + " DICOM files read";
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is FormatException)
            {
                info = exception.Message;
                return false;
            }
        }

        // Reads the top-level elements of one Part 10 file; returns the reason when it can't be used, else null.
        private static string ReadDicomFile(string path, out Dictionary<uint, byte[]> elements)
        {
            elements = new Dictionary<uint, byte[]>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                Stream stream = reader.BaseStream;
                stream.Position = Math.Min(128, stream.Length);
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DICM")
                {
                    return path + " is not a DICOM file";
                }
                // The file meta group is always explicit VR little endian.
                ReadElements(reader, true, true, elements);
                string syntax = Text(elements, TransferSyntax);
                if (syntax != ExplicitVrLittleEndian && syntax != ImplicitVrLittleEndian)
                {
                    return path + " uses the transfer syntax " + syntax + ", which is not uncompressed little endian";
                }
                ReadElements(reader, syntax == ExplicitVrLittleEndian, false, elements);
            }
            if (!elements.ContainsKey(Rows) || !elements.ContainsKey(Columns) || !elements.ContainsKey(PixelData))
            {
                return path + " holds no image";
            }
            int bits = Number(elements, BitsAllocated);
            if (bits != 8 && bits != 16)
            {
                return path + " has " + bits + " bits allocated; only 8 and 16 are read";
            }
            if (elements[PixelData].Length < Number(elements, Rows) * Number(elements, Columns) * bits / 8)
            {
                return path + " has less pixel data than its size";
            }
            return null;
        }

        // Reads elements to the end of the stream, or of the file meta group. Elements inside sequences of
        // undefined length are skipped.
        private static void ReadElements(BinaryReader reader, bool explicitVr, bool metaGroup, Dictionary<uint, byte[]> elements)
        {
            Stream stream = reader.BaseStream;
            int depth = 0;
            while (stream.Position < stream.Length)
            {
                ushort group = reader.ReadUInt16(), element = reader.ReadUInt16();
                if (metaGroup && group != 0x0002)
                {
                    stream.Position -= 4;
                    return;
                }
                uint length;
                if (group == 0xFFFE)
                {
                    // Item, item end or sequence end: these have no VR.
                    length = reader.ReadUInt32();
                    if (element == 0xE0DD)
                    {
                        depth--;
                    }
                    if (element == 0xE000 && length != 0xFFFFFFFF)
                    {
                        stream.Position += length;
                    }
                    continue;
                }
                if (explicitVr)
                {
                    if (LongLengthVrs.Contains(Encoding.ASCII.GetString(reader.ReadBytes(2))))
                    {
                        // Two reserved bytes, then a 4-byte length.
                        reader.ReadUInt16();
                        length = reader.ReadUInt32();
                    }
                    else
                    {
                        length = reader.ReadUInt16();
                    }
                }
                else
                {
                    length = reader.ReadUInt32();
                }
                if (length == 0xFFFFFFFF)
                {
                    // A sequence of undefined length: its items follow.
                    depth++;
                    continue;
                }
                byte[] value = reader.ReadBytes((int)length);
                if (value.Length < length)
                {
                    throw new EndOfStreamException("the file is cut short");
                }
                if (depth == 0)
                {
                    elements[(uint)group << 16 | element] = value;
                }
            }
        }

        private static string Text(Dictionary<uint, byte[]> elements, uint tag)
        {
            byte[] value;
            return elements.TryGetValue(tag, out value) ? Encoding.ASCII.GetString(value).Trim('\0', ' ') : null;
        }

        // An element of VR US, or 0 where it is missing (16 for Bits Allocated).
        private static int Number(Dictionary<uint, byte[]> elements, uint tag)
        {
            byte[] value;
            return elements.TryGetValue(tag, out value) && value.Length >= 2 ? BitConverter.ToUInt16(value, 0) : tag == BitsAllocated ? 16 : 0;
        }

        // The numbers of an element of VR DS, or the defaults where it is missing.
        private static float[] Numbers(Dictionary<uint, byte[]> elements, uint tag, params float[] defaults)
        {
            string text = Text(elements, tag);
            return string.IsNullOrEmpty(text) ? defaults
                : text.Split('\\').Select(s => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
