// Replacement for the outside library GARREREL_DicomImport, which no registry serves: writes .garrerel files.
using System;
using System.IO;
using System.Text;

namespace GARREREL_DicomImport
{
    public static class DicomWriter
    {
        /// <summary>
        /// Writes the list as a .garrerel file: the magic word, the sizes, the distances and the origin
        /// (which make TransMatrixPicToSpace), then the voxels slice by slice.
        /// </summary>
        public static bool SaveDicom(string path, ByteDicomList dicomList, out string info)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(Encoding.ASCII.GetBytes(DicomReader.GarrerelMagic));
                    writer.Write(dicomList.Pixels1);
                    writer.Write(dicomList.Pixels2);
                    writer.Write(dicomList.Pixels3);
                    writer.Write(dicomList.PixelDistance1);
                    writer.Write(dicomList.PixelDistance2);
                    writer.Write(dicomList.PixelDistance3);
                    writer.Write(dicomList.Origin.X);
                    writer.Write(dicomList.Origin.Y);
                    writer.Write(dicomList.Origin.Z);
                    foreach (ByteDicom slice in dicomList)
                    {
                        writer.Write(slice.Pixels);
                    }
                }
                info = path + " written";
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                info = exception.Message;
                return false;
            }
        }
    }
}
