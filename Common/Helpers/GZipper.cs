using System.IO;
using System.IO.Compression;

namespace Common.Helpers
{
    public static class GZipper
    {
        public static byte[] Compress(byte[] data)
        {
            using (System.IO.MemoryStream output = new System.IO.MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
