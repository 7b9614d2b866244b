using Pims.Api;
using Pims.Api.Queries;
using Pims.Dal.NamedQuery;
using Pims.ViewOperation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Renraro.ClientAPI.Models.CustomizedViews
{
    /// <summary>
    /// A view of the user: a named selection of features, kept as an item of the views feature
    /// </summary>
    public class CustomizedView
    {
        public int ItemId { get; set; }

        public int ParentId { get; set; }

        public int Order { get; set; }

        public string Caption { get; set; }

        public List<Feature> Features { get; set; } = new List<Feature>();

        public static CustomizedView CreateFrom(NamedQuery namedQuery, PRow row) => new CustomizedView
        {
            ItemId = row.ItemID,
            ParentId = row.ParentID,
            Order = row.Order,
            Caption = namedQuery.QueryName,
            Features = namedQuery.Query.Select.Features.Where(f => f.FeatureId != PXmlSelectFeature.AllFeatures)
                .Select(f => new Feature { Id = f.FeatureId, Name = f.Name }).ToList(),
        };
    }

    /// <summary>
    /// The views of a feature, as a tree in the order of the list
    /// </summary>
    public class CustomizedViews
    {
        public int FeatureId { get; set; }

        public List<CustomizedView> Views { get; private set; } = new List<CustomizedView>();

        public void Add(CustomizedView view) => Views.Add(view);

        public void SortViewsByOrder(PViewOrdering ordering) =>
            Views = ordering.Hierarchical(Views, v => v.ItemId, v => v.ParentId, v => v.Order);

        public void SortViewsByValue(PViewOrdering ordering, string language) =>
            Views = ordering.Hierarchical(Views, v => v.ItemId, v => v.ParentId, v => v.Caption, StringComparer.Create(CultureInfo.GetCultureInfo(language), true));
    }
}
