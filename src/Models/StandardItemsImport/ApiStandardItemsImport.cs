/*
 * Carries the standard-items import settings, the saved mapping sets and their results between the
 * API and the model types. Each Api class whose constructor takes a model object copies that
 * object's fields into itself, wrapping nested mappings and handling settings in their Api
 * counterparts, and its ToModel goes back the other way. ApiImportMapping and
 * ApiImportMappingSetSettings derive from their model types, so their ToModel returns the same
 * object rather than a copy. ApiImportSettings and ApiImportMappingSet build new model objects
 * whose mappings are wrapped in ImportMappings. The apply types carry a set id with edited
 * mappings and settings in, and mappings, warnings and settings out.
 */
using Renraro.ClientAPI.Models.Import;
using Renraro.Model.ImporterCommon;
using Renraro.Model.ImporterStandardItems;
using System.Collections.Generic;
using System.Linq;

namespace Renraro.ClientAPI.Models.StandardItemsImport
{
    /// <summary>
    /// An Excel column mapped to a feature
    /// </summary>
    public class ApiImportMapping : ImportMapping
    {
        public ApiImportMapping()
        {
        }

        /// <summary>
        /// Copies the header, feature id and feature name into a new object, so later edits to this
        /// one leave the source mapping unchanged.
        /// </summary>
        public ApiImportMapping(ImportMapping mapping)
        {
            ExcelHeader = mapping.ExcelHeader;
            FeatureId = mapping.FeatureId;
            FeatureName = mapping.FeatureName;
        }

        /// <summary>
        /// Returns this very instance, typed as its base; no copy is made, so the caller and this
        /// object see each other's changes.
        /// </summary>
        public ImportMapping ToModel() => this;
    }

    /// <summary>
    /// How an import handles what it meets
    /// </summary>
    public class ApiImportMappingSetSettings : ImportMappingSetSettings
    {
        public ApiImportMappingSetSettings()
        {
        }

        /// <summary>
        /// Copies the five handling choices into a new object; ToModel below then hands that object
        /// back as it is, as ApiImportMapping does.
        /// </summary>
        public ApiImportMappingSetSettings(ImportMappingSetSettings settings)
        {
            FeatureValidation = settings.FeatureValidation;
            UnknownSelectableValueHandling = settings.UnknownSelectableValueHandling;
            MultiValueHandling = settings.MultiValueHandling;
            EmptyCellHandling = settings.EmptyCellHandling;
            NewItemHandling = settings.NewItemHandling;
        }

        public ImportMappingSetSettings ToModel() => this;
    }

    /// <summary>
    /// The settings of an import: the base feature, the rows, the mappings and the handling
    /// </summary>
    public class ApiImportSettings
    {
        public ApiImportSettings()
        {
        }

        public ApiImportSettings(IImportStandardItemsSettings settings)
        {
            BaseFeatureName = settings.BaseFeatureName;
            HeaderRow = settings.HeaderRow;
            FirstDataRow = settings.FirstDataRow;
            // Each model mapping is wrapped in a new ApiImportMapping; a null Mappings or Handling
            // on the source throws here.
            Mappings = settings.Mappings.Select(m => new ApiImportMapping(m)).ToList();
            OperatingMode = settings.OperatingMode;
            Handling = new ApiImportMappingSetSettings(settings.Handling);
        }

        public string BaseFeatureName { get; set; }

        public int? HeaderRow { get; set; }

        public int? FirstDataRow { get; set; }

        public List<ApiImportMapping> Mappings { get; set; } = new List<ApiImportMapping>();

        public OperatingMode OperatingMode { get; set; }

        public ApiImportMappingSetSettings Handling { get; set; } = new ApiImportMappingSetSettings();

        /// <summary>
        /// The settings object is new, but Handling and each mapping go in as these very Api
        /// instances, since their ToModel returns them unchanged; Mappings and Handling must be
        /// non-null here or this throws.
        /// </summary>
        public IImportStandardItemsSettings ToModel() => new ImportStandardItemsSettings
        {
            BaseFeatureName = BaseFeatureName,
            HeaderRow = HeaderRow,
            FirstDataRow = FirstDataRow,
            Mappings = new ImportMappings(Mappings.Select(m => m.ToModel())),
            OperatingMode = OperatingMode,
            Handling = Handling.ToModel(),
        };
    }

