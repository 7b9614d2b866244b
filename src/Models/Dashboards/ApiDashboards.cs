/*
 * Carries dashboards and their widgets between the client API and the Renraro model. Each Api
 * class copies a model in its constructor for reading, and the Admin variants also build a model
 * back through ToModel for saving. ApiDashboardAdmin adds the user list to ApiDashboard, and
 * ApiDashboardWidgetAdmin adds settings, the cached result and the refresh mode to
 * ApiDashboardWidget. Both ToModel methods stamp the session's user into the model and always set
 * the dashboard type to ViewStackLauncher.
 */
using Pims;
using Renraro.Model;
using System;
using System.Collections.Generic;

namespace Renraro.ClientAPI.Models.Dashboards
{
    /// <summary>
    /// A dashboard with the layout of its widgets
    /// </summary>
    public class ApiDashboard
    {
        public ApiDashboard()
        {
        }

        public ApiDashboard(Dashboard dashboard)
        {
            Id = dashboard.Id;
            Name = dashboard.Name;
            WidgetIds = dashboard.WidgetIds;
        }

        public int? Id { get; set; }

        public string Name { get; set; }

        public List<int> WidgetIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// A dashboard with the users it is for
    /// </summary>
    public class ApiDashboardAdmin : ApiDashboard
    {
        public ApiDashboardAdmin()
        {
        }

        public ApiDashboardAdmin(Dashboard dashboard) : base(dashboard)
        {
            UserIds = dashboard.UserIds;
        }

        public List<string> UserIds { get; set; } = new List<string>();

        /// <summary>
        /// A null Id becomes 0 in the model, so a dashboard the client sends without an id reaches
        /// the model with id 0. The session's user is written as ModifiedBy whatever the client
        /// sent.
        /// </summary>
        public Dashboard ToModel(ISesInfo sesInfo) => new Dashboard
        {
            Id = Id ?? 0,
            Type = DashboardType.ViewStackLauncher,
            Name = Name,
            UserIds = UserIds,
            WidgetIds = WidgetIds,
            ModifiedBy = sesInfo.CommonUserInfo.UserId,
        };
    }

    public class ApiDashboardWidget
    {
        public ApiDashboardWidget()
        {
        }

        public ApiDashboardWidget(DashboardWidget widget)
        {
            Id = widget.Id;
            Title = widget.Title;
            WidgetType = widget.WidgetType;
        }

        public int? Id { get; set; }

        public string Title { get; set; }

        public DashboardWidgetType WidgetType { get; set; }
    }

    /// <summary>
    /// A widget with its settings and its result (when read)
    /// </summary>
    public class ApiDashboardWidgetAdmin : ApiDashboardWidget
    {
        public ApiDashboardWidgetAdmin()
        {
        }

        public ApiDashboardWidgetAdmin(DashboardWidget widget) : base(widget)
        {
            var settings = widget.Settings;
            // WidgetType goes into Settings as well as into the base property, but ToModel reads
            // only the base WidgetType, so the copy in Settings is never sent back.
            Settings = new ApiDashboardWidgetDataSettings
            {
                WidgetType = widget.WidgetType,
                Action = settings.Action,
                BaseFeatureIds = settings.BaseFeatureIds,
                FeatureId = settings.FeatureId,
                FilterItemId = settings.FilterItemId,
                ViewType = settings.ViewType,
                SystemView = settings.SystemView,
                GroupGuidView = settings.GroupGuidView,
                PersonalizedViewId = settings.PersonalizedViewId,
                HideIfNoResult = settings.HideIfNoResult,
            };
            // With no cached result, Result stays null rather than becoming an empty data object.
            Result = widget.ResultCache == null ? null : new ApiDashboardWidgetData(widget.ResultCache);
            ResultUpdated = widget.ResultUpdated;
            RefreshMode = widget.RefreshMode;
        }

        public ApiDashboardWidgetDataSettings Settings { get; set; } = new ApiDashboardWidgetDataSettings();

        public ApiDashboardWidgetData Result { get; set; }

        public DateTime ResultUpdated { get; set; }

        public DashboardWidgetRefreshMode RefreshMode { get; set; }

        /// <summary>
        /// Builds a fresh model widget; a null Id becomes 0, as for dashboards.
        /// </summary>
        public DashboardWidget ToModel(ISesInfo sesInfo)
        {
            // The same instant is passed three times, so those three time arguments are equal. The
            // session's user is passed twice. Result and ResultUpdated of this object are not
            // passed on.
            var now = DateTime.UtcNow;
            var settings = new DashboardWidgetSettings(Settings.Action, Settings.BaseFeatureIds, Settings.FeatureId, Settings.FilterItemId, Settings.ViewType,
                Settings.SystemView, Settings.GroupGuidView, Settings.PersonalizedViewId, Settings.HideIfNoResult);
            return new DashboardWidget(Id ?? 0, DashboardType.ViewStackLauncher, WidgetType, settings, sesInfo.CommonUserInfo.UserId, now,
                sesInfo.CommonUserInfo.UserId, now, now, null, RefreshMode, Title);
        }
    }

    /// <summary>
    /// Read-only and built only from a cached result; with no parameterless constructor it is meant
    /// for output only.
    /// </summary>
    public class ApiDashboardWidgetData
    {
        public ApiDashboardWidgetData(DashboardWidgetResult resultCache)
        {
            Count = resultCache.Count;
            ItemIds = resultCache.ItemIds;
        }

        public int Count { get; }

        public List<int> ItemIds { get; }
    }

    /// <summary>
    /// The optional parts are nullable, and BaseFeatureIds starts as an empty list rather than
    /// null.
    /// </summary>
    public class ApiDashboardWidgetDataSettings
    {
        public DashboardWidgetType WidgetType { get; set; }

        public DashboardWidgetAction Action { get; set; }

        public List<int> BaseFeatureIds { get; set; } = new List<int>();

        public int? FeatureId { get; set; }

        public int? FilterItemId { get; set; }

        public DashboardWidgetViewType? ViewType { get; set; }

        public string SystemView { get; set; }

        public Guid? GroupGuidView { get; set; }

        public int? PersonalizedViewId { get; set; }

        public bool HideIfNoResult { get; set; }
    }
}
