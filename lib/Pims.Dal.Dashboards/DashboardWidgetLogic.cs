using Renraro.Api;
using Renraro.Model;
using System;
using System.Linq;

namespace Pims.Dal.Dashboards
{
    /// <summary>
    /// Computes a widget's result from the items: for each base feature the items (under the filter item, when given),
    /// counted all, or those with or without a value for the widget's feature
    /// </summary>
    public class DashboardWidgetDataSetLogic
    {
        private readonly DashboardWidget widget;
        private readonly ISesInfo sesInfo;

        public DashboardWidgetDataSetLogic(DashboardWidget widget, ISesInfo sesInfo)
        {
            this.widget = widget;
            this.sesInfo = sesInfo;
        }

        public void UpdateWidgetDataFromDB()
        {
            var settings = widget.Settings;
            var api = new RenraroApi(sesInfo);
            var itemIds = settings.BaseFeatureIds.SelectMany(baseFeatureId =>
                api.ExecuteQuery($"<Query><Select languages='{sesInfo.CommonUserInfo.DataLanguage}'><Feature id='{settings.FeatureId ?? baseFeatureId}' /></Select>" +
                    $"<From id='{baseFeatureId}' {(settings.FilterItemId.HasValue ? $"inContextOf='{settings.FilterItemId}'" : "")} /></Query>").Rows
                .Where(row => settings.Action == DashboardWidgetAction.CountItems || settings.FeatureId == null
                    || (settings.Action == DashboardWidgetAction.CountItemsWithValue) == hasValue(row, settings.FeatureId.Value))
                .Select(row => row.ItemID)).ToList();
            widget.ResultCache = new DashboardWidgetResult { Count = itemIds.Count, ItemIds = itemIds };
            widget.ResultUpdated = DateTime.UtcNow;
        }

        private static bool hasValue(Pims.Api.PRow row, int featureId) =>
            row.GetValue(new Pims.Api.Feature(new CFeature { ID = featureId })) is Pims.Api.ValueSingle value && !string.IsNullOrEmpty(value.String ?? value.Text);
    }

    public static class DashboardWidgetLogic
    {
        /// <summary>
        /// Computes the widget's result anew and stores it
        /// </summary>
        public static void UpdateCacheAndReloadData(DashboardWidget widget, ISesInfo sesInfo)
        {
            new DashboardWidgetDataSetLogic(widget, sesInfo).UpdateWidgetDataFromDB();
            sesInfo.DAL.DashboardWidgets.SaveResult(widget);
        }

        /// <summary>
        /// Reads the widget's stored result and settings
        /// </summary>
        public static void ReloadDataFromCache(DashboardWidget widget, ISesInfo sesInfo)
        {
            var stored = sesInfo.DAL.DashboardWidgets.GetWidgetWithResult(widget.Id);
            widget.Settings = stored.Settings;
            widget.ResultCache = stored.ResultCache;
            widget.ResultUpdated = stored.ResultUpdated;
        }
    }
}
