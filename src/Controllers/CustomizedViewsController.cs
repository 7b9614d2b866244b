/*
 * Exposes HTTP endpoints that list, save and re-parent customized views, which are stored as items
 * of a feature that each hold a named query. A read builds an XML query over the feature and keeps
 * the rows the caller's group may read. It wraps each kept row as a CustomizedView, then sorts by
 * stored order or by value, depending on whether the feature allows ordering items. A save turns
 * the posted view's features into a query, loads or creates the backing row, writes the query name
 * and XML into the row's base value, and updates the table. A move loads the source and
 * destination rows in one query and resets the source's parent ID.
 */
using NSwag.Annotations;
using Renraro.ClientAPI.Controllers;
using Renraro.ClientAPI.Models.CustomizedViews;
using Renraro.Localization;
using Renraro.Web.Handlers;
using Pims.Api.Queries;
using Pims.Dal.NamedQuery;
using Pims.Sql;
using Pims.Web.Authentication;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Renraro.Lib.Exceptions;
using Renraro.Api;
using Pims.ViewOperation;
using Renraro.Model.SupplierPortal;
using Pims;
using Pims.Api;
using Pims.Dal;
using System.Linq;
using static Renraro.ClientAPI.Models.Feature;
using Renraro.ClientAPI.Models;
using Pims.Dal.Interfaces;

namespace Renraro.ClientAPI.Controllers
{
    public enum DragOverArea
    {
        None,
        Above,
        Into,
        Below
    }
    [SkipModelStateValidation]
    public class CustomizedViewsController : BaseController
    {
        /// <summary>
        /// Gets a customized view
        /// </summary>
        /// <returns></returns>
        [HttpGet,
        RenraroJwtAuthentication(RenraroJwtType.WebClient),
        Route("customizedViews/{featureId}"),
        SwaggerResponse(HttpStatusCode.OK, typeof(CustomizedViews)),
        SwaggerResponse(HttpStatusCode.BadRequest, typeof(String))]
        public HttpResponseMessage GetCustomizedView(int featureId, [FromUri] string language, int? inContextOf = null)
        {
            // Culture is set before the session is created, so localized texts produced afterwards
            // use the requested language.
            InitializeCulture(language);
            ISesInfo sesInfo = CreateSesInfo();
            // The requested language becomes the data language, which getCustomizedViews writes
            // into the query's languages attribute and uses when sorting by value.
            sesInfo.CommonUserInfo.DataLanguage = language;
            return Request.CreateResponse(HttpStatusCode.OK, getCustomizedViews(sesInfo, featureId, inContextOf));
        }

        /// <summary>
        /// Gets a customized view
        /// </summary>
        /// <returns></returns>
        [HttpGet,
        RenraroJwtAuthentication(RenraroJwtType.SupplierPortalPreview),
        Route("customizedViews/{featureId}/{inContextOf}"),
        SwaggerResponse(HttpStatusCode.OK, typeof(CustomizedViews)),
        SwaggerResponse(HttpStatusCode.BadRequest, typeof(String))]
        public HttpResponseMessage GetCustomizedViewFromSupplier(int featureId, int inContextOf, [FromUri] string language)
        {
            // Same flow as GetCustomizedView, but inContextOf is a required route segment and the
            // token must be of the supplier portal preview type.
            InitializeCulture(language);
            ISesInfo sesInfo = CreateSesInfo();
            sesInfo.CommonUserInfo.DataLanguage = language;
            return Request.CreateResponse(HttpStatusCode.OK, getCustomizedViews(sesInfo, featureId, inContextOf));
        }

