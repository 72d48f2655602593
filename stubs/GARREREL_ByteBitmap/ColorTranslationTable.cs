// Replacement for the outside library GARREREL_ByteBitmap, which no registry serves: grey-to-colour tables
// for the volume viewer.
namespace GARREREL_ByteBitmap.GreyValueLookUpTables
{
    public class ColorTranslationTable
    {
        private readonly uint[] _argb = new uint[256];

        /// <summary>The ARGB colour of a grey value.</summary>
        public uint this[byte grey] => _argb[grey];

        /// <summary>Shades of grey, darker ones more transparent.</summary>
        public static ColorTranslationTable DefaultDark()
        {
            ColorTranslationTable table = new ColorTranslationTable();
            for (int grey = 0; grey < 256; grey++)
            {
                table._argb[grey] = Argb(grey, grey, grey, grey);
            }
            return table;
        }

        /// <summary>Transparent below the threshold, opaque and coloured by grey value from it.</summary>
        public static ColorTranslationTable IsoThreshold(byte threshold)
        {
            ColorTranslationTable table = new ColorTranslationTable();
            for (int grey = threshold; grey < 256; grey++)
            {
                table._argb[grey] = Argb(255, 255, grey, grey / 2);
            }
            return table;
        }

        /// <summary>
        /// Air transparent, soft tissue (grey 64 to 79, that is 1024 to 1279 in 12 bits) faint red, bone
        /// (from grey 80) light and opaque.
        /// </summary>
        public static ColorTranslationTable MedicalBones()
        {
            ColorTranslationTable table = new ColorTranslationTable();
            for (int grey = 64; grey < 256; grey++)
            {
                table._argb[grey] = grey < 80 ? Argb((grey - 64) * 2, 200, 110, 90) : Argb(255, 155 + grey * 100 / 255, 150 + grey * 95 / 255, 130 + grey * 90 / 255);
            }
            return table;
        }

        private static uint Argb(int alpha, int red, int green, int blue)
        {
            return (uint)(alpha << 24 | red << 16 | green << 8 | blue);
        }
    }
}
