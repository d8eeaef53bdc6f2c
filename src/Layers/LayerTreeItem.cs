using System.Collections.Generic;
using UIOverhaul.GroundArea;

namespace UIOverhaul.Layers
{
    public enum LayerNodeType
    {
        Layer,
        Area
    }

    /// <summary>A node of the layer tree: a layer, or the node of a ground area.</summary>
    public class LayerTreeItem
    {
        private static int _nextId;

        /// <summary>Unique among all items, since the tree view uses it as the item's id.</summary>
        public int Id { get; } = ++_nextId;
        public string Name { get; internal set; }
        public LayerNodeType NodeType { get; internal set; }
        public GroundAreaSurface AreaRef { get; internal set; }
        /// <summary>The parent layer; a node taken out of the tree keeps it, to be put back there.</summary>
        public LayerTreeItem Parent { get; internal set; }
        public List<LayerTreeItem> Children { get; } = new List<LayerTreeItem>();
        public bool IsVisibleSelf { get; internal set; } = true;

        public bool IsUnder(LayerTreeItem ancestor)
        {
            for (var p = Parent; p != null; p = p.Parent)
                if (p == ancestor) return true;
            return false;
        }
    }
}