        /// <summary>
        /// Runs one hierarchical query over all items of the feature, drops rows the caller's group
        /// cannot read, and returns the rest as views sorted according to the feature's settings.
        /// </summary>
        private CustomizedViews getCustomizedViews(ISesInfo sesInfo, int featureId, int? inContextOf)
        {
            // The language is XML-escaped before it goes into an attribute. When inContextOf is
            // null, the third placeholder formats as empty, so From carries only the id. For
            // example, featureId 12 with inContextOf 5 gives <From id='12' inContextOf='5' />.
            string viewsQuery = string.Format(@"<Query>
   <Select languages='{0}'> 
      <Feature id='*' />
   </Select>
   <From id='{1}' {2} />
   <Order by='Id' mode='hierarchical' />
</Query>
", System.Security.SecurityElement.Escape(sesInfo.CommonUserInfo.DataLanguage), featureId, inContextOf.HasValue ? string.Format("inContextOf='{0}'", inContextOf.Value) : null);
            RenraroApi renraroApi = new RenraroApi(sesInfo);
            var table = renraroApi.ExecuteQuery(viewsQuery);
            CustomizedViews views = new CustomizedViews()
            {
                FeatureId = featureId
            };
            // Create the result
            foreach (PRow row in table.Rows)
            {
                // Check for permissions
                if (row.PermitsOnRow.HasAccess(Renraro.Model.Permits.Read, PermitKindToCheck.OnlyGroup))
                {
                    // Each readable row is converted first to a named query and then to a view
                    // that also takes data from the row itself; rows failing the group-only read
                    // check are skipped without error.
                    CustomizedView view = CustomizedView.CreateFrom(NamedQuery.CreateFromPRow(row), row);
                    views.Add(view);
                }
            }
            // Sorting from server depends if is organizable
            if (sesInfo.Cache.Features.GetByID(featureId).CanOrderItems)
            {
                // Features whose items can be ordered keep the order stored on the server.
                views.SortViewsByOrder(new PViewOrdering());
            }
            else
            {
                // Otherwise views are sorted by their value in the current data language.
                views.SortViewsByValue(new PViewOrdering(), sesInfo.CommonUserInfo.DataLanguage);
            }
            return views;
        }

        /// <summary>
        /// Creates or updates a customized view
        /// </summary>
        /// <returns></returns>
        [HttpPost,
        RenraroJwtAuthentication,
        Route("customizedViews/{featureId}/update"),
        SwaggerResponse(HttpStatusCode.OK, typeof(CustomizedView)),
        SwaggerResponse(HttpStatusCode.BadRequest, typeof(String))]
        public HttpResponseMessage CreateCustomizedView(int featureId, [FromBody] CustomizedView view, [FromUri] string language)
        {
            InitializeCulture(language);
            // A missing body raises a localized argument error before any session or query work
            // happens.
            ArgumentValidation.ThrowIfNull(view, "view", LOC.TEXT(LOC.ID.ARGUMENTNOTDEFINED, "view"));
            ISesInfo sesInfo = CreateSesInfo();
            // The posted ItemId becomes the named query's persistence item ID, so an existing ID
            // updates that row and an unknown one leads saveNamedQuery to create a row with that
            // ID.
            NamedQuery namedQuery = createNamedQuery(view);
            CustomizedView result = saveNamedQuery(namedQuery, sesInfo, featureId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Loads the row for the query's persistence item ID, adds it if absent, stores the query
        /// name and XML in its base value, persists the table, and returns the saved row as a view.
        /// </summary>
        private CustomizedView saveNamedQuery(NamedQuery namedQuery, ISesInfo sesInfo, int featureId)
        {
            // A query that reports it cannot be saved aborts with a message naming its display
            // name.
            if (!namedQuery.CanSave)
            {
                throw new Exception(LOC.TEXT(LOC.ID.CUSTOMIZEDVIEWS_NAMEDQUERYCANNOTSAVE, namedQuery.DisplayName));
            }
            // Form the data of the named query
            PTable table = createPTable(sesInfo, featureId, namedQuery.PersistanceItemID);
            // Set the namedQuery.PersistanceItemID prior saving if it exists already
            PRow row = table.FindByID(namedQuery.PersistanceItemID);
            if (row == null)
            {
                Pims.Api.Feature feature = new Pims.Api.Feature(sesInfo.Cache.Features.GetCFeatureByNameOrId(featureId.ToString()));
                // BeginUpdate and EndUpdate bracket the insert; the finally block ends the update
                // even if AddNewRow throws.
                table.BeginUpdate();
                try
                {
                    // The new row reuses the persistence item ID, with internal status, generic
                    // brand and the current Username passed for both user arguments.
                    row = table.AddNewRow(namedQuery.PersistanceItemID, 0, null, SupplierItemStatus.INTERNAL, null, feature, null, Pims.ItemBrand.GENERIC, 0, Username, Username);
                }
                finally
                {
                    table.EndUpdate();
                }
            }
            // The view lives in the row's base feature value; if that value is not a ValueSingle,
            // nothing can be stored, so an error naming the item ID is raised.
            ValueSingle valueSingle = row.GetValue(row.FeatureBase) as ValueSingle;
            if (valueSingle == null)
            {
                throw new Exception(LOC.TEXT(LOC.ID.CUSTOMIZEDVIEW_EMPTYVALUESINGLE, namedQuery.PersistanceItemID));
            }
            valueSingle.String = namedQuery.QueryName;
            // Features are normalized to storage format before serializing, so the XML written to
            // Text uses the same format.
            namedQuery.Query.UpdateFeatures(sesInfo.Cache, sesInfo.CommonUserInfo, PClauseFeatureFormatter.StorageFormat);
            valueSingle.Text = namedQuery.Query.ToXml(PClauseFeatureFormatter.StorageFormat);
            row.SetValue(valueSingle);
            // Defaults are applied only to empty values, and filtered values are enforced during
            // the update.
            sesInfo.DAL.Table.Update(table, null, ApplyDefaultValues.WhenEmpty, EnforceFilteredValues.Yes);
            // The response is rebuilt from the saved row, so it reflects what was stored rather
            // than the posted object.
            return CustomizedView.CreateFrom(NamedQuery.CreateFromPRow(row), row);
        }

        /// <summary>
        /// Only the posted features are carried into the query's Select; for example, features 3
        /// and 7 become two PXmlSelectFeature entries, with caption and ItemId passed alongside.
        /// </summary>
        private NamedQuery createNamedQuery(CustomizedView view)
        {
            PXmlQuery pXmlQuery = new PXmlQuery();
            view.Features.ForEach(f => pXmlQuery.Select.Add(new PXmlSelectFeature(f.Id)));
            return new NamedQuery(view.Caption, pXmlQuery, view.ItemId);
        }

        /// <summary>
        /// Moves a customized view under another view, or to the top level
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="sourceItemId"></param>
        /// <param name="destinationItemId"></param>
        /// <returns></returns>
        [HttpPost,
            RenraroJwtAuthentication,
            Route("customizedViews/{featureId}/move/{sourceItemId}/{destinationItemId?}")
            ]
        public HttpResponseMessage MoveCustomizedView(int featureId, int sourceItemId, int destinationItemId = -1)
        {
            // An omitted destination defaults to -1, which moveItemInto turns into parent 0.
            ISesInfo sesInfo = CreateSesInfo();
            moveItemInto(sesInfo, featureId, sourceItemId, destinationItemId);
            return Request.CreateResponse(HttpStatusCode.OK);

        }

        private void moveItemInto(ISesInfo sesInfo, int featureId, int sourceItemId, int destinationItemId)
        {
           
            // Both rows come from one query, so the source's change and the table update act on
            // the same table instance.
            PTable table = createPTable(sesInfo, featureId, sourceItemId, destinationItemId);
            table.BeginUpdate();
            try
            {
                PRow sourceRow = table.FindByID(sourceItemId);
                // If no row with the destination ID is found, the source gets parent 0; otherwise
                // it takes the destination's ItemID, marked as an edited row version.
                PRow destinationRow = table.FindByID(destinationItemId);

                //destinationRow can be null if it's ItemId is -1
                sourceRow.SetParentID(destinationRow == null ? 0 : destinationRow.ItemID, PRowVersion.Edited);
            }
            finally
            {
                table.EndUpdate();
            }
            // The table is persisted only after EndUpdate has closed the edit.
            sesInfo.DAL.Table.Update(table, null, ApplyDefaultValues.WhenEmpty, EnforceFilteredValues.Yes);
        }

        /// <summary>
        /// Retrieves the attributes for the destinationItemId and the source item id to be able
        /// to create PTable with the prows updated accross the move operation (add new row, move existing row etc.)
        /// IMPORTANT: if the destinationRowItemId == -1 the attributes of the sourceRowItemId will be retrieved
        /// </summary>
        /// <param name="sesInfo"></param>
        /// <param name="featureId"></param>
        /// <param name="sourceRowItemId"></param>
        /// <param name="destinationRowItemId"></param>
        /// <returns></returns>
        private PTable createPTable(ISesInfo sesInfo, int featureId, int sourceRowItemId, int destinationRowItemId = -1)
        {
            // For example, feature 12 with source 40 and the default destination -1 yields the
            // clauses id = 40 Or id = -1; the save path relies on this default to look up just the
            // persistence item ID.
            string queryDestination = string.Format(@"<Query>
   <Select languages='{0}'>
      <Feature id='*' />
   </Select>
   <From id='{1}' />
   <Where>
    <Sub>
     <Clause id='id' operator='=' value='{2}'></Clause>
        <Or/>
     <Clause id='id' operator='=' value='{3}'></Clause>
    </Sub>
   </Where>
</Query>
", sesInfo.CommonUserInfo.DataLanguage, featureId, sourceRowItemId, destinationRowItemId);
            RenraroApi renraroApi = new RenraroApi(sesInfo);
            return renraroApi.ExecuteQuery(queryDestination);
        }

    }
}
