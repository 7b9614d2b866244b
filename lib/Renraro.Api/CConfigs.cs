using Renraro.Data;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renraro.Api
{
    public enum CConfigNodeType
    {
        Default,
        Relation,
        BackRelation,
        ItemDependency,
    }

    /// <summary>
    /// A node of the configuration tree of a feature: it refers to a feature (or, as an item dependency, to an item)
    /// </summary>
    public class CConfig
    {
        public int ID { get; set; }

        /// <summary>The feature whose configuration the node belongs to</summary>
        public int FeatureID { get; set; }

        public int? ParentID { get; set; }

        public int RefID { get; set; }

        public int Order { get; set; }

        public CConfigNodeType NodeType { get; set; }

        public ConfigChoice ConfigChoice { get; set; }

        /// <summary>The default value of the node in the language asked for</summary>
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// All configuration trees
    /// </summary>
    public class CConfigs
    {
        private readonly List<CConfig> configs;
        private readonly CFeatures features;

        internal CConfigs(Db db, CFeatures features)
        {
            configs = db.Query("select * from Configs", Read);
            this.features = features;
        }

        /// <summary>
        /// The features that the nodes of the base features' configurations refer to with one of the choices, of the nodes that pass the filter
        /// </summary>
        public List<ICFeature> GetAllFeaturesMatchingConfigChoices(List<int> baseFeatureIds, List<ConfigChoice> configChoices, object feature,
            Func<CConfig, bool> configFilter, object item, object context) =>
            configs.Where(c => baseFeatureIds.Contains(c.FeatureID) && c.ParentID != null && configChoices.Contains(c.ConfigChoice) && configFilter(c))
                .Select(c => c.RefID).Distinct().Select(features.GetByID).ToList();

        public CConfig Get(int configId) => configs.FirstOrDefault(c => c.ID == configId);

        /// <summary>
        /// The root node of a feature's configuration, or null
        /// </summary>
        public CConfig GetRoot(int featureId) => configs.FirstOrDefault(c => c.FeatureID == featureId && c.ParentID == null);

        public IEnumerable<CConfig> GetChildren(int configId) => configs.Where(c => c.ParentID == configId);

        /// <summary>
        /// The features that the Default nodes of a feature's configuration refer to
        /// </summary>
        public HashSet<int> GetConfiguredFeatureIds(int featureId) =>
            new HashSet<int>(configs.Where(c => c.FeatureID == featureId && c.ParentID != null && c.NodeType == CConfigNodeType.Default).Select(c => c.RefID));

        public bool HasConfiguration(int featureId) => configs.Any(c => c.FeatureID == featureId);

        public bool IsItemUsedAsItemDependency(int itemId) => configs.Any(c => c.NodeType == CConfigNodeType.ItemDependency && c.RefID == itemId);

        internal static CConfig Read(System.Data.IDataRecord r) => new CConfig
        {
            ID = Convert.ToInt32(r["ID"]),
            FeatureID = Convert.ToInt32(r["FeatureID"]),
            ParentID = (int?)(r["ParentID"] as long?),
            RefID = Convert.ToInt32(r["RefID"]),
            Order = Convert.ToInt32(r["OrderNr"]),
            NodeType = (CConfigNodeType)Enum.Parse(typeof(CConfigNodeType), (string)r["NodeType"]),
            ConfigChoice = r["ConfigChoice"] is string choice ? new ConfigChoice(choice) : null,
        };
    }
}
