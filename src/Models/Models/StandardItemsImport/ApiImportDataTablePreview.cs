/*
 * Shapes an import sheet preview for the client: the helper copies the headers and rows of an
 * ImportDataTablePreview into an ApiImportDataTablePreview.
 */
using Renraro.Model.ImporterStandardItems;
using System.Collections.Generic;

namespace Renraro.ClientAPI.Models.Models.StandardItemsImport
{
    /// <summary>
    /// The first rows of a sheet under their headers
    /// </summary>
    public class ApiImportDataTablePreview
    {
        public List<string> Headers { get; set; }

        public List<List<string>> Rows { get; set; }
    }

    public static class RenraroModelToApiModelHelper
    {
        /// <summary>
        /// The lists are assigned, not rebuilt, so the API object refers to the lists that the
        /// preview's properties return.
        /// </summary>
        public static ApiImportDataTablePreview GetApiModelFromRenraroModel(ImportDataTablePreview preview) =>
            new ApiImportDataTablePreview { Headers = preview.Headers, Rows = preview.Rows };
    }
}
