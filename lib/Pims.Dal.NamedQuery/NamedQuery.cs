using Pims.Api;
using Pims.Api.Queries;

namespace Pims.Dal.NamedQuery
{
    /// <summary>
    /// A query saved under a name as an item: the item's base value holds the name (String) and the query's XML (Text)
    /// </summary>
    public class NamedQuery
    {
        public NamedQuery(string queryName, PXmlQuery query, int persistanceItemId)
        {
            QueryName = queryName;
            Query = query;
            PersistanceItemID = persistanceItemId;
        }

        public string QueryName { get; }

        public PXmlQuery Query { get; }

        /// <summary>The item that holds the query; 0 for a query not saved yet</summary>
        public int PersistanceItemID { get; }

        public string DisplayName => QueryName;

        public bool CanSave => !string.IsNullOrWhiteSpace(QueryName);

        public static NamedQuery CreateFromPRow(PRow row)
        {
            var value = (ValueSingle)row.GetValue(row.FeatureBase);
            return new NamedQuery(value.String, string.IsNullOrEmpty(value.Text) ? new PXmlQuery() : PXmlQuery.Parse(value.Text), row.ItemID);
        }
    }
}
