/*
 * Shapes for importing a file in steps. ApiBinaryFile names an uploaded file and converts to and
 * from BinaryFile. Step two adds the base feature and the rows to read to step one's source file.
 * ApiValidationResult reports a status together with a message.
 */
using Renraro.Model.Binaries;
using System;

namespace Renraro.ClientAPI.Models.Import
{
    /// <summary>
    /// An uploaded import file
    /// </summary>
    public class ApiBinaryFile
    {
        public ApiBinaryFile()
        {
        }

        public ApiBinaryFile(BinaryFile binaryFile)
        {
            FileId = binaryFile.FileId;
            FileName = binaryFile.FileName;
        }

        public Guid FileId { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Builds a new BinaryFile from the id and file name only.
        /// </summary>
        public BinaryFile ToModel() => new BinaryFile { FileId = FileId, FileName = FileName };
    }

    public class ApiStepOneParameters
    {
        public ApiBinaryFile SourceFile { get; set; }
    }

    /// <summary>
    /// The workbook with its header row and first data row (counted from 1), for a base feature
    /// </summary>
    public class ApiStepTwoParameters : ApiStepOneParameters
    {
        public string BaseFeatureName { get; set; }

        public int? HeaderRow { get; set; }

        public int? FirstDataRow { get; set; }
    }

    public enum ValidationStatus
    {
        Success,
        Failed,
    }

    public class ApiValidationResult
    {
        /// <summary>
        /// Status and message are fixed here and cannot change afterwards.
        /// </summary>
        public ApiValidationResult(ValidationStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public ValidationStatus Status { get; }

        public string Message { get; }
    }
}
