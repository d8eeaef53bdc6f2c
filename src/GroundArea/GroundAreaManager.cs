/*
 * A singleton that keeps the ground areas registered by GroundAreaSurface and the one selected
 * area. Select raises OnSelectionChanged only on a real change, and unregistering the selected
 * area goes through Select(null) so listeners hear that it was cleared. Register does not check
 * for duplicates, so an area added twice is listed twice.
 */
using System;
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;

namespace UIOverhaul.GroundArea
{
    /// <summary>The enabled ground areas and the selected one.</summary>
    public class GroundAreaManager : Singleton<GroundAreaManager>
    {
        private readonly List<GroundAreaSurface> _areas = new List<GroundAreaSurface>();

        public event Action OnSelectionChanged;
        public event Action OnAreaMetadataChanged;

        public IReadOnlyList<GroundAreaSurface> Areas => _areas;

        public GroundAreaSurface SelectedArea { get; private set; }

        public void Select(GroundAreaSurface area)
        {
            if (SelectedArea == area) return;
            SelectedArea = area;
            OnSelectionChanged?.Invoke();
        }

        internal void Register(GroundAreaSurface area) => _areas.Add(area);

        internal void Unregister(GroundAreaSurface area)
        {
            _areas.Remove(area);
            if (SelectedArea == area) Select(null);
        }

        internal void RaiseAreaMetadataChanged() => OnAreaMetadataChanged?.Invoke();
    }
}
