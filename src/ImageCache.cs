/*
 * A singleton that merges sprite downloads per URL: one web request serves every caller that asks
 * for the same URL while it is in flight. A cached hit calls back before RequestSprite returns,
 * while downloads call back on a later completion. Failures are never cached, so a later request
 * for that URL downloads again.
 */
using System;
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Downloads each image URL once. Requests for a URL that is loading wait for it; later ones get
    /// the cached sprite. A failed download or image gives the callbacks null.
    /// </summary>
    public class ImageCache : Singleton<ImageCache>
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        private readonly Dictionary<string, List<Action<Sprite>>> _waiting = new Dictionary<string, List<Action<Sprite>>>();

        public void RequestSprite(string url, Action<Sprite> callback)
        {
            if (_sprites.TryGetValue(url, out var cached))
            {
                callback?.Invoke(cached);
                return;
            }
            if (_waiting.TryGetValue(url, out var waiting))
            {
                waiting.Add(callback);
                return;
            }
            // The waiting list exists before the request is sent, so calls that arrive in the
            // meantime join it instead of sending a second request.
            _waiting[url] = new List<Action<Sprite>> { callback };

            var request = UnityWebRequest.Get(url);
            request.SendWebRequest().completed += _ =>
            {
                Sprite sprite = null;
                // The 2x2 size is a placeholder that LoadImage replaces with the image's own size.
                var texture = new Texture2D(2, 2);
                if (request.result == UnityWebRequest.Result.Success && texture.LoadImage(request.downloadHandler.data))
                {
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    _sprites[url] = sprite;
                }
                // The entry is removed before the callbacks run, so a callback that asks for the
                // same URL again hits the cache, or starts a new download after a failure.
                var callbacks = _waiting[url];
                _waiting.Remove(url);
                foreach (var cb in callbacks) cb?.Invoke(sprite);
            };
        }
    }
}
