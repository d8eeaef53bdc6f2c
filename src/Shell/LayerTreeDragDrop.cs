using UIOverhaul.Layers;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Drags a layer-tree row onto another: the dragged item moves to the end of that row's layer
    /// (for an area row, its parent layer), never into itself or below itself. Released anywhere
    /// else, or with the pointer gone from the tree, the drag is dropped.
    /// </summary>
    public class LayerTreeDragDrop
    {
        private LayerTreeItem _dragged;

        public LayerTreeDragDrop(TreeView treeView)
        {
            treeView.RegisterCallback<PointerDownEvent>(e => _dragged = ItemAt(e.target));
            treeView.RegisterCallback<PointerUpEvent>(e => Drop(ItemAt(e.target)));
            treeView.RegisterCallback<PointerLeaveEvent>(_ => CancelDrag());
        }

        public void CancelDrag() => _dragged = null;

        private void Drop(LayerTreeItem target)
        {
            var item = _dragged;
            _dragged = null;
            if (item == null || target == null || target == item) return;
            var layer = target.NodeType == LayerNodeType.Area ? target.Parent : target;
            if (layer == item || layer.IsUnder(item)) return;
            LayerManager.Instance.Move(item, layer);
        }

        // The row's item, from the bound row that holds the element.
        private static LayerTreeItem ItemAt(VisualElement element)
        {
            for (; element != null; element = element.parent)
                if (element.userData is LayerTreeItem item) return item;
            return null;
        }
    }
}
