using System.Collections.Generic;
using System.Linq;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;

namespace UIOverhaul.Commands
{
    public class RenameLayerCommand : ICommand
    {
        private readonly LayerTreeItem _item;
        private readonly string _name;
        private string _previous;

        public RenameLayerCommand(LayerTreeItem item, string name)
        {
            _item = item;
            _name = name;
        }

        public void Execute()
        {
            _previous = _item.Name;
            LayerManager.Instance.Rename(_item, _name);
        }

        public void Undo() => LayerManager.Instance.Rename(_item, _previous);
    }

    /// <summary>
    /// The layer and all under it leave the tree and its areas leave the scene; undo puts all back
    /// in the same place.
    /// </summary>
    public class DeleteLayerCommand : ICommand
    {
        private readonly LayerTreeItem _item;
        private LayerTreeItem _parent;
        private int _index;
        private List<GroundAreaSurface> _areas;

        public DeleteLayerCommand(LayerTreeItem item) => _item = item;

        public void Execute()
        {
            var manager = LayerManager.Instance;
            _areas = manager.DepthFirstTraversal()
                .Where(n => n.AreaRef != null && n.IsUnder(_item))
                .Select(n => n.AreaRef).ToList();
            // Each area takes its node out as it leaves the scene, remembering its place.
            foreach (var area in _areas) area.gameObject.SetActive(false);
            _parent = _item.Parent;
            _index = manager.Remove(_item);
        }

        public void Undo()
        {
            LayerManager.Instance.Insert(_item, _parent, _index);
            // Back in reverse order, so each node's remembered index holds again.
            for (int i = _areas.Count - 1; i >= 0; i--) _areas[i].gameObject.SetActive(true);
        }
    }

    /// <summary>The area leaves the scene and the layer tree; undo puts it back in the same place.</summary>
    public class DeleteAreaCommand : ICommand
    {
        private readonly GroundAreaSurface _area;

        public DeleteAreaCommand(GroundAreaSurface area) => _area = area;

        public void Execute() => _area.gameObject.SetActive(false);

        public void Undo() => _area.gameObject.SetActive(true);
    }
}
