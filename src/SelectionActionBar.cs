/*
 * A singleton that builds its own UI document at Awake: a bar with a Rotate button that opens
 * RotationPopup and an Info button. It follows SelectionManager.OnSelectionChanged so the bar
 * shows only while the selection is not empty, and calls the handler once at Awake to set the
 * first state.
 */
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Selection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    /// <summary>Actions on the selected models, shown while something is selected.</summary>
    public class SelectionActionBar : Singleton<SelectionActionBar>
    {
        private VisualElement _bar;

        protected override void Awake()
        {
            base.Awake();
            var ps = ScriptableObject.CreateInstance<PanelSettings>();
            ps.scaleMode = PanelScaleMode.ConstantPixelSize;
            // Draws above the shell (0) and below the rotation popup (150).
            ps.sortingOrder = 100;
            var document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = ps;
            var root = document.rootVisualElement;
            // The root passes clicks through, so the empty parts of this document don't block the
            // panels below; the bar and its buttons still receive them.
            root.pickingMode = PickingMode.Ignore;

            _bar = new VisualElement { name = "selection-action-bar" };
            _bar.Add(new Button(() => RotationPopup.Instance.Show()) { text = "Rotate" });
            _bar.Add(new Button(ShowInfo) { text = "Info" });
            root.Add(_bar);

            SelectionManager.Instance.OnSelectionChanged += OnSelectionChanged;
            OnSelectionChanged();
        }

        protected override void OnDestroy()
        {
            if (SelectionManager.Exists) SelectionManager.Instance.OnSelectionChanged -= OnSelectionChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// A later selection change overrides whatever was set here.
        /// </summary>
        public void SetVisible(bool visible) => _bar.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;

        private void OnSelectionChanged() => SetVisible(SelectionManager.Instance.Count > 0);

        private void ShowInfo()
        {
            var selected = SelectionManager.Instance.Selected;
            // With several models selected, Info shows only the first one.
            if (selected.Count > 0) ProductInfoPanel.Instance.Show(selected[0]);
        }
    }
}
