using Renraro.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Pims.Api.Queries
{
    /// <summary>
    /// A PIM query in its XML form: &lt;Query&gt; with Select (languages, features), From (a base feature, inContextOf an item),
    /// Where (clauses on 'id', joined by And/Or, grouped by Sub) and Order (by Id, mode hierarchical)
    /// </summary>
    public class PXmlQuery
    {
        public QueryForm QueryForm { get; set; }

        public PXmlSelect Select { get; } = new PXmlSelect();

        public int? FromFeatureId { get; private set; }

        public int? InContextOf { get; private set; }

        public XElement Where { get; private set; }

        public bool OrderHierarchical { get; private set; }

        public static PXmlQuery Parse(string xml)
        {
            var query = XElement.Parse(xml);
            var select = query.Element("Select");
            var from = query.Element("From");
            var result = new PXmlQuery
            {
                FromFeatureId = (int?)from?.Attribute("id"),
                InContextOf = (int?)from?.Attribute("inContextOf"),
                Where = query.Element("Where"),
                OrderHierarchical = (string)query.Element("Order")?.Attribute("mode") == "hierarchical",
            };
            result.Select.Languages = ((string)select?.Attribute("languages") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var feature in select?.Elements("Feature") ?? Enumerable.Empty<XElement>())
            {
                var id = (string)feature.Attribute("id");
                result.Select.Add(new PXmlSelectFeature(id == "*" ? PXmlSelectFeature.AllFeatures : int.Parse(id)) { Name = (string)feature.Attribute("name") });
            }
            return result;
        }

        /// <summary>
        /// Checks the selected features against the features and takes their names, and the user's data language when the query has none
        /// </summary>
        public void UpdateFeatures(ICache cache, Pims.CommonUserInfo commonUserInfo, PClauseFeatureFormatter formatter)
        {
            foreach (var feature in Select.Features.Where(f => f.FeatureId != PXmlSelectFeature.AllFeatures))
            {
                feature.Name = cache.Features.GetByID(feature.FeatureId).Name;
            }
            if (Select.Languages.Count == 0 && commonUserInfo.DataLanguage != null)
            {
                Select.Languages.Add(commonUserInfo.DataLanguage);
            }
        }

        public string ToXml(PClauseFeatureFormatter formatter) =>
            new XElement("Query",
                new XElement("Select", new XAttribute("languages", string.Join(",", Select.Languages)),
                    Select.Features.Select(f => formatter.Format(f))),
                FromFeatureId == null ? null : new XElement("From", new XAttribute("id", FromFeatureId), InContextOf == null ? null : new XAttribute("inContextOf", InContextOf)),
                Where,
                OrderHierarchical ? new XElement("Order", new XAttribute("by", "Id"), new XAttribute("mode", "hierarchical")) : null).ToString();
    }

    /// <summary>
    /// The select part of a query
    /// </summary>
    public class PXmlSelect
    {
        public SelectOption SelectOptions { get; set; }

        public List<string> Languages { get; set; } = new List<string>();

        public List<PXmlSelectFeature> Features { get; } = new List<PXmlSelectFeature>();

        public void Add(PXmlSelectFeature selectFeature) => Features.Add(selectFeature);
    }

    /// <summary>
    /// A feature that a query selects; AllFeatures (id '*') selects every feature
    /// </summary>
    public class PXmlSelectFeature
    {
        public const int AllFeatures = -1;

        public PXmlSelectFeature(int featureId)
        {
            FeatureId = featureId;
        }

        public int FeatureId { get; }

        public string Name { get; set; }
    }

    /// <summary>
    /// How a query writes its features
    /// </summary>
    public class PClauseFeatureFormatter
    {
        /// <summary>
        /// The form in which queries are stored: features by id, with their names for readers
        /// </summary>
        public static PClauseFeatureFormatter StorageFormat { get; } = new PClauseFeatureFormatter();

        public XElement Format(PXmlSelectFeature feature) =>
            new XElement("Feature", new XAttribute("id", feature.FeatureId == PXmlSelectFeature.AllFeatures ? "*" : feature.FeatureId.ToString()),
                feature.Name == null ? null : new XAttribute("name", feature.Name));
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
