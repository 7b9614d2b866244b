/*
 * Stores dashboards and their widgets in two tables, keeping user names, widget ids, widget
 * settings and results as JSON text. DashboardsDb checks each widget id of a layout through
 * sesInfo.DAL.DashboardWidgets before it writes, so an unknown widget throws NotFoundException and
 * nothing is stored. Widgets are read either with their stored result or with null in its place,
 * through one shared query. Updating a widget clears its result until SaveResult writes a new one,
 * and deleting a widget also removes its id from every dashboard's WidgetIds.
 */
using Newtonsoft.Json;
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The dashboards with the layout of their widgets
    /// </summary>
    public class DashboardsDb : Db
    {
        public DashboardsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Type is matched as the enum's name text, the form in which values writes it.
        /// </summary>
        public List<Dashboard> GetAll(DashboardType type, string language) => Query("select * from Dashboards where Type = @p0 order by Name", read, type.ToString());

        /// <summary>
        /// The dashboards of the user and those for everyone
        /// </summary>
        public List<Dashboard> GetForCurrentUser(string userName, DashboardType type, string language) =>
            GetAll(type, language).Where(d => d.UserIds.Count == 0 || d.UserIds.Contains(userName)).ToList();

        /// <summary>
        /// Throws NotFoundException when no row has the id; Update calls it only for that check.
        /// </summary>
        public Dashboard GetByIdAlldata(int id, ISesInfo sesInfo) =>
            Query("select * from Dashboards where Id = @p0", read, id).FirstOrDefault() ?? throw new NotFoundException($"The dashboard {id} does not exist.");

        /// <summary>
        /// values runs the widget check first, so an unknown widget id throws before any row is
        /// inserted.
        /// </summary>
        public int Insert(Dashboard dashboard, ISesInfo sesInfo) =>
            Insert("insert into Dashboards (Type, Name, UserIds, WidgetIds, ModifiedBy) values (@p0, @p1, @p2, @p3, @p4)", values(dashboard, sesInfo));

        public void Update(Dashboard dashboard, ISesInfo sesInfo)
        {
            // The result is discarded; the call only makes a missing dashboard throw before the
            // update.
            GetByIdAlldata(dashboard.Id, sesInfo);
            // The Id is appended after the five values so it binds to @p5.
            Execute("update Dashboards set Type = @p0, Name = @p1, UserIds = @p2, WidgetIds = @p3, ModifiedBy = @p4 where Id = @p5", values(dashboard, sesInfo).Concat(new object[] { dashboard.Id }).ToArray());
        }

        public void Delete(int id) => Execute("delete from Dashboards where Id = @p0", id);

        /// <summary>
        /// The values to store, after checking that each widget of the layout exists
        /// </summary>
        private static object[] values(Dashboard dashboard, ISesInfo sesInfo)
        {
            // GetWidget throws for any unknown id, stopping Insert or Update; an empty list
            // passes.
            dashboard.WidgetIds.ForEach(id => sesInfo.DAL.DashboardWidgets.GetWidget(id, sesInfo));
            // An empty UserIds array stores a dashboard that GetForCurrentUser shows to every
            // user.
            return new object[] { dashboard.Type.ToString(), dashboard.Name, JsonConvert.SerializeObject(dashboard.UserIds), JsonConvert.SerializeObject(dashboard.WidgetIds), dashboard.ModifiedBy };
        }

        /// <summary>
        /// Enum.Parse throws when the stored Type is not a name of DashboardType.
        /// </summary>
        private static Dashboard read(IDataRecord r) => new Dashboard
        {
            Id = Convert.ToInt32(r["Id"]),
            Type = (DashboardType)Enum.Parse(typeof(DashboardType), (string)r["Type"]),
            Name = r["Name"] as string,
            UserIds = JsonConvert.DeserializeObject<List<string>>((string)r["UserIds"]),
            WidgetIds = JsonConvert.DeserializeObject<List<int>>((string)r["WidgetIds"]),
            ModifiedBy = r["ModifiedBy"] as string,
        };
    }

    /// <summary>
    /// The widgets of the dashboards, their settings and their stored results
    /// </summary>
    public class DashboardWidgetsDb : Db
    {
        /// <summary>
        /// Every column except Result; each query appends either Result or null as Result, so read
        /// always finds a Result field.
        /// </summary>
        private const string columns = "Id, Type, WidgetType, Settings, CreatedBy, Created, ModifiedBy, Modified, ResultUpdated, RefreshMode, Title";

        public DashboardWidgetsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Lists carry no results: Result is always null here.
        /// </summary>
        public IEnumerable<DashboardWidget> GetAllWidgets(DashboardType type, string language) =>
            Query($"select {columns}, null as Result from DashboardWidgets where Type = @p0 order by Id", read, type.ToString());

        /// <summary>
        /// The widget with its settings, without its stored result
        /// </summary>
        public DashboardWidget GetWidget(int id, ISesInfo sesInfo) => get(id, "null as Result");

        /// <summary>
        /// The widget with its settings and its stored result
        /// </summary>
        public DashboardWidget GetWidgetWithResult(int id) => get(id, "Result");

        /// <summary>
        /// result is spliced into the SQL text; its only callers pass one of the two fixed
        /// expressions above.
        /// </summary>
        private DashboardWidget get(int id, string result) =>
            Query($"select {columns}, {result} from DashboardWidgets where Id = @p0", read, id).FirstOrDefault() ?? throw new NotFoundException($"The widget {id} does not exist.");

        /// <summary>
        /// Result is not inserted, so a new widget has no stored result until SaveResult runs.
        /// </summary>
        public int Insert(DashboardWidget widget, ISesInfo sesInfo) =>
            Insert("insert into DashboardWidgets (Type, WidgetType, Settings, CreatedBy, Created, ModifiedBy, Modified, ResultUpdated, RefreshMode, Title) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                widget.Type.ToString(), widget.WidgetType.ToString(), JsonConvert.SerializeObject(widget.Settings), widget.CreatedBy, widget.Created,
                widget.ModifiedBy, widget.Modified, widget.ResultUpdated, widget.RefreshMode.ToString(), widget.Title);

        public void Update(DashboardWidget widget, ISesInfo sesInfo)
        {
            GetWidget(widget.Id, sesInfo);
            // Type, CreatedBy and Created stay as they were; Result is set to null because it was
            // computed from the old settings.
            Execute("update DashboardWidgets set WidgetType = @p1, Settings = @p2, ModifiedBy = @p3, Modified = @p4, RefreshMode = @p5, Title = @p6, Result = null where Id = @p0",
                widget.Id, widget.WidgetType.ToString(), JsonConvert.SerializeObject(widget.Settings), widget.ModifiedBy, widget.Modified, widget.RefreshMode.ToString(), widget.Title);
        }

        /// <summary>
        /// Called by DashboardWidgetLogic.UpdateCacheAndReloadData right after the result is
        /// computed anew.
        /// </summary>
        public void SaveResult(DashboardWidget widget) =>
            Execute("update DashboardWidgets set Result = @p1, ResultUpdated = @p2 where Id = @p0", widget.Id, JsonConvert.SerializeObject(widget.ResultCache), widget.ResultUpdated);

        /// <summary>
        /// The second statement rebuilds each dashboard's WidgetIds without the id: with id 7,
        /// [3,7,9] becomes [3,9].
        /// </summary>
        public void Delete(int id) => Execute("delete from DashboardWidgets where Id = @p0;" +
            " update Dashboards set WidgetIds = (select json_group_array(value) from json_each(WidgetIds) where value <> @p0)", id);

        /// <summary>
        /// A null Result column gives a null ResultCache; a string is deserialized as
        /// DashboardWidgetResult.
        /// </summary>
        private static DashboardWidget read(IDataRecord r) => new DashboardWidget(Convert.ToInt32(r["Id"]),
            (DashboardType)Enum.Parse(typeof(DashboardType), (string)r["Type"]), (DashboardWidgetType)Enum.Parse(typeof(DashboardWidgetType), (string)r["WidgetType"]),
            JsonConvert.DeserializeObject<DashboardWidgetSettings>((string)r["Settings"]), r["CreatedBy"] as string, (DateTime)r["Created"], r["ModifiedBy"] as string,
            (DateTime)r["Modified"], (DateTime)r["ResultUpdated"], r["Result"] is string result ? JsonConvert.DeserializeObject<DashboardWidgetResult>(result) : null,
            (DashboardWidgetRefreshMode)Enum.Parse(typeof(DashboardWidgetRefreshMode), (string)r["RefreshMode"]), r["Title"] as string);
    }
}
