// Stand-in for the renderer of decorative thumbnails: rendering a model is the engine renderer's
// work, so each item's picture is a blank placeholder texture named after the item.
using System;
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UnityEngine;

namespace UIOverhaul.Decoratives
{
    public class DecorativeThumbnailRenderer : Singleton<DecorativeThumbnailRenderer>
    {
        private readonly Dictionary<string, Texture2D> _thumbnails = new Dictionary<string, Texture2D>();

        /// <summary>Hands the item's thumbnail to the callback; one thumbnail an item, cached.</summary>
        public void Request(DecorativeItem item, Action<Texture2D> callback)
        {
            if (!_thumbnails.TryGetValue(item.id, out var texture))
                _thumbnails[item.id] = texture = new Texture2D(128, 128) { name = item.id };
            callback?.Invoke(texture);
        }
    }
}
