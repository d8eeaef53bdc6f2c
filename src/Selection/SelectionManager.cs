using System;
using System.Collections.Generic;
using System.Linq;
using Ralsalor.SceneBuilder.Core;

namespace UIOverhaul.Selection
{
    /// <summary>
    /// The selected scene objects, in selection order. Changes go through SelectionCommand so
    /// that they can be undone; an object that leaves the scene leaves the selection.
    /// </summary>
    public class SelectionManager : Singleton<SelectionManager>
    {
        private readonly List<SceneObject> _selected = new List<SceneObject>();

        public event Action OnSelectionChanged;

        public IReadOnlyList<SceneObject> Selected => _selected;

        public int Count => _selected.Count;

        public bool IsSelected(SceneObject obj) => _selected.Contains(obj);

        public HashSet<SceneObject> GetSelectionSnapshot() => new HashSet<SceneObject>(_selected);

        /// <summary>Replaces the selection, keeping only objects that are in the scene.</summary>
        public void SetSelection(IEnumerable<SceneObject> objects)
        {
            var next = objects.Where(o => o != null && SceneObjectRegistry.All.Contains(o)).Distinct().ToList();
            if (next.SequenceEqual(_selected)) return;
            _selected.Clear();
            _selected.AddRange(next);
            OnSelectionChanged?.Invoke();
        }

        protected override void Awake()
        {
            base.Awake();
            SceneObjectRegistry.OnChanged += DropRemoved;
        }

        protected override void OnDestroy()
        {
            SceneObjectRegistry.OnChanged -= DropRemoved;
            base.OnDestroy();
        }

        private void DropRemoved() => SetSelection(_selected);
    }
}
