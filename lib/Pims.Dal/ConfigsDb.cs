using Renraro.Api;
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The configuration trees of the features; each change marks the cached configurations as changed
    /// </summary>
    public class ConfigsDb : Db
    {
        public ConfigsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Creates the configuration of a feature: a root node and a node per feature that belongs to it
        /// </summary>
        public bool CreateConfiguration(int featureId)
        {
            // An unknown feature inserts nothing and answers false.
            if (Scalar("select 1 from Features where ID = @p0", featureId) == null)
            {
                return false;
            }
            // The root has no parent and refers to the feature itself.
            var rootId = Insert("insert into Configs (FeatureID, RefID, OrderNr, NodeType) values (@p0, @p0, 0, 'Default')", featureId);
            // Adds one child under the root for each feature based on this one. Its OrderNr is its
            // own ID, so the children start in the order of their ids.
            Execute("insert into Configs (FeatureID, ParentID, RefID, OrderNr, NodeType) select @p0, @p1, ID, ID, 'Default' from Features where BaseFeatureID = @p0", featureId, rootId);
            return changed(true);
        }

        public IEnumerable<CConfig> GetConfigTree(int featureId, string language) =>
            Query("select Configs.*, ConfigSpecs.Value from Configs left join ConfigSpecs on ConfigSpecs.ConfigID = Configs.ID and ConfigSpecs.Language = @p1" +
                " where FeatureID = @p0 order by ParentID, OrderNr, ID", r =>
                {
                    // Because of the left join, DefaultValue is null when the node has no spec in
                    // the language.
                    var config = CConfigs.Read(r);
                    config.DefaultValue = r["Value"] as string;
                    return config;
                }, featureId, language);

        /// <summary>
        /// Adds a node for a feature under a node, at the given order; the nodes from that order on move one down.
        /// Another base feature makes a relation node
        /// </summary>
        public int CreateConfiguration(int parentID, int refID, int oldAfterNodeOrder)
        {
            // The parent is looked up before shifting, so an unknown parent throws
            // NotFoundException with no order changed.
            var parent = get(parentID);
            var feature = Cache.GetInstance(Settings).Features.GetByID(refID);
            // Shifting first frees the order. With children at 0, 1 and 2 and order 1, they become
            // 0, 2 and 3, and the new node takes 1.
            shift(parentID, oldAfterNodeOrder);
            return changed(Insert("insert into Configs (FeatureID, ParentID, RefID, OrderNr, NodeType) values (@p0, @p1, @p2, @p3, @p4)",
                parent.FeatureID, parentID, refID, oldAfterNodeOrder, feature.BaseFeatureID == null && refID != parent.FeatureID ? "Relation" : "Default"));
        }

        /// <summary>
        /// Deletes each node with the nodes under it; answers per node whether it existed
        /// </summary>
        public List<bool> Delete(List<int> configIds) => changed(configIds.Select(id =>
        {
            // The recursive query gathers the node and every node below it.
            const string tree = "with recursive tree(ID) as (select @p0 union select Configs.ID from Configs join tree on Configs.ParentID = tree.ID)";
            // Specs go first, because once the nodes are deleted the tree can no longer be walked
            // to find the specs below them. ToList runs all deletes before changed marks the
            // cache.
            Execute(tree + " delete from ConfigSpecs where ConfigID in tree", id);
            // False when the id was not there, and also when it lay under an id deleted earlier in
            // the list.
            return Execute(tree + " delete from Configs where ID in tree", id) > 0;
        }).ToList());

        public ConfigChoice UpdateConfigChoice(ISesInfo sesInfo, TypeConfigToUpdate typeConfigToUpdate)
        {
            // The node must have both this ID and this RefID. When no row has both,
            // NotFoundException is thrown.
            if (Execute("update Configs set ConfigChoice = @p2 where ID = @p0 and RefID = @p1",
                typeConfigToUpdate.ConfigID, typeConfigToUpdate.ConfigRefID, typeConfigToUpdate.ConfigChoice) == 0)
            {
                throw new NotFoundException($"The config {typeConfigToUpdate.ConfigID} for {typeConfigToUpdate.ConfigRefID} does not exist.");
            }
            sesInfo.Cache.MakeSureIsUpToDate(UpdateFlags.Configs);
            return new ConfigChoice(typeConfigToUpdate.ConfigChoice);
        }

        /// <summary>
        /// Moves a node under another parent at the given order; the nodes from that order on move one down
        /// </summary>
        public void Move(int id, int parentId, int oldAfterNodeOrder)
        {
            if (get(parentId).FeatureID != get(id).FeatureID)
            {
                throw new ArgumentException("A config can only move within the configuration of its feature.");
            }
            shift(parentId, oldAfterNodeOrder);
            Execute("update Configs set ParentID = @p1, OrderNr = @p2 where ID = @p0", id, parentId, oldAfterNodeOrder);
            changed(true);
        }

        /// <summary>
        /// Turns a relation node into a back relation node or the other way round
        /// </summary>
        public void SwapRelationDirection(CConfigs configs, int id, CConfigNodeType nodeType)
        {
            var config = configs.Get(id) ?? throw new NotFoundException($"The config {id} does not exist.");
            // The node's current type must equal nodeType, and only Relation and BackRelation
            // nodes can swap.
            if (config.NodeType != nodeType || (nodeType != CConfigNodeType.Relation && nodeType != CConfigNodeType.BackRelation))
            {
                throw new ArgumentException($"The config {id} is no {nodeType} node that can be swapped.");
            }
            Execute("update Configs set NodeType = @p1 where ID = @p0", id,
                (nodeType == CConfigNodeType.Relation ? CConfigNodeType.BackRelation : CConfigNodeType.Relation).ToString());
            changed(true);
        }

        /// <summary>
        /// Adds an item as a dependency under a config node, or under the root of a feature's configuration
        /// </summary>
        public int AddItemDependency(CConfigs configs, int parentID, int refID)
        {
            // parentID is tried first as a config id, then as the feature whose root node to use.
            var parent = configs.Get(parentID) ?? configs.GetRoot(parentID) ?? throw new NotFoundException($"The config or feature {parentID} does not exist.");
            if (Scalar("select 1 from Items where ID = @p0", refID) == null)
            {
                throw new NotFoundException($"The item {refID} does not exist.");
            }
            // The dependency goes last: max OrderNr + 1, or 0 for a parent without children.
            return changed(Insert("insert into Configs (FeatureID, ParentID, RefID, OrderNr, NodeType) values (@p0, @p1, @p2, (select ifnull(max(OrderNr) + 1, 0) from Configs where ParentID = @p1), 'ItemDependency')",
                parent.FeatureID, parent.ID, refID));
        }

        /// <summary>
        /// Makes room at order: the siblings at that order and after move one down.
        /// </summary>
        private void shift(int parentId, int order) => Execute("update Configs set OrderNr = OrderNr + 1 where ParentID = @p0 and OrderNr >= @p1", parentId, order);

        private CConfig get(int id) =>
            Query("select * from Configs where ID = @p0", CConfigs.Read, id).FirstOrDefault() ?? throw new NotFoundException($"The config {id} does not exist.");

        /// <summary>
        /// Each write passes its result through here, so the shared cache is marked after the
        /// write, not before.
        /// </summary>
        private T changed<T>(T result)
        {
            Cache.GetInstance(Settings).MakeSureIsUpToDate(UpdateFlags.Configs);
            return result;
        }
    }
}
