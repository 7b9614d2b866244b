/*
 * Plain data for dashboards and their widgets. A Dashboard lists the ids of its widgets in layout
 * order, together with the users it is for. Each DashboardWidget pairs fixed identity and audit
 * fields with Settings and a cached result that can be replaced, and ResultUpdated records when
 * that cache was stored. The settings object cannot be changed once built, and it turns a null
 * list of base features into an empty one. The refresh mode is only carried with the widget;
 * nothing here reads it or refreshes the cache.
 */
using System;
using System.Collections.Generic;

namespace Renraro.Model
{
    public enum DashboardType
    {
        ViewStackLauncher,
    }

    /// <summary>
    /// A dashboard: its widgets in the order of their layout, for the given users (for everyone when none is given)
    /// </summary>
    public class Dashboard
    {
        public int Id { get; set; }

        public DashboardType Type { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Empty means the dashboard is for everyone. The list starts empty, so callers can add to
        /// it without a null check.
        /// </summary>
        public List<string> UserIds { get; set; } = new List<string>();

        /// <summary>
        /// The order of this list is the layout order of the widgets.
        /// </summary>
        public List<int> WidgetIds { get; set; } = new List<int>();

        public string ModifiedBy { get; set; }
    }

    public enum DashboardWidgetType
    {
        Counter,
        ItemList,
    }

    /// <summary>
    /// What a widget does with the items of its base features
    /// </summary>
    public enum DashboardWidgetAction
    {
        CountItems,
        CountItemsWithValue,
        CountItemsWithoutValue,
    }

    public enum DashboardWidgetViewType
    {
        System,
        Group,
        Personalized,
    }

    public enum DashboardWidgetRefreshMode
    {
        FromDatabase,
        FromCache,
    }

    /// <summary>
    /// The settings of a widget: its action over its base features, on the items under the filter item, for the value of the feature
    /// </summary>
    public class DashboardWidgetSettings
    {
        public DashboardWidgetSettings(DashboardWidgetAction action, List<int> baseFeatureIds, int? featureId, int? filterItemId, DashboardWidgetViewType? viewType,
            string systemView, Guid? groupGuidView, int? personalizedViewId, bool hideIfNoResult)
        {
            Action = action;
            // A null argument becomes an empty list, so BaseFeatureIds is non-null after
            // construction. A given list is stored as the same reference, so later changes the
            // caller makes to it show up here.
            BaseFeatureIds = baseFeatureIds ?? new List<int>();
            FeatureId = featureId;
            FilterItemId = filterItemId;
            ViewType = viewType;
            SystemView = systemView;
            GroupGuidView = groupGuidView;
            PersonalizedViewId = personalizedViewId;
            HideIfNoResult = hideIfNoResult;
        }

        public DashboardWidgetAction Action { get; }

        public List<int> BaseFeatureIds { get; }

        public int? FeatureId { get; }

        public int? FilterItemId { get; }

        public DashboardWidgetViewType? ViewType { get; }

        public string SystemView { get; }

        public Guid? GroupGuidView { get; }

        public int? PersonalizedViewId { get; }

        public bool HideIfNoResult { get; }
    }

    /// <summary>
    /// What a widget computed: the number of items and their ids
    /// </summary>
    public class DashboardWidgetResult
    {
        public int Count { get; set; }

        /// <summary>
        /// Starts empty. Count is a separate field and is not computed from the length of this
        /// list.
        /// </summary>
        public List<int> ItemIds { get; set; } = new List<int>();
    }

    public class DashboardWidget
    {
        public DashboardWidget(int id, DashboardType type, DashboardWidgetType widgetType, DashboardWidgetSettings settings, string createdBy, DateTime created,
            string modifiedBy, DateTime modified, DateTime resultUpdated, DashboardWidgetResult resultCache, DashboardWidgetRefreshMode refreshMode, string title)
        {
            Id = id;
            Type = type;
            WidgetType = widgetType;
            Settings = settings;
            CreatedBy = createdBy;
            Created = created;
            ModifiedBy = modifiedBy;
            Modified = modified;
            ResultUpdated = resultUpdated;
            ResultCache = resultCache;
            RefreshMode = refreshMode;
            Title = title;
        }

        public int Id { get; }

        public DashboardType Type { get; }

        public DashboardWidgetType WidgetType { get; }

        /// <summary>
        /// Settings, ResultUpdated and ResultCache are the only members that can be set after
        /// construction; the rest keep the values the constructor gave them.
        /// </summary>
        public DashboardWidgetSettings Settings { get; set; }

        public string CreatedBy { get; }

        public DateTime Created { get; }

        public string ModifiedBy { get; }

        public DateTime Modified { get; }

        /// <summary>
        /// Setting this does not touch ResultCache, and setting ResultCache does not touch this, so
        /// the two stay in step only if both are assigned.
        /// </summary>
        public DateTime ResultUpdated { get; set; }

        public DashboardWidgetResult ResultCache { get; set; }

        public DashboardWidgetRefreshMode RefreshMode { get; }

        public string Title { get; }
    }
}
