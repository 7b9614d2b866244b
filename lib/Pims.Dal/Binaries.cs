using Renraro.Data;
using Renraro.Model.Binaries;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Pims.Dal
{
    /// <summary>
    /// The binaries (files and images) with their bytes, per variant state
    /// </summary>
    public class Binaries : Db
    {
        public Binaries(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Stores the bytes of the stream as the binary's variant (replacing it); an empty file is a processing error
        /// </summary>
        public IBinaryProcessingStatus SaveBinaryData(Guid id, BinaryVariantState state, Stream data, BinaryDataType binaryDataType, BinaryInfo info)
        {
            // Copying first shows an empty stream before anything is written, and gives the whole
            // file as one array for the Data column.
            var bytes = new MemoryStream();
            data.CopyTo(bytes);
            if (bytes.Length == 0)
            {
                // Nothing is written, so a variant stored earlier stays as it was.
                return new ProcessingStatus { CurrentState = ProgressUpdateState.Error, Error = $"The file '{info.FileName}' is empty." };
            }
            // Id, state and data type are stored as text. Renaming a member of BinaryVariantState
            // or BinaryDataType leaves older rows unmatched by the lookups below.
            Execute("insert or replace into Binaries (ID, State, DataType, FileName, FileExtension, Modified, Data, UserName) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                id.ToString(), state.ToString(), binaryDataType.ToString(), info.FileName, info.FileExtension, info.ModifiedDate, bytes.ToArray(), info.UserName);
            return new ProcessingStatus { CurrentState = ProgressUpdateState.Finished };
        }

        /// <summary>
        /// Writes the bytes of the binary's variant to the stream; nothing when there is no such binary
        /// </summary>
        public void CopyBinaryToStream(Stream target, Guid id, BlobColumn column, BinaryVariantState state, object progress)
        {
            // Any value that is not a byte array, such as a database null, writes nothing.
            if (Scalar("select Data from Binaries where ID = @p0 and State = @p1", id.ToString(), state.ToString()) is byte[] bytes)
            {
                target.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Copies all variants of a binary to a new id; false when there is no such binary
        /// </summary>
        public Task<bool> CopyBinaryToAsync(Guid sourceId, Guid targetId, object progress) =>
            Task.FromResult(Execute("insert into Binaries (ID, State, DataType, FileName, FileExtension, Modified, Data) select @p1, State, DataType, FileName, FileExtension, Modified, Data from Binaries where ID = @p0",
                sourceId.ToString(), targetId.ToString()) > 0);

        /// <summary>
        /// Who uploaded the binary; null when nobody is known
        /// </summary>
        public string GetUserName(Guid id) => Scalar("select UserName from Binaries where ID = @p0", id.ToString()) as string;

        /// <summary>
        /// Static, so a binary can be deleted without a Binaries instance. It removes every variant
        /// state of the id.
        /// </summary>
        public static void DeleteBinaryData(Guid binaryId, IRenraroConnectionStringSettings connectionStringSettings) =>
            new Db(connectionStringSettings).Execute("delete from Binaries where ID = @p0", binaryId.ToString());

        private class ProcessingStatus : IBinaryProcessingStatus
        {
            public ProgressUpdateState CurrentState { get; set; }

            public string Error { get; set; }
        }
    }
}
