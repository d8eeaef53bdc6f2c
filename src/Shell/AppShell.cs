using System;
using System.Collections.Generic;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Tools;
using UIOverhaul.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public enum ShellTheme
    {
        Light,
        Dark
    }

    /// <summary>
    /// The start of the program: the shell's top bar (theme and units) and left column (scene
    /// products and layers), the tool manager, the selection action bar and the catalog loading.
    /// </summary>
    public class AppShell : MonoBehaviour
    {
        private VisualElement _root;
        // Elements of the shell and its overlays under the pointer; while there are any, the UI
        // consumes the input.
        private readonly HashSet<VisualElement> _hovered = new HashSet<VisualElement>();

        public static AppShell Instance { get; private set; }

        public ShellTheme CurrentTheme { get; private set; }

        public event Action<ShellTheme> OnThemeChanged;

        private void Awake()
        {
            Instance = this;
            new GameObject("[ToolManager]").AddComponent<ToolManager>();

            var ps = ScriptableObject.CreateInstance<PanelSettings>();
            ps.scaleMode = PanelScaleMode.ConstantPixelSize;
            var document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = ps;
            _root = document.rootVisualElement;
            _root.name = "shell-root";
            _root.pickingMode = PickingMode.Ignore;
            ApplyThemeClass();

            var topBar = new VisualElement { name = "shell-top-bar" };
            topBar.Add(new Button(ToggleTheme) { text = "Theme" });
            topBar.Add(new Button(ToggleUnits) { text = "Units" });
            _root.Add(topBar);

            var leftColumn = new VisualElement { name = "shell-left-column" };
            _root.Add(leftColumn);
            new ProductListPanel().Build(leftColumn);
            var layers = new VisualElement { name = "layers-panel" };
            leftColumn.Add(layers);
            new LayerPanel().Build(layers);

            // Enter and leave of every element of the shell and its overlays trickle down to their roots.
            foreach (var panel in new MonoBehaviour[] { this, SelectionActionBar.Instance, RotationPopup.Instance, ProductInfoPanel.Instance })
            {
                var root = panel.GetComponent<UIDocument>().rootVisualElement;
                root.RegisterCallback<PointerEnterEvent>(e => Track(e.target, true), TrickleDown.TrickleDown);
                root.RegisterCallback<PointerLeaveEvent>(e => Track(e.target, false), TrickleDown.TrickleDown);
            }
            ProductCache.Instance.EnsureLoaded();
            SafezoneManager.Instance.RecheckCollisions();
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Forgets tracked elements that have left the panel: rows rebuilt under the pointer send
        /// no leave.
        /// </summary>
        public void ResetPointerTracking()
        {
            _hovered.RemoveWhere(e => e.panel == null);
            SyncInputConsumed();
        }

        private void Track(VisualElement element, bool entered)
        {
            if (entered) _hovered.Add(element); else _hovered.Remove(element);
            SyncInputConsumed();
        }

        private void SyncInputConsumed()
        {
            if (ToolManager.Instance != null) ToolManager.Instance.InputConsumed = _hovered.Count > 0;
        }

        private void ToggleTheme()
        {
            CurrentTheme = CurrentTheme == ShellTheme.Light ? ShellTheme.Dark : ShellTheme.Light;
            ApplyThemeClass();
            OnThemeChanged?.Invoke(CurrentTheme);
        }

        private void ApplyThemeClass()
        {
            _root.EnableInClassList("theme-light", CurrentTheme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", CurrentTheme == ShellTheme.Dark);
        }

        private static void ToggleUnits()
        {
            var units = UnitsManager.Instance;
            units.Current = units.Current == UnitSystem.Metric ? UnitSystem.Imperial : UnitSystem.Metric;
        }
    }
}
