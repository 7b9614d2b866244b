using System.IO;

namespace Renraro.IO
{
    public static class ZipUtil
    {
        /// <summary>
        /// Whether the stream starts as a zip file does (a local file header, or the end record of an empty zip)
        /// </summary>
        public static bool QuickCheckIfIsZipFile(Stream stream)
        {
            var start = new byte[4];
            var read = stream.Read(start, 0, 4);
            stream.Seek(0, SeekOrigin.Begin);
            return read == 4 && start[0] == 'P' && start[1] == 'K' && ((start[2] == 3 && start[3] == 4) || (start[2] == 5 && start[3] == 6));
        }
    }
}
