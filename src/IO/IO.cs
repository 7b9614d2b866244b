// The controllers' alias "IO = System.IO" is shadowed by the namespace Renraro.IO; these stand for it where it is used
namespace Renraro.ClientAPI.IO
{
    public static class Path
    {
        public static string GetExtension(string path) => System.IO.Path.GetExtension(path);
    }

    /// <summary>
    /// A System.IO.Stream, passed on as it is
    /// </summary>
    public sealed class Stream
    {
        private readonly System.IO.Stream stream;

        private Stream(System.IO.Stream stream)
        {
            this.stream = stream;
        }

        public static implicit operator Stream(System.IO.Stream stream) => new Stream(stream);

        public static implicit operator System.IO.Stream(Stream stream) => stream.stream;
    }
}
