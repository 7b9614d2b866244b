using NSwag.Annotations;
using Renraro.Api;
using Renraro.Authentication;
using Renraro.ClientAPI.Models.Configs;
using Renraro.ClientAPI.Utilities;
using Renraro.ClientAPI.Utilities.Web.Services;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Web.Handlers;
using Pims;
using Pims.Dal;
using Pims.Web.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using static Renraro.Localization.LOC;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// This Controller contains methods that are responsable for the configuration view
    /// </summary>
    [SkipModelStateValidation]
    public class ConfigController : BaseController
    {
        /// <summary>
        /// GetConfiguration
        /// </summary>
        /// <param name="featureId">The id of the feature that we want all the configuration from</param>
        /// <param name="createIfMissing">Whether to crate if configuration is missing</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns>
        ///     The list of <paramref name="featureId"/> with its configuration
        /// </returns>
        [HttpGet]
        [RenraroJwtAuthentication(RenraroJwtType.Portal)]
        [Route("config/{featureId}/{createIfMissing}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiConfig>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage GetConfiguration(int featureId, bool createIfMissing, [FromUri] string language)
        {
            // Culture is set first, so a missing or overlong language is rejected before any
            // session or database work.
            this.InitializeCulture(language);
            featureId.ThrowIfNull(nameof(featureId));
            var sesInfo = CreateSesInfo();
            // Because of short-circuiting, CreateConfiguration runs only when
            // shouldCreateConfiguration is true. A false result from it is raised as an
            // ArgumentException.
            if (this.shouldCreateConfiguration(createIfMissing, sesInfo, featureId) && !sesInfo.DAL.Configs.CreateConfiguration(featureId))
            {
                throw new ArgumentException(TEXT(65));
            }
            // The config cache is refreshed after any creation and before the ApiConfig objects
            // are built from sesInfo.
            sesInfo.Cache.MakeSureIsUpToDate(UpdateFlags.Configs);
            // The language passed here is the raw argument, not the mapped culture name. For
            // example, "NLD" arrives as "NLD", not "nl".
            var configurations = sesInfo.DAL.Configs.GetConfigTree(featureId, language)
                .Select(config => new ApiConfig(config, sesInfo, featureId)).ToList();

            return Request.CreateResponse(HttpStatusCode.OK, configurations);
        }

        private bool shouldCreateConfiguration(bool createIfMissing, ISesInfo sesInfo, int featureId)
        {
            // CommonUserInfo is checked for null before UserInfo is read. The cache lookup comes
            // last, so it is skipped for non-admins or when createIfMissing is false.
            return createIfMissing
                && sesInfo.CommonUserInfo != null
                && sesInfo.CommonUserInfo.UserInfo.IsAdmin
                && !sesInfo.Cache.Configs.HasConfiguration(featureId);
        }

        /// <summary>
        /// Checks whether the itemIds exist in the item dependency registry of the import config, and therefore must be reimported if some changes occur within the product
        /// </summary>
        /// <param name="itemIds">The list of item ids to check</param>
        /// <returns></returns>
        [HttpPost]
        [RenraroJwtAuthentication]
        [Route("config/isItemsInConfig")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<bool>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage IsItemsInConfig([FromBody] int[] itemIds)
        {
            // A null or empty body is rejected. Zero ids would otherwise always produce false.
            if (itemIds == null || itemIds.Length == 0)
            {
                throw new ArgumentException(TEXT(Localization.LOC.ID.GenerationRuleValidationIsMandatoryExceptionMessage, "itemIds"));
            }

            var sesInfo = CreateSesInfo();

            // Returns true as soon as any one id is used as an item dependency. False is returned
            // only when none of them are.
            foreach (var itemId in itemIds)
            {
                if (sesInfo.Cache.Configs.IsItemUsedAsItemDependency(itemId))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, true);
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, false);
        }


        /// <summary>
        /// DeleteConfiguration
        /// </summary>
        /// <param name="configIds">The ids of the configs to be deleted</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns></returns>
        [HttpDelete]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/delete")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<bool>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage DeleteConfiguration([FromBody] int[] configIds, [FromUri] string language)
        {
            this.InitializeCulture(language);
            // Culture is initialized before the ids are checked, so an invalid language fails
            // first even when the ids are also missing.
            if (configIds == null || configIds.Length == 0)
            {
                throw new ArgumentException(TEXT(Localization.LOC.ID.GenerationRuleValidationIsMandatoryExceptionMessage, "configId"));
            }

            // Ids are passed on exactly as received. Duplicates are not removed here.
            var output = CreateSesInfo().DAL.Configs.Delete(configIds.ToList());
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }

        /// <summary>
        /// CreateConfiguration
        /// </summary>
        /// <param name="parentID">The parent id of where the configuration must be added</param>
        /// <param name="refID">The ref id of the new config</param>
        /// <param name="oldAfterNodeOrder">The order of the config, after the newly added config</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns></returns>
        [HttpPost]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/create/{parentID}/{refID}/updateOrder/{oldAfterNodeOrder}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(int))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage CreateConfiguration(int parentID, int refID, int oldAfterNodeOrder, [FromUri] string language)
        {
            this.InitializeCulture(language);
            // Zero is treated as a missing refID. parentID and oldAfterNodeOrder are passed
            // through without checks.
            if (refID == 0)
            {
                throw new ArgumentException(TEXT(67));
            }

            // ConfigsDb is built straight from the connection string without a session. The admin
            // requirement comes only from the Authorize attribute.
            var output = new ConfigsDb(this.GetConnectionString()).CreateConfiguration(parentID, refID, oldAfterNodeOrder);
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }

        /// <summary>
        /// UpdateConfigChoice
        /// </summary>
        /// <param name="typeConfigToUpdate">The </param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns></returns>
        [HttpPut]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/updateConfigChoice")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConfigChoice))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage UpdateConfigChoice([FromBody] TypeConfigToUpdate typeConfigToUpdate, [FromUri] string language)
        {
            this.InitializeCulture(language);
            // A ConfigRefID of zero is treated as missing.
            if (typeConfigToUpdate.ConfigRefID == 0)
            {
                throw new ArgumentException(TEXT(66));
            }
            var output = new ConfigsDb(this.GetConnectionString()).UpdateConfigChoice(CreateSesInfo(), typeConfigToUpdate);
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }

        /// <summary>
        /// InsertOrUpdateDefaultValues
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/DefaultValue")]
        public List<ApiConfigDefaultValue> InsertOrUpdateDefaultValues([FromBody] List<ApiConfigDefaultValue> apiConfigSpecs, [FromUri] string language)
        {
            this.InitializeCulture(language);

            // An empty list returns null rather than an empty list, and nothing is saved.
            if (!apiConfigSpecs.Any())
            {
                return null;
            }

            // The feature comes from the first entry's ConfigRefId only. Every entry in the list
            // is saved against that one feature.
            var feature = CreateSesInfo().Cache.Features.GetByID(apiConfigSpecs.First().ConfigRefId);
            var configSpecsdb = new ConfigSpecsDb(this.GetConnectionString());
            var output = configSpecsdb.Save(apiConfigSpecs.Select(x => x.ToModel()).ToList(), feature, language);
            // A null result from Save is passed back to the caller as null.
            if (output != null)
            {
                return output.Select(x => new ApiConfigDefaultValue(x)).ToList();
            }

            return null;
        }

        /// <summary>
        /// DeleteDefaultValues
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/DefaultValue/{configId}")]
        public void DeleteDefaultValues([FromUri] int configId, [FromUri] string language)
        {
            this.InitializeCulture(language);
            // configId reaches the delete with no check here, including zero.
            new ConfigSpecsDb(this.GetConnectionString()).DeleteByConfigId(configId);
        }

        /// <summary>
        /// To be allowed both the dragged node and the node to be dropped should be has operties in a context of refID
        /// </summary>
        /// <param name="refID">The is of the context</param>
        /// <param name="dropNodeId">The is of the node that is going to be dropped</param>
        /// <param name="dragOverArea">Indicates wether we're dropping 'Into', 'Above' a node or 'Below'</param>
        /// <param name="singleContext">Whether we're in a single context</param>
        /// <param name="dragNodesRefID">The dragged refIDs</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns></returns>
        [HttpPut]
        [RenraroJwtAuthentication]
        [Route("config/{refID}/doDrop/{dropNodeId}/{dragOverArea}/{singleContext}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(bool))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage IsDropAllowed(int refID, int dropNodeId, DragOverArea dragOverArea, bool singleContext, [FromBody] int[] dragNodesRefID, [FromUri] string language)
        {
            InitializeCulture(language);

            if (refID == 0)
            {
                throw new ArgumentException(TEXT(66));
            }

            // The drop check reads only the session cache. Which operation is checked depends on
            // both dragOverArea and singleContext.
            var isValid = new TypesConfig().IsAddToTypeConfigAllowed(CreateSesInfo().Cache, refID, dragNodesRefID.ToList(), dropNodeId, this.determineDragDropOperation(dragOverArea, singleContext));

            return Request.CreateResponse(HttpStatusCode.OK, isValid);
        }

        private DragDropOperation determineDragDropOperation(DragOverArea dragOverArea, bool singleContext)
        {
            // Into gives CrossTreeMoveSingle when singleContext is true, otherwise IntoExisting.
            // Above and Below give RootMoveSingle when singleContext is true, otherwise
            // BelowOrAboveExisting. Any other value, including an undefined number, throws.
            switch (dragOverArea)
            {
                case DragOverArea.Into:
                    return singleContext ? DragDropOperation.CrossTreeMoveSingle : DragDropOperation.IntoExisting;
                case DragOverArea.Above:
                case DragOverArea.Below:
                    return singleContext ? DragDropOperation.RootMoveSingle : DragDropOperation.BelowOrAboveExisting;
                default:
                    throw new System.Exception(string.Format("Unknown {0} '{1}'", nameof(DragOverArea), dragOverArea));
            }
        }

        /// <summary>
        /// This method is responsible for moving a Config to a new parent and reorder it, making sure that the Id,ParentID and Order are correct lateron
        /// </summary>
        /// <param name="id">The id of the config</param>
        /// <param name="parentId">The parentId of of the config in case its moved to a new parent</param>
        /// <param name="oldAfterNodeOrder">The order of the config after the config is moved</param>
        /// <returns></returns>
        [HttpPut]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/{id}/move/{parentId}/{oldAfterNodeOrder}")]
        public HttpResponseMessage MoveConfig(int id, int parentId, int oldAfterNodeOrder)
        {
            // This endpoint takes no language and never calls InitializeCulture, so the thread's
            // UI culture is not changed here.
            var configsDb = new ConfigsDb(this.GetConnectionString());
            configsDb.Move(id, parentId, oldAfterNodeOrder);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method is responsible for swapping the relation direction of a CConfigNode
        /// </summary>
        /// <param name="id">The id of the config</param>
        /// <param name="rootNodeRefID"></param>
        /// <param name="nodeType">The type of the node to swap. Can be CRelation or CBackRelation. Following CRelationStore nomenclature for relations</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns></returns>
        [HttpPut]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/{id}/swapRelationDirection/{rootNodeRefID}/{nodeType}")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage SwapRelationDirection(int id, int rootNodeRefID, CConfigNodeType nodeType, [FromUri] string language)
        {
            this.InitializeCulture(language);

            if (id == 0)
            {
                // An id of zero is rejected before any database access.
                throw new ArgumentException(TEXT(88));
            }

            var configsDb = new ConfigsDb(this.GetConnectionString());
            configsDb.SwapRelationDirection(this.CreateSesInfo().Cache.Configs, id, nodeType);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// This method is responsible for adding a new item dependency to import config
        /// </summary>
        /// <param name="parentID">Its parent ID can either be ICFeature.ID or CConfig.ID</param>
        /// <param name="rootRefID">CConfigRefID of CProcess configs as all item dependency are added under a single CProcess</param>
        /// <param name="refID">CConfigRefID of CProduct</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns></returns>
        [HttpPost]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("config/{rootRefID}/itemDependency/{parentID}/{refID}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(int))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage AddItemDependency(int parentID, int rootRefID, int refID, [FromUri] string language)
        {
            this.InitializeCulture(language);
            // If any one of the three ids is zero, the request is rejected.
            if (parentID == 0 || rootRefID == 0 || refID == 0)
            {
                throw new ArgumentException(TEXT(Localization.LOC.ID.GenerationRuleValidationIsMandatoryExceptionMessage, "parentID, rootRefID or refID"));
            }
            var configsDb = new ConfigsDb(this.GetConnectionString());
            // The int returned by AddItemDependency is sent back unchanged as the response body.
            int output = configsDb.AddItemDependency(this.CreateSesInfo().Cache.Configs, parentID, refID);
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }
    }
}
