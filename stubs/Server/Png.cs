// Stands in for the map tile renderers (map2, sat, seamark): a plain 256x256 PNG per tile, its colour varied by z/x/y.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SquidServer
{
    public static class Png
    {
        static readonly uint[] Crc = new uint[256];

        static Png()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                Crc[n] = c;
            }
        }

        /// <summary>
        /// No map is drawn. A sat or map2 tile is one flat colour with a darker top row and left
        /// column, and a seamark tile is fully transparent.
        /// </summary>
        public static byte[] Tile(string kind, int z, int x, int y)
        {
            bool overlay = kind == "seamark";
            int bpp = overlay ? 4 : 3, shade = (x * 7 + y * 13 + z * 5) % 24;
            byte[] fill = kind == "sat" ? new byte[] { (byte)(30 + shade), (byte)(60 + shade), 95 } : new byte[] { (byte)(160 + shade), (byte)(195 + shade / 2), 225, 0 };
            var raw = new MemoryStream();
            for (int j = 0; j < 256; j++)
            {
                raw.WriteByte(0);
                for (int i = 0; i < 256; i++)
                    for (int k = 0; k < bpp; k++)
                        raw.WriteByte(overlay ? (byte)0 : (i == 0 || j == 0) && k < 3 ? (byte)(fill[k] - 25) : fill[k]);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", new byte[] { 0, 0, 1, 0, 0, 0, 1, 0, 8, (byte)(overlay ? 6 : 2), 0, 0, 0 });
            var zs = new MemoryStream();
            using (var zl = new ZLibStream(zs, CompressionLevel.Optimal))
                zl.Write(raw.ToArray());
            Chunk(png, "IDAT", zs.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = new List<byte>(Encoding.ASCII.GetBytes(type));
            body.AddRange(data);
            uint c = 0xFFFFFFFF;
            foreach (byte b in body)
                c = Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            c ^= 0xFFFFFFFF;
            s.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            s.Write(body.ToArray());
            s.Write(new[] { (byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c });
        }
    }
}
