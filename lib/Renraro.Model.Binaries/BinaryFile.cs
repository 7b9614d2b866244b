using System;

namespace Renraro.Model.Binaries
{
    /// <summary>
    /// A file uploaded for an import, kept as a binary
    /// </summary>
    public class BinaryFile
    {
        public Guid FileId { get; set; }

        public string FileName { get; set; }

        public bool IsFileIdEmpty => FileId == Guid.Empty;

        public FileUploadType UploadType { get; set; }

        public enum FileUploadType
        {
            OwnDataDirCache,
        }

        /// <summary>
        /// A file that cannot be taken (answered with 400)
        /// </summary>
        public class BinaryFileException : ArgumentException
        {
            public BinaryFileException(string message, Exception innerException = null) : base(message, innerException)
            {
            }
        }
    }
}
