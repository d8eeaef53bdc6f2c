/*
 * Looks up decorative items by id in a JSON manifest that is loaded from Resources on the first
 * lookup and kept for the rest of the run. Ids compare case-insensitively, and the first match
 * wins.
 */
using System;
using UnityEngine;

namespace UIOverhaul.Decoratives
{
    [Serializable]
    public class DecorativeItem
    {
        public string id;
        public string displayName;
        public string category;
    }

    /// <summary>The decoratives listed in Resources/DecorativeManifest.json, read once.</summary>
    public static class DecorativeManifest
    {
        [Serializable]
        private class Manifest
        {
            public DecorativeItem[] items;
        }

        private static DecorativeItem[] _items;

        public static DecorativeItem FindById(string id)
        {
            if (_items == null)
            {
                var asset = Resources.Load<TextAsset>("DecorativeManifest");
                // A missing asset or a manifest without items caches an empty array, so the asset
                // is not looked for again and every lookup returns null.
                _items = (asset != null ? JsonUtility.FromJson<Manifest>(asset.text).items : null) ?? new DecorativeItem[0];
            }
            foreach (var item in _items)
                if (string.Equals(item.id, id, StringComparison.OrdinalIgnoreCase)) return item;
            return null;
        }
    }
}
