using System;
using System.Collections.Generic;
using System.Linq;

namespace Pims.ViewOperation
{
    /// <summary>
    /// Orders the items of a view as a tree: each item follows its parent, siblings in the order of a key
    /// </summary>
    public class PViewOrdering
    {
        public List<T> Hierarchical<T, TKey>(IEnumerable<T> items, Func<T, int> id, Func<T, int> parentId, Func<T, TKey> key, IComparer<TKey> comparer = null)
        {
            var list = items.ToList();
            var children = list.ToLookup(item => list.Any(other => id(other) == parentId(item)) ? parentId(item) : 0);
            var ordered = new List<T>();
            void addChildren(int parent)
            {
                foreach (var child in children[parent].OrderBy(key, comparer ?? Comparer<TKey>.Default).ThenBy(id))
                {
                    ordered.Add(child);
                    addChildren(id(child));
                }
            }
            addChildren(0);
            return ordered;
        }
    }
}
