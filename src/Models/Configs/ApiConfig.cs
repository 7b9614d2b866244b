/*
 * Flattens a configuration tree node for the API. It adds the referred feature's name from the
 * session cache and marks whether the node is the root of the tree asked for.
 */
using Pims;
using Renraro.Api;

namespace Renraro.ClientAPI.Models.Configs
{
    /// <summary>
    /// A node of a feature's configuration tree
    /// </summary>
    public class ApiConfig
    {
        public ApiConfig(CConfig config, ISesInfo sesInfo, int featureId)
        {
            Id = config.ID;
            ParentId = config.ParentID;
            RefId = config.RefID;
            Order = config.Order;
            NodeType = config.NodeType;
            ConfigChoice = config.ConfigChoice?.Name;
            DefaultValue = config.DefaultValue;
            // A root has no parent and refers to the requested feature. Example: ParentID null and
            // RefID 42, with featureId 42, gives true.
            IsRoot = config.ParentID == null && config.RefID == featureId;
            // Item dependency nodes get no name and skip the cache lookup.
            Name = config.NodeType == CConfigNodeType.ItemDependency ? null : sesInfo.Cache.Features.GetByID(config.RefID).Name;
        }

        public int Id { get; }

        public int? ParentId { get; }

        public int RefId { get; }

        /// <summary>The name of the referred feature; null for an item dependency</summary>
        public string Name { get; }

        public int Order { get; }

        public CConfigNodeType NodeType { get; }

        public string ConfigChoice { get; }

        public string DefaultValue { get; }

        public bool IsRoot { get; }
    }
}
