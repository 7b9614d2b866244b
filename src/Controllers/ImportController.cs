/*
 * Serves the HTTP endpoints behind an Excel import wizard: listing importable features, uploading
 * and deleting source and asset files, suggesting header rows and default settings, previewing
 * rows, AI-assisted mapping, validation runs, and saved mapping sets. Almost every endpoint first
 * builds a session object, sets the request culture and requires the import role or admin rights
 * before doing anything else. Uploaded files are stored as binaries under a fresh Guid, and later
 * steps receive that Guid back from the client and reload the workbook into a stream each time.
 * Helper methods convert missing parameters, failed uploads and unknown ids into exceptions rather
 * than return values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using Renraro.ClientAPI.Models.Features;
using Renraro.ClientAPI.Models.Models.StandardItemsImport;
using Renraro.ClientAPI.Models.Import;
using Pims.Web.Authentication;
using Renraro.Lib.Exceptions;
using Renraro.Localization;
using Renraro.Model;
using Renraro.Model.Binaries;
using Renraro.Model.ImporterCommon;
using Renraro.Model.ImporterStandardItems;
using Renraro.ClientAPI.Models.StandardItemsImport;
using Renraro.Ai.OpenAi.Services;
using Renraro.Logic.AiIntegration;
using Renraro.Web.Handlers;
using Pims;
using Pims.Dal;
using Renraro.Api;
using Renraro.IO;
using Renraro.ImporterCommon;
using Renraro.ImporterStandardItems;
using NSwag.Annotations;
using ImportMappings = Renraro.Model.ImporterStandardItems.ImportMappings;

namespace Renraro.ClientAPI.Controllers
{
    [SkipModelStateValidation]
    public class ImportController : BaseController
    {
        #region API basic controller methods
        /// <summary>
        /// Returns the minimal set of base features the importer supports. It differs from the next
        /// two endpoints only in the FeatureSupportKind passed on.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getbasefeatures")]
        public List<ApiFeature> GetBaseFeatures([FromUri]string language)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            var features = FeatureSupportedUtil.GetStandardItemsImportSupportedCFeatures(
                sesInfo.Cache,
                FeatureListKind.AllBaseFeatures,
                FeatureSupportKind.Minimal,
                null
            );
            return getApiFeatures(sesInfo, features);
        }

        [HttpGet]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getallfeatures")]
        public List<ApiFeature> GetAllFeatures([FromUri]string language)
        {
            // Same base-feature list, filtered by BasicImportAndExportFeature support instead of
            // Minimal.
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            var features = FeatureSupportedUtil.GetStandardItemsImportSupportedCFeatures(
                sesInfo.Cache,
                FeatureListKind.AllBaseFeatures,
                FeatureSupportKind.BasicImportAndExportFeature,
                null
            );
            return getApiFeatures(sesInfo, features);
        }

        [HttpGet]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getkeyfeatures")]
        public List<ApiFeature> GetKeyFeatures([FromUri]string language)
        {
            // KeyInformation support selects the features that can serve as key columns.
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            var features = FeatureSupportedUtil.GetStandardItemsImportSupportedCFeatures(
                sesInfo.Cache,
                FeatureListKind.AllBaseFeatures,
                FeatureSupportKind.KeyInformation,
                null
            );
            return getApiFeatures(sesInfo, features);
        }

        [HttpGet]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getconfiguredfeatures")]
        public List<ApiFeature> GetConfiguredFeatures([FromUri]string language, string baseFeatureNameOrId)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            // The lookup accepts either a name or an id string. An unknown value stops the request
            // here rather than yielding an empty list.
            var baseFeature = sesInfo.Cache.Features.GetCFeatureByNameOrId(baseFeatureNameOrId);
            if(baseFeature == null)
            {
                throw new Exception($"No feature found with name or id '{baseFeatureNameOrId}'");
            }

            // FeaturesWithBaseConfig together with the base feature narrows the result to features
            // configured under that base.
            var features = FeatureSupportedUtil.GetStandardItemsImportSupportedCFeatures(
                sesInfo.Cache,
                FeatureListKind.FeaturesWithBaseConfig,
                FeatureSupportKind.BasicImportAndExportFeature,
                baseFeature
            );
            return getApiFeatures(sesInfo, features);
        }

        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/uploadsourcefile")]
        [OpenApiBodyParameter("multipart/form-data")]
        public ApiBinaryFile UploadSourceFile([FromUri]string language)
        {
            // Runs before session creation, so a non-multipart request is rejected with 415 before
            // any role check or upload work.
            throwIfNotMultiPartFormData();

            // The upload and delete endpoints check the role but skip the cache refresh that
            // initializeCultureCheckRoleAndGetSesInfo adds.
            ISesInfo sesInfo = CreateSesInfo();
            initCultureAndCheckRole(language, sesInfo);

            // The returned ApiBinaryFile carries the new FileId that later wizard steps send back
            // as SourceFile.
            return doUploadFileFromHttpRequest(UploadFileKind.SourceFile);
        }

        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/uploadassetfile")]
        [OpenApiBodyParameter("multipart/form-data")]
        public ApiBinaryFile UploadAssetFile([FromUri]string language)
        {
            throwIfNotMultiPartFormData();

            ISesInfo sesInfo = CreateSesInfo();
            initCultureAndCheckRole(language, sesInfo);

            // AssetFile makes the upload path test for a zip archive instead of an Excel workbook.
            return doUploadFileFromHttpRequest(UploadFileKind.AssetFile);
        }
        
        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/deletefile")]
        public Guid DeleteImportFile([FromUri]string language, [FromUri]Guid fileId)
        {
            ISesInfo sesInfo = CreateSesInfo();
            initCultureAndCheckRole(language, sesInfo);
            // Only the user recorded on the binary may delete it; anyone else gets a
            // UserRoleException even with the import role.
            if (sesInfo.DAL.Binaries.GetUserName(fileId) != User.Identity.Name)
            {
                throw new UserRoleException("User is not authorized for this operation");
            }

            // Any storage failure is rethrown as a localized BinaryFileException with the original
            // kept as inner exception.
            try
            {
                Binaries.DeleteBinaryData(fileId, GetConnectionString());
            }
            catch(Exception ex)
            {
                throw new BinaryFile.BinaryFileException(LOC.TEXT(LOC.ID.L_CANNOT_DELETE_FILE), ex);
            }

            return fileId;
        }

        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getdefaultsteptwoparameters")]
        public ApiStepTwoParameters GetDefaultStepTwoParameters([FromUri]string language, [FromBody]ApiStepOneParameters stepOneParameters)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);
            // A null body or a missing SourceFile throws here, before the workbook is read.
            var excelSourceFile = getSourceFile(stepOneParameters?.SourceFile);

            using (Stream stream = getExcelStreamFromRenraro(sesInfo, excelSourceFile))
            {
                // Both rows are nullable outputs, so the client receives null for a row the
                // suggestion logic could not find.
                ExcelSuggestRowsUtil.GetSuggestedHeaderAndFirstDataRows(
                    PExcelFactory.GetWorksheet(stream), 
                    sesInfo.Cache.Features,
                    out int? suggestedHeaderRow,
                    out int? suggestedFirstDataRow
                );

                return new ApiStepTwoParameters
                {
                    HeaderRow = suggestedHeaderRow,
                    FirstDataRow = suggestedFirstDataRow,
                    BaseFeatureName = "",
                };
            }
        }

        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getdefaultsettings")]
        public ApiImportDefaults GetImportDefaults([FromUri]string language, [FromBody]ApiStepTwoParameters apiStepTwoParameters)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);
            // Unlike the step-one endpoint, the body itself is dereferenced here without a null
            // check; only a missing SourceFile gets the explicit message.
            var excelSourceFile = getSourceFile(apiStepTwoParameters.SourceFile);

            using (Stream stream = getExcelStreamFromRenraro(sesInfo, excelSourceFile))
            {
                string baseFeatureName = apiStepTwoParameters.BaseFeatureName;
                int? headerRow = apiStepTwoParameters.HeaderRow;
                int? firstDataRow = apiStepTwoParameters.FirstDataRow;

                // The user's CanImportDataWithoutValidation access is passed in so the default
                // settings respect what the user is allowed to choose.
                ImportWizardDefaultsUtil.GetImportWizardDefaults(
                    baseFeatureName, 
                    PExcelFactory.GetWorksheet(stream), 
                    sesInfo.Cache.Features, 
                    sesInfo.ApplicationPermission.CanImportDataWithoutValidation,
                    headerRow, 
                    firstDataRow,
                    out List<KeyColumnName> keyColumnNames,
                    out var settings
                );

                return new ApiImportDefaults
                {
                    KeyColumnNames = keyColumnNames.Select(kcn => kcn?.Name).ToList(),
                    Settings = new ApiImportSettings(settings)
                };
            }
        }

        [HttpGet]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/get-allowed-options")]
        public ApiImportSettingsAllowedOptions GetApiImportSettingsAllowedOptions([FromUri]string language)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);
            // One permission value drives all five option lists, so a user without the right to
            // skip validation sees narrower choices in each.
            Access access = sesInfo.ApplicationPermission.CanImportDataWithoutValidation;
            return new ApiImportSettingsAllowedOptions
            {
                FeatureValidations = ImportWizardDefaultsUtil.GetOptionsForSetting<ValidationViolationHandling>(access),
                UnknownSelectableValueHandlings = ImportWizardDefaultsUtil.GetOptionsForSetting<UnknownSelectableValueHandling>(access),
                MultiValueHandlings = ImportWizardDefaultsUtil.GetOptionsForSetting<MultiValueHandling>(access),
                EmptyCellHandlings = ImportWizardDefaultsUtil.GetOptionsForSetting<EmptyCellHandling>(access),
                NewItemHandlings = ImportWizardDefaultsUtil.GetOptionsForSetting<NewItemHandling>(access),
            };
        }
        
        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/getimportpreview")]
        public ApiImportDataTablePreview GetImportPreview([FromUri]string language, [FromBody]ApiStepTwoParameters apiStepTwoParameters)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);
            var excelSourceFile = getSourceFile(apiStepTwoParameters.SourceFile);

            using (Stream stream = getExcelStreamFromRenraro(sesInfo, excelSourceFile))
            {
                int? headerRow = apiStepTwoParameters.HeaderRow;
                int? firstDataRow = apiStepTwoParameters.FirstDataRow;
                // Caps the preview at 20 data rows, for example a 5000-row sheet returns only rows
                // starting at firstDataRow up to 20 of them.
                int maxRows = 20;

                Model.ImporterStandardItems.ImportDataTablePreview importDataTablePreview = ImportDataTablePreviewGenerator.GeneratePreview(
                    PExcelFactory.GetWorksheet(stream),
                    headerRow,
                    firstDataRow,
                    maxRows
                );

                return RenraroModelToApiModelHelper.GetApiModelFromRenraroModel(importDataTablePreview);
            }
        }
        #endregion

        #region API Methods
        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/ai-mapper")]
        public async Task<ApiImportDefaults> ImportAiMapper([FromUri] string language, [FromBody] ApiImportDefaults apiImportDefaults)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language); 

            // Resolves the base feature from the settings the client sent; only its numeric id is
            // used below.
            int baseFeatureId = sesInfo.Cache.Features.GetCFeatureByNameOrId(apiImportDefaults.Settings.BaseFeatureName).ID;
                

            // Collects features reachable from the base feature whose configuration is marked
            // selectable in derived features, restricted to default configuration nodes; the two
            // trailing nulls leave the remaining filters open.
            List<ICFeature> features = sesInfo.Cache.Configs.GetAllFeaturesMatchingConfigChoices(
                    new List<int> { baseFeatureId },
                    new List<ConfigChoice> { ConfigChoices.IsSelectableInDerivedFeature },
                    null, // do not filter on a feature
                    c => c.NodeType == CConfigNodeType.Default, // but only fetch default configurations
                    null,
                    null
                );
      
            // The OpenAI settings come from the cached application settings; if that settings
            // block is absent, null is passed to the service constructor.
            IOpenAIService openAiService = new OpenAiService(sesInfo.Cache.Settings.Get<Model.AiIntegrationSettings>()?.OpenAi);

            IImportStandardItemsSettings importStandardItemsSettings = apiImportDefaults.Settings.ToModel();

            var retVal = await AiValueGenerationLogic.ImportAiMapper(sesInfo, openAiService, features, importStandardItemsSettings);

            // Only Settings is replaced; every other field of the incoming object, such as
            // KeyColumnNames, is echoed back unchanged.
            apiImportDefaults.Settings = new ApiImportSettings(retVal);

            return apiImportDefaults;
        }

        [HttpPost]
        [EnableCors(origins: "*", methods: "*", headers: "*")]
        [RenraroJwtAuthentication]
        [Route("import/validatemappedfile")]
        public async Task<ApiValidationResult> ValidateImportMappedFile([FromUri]string language, [FromBody]ApiImportParameters apiImportParameters)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            // The first call only asserts that Settings exists so the assignment on the next line
            // cannot hit a null.
            getSettings(apiImportParameters); // asserts the settings are there before they are changed
            apiImportParameters.Settings.OperatingMode = Model.ImporterStandardItems.OperatingMode.ValidateFileOnly;
            var excelSourceFile = getSourceFile(apiImportParameters?.SourceFile);

            // Converted again after OperatingMode was set, so the model handed to the importer
            // carries ValidateFileOnly.
            var genericLogsAndErrors = getSettings(apiImportParameters);
            var mappings = getMappings(apiImportParameters);
            using (Stream stream = getExcelStreamFromRenraro(sesInfo, excelSourceFile))
            {
                Exception exceptionCaught = null;
                try
                {
                    // Runs the full import pipeline synchronously in validate-only mode, with no
                    // cancellation, using the settings built above.
                    await ImporterStandardItems.ImporterStandardItems.ImportFromExcelFileWithBinaries(
                        sesInfo,
                        stream,
                        null,
                        genericLogsAndErrors,
                        Invoker.Synch,
                        System.Threading.CancellationToken.None
                    );
                }
                catch (Exception e)
                {
                    exceptionCaught = e;
                }

                // Success means only that the importer finished without throwing.
                if (exceptionCaught == null)
                {
                    return new ApiValidationResult(ValidationStatus.Success, "Validation completed successfully");
                }
                else
                {
                    return new ApiValidationResult(ValidationStatus.Failed, "Validation failed with the message: " + exceptionCaught.Message);
                }
            }
        }

        [HttpGet]
        [Route("import/importmappingsets/{baseFeature}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiImportMappingSet>))]
        [RenraroJwtAuthentication(RenraroJwtType.RenraroUser)]
        public HttpResponseMessage GetImportMappingSetsForBaseFeatureAndUser(string language, string baseFeature)
        {
            // Rejects a null or empty route value before a session is created or the role is
            // checked.
            ArgumentValidation.ThrowIfNullOrEmpty(baseFeature, nameof(baseFeature));

            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);
            string userName = User.Identity.Name;

            // SharedAndUser returns sets shared with everyone plus those owned by the calling
            // user.
            var modelList = sesInfo.DAL.ImportMappingSetsDb.GetMappingSetsForBaseFeatureAndUser(
                baseFeature,
                userName,
                Pims.Dal.ImportMappings.IncludeSharedKind.SharedAndUser);
                                                                                  

            var retVal = modelList.Select( im => new ApiImportMappingSet(im) ).ToList();

            return Request.CreateResponse(HttpStatusCode.OK, retVal);
        }

        [HttpGet]
        [Route("import/importmappingsets/{baseFeature}/{id}")]
        [RenraroJwtAuthentication(RenraroJwtType.RenraroUser)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiImportMappingSet))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(string))]
        public HttpResponseMessage GetImportMappingSet(string language, string baseFeature, int id)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            // An unknown id leads to createIdNotFoundResponse, which throws and ends up as a 404.
            ImportMappingSet model = sesInfo.DAL.ImportMappingSetsDb.GetMappingSet(id);
            if(model == null)
            {
                return createIdNotFoundResponse(id);
            }

            var apiModel = new ApiImportMappingSet(model);
            return Request.CreateResponse(HttpStatusCode.OK, apiModel);
        }

        [HttpPost]
        [Route("import/importmappingsets")]
        [RenraroJwtAuthentication(RenraroJwtType.RenraroUser)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiImportMappingSet))]
        public HttpResponseMessage InsertImportMappingSet(string language, [FromBody] ApiImportMappingSet apiImportMappingSet)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            // The stored record is converted back, so the response reflects what the data layer
            // saved, including any id it assigned.
            var insertedModel = sesInfo.DAL.ImportMappingSetsDb.InsertMappingSet(apiImportMappingSet.ToModel());
            var apiModel = new ApiImportMappingSet(insertedModel);
            return Request.CreateResponse(HttpStatusCode.OK, apiModel);
        }

        [HttpPut]
        [Route("import/importmappingsets")]
        [RenraroJwtAuthentication(RenraroJwtType.RenraroUser)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiImportMappingSet))]
        public HttpResponseMessage UpdateImportMappingSet(string language, [FromBody] ApiImportMappingSet apiImportMappingSet)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            // Must run before the update: it throws when the stored set belongs to another user,
            // while an unknown id passes through to the not-found path below.
            throwIfNotOwnMappingSet(sesInfo, apiImportMappingSet.Id);
            // returns null if the record to update wasn't found
            ImportMappingSet updatedModel = sesInfo.DAL.ImportMappingSetsDb.UpdateMappingSet(apiImportMappingSet.ToModel());
            if(updatedModel == null)
            {
                return createIdNotFoundResponse(apiImportMappingSet.Id);
            }

            var apiModel = new ApiImportMappingSet(updatedModel);
            return Request.CreateResponse(HttpStatusCode.OK, apiModel);
        }

        [HttpDelete]
        [Route("import/importmappingsets/{baseFeature}/{id}")]
        [RenraroJwtAuthentication(RenraroJwtType.RenraroUser)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(string))]
        public HttpResponseMessage DeleteImportMappingSet(string language, string baseFeature, int id)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            throwIfNotOwnMappingSet(sesInfo, id);
            // A zero row count means nothing matched the id, which is reported as not found; the
            // ownership check above does not catch that case.
            int rowsDeleted = sesInfo.DAL.ImportMappingSetsDb.DeleteMappingSet(id);
            if (rowsDeleted == 0)
            {
                return createIdNotFoundResponse(id);
            }

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("import/importmappingsets/{baseFeature}")]
        [RenraroJwtAuthentication(RenraroJwtType.RenraroUser)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(string))]
        public HttpResponseMessage ApplyImportMappingSet(
            string language,
            string baseFeature,
            [FromBody] ApiApplyImportMappingSetParameters apiParameters)
        {
            ISesInfo sesInfo = initializeCultureCheckRoleAndGetSesInfo(language);

            int id = apiParameters.ImportMappingSetId;
            // The saved set is loaded by id alone; the baseFeature route value is passed on to the
            // merge step rather than used for the lookup.
            ImportMappingSet mappingSetModel = sesInfo.DAL.ImportMappingSetsDb.GetMappingSet(id);

            if (mappingSetModel == null)
            {
                return createIdNotFoundResponse(id);
            }

            // Headers are taken in the order of the client's mappings, so the header list and
            // ourMappings line up entry by entry.
            var listExcelHeaders = apiParameters.Mappings.Select(m => m.ExcelHeader).ToList();
            var ourMappings = new ImportMappings(apiParameters.Mappings.Select(m => m.ToModel()));

            // Merges the saved set into the client's current mappings against the actual Excel
            // headers; problems such as headers the saved set cannot place come back as warnings
            // instead of failing the request.
            var mappingsApplied = ImportMappingsApplyUtil.ApplyImportMappingSet_Mappings(
                baseFeature,
                listExcelHeaders,
                ourMappings,
                mappingSetModel,
                sesInfo.Cache.Features,
                out List<ApplyImportMappingWarning> warnings
            );

            // Settings are merged separately from mappings, so a saved set changes both parts in
            // one call.
            var importMappingSetSettingsApplied = ImportMappingsApplyUtil.ApplyImportMappingSet_Settings(
                apiParameters.Settings.ToModel(),
                mappingSetModel
            );

            // convert the results and warnings to API objects
            var apiMappingsApplied = mappingsApplied.Select(m => new ApiImportMapping(m)).ToList();
            var apiWarnings = warnings.Select(w => new ApiApplyImportMappingWarning(w)).ToList();
            var apiImportMappingSetSettings = new ApiImportMappingSetSettings(importMappingSetSettingsApplied);

            // Bundles merged mappings, warnings and settings into a single response so the client
            // can show warnings next to the applied result.
            var resultObject = new ApiApplyImportMappingSetResult(apiMappingsApplied, apiWarnings, apiImportMappingSetSettings);
            return Request.CreateResponse(HttpStatusCode.OK, resultObject);
        }
        #endregion

        #region Support methods
        /// <summary>
        /// Declared to return a response only so callers can write return
        /// createIdNotFoundResponse(id); it always throws.
        /// </summary>
        private HttpResponseMessage createIdNotFoundResponse(int? id)
        {
            // this will get caught and turned into a NotFound response by our WebApi Exception handler
            throw new NotFoundException("ImportMappingSet with id " + (id != null ? $"{id}" : "<null>") + " not found");
        }

        /// <summary>
        /// Returns an open stream positioned at 0 that the caller owns and must dispose. A
        /// non-empty FileId loads the stored binary; an empty one reads a file from App_Data and
        /// stores it first.
        /// </summary>
        private Stream getExcelStreamFromRenraro(ISesInfo sesInfo, BinaryFile sourceFile)
        {
            Stream tmpFileStream;
            // The binary copy fills a MemoryStream, so the whole workbook is held in memory.
            if (!sourceFile.IsFileIdEmpty)
            {
                // Excel file must exist in Renraro binaries
                tmpFileStream = new MemoryStream();
                sesInfo.DAL.Binaries.CopyBinaryToStream(tmpFileStream, sourceFile.FileId, BlobColumn.BinaryDataOriginal, BinaryVariantState.Server, null);

                // A zero-length copy is treated as a missing file and reported with a localized
                // import message.
                if (tmpFileStream.Length <= 0)
                {
                    throw new FeatureDataImportMappingsException(LOC.TEXT(LOC.ID.L_IMPORT_EXCEL_FILE_NOT_FOUND));
                }
            }
            else
            {
                // read the str directly from file
                tmpFileStream = File.Open(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", Path.GetFileName(sourceFile.FileName)), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                tmpFileStream.Seek(0, SeekOrigin.Begin); // must seek 0 to make sure we are at the start, as this seems to be important for uploading to work
                // A new Guid is assigned before saving so the file read from disk is stored under
                // its own binary id.
                sourceFile.FileId = Guid.NewGuid();
                try
                {
                    uploadFileToRenraro(sourceFile.FileId, sourceFile.FileName, tmpFileStream, BinaryDataType.Supporting, sesInfo);
                }
                catch
                {
                    // The stream would otherwise leak, because the caller never receives it when
                    // the upload throws.
                    tmpFileStream.Dispose();
                    throw;
                }
            }

            // Both branches leave the position at the end, after the copy or after the upload
            // read, so it is rewound before the worksheet is parsed.
            tmpFileStream.Seek(0, SeekOrigin.Begin); // must seek 0 to make sure we are at the start, as this seems to be important for uploading to work

            return tmpFileStream;
        }

        private ApiBinaryFile doUploadFileFromHttpRequest(UploadFileKind uploadFileKind)
        {
            // Only the first file in the multipart request is processed; any further files are
            // ignored.
            HttpPostedFile httpPostedFile = HttpContext.Current.Request.Files[0];

            BinaryFile binaryFile = new BinaryFile
            {
                FileName = httpPostedFile.FileName,
                UploadType = BinaryFile.FileUploadType.OwnDataDirCache,
            };

            // The type check and the save both run inside this try, so a wrong file type also
            // surfaces as L_CANNOT_PROCESS_FILE with the specific error as inner exception.
            try
            {
                uploadStreamToRenraro(uploadFileKind, binaryFile, httpPostedFile.InputStream);
                return new ApiBinaryFile(binaryFile);
            }
            catch (Exception ex)
            {
                throw new BinaryFile.BinaryFileException(LOC.TEXT(LOC.ID.L_CANNOT_PROCESS_FILE), ex);
            }
        }

        private void uploadStreamToRenraro(UploadFileKind uploadFileKind, BinaryFile binaryFile, Stream stream)
        {
            // The file kind chooses the content check: Excel for source files, zip for asset
            // files.
            switch (uploadFileKind)
            {
                case UploadFileKind.SourceFile:
                    throwIfNotExcelFile(binaryFile, stream);
                    break;
                case UploadFileKind.AssetFile:
                    throwIfNotZipFile(stream);
                    break;
                default:
                    throw new Exception($"Unknown {nameof(UploadFileKind)} '{uploadFileKind}'");
            }

            // The content checks read from the stream, so it is rewound before saving, otherwise
            // the stored binary would miss the bytes already read.
            stream.Seek(0, SeekOrigin.Begin); // must seek 0 to make sure we are at the start, as this seems to be important for uploading to work

            ISesInfo sesInfo = CreateSesInfo();
            // Each upload gets a fresh id, so uploading the same file twice stores two separate
            // binaries.
            Guid id = Guid.NewGuid();
            string filePath = binaryFile.FileName; 

            uploadFileToRenraro(id, filePath, stream, BinaryDataType.Supporting, sesInfo);

            // set our fileId of out binaryFile
            binaryFile.FileId = id;
        }

        private void throwIfNotOwnMappingSet(ISesInfo sesInfo, int? id)
        {
            // A null id is looked up as 0. When no set is found the pattern match fails and
            // nothing is thrown, leaving not-found handling to the caller.
            if (sesInfo.DAL.ImportMappingSetsDb.GetMappingSet(id ?? 0) is ImportMappingSet model && model.UserName != User.Identity.Name)
            {
                throw new UserRoleException("User is not authorized for this operation");
            }
        }

        private static void throwIfNotExcelFile(BinaryFile binaryFile, Stream stream)
        {
            // The check receives both the file name and the stream, so the content decides, not
            // only the extension.
            if (!PExcel.IsExcelFile(binaryFile.FileName, stream))
            {
                throw new BinaryFile.BinaryFileException(LOC.TEXT(LOC.ID.L_IMPORT_NOT_EXCEL_FILE));
            }
        }

        private static void throwIfNotZipFile(Stream stream)
        {
            if(!ZipUtil.QuickCheckIfIsZipFile(stream))
            {
                throw new BinaryFile.BinaryFileException(LOC.TEXT(LOC.ID.L_IMPORT_NOT_ZIP_FILE));
            }
        }

        private void throwIfNotMultiPartFormData()
        {
            // Uses the request content type to require multipart/form-data for uploads.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
        }

        private void uploadFileToRenraro(Guid id, string filePath, Stream fileStream, BinaryDataType binaryDataType, ISesInfo sesInfo)
        {
            // The extension is stored without its dot, for example "report.xlsx" gives "xlsx" and
            // a name without an extension gives an empty string.
            BinaryInfo binaryInfo = new BinaryInfo(filePath, true)
            {
                FileExtension = Path.GetExtension(filePath).TrimStart('.'),
                ModifiedDate = DateTime.Now,
                UserName = User.Identity.Name
            };
            IBinaryProcessingStatus status = sesInfo.DAL.Binaries.SaveBinaryData(
                id, BinaryVariantState.Server, fileStream, binaryDataType, binaryInfo);

            // Saving reports failure through a status object instead of throwing; the Error state
            // is converted into an exception carrying the status message.
            if (status.CurrentState == ProgressUpdateState.Error)
            {
                throw new Exception(status.Error);
            }
        }

        private static IImportStandardItemsSettings getSettings(ApiImportParameters apiImportParameters)
        {
            // Null when the parameters, or their Settings, are absent; both cases end in the same
            // exception.
            var retVal = apiImportParameters?.Settings?.ToModel();

            #region assert
            if (retVal == null)
            {
                throw new Exception("Settings are missing from parameters");
            }
            #endregion

            return retVal;
        }

        private static BinaryFile getSourceFile(ApiBinaryFile apiBinaryFile)
        {
            var retVal = apiBinaryFile?.ToModel();

            #region assert
            if (retVal == null)
            {
                throw new Exception("Source File is missing from parameters");
            }
            #endregion

            return retVal;
        }

        private static ImportMappings getMappings(ApiImportParameters apiImportParameters)
        {
            // getSettings already throws on missing settings, so only a null Mappings collection
            // reaches the check below.
            var retVal = getSettings(apiImportParameters)?.Mappings;

            #region assert
            if (retVal == null)
            {
                throw new Exception("Mappings are missing from settings from parameters");
            }
            #endregion

            return retVal;
        }

        private ISesInfo initializeCultureCheckRoleAndGetSesInfo(string language)
        {
            // Role check first, cache refresh second, so a user without rights triggers no cache
            // update.
            ISesInfo sesInfo = CreateSesInfo();
            initCultureAndCheckRole(language, sesInfo);
            // Refreshes the cached assembly data so the feature and configuration lookups in the
            // endpoints see current definitions.
            sesInfo.Cache.MakeSureIsUpToDate(UpdateFlags.Assembly);
            return sesInfo;
        }

        private void initCultureAndCheckRole(string language, ISesInfo sesInfo)
        {
            InitializeCulture(language);

            // Either the ImportData role or admin status is enough; a user with neither gets an
            // InvalidOperationException.
            if(!sesInfo.CommonUserInfo.UserInfo.Roles.ImportData.HasRole && !IsUserAdmin())
            {
                throw new InvalidOperationException("User does not have access to this operation");
            }
        }

        private List<ApiFeature> getApiFeatures(ISesInfo sesInfo, IEnumerable<ICFeature> cFeatures)
        {
            // Keeps the order of the input features, and each conversion gets the session for
            // localized data.
            return cFeatures.Select(feature => ApiFeature.FromCFeature(feature, sesInfo)).ToList();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Selects which content check uploadStreamToRenraro applies; any other value throws there.
        /// </summary>
        enum UploadFileKind
        {
            SourceFile,
            AssetFile
        }

        #endregion
    }
}
