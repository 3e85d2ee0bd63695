using System.IO;

namespace Common.Helpers
{
    public static class TempFile
    {
        /// <summary>Copies the stream from its start into a new temporary file and returns its path.</summary>
        public static string WriteFile(Stream stream)
        {
            string path = Path.GetTempFileName();
            if (stream.CanSeek) stream.Position = 0;
            using (FileStream file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return path;
        }

        /// <summary>Writes the bytes into a new temporary file and returns its path.</summary>
        public static string WriteFile(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
