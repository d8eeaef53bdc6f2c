/*
 * A singleton stack of open overlays. Register adds an overlay only once, and DismissNewest
 * removes the last one added before calling its Dismiss, so an Unregister made inside Dismiss
 * finds it already gone; with nothing open it does nothing.
 */
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;

namespace UIOverhaul.UI
{
    /// <summary>The open overlays, newest last.</summary>
    public class OverlayManager : Singleton<OverlayManager>
    {
        private readonly List<IDismissable> _open = new List<IDismissable>();

        public void Register(IDismissable overlay)
        {
            if (!_open.Contains(overlay)) _open.Add(overlay);
        }

        public void Unregister(IDismissable overlay) => _open.Remove(overlay);

        public void DismissNewest()
        {
            if (_open.Count == 0) return;
            var newest = _open[_open.Count - 1];
            _open.Remove(newest);
            newest.Dismiss();
        }
    }
}
