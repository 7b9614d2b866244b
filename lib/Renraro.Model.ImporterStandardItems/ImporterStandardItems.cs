using Renraro.Model.ImporterCommon;
using System.Collections.Generic;

namespace Renraro.Model.ImporterStandardItems
{
    /// <summary>
    /// An Excel column mapped to a feature (none when FeatureId is null)
    /// </summary>
    public class ImportMapping
    {
        public string ExcelHeader { get; set; }

        public int? FeatureId { get; set; }

        public string FeatureName { get; set; }
    }

    public class ImportMappings : List<ImportMapping>
    {
        public ImportMappings()
        {
        }

        public ImportMappings(IEnumerable<ImportMapping> mappings) : base(mappings)
        {
        }
    }

    /// <summary>
    /// How an import handles what it meets
    /// </summary>
    public class ImportMappingSetSettings
    {
        public ValidationViolationHandling FeatureValidation { get; set; }

        public UnknownSelectableValueHandling UnknownSelectableValueHandling { get; set; }

        public MultiValueHandling MultiValueHandling { get; set; }

        public EmptyCellHandling EmptyCellHandling { get; set; }

        public NewItemHandling NewItemHandling { get; set; }
    }

    public enum OperatingMode
    {
        ValidateFileOnly,
    }

    public interface IImportStandardItemsSettings
    {
        string BaseFeatureName { get; }

        /// <summary>The row of the column headers, counted from 1</summary>
        int? HeaderRow { get; }

        int? FirstDataRow { get; }

        ImportMappings Mappings { get; }

        OperatingMode OperatingMode { get; }

        ImportMappingSetSettings Handling { get; }
    }

    /// <summary>
    /// The settings of an import of items from a sheet
    /// </summary>
    public class ImportStandardItemsSettings : IImportStandardItemsSettings
    {
        public string BaseFeatureName { get; set; }

        public int? HeaderRow { get; set; }

        public int? FirstDataRow { get; set; }

        public ImportMappings Mappings { get; set; } = new ImportMappings();

        public OperatingMode OperatingMode { get; set; }

        public ImportMappingSetSettings Handling { get; set; } = new ImportMappingSetSettings();
    }

    /// <summary>
    /// Mappings and settings saved under a name for a base feature, by a user, shared with the others or not
    /// </summary>
    public class ImportMappingSet
    {
        public int? Id { get; set; }

        public string BaseFeature { get; set; }

        public string Name { get; set; }

        public string UserName { get; set; }

        public bool IsShared { get; set; }

        public ImportMappings Mappings { get; set; } = new ImportMappings();

        public ImportMappingSetSettings Settings { get; set; } = new ImportMappingSetSettings();
    }

    public class ApplyImportMappingWarning
    {
        public string ExcelHeader { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// The first rows of a sheet under their headers
    /// </summary>
    public class ImportDataTablePreview
    {
        public List<string> Headers { get; set; } = new List<string>();

        public List<List<string>> Rows { get; set; } = new List<List<string>>();
    }
}