    public class ApiImportDefaults
    {
        /// <summary>
        /// Null until set, as is Settings; neither has an initializer.
        /// </summary>
        public List<string> KeyColumnNames { get; set; }

        public ApiImportSettings Settings { get; set; }
    }

    public class ApiImportParameters
    {
        public ApiBinaryFile SourceFile { get; set; }

        public ApiImportSettings Settings { get; set; }
    }

    /// <summary>
    /// The options of each setting that the user may choose
    /// </summary>
    public class ApiImportSettingsAllowedOptions
    {
        /// <summary>
        /// Every list here is null until set; none has an initializer.
        /// </summary>
        public List<ValidationViolationHandling> FeatureValidations { get; set; }

        public List<UnknownSelectableValueHandling> UnknownSelectableValueHandlings { get; set; }

        public List<MultiValueHandling> MultiValueHandlings { get; set; }

        public List<EmptyCellHandling> EmptyCellHandlings { get; set; }

        public List<NewItemHandling> NewItemHandlings { get; set; }
    }

    public class ApiImportMappingSet
    {
        public ApiImportMappingSet()
        {
        }

        public ApiImportMappingSet(ImportMappingSet mappingSet)
        {
            Id = mappingSet.Id;
            BaseFeature = mappingSet.BaseFeature;
            Name = mappingSet.Name;
            UserName = mappingSet.UserName;
            IsShared = mappingSet.IsShared;
            // A null Mappings or Settings on the source set throws here; Id is taken as it is,
            // null included.
            Mappings = mappingSet.Mappings.Select(m => new ApiImportMapping(m)).ToList();
            Settings = new ApiImportMappingSetSettings(mappingSet.Settings);
        }

        public int? Id { get; set; }

        public string BaseFeature { get; set; }

        public string Name { get; set; }

        public string UserName { get; set; }

        public bool IsShared { get; set; }

        public List<ApiImportMapping> Mappings { get; set; } = new List<ApiImportMapping>();

        public ApiImportMappingSetSettings Settings { get; set; } = new ApiImportMappingSetSettings();

        public ImportMappingSet ToModel() => new ImportMappingSet
        {
            Id = Id,
            BaseFeature = BaseFeature,
            Name = Name,
            UserName = UserName,
            IsShared = IsShared,
            Mappings = new ImportMappings(Mappings.Select(m => m.ToModel())),
            Settings = Settings.ToModel(),
        };
    }

    public class ApiApplyImportMappingSetParameters
    {
        public int ImportMappingSetId { get; set; }

        public List<ApiImportMapping> Mappings { get; set; } = new List<ApiImportMapping>();

        public ApiImportMappingSetSettings Settings { get; set; } = new ApiImportMappingSetSettings();
    }

    public class ApiApplyImportMappingWarning : ApplyImportMappingWarning
    {
        /// <summary>
        /// Copies the warning's header and message into a new object.
        /// </summary>
        public ApiApplyImportMappingWarning(ApplyImportMappingWarning warning)
        {
            ExcelHeader = warning.ExcelHeader;
            Message = warning.Message;
        }
    }

    public class ApiApplyImportMappingSetResult
    {
        /// <summary>
        /// Keeps the arguments as given: the lists are not copied, so changes the caller makes to
        /// them afterwards show in this result.
        /// </summary>
        public ApiApplyImportMappingSetResult(List<ApiImportMapping> mappings, List<ApiApplyImportMappingWarning> warnings, ApiImportMappingSetSettings settings)
        {
            Mappings = mappings;
            Warnings = warnings;
            Settings = settings;
        }

        public List<ApiImportMapping> Mappings { get; }

        public List<ApiApplyImportMappingWarning> Warnings { get; }

        public ApiImportMappingSetSettings Settings { get; }
    }
}
