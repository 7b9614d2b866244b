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

        internal CConfigs(Db db)
        {
            configs = db.Query("select * from Configs", Read);
        }

        public CConfig Get(int configId) => configs.FirstOrDefault(c => c.ID == configId);

        /// <summary>
        /// The root node of a feature's configuration, or null
        /// </summary>
        public CConfig GetRoot(int featureId) => configs.FirstOrDefault(c => c.FeatureID == featureId && c.ParentID == null);

        public IEnumerable<CConfig> GetChildren(int configId) => configs.Where(c => c.ParentID == configId);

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
