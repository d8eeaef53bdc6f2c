using System;
using System.Collections.Generic;
using System.Linq;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.GroundArea;

namespace UIOverhaul.Layers
{
    /// <summary>
    /// The tree of layers and ground-area nodes. An area is shown only while it and every layer
    /// above it are visible. Every change raises OnTreeChanged.
    /// </summary>
    public class LayerManager : Singleton<LayerManager>
    {
        private readonly List<LayerTreeItem> _roots = new List<LayerTreeItem>();
        private int _layersMade;

        public event Action OnTreeChanged;

        public IReadOnlyList<LayerTreeItem> RootItems => _roots;

        public IEnumerable<LayerTreeItem> DepthFirstTraversal() => Traverse(_roots);

        private static IEnumerable<LayerTreeItem> Traverse(IEnumerable<LayerTreeItem> items)
        {
            foreach (var item in items)
            {
                yield return item;
                foreach (var child in Traverse(item.Children)) yield return child;
            }
        }

        /// <summary>Adds a layer ("Layer N" unless named) at the end of its parent, or of the root.</summary>
        public LayerTreeItem CreateLayer(string name = null, LayerTreeItem parent = null)
        {
            var layer = new LayerTreeItem { Name = name ?? "Layer " + ++_layersMade, NodeType = LayerNodeType.Layer };
            Insert(layer, parent, int.MaxValue);
            return layer;
        }

        public void Rename(LayerTreeItem item, string name)
        {
            item.Name = name;
            OnTreeChanged?.Invoke();
        }

        public void SetVisibility(LayerTreeItem item, bool visible)
        {
            item.IsVisibleSelf = visible;
            ShowAreas(item);
            OnTreeChanged?.Invoke();
        }

        private static bool IsVisible(LayerTreeItem item)
        {
            for (; item != null; item = item.Parent)
                if (!item.IsVisibleSelf) return false;
            return true;
        }

        private static void ShowAreas(LayerTreeItem item)
        {
            foreach (var node in Traverse(new[] { item }))
                if (node.AreaRef != null) node.AreaRef.Shown = IsVisible(node);
        }

        /// <summary>Takes the item and all under it out of the tree; returns the index it had.</summary>
        public int Remove(LayerTreeItem item)
        {
            var siblings = SiblingsIn(item.Parent);
            int index = siblings.IndexOf(item);
            siblings.Remove(item);
            OnTreeChanged?.Invoke();
            return index;
        }

        /// <summary>Puts the item into parent (the root when null) at index, or at the end.</summary>
        public void Insert(LayerTreeItem item, LayerTreeItem parent, int index)
        {
            var siblings = SiblingsIn(parent);
            item.Parent = parent;
            siblings.Insert(Math.Min(index, siblings.Count), item);
            ShowAreas(item);
            OnTreeChanged?.Invoke();
        }

        /// <summary>Moves the item to the end of the layer; the tree changes once.</summary>
        public void Move(LayerTreeItem item, LayerTreeItem layer)
        {
            SiblingsIn(item.Parent).Remove(item);
            Insert(item, layer, int.MaxValue);
        }

        private List<LayerTreeItem> SiblingsIn(LayerTreeItem parent) => parent == null ? _roots : parent.Children;

        private bool Contains(LayerTreeItem item) => DepthFirstTraversal().Contains(item);

        /// <summary>
        /// Gives an enabled area its node: back where it was taken out when that layer is still in
        /// the tree, else at the end of the first root layer ("Layer 1" is made when there is none).
        /// </summary>
        internal void AddArea(GroundAreaSurface area)
        {
            var node = area.LayerNode;
            if (node != null && node.Parent != null && Contains(node.Parent))
            {
                Insert(node, node.Parent, area.LayerIndex);
                return;
            }
            var layer = _roots.FirstOrDefault(r => r.NodeType == LayerNodeType.Layer) ?? CreateLayer();
            area.LayerNode = new LayerTreeItem { Name = area.Name, NodeType = LayerNodeType.Area, AreaRef = area };
            Insert(area.LayerNode, layer, int.MaxValue);
        }

        internal void RemoveArea(GroundAreaSurface area)
        {
            if (area.LayerNode != null && Contains(area.LayerNode)) area.LayerIndex = Remove(area.LayerNode);
        }
    }
}
