/*
 * Keeps a static list of scene objects in the order they were added and ignores duplicates.
 * OnChanged fires only when the list really changes, so a repeated add, or the remove of an object
 * that is absent, raises nothing.
 */
using System;
using System.Collections.Generic;

namespace Ralsalor.SceneBuilder.Core
{
    /// <summary>Every enabled scene object; OnChanged is raised on each add and remove.</summary>
    public static class SceneObjectRegistry
    {
        private static readonly List<SceneObject> _all = new List<SceneObject>();

        public static IReadOnlyList<SceneObject> All => _all;

        public static event Action OnChanged;

        internal static void Add(SceneObject obj)
        {
            if (_all.Contains(obj)) return;
            _all.Add(obj);
            OnChanged?.Invoke();
        }

        internal static void Remove(SceneObject obj)
        {
            if (_all.Remove(obj)) OnChanged?.Invoke();
        }
    }
}
