/*
 * Draws the current map one pixel per tile and writes it as a PNG under the persistent data
 * folder. Both export methods go through WriteMapImage, which colours each tile, flips the rows so
 * the highest comes first, and passes the bytes to EncodePNG. That method adds the per-row filter
 * byte, zlib-compresses the rows and wraps them in header, data and end chunks. Each chunk is
 * written by WriteChunk with a big-endian length and a CRC from Crc32.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Debug export of generated maps to PNG files.
    /// </summary>
    public static class AMapToPNGHelper
    {
        /// <summary>
        /// Folder under the persistent data path the images go to.
        /// </summary>
        public static string cExportFolder = "MapGen";

        /// <summary>
        /// The CRC-32 lookup table, built on the first Crc32 call and reused afterwards.
        /// </summary>
        private static uint[] CrcTable;

        public static void ExportMapToPNG(ABiomeData biome, ABiomeLayer layer = null, List<ATileCoord> pngTiles = null)
        {
            // The map in its terrain colours, the tiles the layer placed in white; named after the
            // biome and the layer (or "Biome" for the whole biome)
            string name = string.Format("{0}_{1}", biome != null ? biome.ID : "Map", layer != null ? layer.ID : "Biome");
            WriteMapImage(name, pngTiles);
        }

        public static void ExportWorldMapToPNG(string biomeID, string stageName)
        {
            // No tiles are highlighted in a whole-world image.
            WriteMapImage(string.Format("{0}_{1}", biomeID, stageName), null);
        }

        /// <summary>
        /// One pixel per tile, north (the highest row) at the top.
        /// </summary>
        private static void WriteMapImage(string name, List<ATileCoord> highlightTiles)
        {
            AMapController map = AMapController.Instance;
            if (map == null || map.Width <= 0 || map.Height <= 0)
            {
                ALogger.LogWarning("ExportMapToPNG: no map to export");
                return;
            }
            // A set makes each per-tile lookup cheap, and duplicate tiles in the list collapse to
            // one.
            HashSet<ATileCoord> highlight = (highlightTiles != null) ? new HashSet<ATileCoord>(highlightTiles) : null;
            byte[] rgb = new byte[map.Width * map.Height * 3];
            for (int y = 0; y < map.Height; ++y)
            {
                for (int x = 0; x < map.Width; ++x)
                {
                    ATileCoord tc = new ATileCoord(x, y);
                    // A tile with no location or no terrain type stays black, while a highlighted
                    // tile is white whatever its terrain.
                    Color color = Color.black;
                    if (highlight != null && highlight.Contains(tc))
                    {
                        color = Color.white;
                    }
                    else
                    {
                        ALocation loc = map.GetLocation(tc);
                        ATerrainType tt = (loc != null) ? loc.GetTerrainType() : null;
                        // The map generator colour is tried first, then the minimap colour; gray
                        // is used only if neither parses.
                        if (tt != null && !ColorUtility.TryParseHtmlString(tt.MapGenColor, out color) && !ColorUtility.TryParseHtmlString(tt.MinimapColor, out color))
                        {
                            color = Color.gray;
                        }
                    }
                    // Row y goes to image row Height-1-y: with Height 4 and Width 5, tile (2,0)
                    // starts at ((3*5)+2)*3 = 51.
                    int offset = ((map.Height - 1 - y) * map.Width + x) * 3;
                    rgb[offset] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f);
                    rgb[offset + 1] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f);
                    rgb[offset + 2] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f);
                }
            }
            string folder = Path.Combine(Application.persistentDataPath, cExportFolder);
            // This does nothing if the folder already exists, and a file of the same name is
            // overwritten.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name + ".png");
            File.WriteAllBytes(path, EncodePNG(rgb, map.Width, map.Height));
            ALogger.Log(LogType.LT_SUPPRESSED, "Exported map image " + path);
        }

        /// <summary>
        /// An 8-bit RGB PNG of the pixels (rows top first, 3 bytes a pixel).
        /// </summary>
        public static byte[] EncodePNG(byte[] rgb, int width, int height)
        {
            // Each row is stored with filter type 0 (none) in front
            byte[] raw = new byte[(width * 3 + 1) * height];
            for (int y = 0; y < height; ++y)
            {
                // Each stored row is one byte longer than the pixel row: with width 2, row y
                // starts at y*7 and its pixels start at y*7+1.
                raw[y * (width * 3 + 1)] = 0;
                Buffer.BlockCopy(rgb, y * width * 3, raw, y * (width * 3 + 1) + 1, width * 3);
            }
            byte[] compressed;
            using (MemoryStream zout = new MemoryStream())
            {
                // The memory stream is left open so its bytes can be read after the zlib stream
                // closes. Closing the zlib stream writes the last compressed block, so reading
                // before the close would miss it.
                using (ZLibStream z = new ZLibStream(zout, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = zout.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                // The fixed PNG file signature.
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;  // bit depth
                header[9] = 2;  // colour type: RGB
                header[10] = 0; // deflate
                header[11] = 0; // filter method
                header[12] = 0; // no interlace
                WriteChunk(png, "IHDR", header);
                // All compressed rows go into one data chunk.
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        /// <summary>
        /// A chunk is length, type, data and CRC. The length counts only the data, and the CRC
        /// covers type and data, which is why those two share one buffer. Only the low byte of each
        /// of the first four characters of type is used.
        /// </summary>
        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            byte[] typeAndData = new byte[4 + data.Length];
            for (int i = 0; i < 4; ++i)
            {
                typeAndData[i] = (byte)type[i];
            }
            Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
            stream.Write(typeAndData, 0, typeAndData.Length);
            byte[] crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32(typeAndData));
            stream.Write(crc, 0, 4);
        }

        /// <summary>
        /// Bytes go most significant first, as PNG requires: 13 gives 00 00 00 0D.
        /// </summary>
        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data)
        {
            if (CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; ++n)
                {
                    uint c = n;
                    for (int k = 0; k < 8; ++k)
                    {
                        // This is one step of the reflected CRC-32 that PNG chunks use.
                        c = ((c & 1) != 0) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
                    }
                    table[n] = c;
                }
                CrcTable = table;
            }
            // The register starts with all bits set and is inverted at the end, as standard CRC-32
            // requires.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
