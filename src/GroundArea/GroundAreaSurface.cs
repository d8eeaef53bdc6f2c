using UIOverhaul.Layers;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// A ground area of the scene. While enabled it is registered with GroundAreaManager and has a
    /// node in the layer tree.
    /// </summary>
    public class GroundAreaSurface : MonoBehaviour
    {
        private string _name;
        private GroundMaterialType _materialType;

        internal LayerTreeItem LayerNode;
        internal int LayerIndex;

        /// <summary>False while the area or a layer above it is hidden.</summary>
        public bool Shown { get; internal set; } = true;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                if (LayerNode != null) LayerNode.Name = value;
                MetadataChanged();
            }
        }

        public GroundMaterialType MaterialType
        {
            get => _materialType;
            set
            {
                _materialType = value;
                MetadataChanged();
            }
        }

        private static void MetadataChanged()
        {
            if (GroundAreaManager.Exists) GroundAreaManager.Instance.RaiseAreaMetadataChanged();
        }

        private void OnEnable()
        {
            GroundAreaManager.Instance.Register(this);
            LayerManager.Instance.AddArea(this);
        }

        private void OnDisable()
        {
            if (LayerManager.Exists) LayerManager.Instance.RemoveArea(this);
            if (GroundAreaManager.Exists) GroundAreaManager.Instance.Unregister(this);
        }
    }
}
