using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Renraro.ImporterCommon
{
    /// <summary>
    /// The cells of a sheet as text, by row
    /// </summary>
    public interface IPExcelWorksheet
    {
        IReadOnlyList<string[]> Rows { get; }

        /// <summary>The cells of a row counted from 1; empty when there is no such row</summary>
        string[] Row(int? rowNumber);
    }

    public static class PExcelFactory
    {
        /// <summary>
        /// The first sheet of an Excel workbook (xlsx or xls)
        /// </summary>
        public static IPExcelWorksheet GetWorksheet(Stream stream)
        {
            var rows = new List<string[]>();
            // LeaveOpen keeps the caller's stream open after the reader is disposed, so
            // IsExcelFile can still rewind it.
            using (var reader = ExcelReaderFactory.CreateReader(stream, new ExcelReaderConfiguration { LeaveOpen = true }))
            {
                while (reader.Read())
                {
                    // Cells become invariant-culture text, trimmed, with null cells as "": 1.5
                    // gives "1.5", never "1,5". Each row is as long as that row's FieldCount.
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)?.Trim() ?? "").ToArray());
                }
            }
            return new PExcelWorksheet { Rows = rows };
        }

        private class PExcelWorksheet : IPExcelWorksheet
        {
            public IReadOnlyList<string[]> Rows { get; set; }

            /// <summary>
            /// Row 1 is Rows[0]. A null, zero, negative or too large number gives an empty array,
            /// not an exception.
            /// </summary>
            public string[] Row(int? rowNumber) => rowNumber > 0 && rowNumber <= Rows.Count ? Rows[rowNumber.Value - 1] : new string[0];
        }
    }

    public static class PExcel
    {
        /// <summary>
        /// Whether the file has the extension of a workbook and can be read as one
        /// </summary>
        public static bool IsExcelFile(string fileName, Stream stream)
        {
            // A null file name counts as no extension. This early return leaves the stream unread
            // and not rewound.
            if (!new[] { ".xlsx", ".xlsm", ".xls" }.Contains(Path.GetExtension(fileName ?? "").ToLowerInvariant()))
            {
                return false;
            }
            try
            {
                PExcelFactory.GetWorksheet(stream);
                return true;
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                return false;
            }
            finally
            {
                // This runs on success and on failure, so the caller reads from the start; the
                // stream must be seekable.
                stream.Seek(0, SeekOrigin.Begin);
            }
        }
    }
}
