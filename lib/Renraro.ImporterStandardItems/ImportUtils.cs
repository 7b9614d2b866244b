using Pims;
using Renraro.Api;
using Renraro.ImporterCommon;
using Renraro.Model.ImporterCommon;
using Renraro.Model.ImporterStandardItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Renraro.ImporterStandardItems
{
    public enum FeatureListKind
    {
        AllBaseFeatures,
        FeaturesWithBaseConfig,
    }

    /// <summary>
    /// Minimal: the base features; BasicImportAndExportFeature: the features whose values an import reads from cells (no files or images);
    /// KeyInformation: the key features
    /// </summary>
    public enum FeatureSupportKind
    {
        Minimal,
        BasicImportAndExportFeature,
        KeyInformation,
    }

    /// <summary>
    /// The import of a sheet cannot go on (answered with 400)
    /// </summary>
    public class FeatureDataImportMappingsException : ArgumentException
    {
        public FeatureDataImportMappingsException(string message) : base(message)
        {
        }
    }

    public static class FeatureSupportedUtil
    {
        /// <summary>
        /// The features of the support kind: of all base features, or those in the configuration of the base feature
        /// </summary>
        public static IEnumerable<ICFeature> GetStandardItemsImportSupportedCFeatures(ICache cache, FeatureListKind featureListKind, FeatureSupportKind featureSupportKind, ICFeature baseFeature)
        {
            var features = cache.Features.All;
            if (featureListKind == FeatureListKind.FeaturesWithBaseConfig)
            {
                var configured = cache.Configs.GetConfiguredFeatureIds(baseFeature.ID);
                features = features.Where(f => configured.Contains(f.ID));
            }
            switch (featureSupportKind)
            {
                case FeatureSupportKind.Minimal:
                    return features.Where(f => f.BaseFeatureID == null);
                case FeatureSupportKind.KeyInformation:
                    return features.Where(f => f.IsKey);
                default:
                    return features.Where(f => f.BaseFeatureID != null && f.DataType != FeatureDataType.File && f.DataType != FeatureDataType.Image);
            }
        }
    }

    public static class ExcelSuggestRowsUtil
    {
        /// <summary>
        /// The header row: of the first 10 rows the one with the most cells named as features (else the first row with a cell);
        /// the first data row: the next row with a cell. Rows count from 1; null for an empty sheet.
        /// </summary>
        public static void GetSuggestedHeaderAndFirstDataRows(IPExcelWorksheet worksheet, CFeatures features, out int? suggestedHeaderRow, out int? suggestedFirstDataRow)
        {
            var names = new HashSet<string>(features.All.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
            var candidates = Enumerable.Range(1, Math.Min(10, worksheet.Rows.Count)).Where(row => worksheet.Row(row).Any(cell => cell != ""));
            suggestedHeaderRow = candidates.OrderByDescending(row => worksheet.Row(row).Count(names.Contains)).ThenBy(row => row).Cast<int?>().FirstOrDefault();
            var header = suggestedHeaderRow;
            suggestedFirstDataRow = Enumerable.Range(1, worksheet.Rows.Count).Where(row => row > header && worksheet.Row(row).Any(cell => cell != "")).Cast<int?>().FirstOrDefault();
        }
    }

    public static class ImportWizardDefaultsUtil
    {
        /// <summary>
        /// The defaults of an import: mappings of the headers named as features (of the base feature, or of the one most headers belong to),
        /// the headers of key features, and the handling a user may choose
        /// </summary>
        public static void GetImportWizardDefaults(string baseFeatureName, IPExcelWorksheet worksheet, CFeatures features, Access canImportDataWithoutValidation,
            int? headerRow, int? firstDataRow, out List<KeyColumnName> keyColumnNames, out IImportStandardItemsSettings settings)
        {
            var headers = worksheet.Row(headerRow).Where(h => h != "").ToList();
            var named = headers.Select(h => features.All.FirstOrDefault(f => f.BaseFeatureID != null && string.Equals(f.Name, h, StringComparison.OrdinalIgnoreCase))).Where(f => f != null).ToList();
            var baseFeature = string.IsNullOrEmpty(baseFeatureName)
                ? named.GroupBy(f => f.BaseFeatureID).OrderByDescending(g => g.Count()).Select(g => features.GetByID(g.Key.Value)).FirstOrDefault()
                : features.GetCFeatureByNameOrId(baseFeatureName);
            var mappings = headers.Select(h => named.FirstOrDefault(f => f.BaseFeatureID == baseFeature?.ID && string.Equals(f.Name, h, StringComparison.OrdinalIgnoreCase)) is ICFeature f
                ? new ImportMapping { ExcelHeader = h, FeatureId = f.ID, FeatureName = f.Name }
                : new ImportMapping { ExcelHeader = h });
            settings = new ImportStandardItemsSettings
            {
                BaseFeatureName = baseFeature?.Name,
                HeaderRow = headerRow,
                FirstDataRow = firstDataRow,
                Mappings = new ImportMappings(mappings),
                Handling = new ImportMappingSetSettings { FeatureValidation = GetOptionsForSetting<ValidationViolationHandling>(canImportDataWithoutValidation).First() },
            };
            keyColumnNames = settings.Mappings.Where(m => m.FeatureId != null && features.GetByID(m.FeatureId.Value).IsKey).Select(m => new KeyColumnName { Name = m.ExcelHeader }).ToList();
        }

        /// <summary>
        /// The options of a setting; those that import without validation only for Write or Full access to that
        /// </summary>
        public static List<T> GetOptionsForSetting<T>(Access canImportDataWithoutValidation) where T : struct, Enum =>
            Enum.GetValues(typeof(T)).Cast<T>().Where(option => canImportDataWithoutValidation >= Access.Write
                || typeof(T).GetField(option.ToString()).GetCustomAttribute<WithoutValidationAttribute>() == null).ToList();
    }

    public static class ImportDataTablePreviewGenerator
    {
        public static ImportDataTablePreview GeneratePreview(IPExcelWorksheet worksheet, int? headerRow, int? firstDataRow, int maxRows) => new ImportDataTablePreview
        {
            Headers = worksheet.Row(headerRow).ToList(),
            Rows = Enumerable.Range(firstDataRow ?? 1, Math.Max(0, worksheet.Rows.Count - (firstDataRow ?? 1) + 1)).Take(maxRows).Select(row => worksheet.Row(row).ToList()).ToList(),
        };
    }

    public static class ImportMappingsApplyUtil
    {
        /// <summary>
        /// Maps each header as the set does (to a feature of the base feature), else as it was mapped; a header left unmapped or
        /// mapped by the set to an unknown feature gives a warning
        /// </summary>
        public static List<ImportMapping> ApplyImportMappingSet_Mappings(string baseFeature, List<string> excelHeaders, Model.ImporterStandardItems.ImportMappings mappings,
            ImportMappingSet mappingSet, CFeatures features, out List<ApplyImportMappingWarning> warnings)
        {
            var baseFeatureId = features.GetCFeatureByNameOrId(baseFeature).ID;
            var result = new List<ImportMapping>();
            warnings = new List<ApplyImportMappingWarning>();
            foreach (var header in excelHeaders)
            {
                var fromSet = mappingSet.Mappings.FirstOrDefault(m => string.Equals(m.ExcelHeader, header, StringComparison.OrdinalIgnoreCase) && m.FeatureId != null);
                var feature = features.All.FirstOrDefault(f => f.ID == fromSet?.FeatureId && f.BaseFeatureID == baseFeatureId);
                var mapping = feature != null ? new ImportMapping { ExcelHeader = header, FeatureId = feature.ID, FeatureName = feature.Name }
                    : mappings.FirstOrDefault(m => m.ExcelHeader == header) ?? new ImportMapping { ExcelHeader = header };
                if (mapping.FeatureId == null || (fromSet != null && feature == null))
                {
                    warnings.Add(new ApplyImportMappingWarning { ExcelHeader = header, Message = fromSet != null && feature == null
                        ? $"The set maps '{header}' to a feature that {baseFeature} does not have." : $"The set has no mapping for '{header}'." });
                }
                result.Add(mapping);
            }
            return result;
        }

        public static ImportMappingSetSettings ApplyImportMappingSet_Settings(ImportMappingSetSettings settings, ImportMappingSet mappingSet) => mappingSet.Settings ?? settings;
    }

    public static class ImporterStandardItems
    {
        /// <summary>
        /// Reads the sheet's data rows through the mappings and checks each value against its feature, in the mode of the settings
        /// (ValidateFileOnly writes nothing); the first value that fails stops it with a FeatureDataImportMappingsException
        /// </summary>
        public static System.Threading.Tasks.Task ImportFromExcelFileWithBinaries(ISesInfo sesInfo, System.IO.Stream excelStream, object binaries,
            IImportStandardItemsSettings settings, Invoker invoker, System.Threading.CancellationToken cancellationToken)
        {
            var worksheet = PExcelFactory.GetWorksheet(excelStream);
            var headers = worksheet.Row(settings.HeaderRow).ToList();
            var mapped = settings.Mappings.Where(m => m.FeatureId != null)
                .Select(m => (Column: headers.FindIndex(h => string.Equals(h, m.ExcelHeader, StringComparison.OrdinalIgnoreCase)), Feature: sesInfo.Cache.Features.GetByID(m.FeatureId.Value), m.ExcelHeader)).ToList();
            foreach (var missing in mapped.Where(m => m.Column < 0))
            {
                throw new FeatureDataImportMappingsException($"The sheet has no column '{missing.ExcelHeader}'.");
            }
            for (var row = settings.FirstDataRow ?? 1; row <= worksheet.Rows.Count; row++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var cells = worksheet.Row(row);
                foreach (var (column, feature, header) in mapped)
                {
                    var value = column < cells.Length ? cells[column] : "";
                    if (feature.IsKey && value == "" && cells.Any(cell => cell != ""))
                    {
                        throw new FeatureDataImportMappingsException($"Row {row}: the key '{header}' is empty.");
                    }
                    if (value != "" && !feature.IsValidValue(value) && settings.Handling.FeatureValidation == ValidationViolationHandling.StopImport)
                    {
                        throw new FeatureDataImportMappingsException($"Row {row}, column '{header}': '{value}' is no valid {feature.DataType} value for {feature.Name}.");
                    }
                }
            }
            return System.Threading.Tasks.Task.FromResult(0);
        }
    }
}
