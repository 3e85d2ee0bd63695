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
    }
}
