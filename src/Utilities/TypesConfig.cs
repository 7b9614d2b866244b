using Renraro.Api;
using System.Collections.Generic;
using System.Linq;

namespace Renraro.ClientAPI.Utilities
{
    public enum DragDropOperation
    {
        IntoExisting,
        BelowOrAboveExisting,
        CrossTreeMoveSingle,
        RootMoveSingle,
    }

    /// <summary>
    /// The rules of the configuration trees
    /// </summary>
    public class TypesConfig
    {
        /// <summary>
        /// Whether the dragged features may be dropped at the node: the node must be in the configuration of refID and the
        /// dragged features must belong to refID; into a node only when none is there yet; beside a node only when it is not
        /// the root; a single context moves one feature only
        /// </summary>
        public bool IsAddToTypeConfigAllowed(ICache cache, int refID, List<int> dragNodesRefIDs, int dropNodeId, DragDropOperation operation)
        {
            var dropNode = cache.Configs.Get(dropNodeId);
            if (dropNode == null || dropNode.FeatureID != refID || dragNodesRefIDs.Count == 0
                || !dragNodesRefIDs.All(id => cache.Features.GetByID(id).BaseFeatureID == refID))
            {
                return false;
            }
            switch (operation)
            {
                case DragDropOperation.IntoExisting:
                    return dropNode.NodeType != CConfigNodeType.ItemDependency
                        && !dragNodesRefIDs.Any(id => cache.Configs.GetChildren(dropNodeId).Any(child => child.RefID == id));
                case DragDropOperation.BelowOrAboveExisting:
                    return dropNode.ParentID != null;
                default:
                    return dragNodesRefIDs.Count == 1;
            }
        }
    }
}
