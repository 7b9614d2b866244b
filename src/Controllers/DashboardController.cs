using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Renraro.ClientAPI.Models.Dashboards;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Web.Handlers;
using Pims.Web.Authentication;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// Controller for the API requests regarding the dashboards
    /// </summary>
    [SkipModelStateValidation]
    public class DashboardController: BaseController
    {
        #region Dashboards

        #region GET
        /// <summary>
        /// Get a list of all your dashboards
        /// </summary>
        /// <param name="language">the user language</param>
        /// <param name="getForAdministration">false (default): returns only the ViewStack launcher dashboards for the current user, true: will also return the home page dashboard and the Admin only dashboards and requires the user to have the Admin role</param>
        /// <returns>a list of all dashboards</returns>
        [HttpGet]
        [RenraroJwtAuthentication]
        [Route("dashboards")]
        public List<ApiDashboard> GetDashboards([FromUri] string language, [FromUri] bool getForAdministration = false)
        {
            // The culture is set before anything else, including the admin check, so all later
            // work in this request runs under it.
            InitializeCulture(language);
            // This action has no Authorize(Roles = "Admin") attribute, so the Admin role is
            // checked here, and only when the administration view is requested.
            if (getForAdministration)
            {
                CheckUserIsAdmin();
            }

            List<Dashboard> dashboards;
            var dashboardsDb = new Pims.Dal.DashboardsDb(GetConnectionString());

            // The administration view lists every launcher dashboard. The default view lists only
            // those returned for the current user's identity name.
            if (getForAdministration)
            {
                dashboards = dashboardsDb.GetAll(DashboardType.ViewStackLauncher, language);
            }
            else
            {
                dashboards = dashboardsDb.GetForCurrentUser(User.Identity.Name, DashboardType.ViewStackLauncher, language);
            }

            var results = new List<ApiDashboard>();
            // An empty result from the data layer gives an empty list, not null.
            results.AddRange(dashboards.Select(d => new ApiDashboard(d)));

            return results;
        }

        /// <summary>
        /// Get the full details of a dashboard
        /// </summary>
        /// <param name="id">the id of the dashboard to get</param>
        /// <param name="language">the user's language</param>
        /// <returns>the dashboard with all its data</returns>
        [HttpGet]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("dashboards/{id}")]
        public ApiDashboardAdmin GetDashboard([FromUri] int id, [FromUri] string language)
        {
            InitializeCulture(language);

            var sesInfo = CreateSesInfo();

            // The session info carries the caller's identity and data language into the data
            // layer.
            var dashboard = new Pims.Dal.DashboardsDb(GetConnectionString()).GetByIdAlldata(id, sesInfo);

            return new ApiDashboardAdmin(dashboard);
        }

        #endregion


        #region POST

        /// <summary>
        /// Insert a newly created dashboard instance
        /// </summary>
        /// <param name="dashboard">The dashboard to insert</param>
        /// <param name="language">the user's language</param>
        /// <returns>the dashboard with the new id and widgets layout assigned</returns>
        [HttpPost]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("dashboards")]
        public ApiDashboardAdmin InsertDashboard([FromBody] ApiDashboardAdmin dashboard, [FromUri] string language)
        {
            InitializeCulture(language);

            var sesInfo = CreateSesInfo();

            var dashboardsDb = new Pims.Dal.DashboardsDb(GetConnectionString());
            // The data layer assigns the new id. The model is built with the same session info
            // that is passed to Insert.
            var newId = dashboardsDb.Insert(dashboard.ToModel(sesInfo), sesInfo);

            // The dashboard is read back after the insert so the response carries the stored id
            // and widget layout, not the client's submitted copy.
            var newDashboard = dashboardsDb.GetByIdAlldata(newId, sesInfo);
            
            return new ApiDashboardAdmin(newDashboard);
        }
        
        #endregion


        #region PATCH

        /// <summary>
        /// Updates an existing dashboard instance
        /// </summary>
        /// <param name="dashboard">The dashboard to update</param>
        /// <param name="language">the user's language</param>
        /// <returns>the complete updated dashboard</returns>
        [HttpPatch]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("dashboards")]
        public ApiDashboardAdmin UpdateDashboard([FromBody] ApiDashboardAdmin dashboard, [FromUri] string language)
        {
            InitializeCulture(language);

            var sesInfo = CreateSesInfo();

            var dashboardsDb = new Pims.Dal.DashboardsDb(GetConnectionString());
            // Update runs before the read-back below. If Id.Value then throws, the update has
            // already been applied.
            dashboardsDb.Update(dashboard.ToModel(sesInfo), sesInfo);

            // The body must carry an Id. Id.Value throws InvalidOperationException when it is
            // null.
            var updatedDashboard = dashboardsDb.GetByIdAlldata(dashboard.Id.Value, sesInfo);

            return new ApiDashboardAdmin(updatedDashboard);
        }
        #endregion


        #region DELETE

        /// <summary>
        /// Deletes an dashboard by the dashboard ID
        /// </summary>
        /// <param name="id">the id of the dashboard to delete</param>
        /// <param name="language">the user's language</param>
        /// <returns>an empty response with status 200 - OK</returns>
        [HttpDelete]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("dashboards/{id}")]
        public HttpResponseMessage DeleteDashboard([FromUri] int id, [FromUri] string language)
        {
            InitializeCulture(language);

            // Only the id is needed to delete. The culture set above has no other use here.
            new Pims.Dal.DashboardsDb(GetConnectionString()).Delete(id);
            
            return this.Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion

        #endregion


        #region Widgets

        #region GET

        /// <summary>
        /// Get a list the metadata of all available widgets
        /// </summary>
        /// <param name="language">the user language</param>
        [HttpGet]
        [RenraroJwtAuthentication]
        [Route("widgets")]
        public List<ApiDashboardWidget> GetWidgets([FromUri] string language)
        {
            InitializeCulture(language);
            var sesInfo = CreateSesInfo();
            // The request language is stored on the session as well as passed explicitly below, so
            // data-layer calls made through sesInfo use the same language.
            sesInfo.CommonUserInfo.DataLanguage = language;

            // Only widgets of the ViewStackLauncher dashboard type are listed.
            return sesInfo.DAL.DashboardWidgets.GetAllWidgets(DashboardType.ViewStackLauncher, language).Select(w => new ApiDashboardWidget(w)).ToList();
        }

        /// <summary>
        /// Returns the details of a specific widget. If updateResult is set, it will either force updating the result (overwritting the cache) or take it from the database and overwrite the current result and settings from the database. 
        /// </summary>
        /// <param name="id">the id of the widget</param>
        /// <param name="language">the user language</param>
        /// <param name="updateResult">a nullable flag indicating if the widget result should be updated or not</param>
        [HttpGet]
        [RenraroJwtAuthentication]
        [Route("widgets/{id}/{updateResult?}")]
        public ApiDashboardWidgetAdmin GetWidget([FromUri] int id, [FromUri] string language, [FromUri] bool? updateResult = null)
        {
            InitializeCulture(language);
            var sesInfo = CreateSesInfo();
            sesInfo.CommonUserInfo.DataLanguage = language;

            var widget = sesInfo.DAL.DashboardWidgets.GetWidget(id, sesInfo);
            // updateResult has three states. When it is null, the widget is returned as loaded and
            // its result is not touched.
            if (updateResult.HasValue)
            {
                if (updateResult.Value)
                {
                    // When true, the cached result is recomputed and overwritten before the widget
                    // is returned.
                    Pims.Dal.Dashboards.DashboardWidgetLogic.UpdateCacheAndReloadData(widget, sesInfo);   
                } else
                {
                    // When false, the result and settings are reloaded from what the database
                    // holds.
                    Pims.Dal.Dashboards.DashboardWidgetLogic.ReloadDataFromCache(widget, sesInfo);
                }
            }

            return new ApiDashboardWidgetAdmin(widget);
        }


        #endregion

        #region POST

        /// <summary>
        /// Gets the widget result without inserting the widget into our datbase.
        /// </summary>
        /// <param name="widgetDataSettings">the widget type and the corresponding settings of that type</param>
        /// <param name="language">the user's language</param>
        /// <returns>the result data for the given widget</returns>
        [HttpPost]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("widgetData")]
        public ApiDashboardWidgetData GetWidgetData([FromBody] ApiDashboardWidgetDataSettings widgetDataSettings, [FromUri] string language)
        {
            InitializeCulture(language);

            var sesInfo = CreateSesInfo();
            // One timestamp is taken so the created, modified and third timestamp fields of the
            // temporary widget are identical.
            var now = System.DateTime.UtcNow;

            sesInfo.CommonUserInfo.DataLanguage = language;

            var wSettings = new DashboardWidgetSettings(widgetDataSettings.Action, widgetDataSettings.BaseFeatureIds, widgetDataSettings.FeatureId, widgetDataSettings.FilterItemId, widgetDataSettings.ViewType, widgetDataSettings.SystemView, widgetDataSettings.GroupGuidView, widgetDataSettings.PersonalizedViewId, widgetDataSettings.HideIfNoResult);
            // This widget is never stored, so it gets -1 as its id. FromDatabase mode makes its
            // data come from the query below rather than from a cache.
            var widget = new DashboardWidget(-1, DashboardType.ViewStackLauncher, widgetDataSettings.WidgetType, wSettings, sesInfo.CommonUserInfo.UserId, now, sesInfo.CommonUserInfo.UserId, now, now, null, DashboardWidgetRefreshMode.FromDatabase, "");
            var dataLogic = new Pims.Dal.Dashboards.DashboardWidgetDataSetLogic(widget, sesInfo);
            // This call must run before ResultCache is read. It is what fills the cache on this
            // in-memory widget.
            dataLogic.UpdateWidgetDataFromDB();

            return new ApiDashboardWidgetData(widget.ResultCache);
        }

        /// <summary>
        /// Insert a newly created widget instance
        /// </summary>
        /// <param name="widget">The widget to insert</param>
        /// <param name="language">the user's language</param>
        /// <returns>the widget with the new id assigned and result set</returns>
        [HttpPost]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("widgets")]
        public ApiDashboardWidgetAdmin InsertWidget([FromBody] ApiDashboardWidgetAdmin widget, [FromUri] string language)
        {
            // The null check comes first, so a missing body fails before any culture or session
            // setup.
            ArgumentValidation.ThrowIfNull(widget, "widget");

            InitializeCulture(language);

            var sesInfo = CreateSesInfo();

            var dashboardsWidgetDb = sesInfo.DAL.DashboardWidgets;
            // The database assigns the new id. The widget is then read back so the response
            // includes the stored settings and result.
            var newId = dashboardsWidgetDb.Insert(widget.ToModel(sesInfo), sesInfo);

            var newWidget = dashboardsWidgetDb.GetWidget(newId, sesInfo);

            return new ApiDashboardWidgetAdmin(newWidget);
        }
        #endregion

        #region PATCH

        /// <summary>
        /// Updates an existing widget instance
        /// </summary>
        /// <param name="widget">The widget to update</param>
        /// <param name="language">the user's language</param>
        /// <returns>the complete updated widget</returns>
        [HttpPatch]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("widgets")]
        public ApiDashboardWidgetAdmin UpdateWidget([FromBody] ApiDashboardWidgetAdmin widget, [FromUri] string language)
        {
            InitializeCulture(language);

            var sesInfo = CreateSesInfo();

            var dashboardsWidgetDb = new Pims.Dal.DashboardWidgetsDb(GetConnectionString());
            // Update runs before the read-back, so a missing Id below is only detected after the
            // update has been applied.
            dashboardsWidgetDb.Update(widget.ToModel(sesInfo), sesInfo);

            // The body must carry an Id. Id.Value throws InvalidOperationException when it is
            // null.
            var updatedWidget = dashboardsWidgetDb.GetWidget(widget.Id.Value, sesInfo);

            return new ApiDashboardWidgetAdmin(updatedWidget);
        }

        #endregion

        #region DELETE

        /// <summary>
        /// Deletes an widget by the widget ID
        /// </summary>
        /// <param name="id">the id of the widget to delete</param>
        /// <param name="language">the user's language</param>
        /// <returns>an empty response with status 200 - OK</returns>
        [HttpDelete]
        [RenraroJwtAuthentication]
        [Authorize(Roles = "Admin")]
        [Route("widgets/{id}")]
        public HttpResponseMessage DeleteWidget([FromUri] int id, [FromUri] string language)
        {
            InitializeCulture(language);

            new Pims.Dal.DashboardWidgetsDb(GetConnectionString()).Delete(id);

            return this.Request.CreateResponse(HttpStatusCode.OK);
        }

        #endregion
        #endregion
    }
}
