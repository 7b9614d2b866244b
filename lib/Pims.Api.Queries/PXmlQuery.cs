using System;

namespace Pims.Api.Queries
{
    /// <summary>
    /// A PIM query in its XML form
    /// </summary>
    public class PXmlQuery
    {
        public QueryForm QueryForm { get; set; }

        public PXmlSelect Select { get; } = new PXmlSelect();
    }

    /// <summary>
    /// The select part of a query
    /// </summary>
    public class PXmlSelect
    {
        public SelectOption SelectOptions { get; set; }
    }

    public enum QueryForm
    {
        Choice,
    }

    [Flags]
    public enum SelectOption
    {
        UseCollectionTargets = 1,
        UseSupplierPortalCollectionTargets = 2,
    }
}
