using System;
using System.IO;

namespace Renraro.Model.Binaries
{
    /// <summary>
    /// The members number 0, 1, 2 in this order, so reordering changes their values.
    /// </summary>
    public enum BinaryDataType
    {
        File,
        Image,
        Supporting,
    }

    /// <summary>
    /// The variants of a binary: as published to the users, or as kept on the server (such as uploaded import files)
    /// </summary>
    public enum BinaryVariantState
    {
        Published,
        Server,
    }

    public enum BlobColumn
    {
        BinaryDataOriginal,
    }

    public enum ProgressUpdateState
    {
        Finished,
        Error,
    }

    public interface IBinaryProcessingStatus
    {
        ProgressUpdateState CurrentState { get; }

        string Error { get; }
    }

    /// <summary>
    /// What is stored of a binary's file beside its bytes
    /// </summary>
    public class BinaryInfo
    {
        /// <param name="fileNameOnly">keep only the file name of the path</param>
        public BinaryInfo(string filePath, bool fileNameOnly)
        {
            // With fileNameOnly, "dir/a.xlsx" gives "a.xlsx"; otherwise the whole path is stored.
            FileName = fileNameOnly ? Path.GetFileName(filePath) : filePath;
        }

        public string FileName { get; }

        public string FileExtension { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string UserName { get; set; }
    }
}
