// Mall server stand-in (see Server.cs), area Images: the uploaded images under B/pay/ImgUpload/ (product photos,
// banners, avatars) are served as small placeholder PNGs, one plain colour made from the path.
using System.IO.Compression;
using System.Text;

namespace MallServer.Areas
{
    public static class Images
    {
        public static void Map(Routes r)
        {
            // Any path under the prefix gets a generated image here, even one never uploaded; the
            // real server serves the stored upload.
            r.Map("pay/ImgUpload/{**path}", req => Reply.Png(Placeholder(req["path"] ?? "")));
        }

        /// <summary>A PNG (40x30 unless told) of one colour taken from the text's hash.</summary>
        public static byte[] Placeholder(string text, int width = 40, int height = 30)
        {
            uint hash = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes(text))
            {
                hash = (hash ^ b) * 16777619;
            }
            byte red = (byte)(128 + (hash & 0x7F)), green = (byte)(128 + ((hash >> 8) & 0x7F)), blue = (byte)(128 + ((hash >> 16) & 0x7F));
            var raw = new byte[height * (1 + width * 3)];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int at = y * (1 + width * 3) + 1 + x * 3;
                    raw[at] = red;
                    raw[at + 1] = green;
                    raw[at + 2] = blue;
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, leaveOpen: true))
            {
                z.Write(raw);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian((uint)data.Length));
            png.Write(typed);
            png.Write(BigEndian(Crc32(typed)));
        }

        private static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
