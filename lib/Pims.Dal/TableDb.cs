/*
 * Translates a PXmlQuery into SQL over Items and ItemValues and writes PTable rows back. Select
 * narrows the base feature's items, optionally to the descendants of InContextOf, and applies the
 * Where XML that clauses turns into SQL with parameters. It then attaches the selected values in
 * the neutral and the first requested language, and can reorder the rows as a tree. Update handles
 * only rows marked Edited: it inserts new items, stores parents and values, optionally adds
 * configured default values, and marks each row Original again.
 */
using Pims.Api;
using Pims.Api.Queries;
using Pims.ViewOperation;
using Renraro.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Pims.Dal
{
    public enum ApplyDefaultValues
    {
        /// <summary>
        /// Update adds no configured default values.
        /// </summary>
        Never,
        /// <summary>
        /// Configured default values are added only where the item has no value yet for that
        /// feature and language.
        /// </summary>
        WhenEmpty,
    }

    public enum EnforceFilteredValues
    {
        No,
        Yes,
    }

    /// <summary>
    /// Items read as the rows of a query, and rows written back as items
    /// </summary>
    public class TableDb : Db
    {
        public TableDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// The items of the base feature that the query's From, Where and Order ask for, with their values in the query's first language
        /// </summary>
        public PTable Select(PXmlQuery query, Feature baseFeature)
        {
            // The argument order fixes the placeholders: @p0 is the base feature and @p1 the
            // context item, where 0 means no context. clauses appends after these, so its first
            // value is @p2.
            var args = new List<object> { baseFeature.ID, query.InContextOf ?? 0 };
            // Without a Where the condition "1" keeps every item of the base feature.
            var condition = query.Where == null ? "1" : clauses(query.Where.Elements(), args);
            // With no language requested, "" is used, so only neutral values are loaded.
            var language = query.Select.Languages.FirstOrDefault() ?? "";
            // The recursive CTE collects every descendant of the context item, but not the item
            // itself. For example, with context 5, item 7 under 5 and item 9 under 7 are both
            // included. When a context is given, the order is by ID.
            var rows = Query("with recursive context(ID) as (select ID from Items where ParentID = @p1 union select Items.ID from Items join context on Items.ParentID = context.ID)" +
                $" select * from Items where BaseFeatureID = @p0 and (@p1 = 0 or ID in context) and ({condition}) order by ID",
                r => new PRow(Convert.ToInt32(r["ID"]), Convert.ToInt32(r["ParentID"]), Convert.ToInt32(r["OrderNr"]), baseFeature, language), args.ToArray());
            var selected = query.Select.Features.Select(f => f.FeatureId).ToList();
            // This loads the values of all items of the base feature, not only the selected rows,
            // in the neutral language "" and the chosen language.
            foreach (var value in Query("select * from ItemValues where ItemID in (select ID from Items where BaseFeatureID = @p0) and Language in ('', @p1)",
                r => (ItemID: Convert.ToInt32(r["ItemID"]), Value: new ValueSingle { FeatureID = Convert.ToInt32(r["FeatureID"]), Language = (string)r["Language"], String = r["String"] as string, Text = r["Text"] as string }),
                baseFeature.ID, language))
            {
                // A value is kept when all features are selected, when its feature is selected, or
                // when it belongs to the base feature itself.
                if (selected.Contains(PXmlSelectFeature.AllFeatures) || selected.Contains(value.Value.FeatureID) || value.Value.FeatureID == baseFeature.ID)
                {
                    // Values whose item is not among the rows are dropped; each value searches the
                    // row list linearly.
                    rows.FirstOrDefault(row => row.ItemID == value.ItemID)?.Values.Add(value.Value);
                }
            }
            var table = new PTable(language);
            // The hierarchical order puts each item after its parent and orders siblings by
            // ItemID; otherwise the ID order from the SQL stays.
            table.Rows.AddRange(query.OrderHierarchical ? new PViewOrdering().Hierarchical(rows, r => r.ItemID, r => r.ParentID, r => r.ItemID) : rows);
            return table;
        }

        /// <summary>
        /// Writes the new and edited rows back: new items (with the default values of their base feature's configuration when asked), parents and values
        /// </summary>
        public void Update(PTable table, object transaction, ApplyDefaultValues applyDefaultValues, EnforceFilteredValues enforceFilteredValues)
        {
            // Rows whose Version is not Edited are not written at all.
            foreach (var row in table.Rows.Where(r => r.Version == PRowVersion.Edited))
            {
                if (row.IsNew)
                {
                    // nullif turns an ItemID of 0 into NULL so the database assigns the id, while
                    // a preset nonzero id is kept; the value Insert returns becomes the row's
                    // ItemID.
                    row.ItemID = Insert("insert into Items (ID, BaseFeatureID, ParentID, OrderNr, SupplierItemStatus) values (nullif(@p0, 0), @p1, @p2, @p3, @p4)",
                        row.ItemID, row.FeatureBase.ID, row.ParentID, row.Order, row.SupplierItemStatus.ToString());
                    row.IsNew = false;
                }
                Execute("update Items set ParentID = @p1 where ID = @p0", row.ItemID, row.ParentID);
                foreach (var value in row.Values.OfType<ValueSingle>())
                {
                    // Only ValueSingle values are written. "insert or replace" overwrites a row
                    // that conflicts for the same item, feature and language.
                    Execute("insert or replace into ItemValues (ItemID, FeatureID, Language, String, Text) values (@p0, @p1, @p2, @p3, @p4)",
                        row.ItemID, value.FeatureID, value.Language, value.String, value.Text);
                }
                if (applyDefaultValues == ApplyDefaultValues.WhenEmpty)
                {
                    // This runs after the explicit values, so "insert or ignore" leaves them in
                    // place. Defaults come from Default config nodes that have a parent under the
                    // row's base feature: RefID gives the feature, and ConfigSpecs gives the
                    // language and value.
                    Execute("insert or ignore into ItemValues (ItemID, FeatureID, Language, String) select @p0, Configs.RefID, ConfigSpecs.Language, ConfigSpecs.Value" +
                        " from Configs join ConfigSpecs on ConfigSpecs.ConfigID = Configs.ID where Configs.FeatureID = @p1 and Configs.NodeType = 'Default' and Configs.ParentID is not null",
                        row.ItemID, row.FeatureBase.ID);
                }
                // Resetting to Original keeps a second Update from writing the row again.
                row.Version = PRowVersion.Original;
            }
        }

        private static string clauses(IEnumerable<XElement> elements, List<object> args)
        {
            var sql = new StringBuilder();
            foreach (var element in elements)
            {
                switch (element.Name.LocalName)
                {
                    case "Sub":
                        sql.Append("(").Append(clauses(element.Elements(), args)).Append(")");
                        break;
                    case "And":
                    case "Or":
                        sql.Append(" ").Append(element.Name.LocalName).Append(" ");
                        break;
                    case "Clause" when (string)element.Attribute("id") == "id" && (string)element.Attribute("operator") == "=":
                        // The int cast throws when the value attribute is missing or not an
                        // integer.
                        args.Add((int)element.Attribute("value"));
                        sql.Append("ID = @p").Append(args.Count - 1);
                        break;
                    default:
                        throw new ArgumentException($"The query part {element} is not supported.");
                }
            }
            return sql.ToString();
        }
    }
}
