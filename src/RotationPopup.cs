/*
 * Lets the user set the Y rotation of all selected models from one small UI Toolkit popup, created
 * on demand through Instance. Show copies the non-null selection into _targets, snapshots their
 * transforms and seeds the 0–359 slider from the first target's yaw. Each slider change or step
 * then rewrites the yaw of every target in place, keeping the snapshot's X and Z. OK records the
 * before and after snapshots as a TransformCommand without running it again, while close or
 * dismiss restores the snapshots. Both paths end in Hide, which clears targets and snapshots and
 * brings back the selection action bar.
 */
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Commands;
using UIOverhaul.Selection;
using UIOverhaul.Tools;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Floating popup for rotating the selected model around the Y axis.
    /// Supports live preview via slider + quick steps, and confirmation with Undo.
    /// </summary>
    public class RotationPopup : MonoBehaviour, IDismissable
    {
        private static RotationPopup _instance;

        private UIDocument _uiDocument;
        private VisualElement _container;
        private Label _angleLabel;
        private SliderInt _slider;
        private bool _isVisible;

        /// <summary>
        /// Transforms as they were when Show ran. ApplyRotation builds from these rotations, and
        /// OnCancel restores them. Null while hidden.
        /// </summary>
        private TransformCommand.Snapshot[] _beforeSnapshots;
        private readonly List<SceneObject> _targets = new List<SceneObject>();
        private float _initialAngle;
        private System.Action<Shell.ShellTheme> _onThemeChanged;

        public static RotationPopup Instance
        {
            get
            {
                if (_instance == null) Create();
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            SetupUIDocument();
            BuildUI();
            Hide();
        }

        private void OnDestroy()
        {
            if (Shell.AppShell.Instance != null) Shell.AppShell.Instance.OnThemeChanged -= _onThemeChanged;
            if (_instance == this) _instance = null;
        }

        private void LateUpdate()
        {
        }

        /// <summary>
        /// Show the rotation popup for all currently selected models.
        /// </summary>
        public void Show()
        {
            // An empty selection leaves the popup closed.
            var selection = SelectionManager.Instance.Selected;
            if (selection.Count == 0) return;

            _targets.Clear();
            foreach (var obj in selection)
                if (obj != null) _targets.Add(obj);
            // Also stays closed when every selected entry was null.
            if (_targets.Count == 0) return;

            OverlayManager.Instance.Register(this);
            // Taken before any change, so the snapshots hold both the state to revert to and the
            // before state for the command.
            _beforeSnapshots = CaptureSnapshots();
            _initialAngle = _targets[0].transform.eulerAngles.y;

            // Rounds the yaw to whole degrees inside the slider range. eulerAngles.y lies in
            // 0–360, so 359.6 rounds to 360 and the modulo turns it into 0.
            int angleInt = Mathf.RoundToInt(_initialAngle) % 360;
            // Setting the value without notification does not fire OnSliderChanged, so opening the
            // popup rotates nothing.
            _slider.SetValueWithoutNotify(angleInt);
            _angleLabel.text = $"Angle: {angleInt}°";

            _isVisible = true;
            _container.style.display = DisplayStyle.Flex;
            _container.style.left = Screen.width / 2f;
            _container.style.top = 60f;

            // The action bar is hidden while the popup is open.
            SelectionActionBar.Instance.SetVisible(false);
        }

        public void Hide()
        {
            _isVisible = false;
            _container.style.display = DisplayStyle.None;
            _targets.Clear();
            _beforeSnapshots = null;

            // The action bar comes back only if something is still selected.
            if (SelectionManager.Instance.Count > 0)
                SelectionActionBar.Instance.SetVisible(true);

            OverlayManager.Instance.Unregister(this);
        }

        // Dismissing, for example with Escape, cancels like the close button, so the preview is
        // reverted rather than kept unrecorded.
        void IDismissable.Dismiss() => OnCancel();

        private void OnSliderChanged(ChangeEvent<int> evt)
        {
            ApplyRotation(evt.newValue);
        }

        private void StepAngle(int delta)
        {
            // Wraps into 0–359: at 0 with a delta of -1, ((-1 % 360) + 360) % 360 = 359, and at
            // 359 with +1 the result is 0.
            int newAngle = _slider.value + delta;
            newAngle = ((newAngle % 360) + 360) % 360;
            // Assigning value, unlike SetValueWithoutNotify, fires OnSliderChanged, which applies
            // the rotation.
            _slider.value = newAngle;
        }

        private void ApplyRotation(int angleDeg)
        {
            _angleLabel.text = $"Angle: {angleDeg}°";

            foreach (var obj in _targets)
            {
                if (obj == null) continue;
                // Starts from the rotation captured in Show rather than the live one. X and Z stay
                // as they were and only yaw is replaced, so all targets end at the same absolute Y
                // angle.
                Quaternion beforeRot = FindBefore(obj.transform);
                Vector3 euler = beforeRot.eulerAngles;
                euler.y = angleDeg;
                obj.transform.eulerAngles = euler;
            }

            // Rotating can change overlaps, so collisions are checked again after every preview
            // step.
            Safezone.SafezoneManager.Instance.RecheckCollisions();
        }

        private Quaternion FindBefore(Transform t)
        {
            // Falls back to the live rotation when there are no snapshots or this transform is not
            // among them.
            if (_beforeSnapshots == null) return t.rotation;
            for (int i = 0; i < _beforeSnapshots.Length; i++)
                if (_beforeSnapshots[i].Target == t) return _beforeSnapshots[i].Rotation;
            return t.rotation;
        }

        private void OnConfirm()
        {
            // With nothing captured, OK just closes without recording anything.
            if (_beforeSnapshots == null || _targets.Count == 0)
            {
                Hide();
                return;
            }

            var afterSnapshots = CaptureSnapshots();
            var cmd = new TransformCommand(_beforeSnapshots, afterSnapshots);
            // Nothing is recorded if the state did not change. The command is pushed without
            // execution because the transforms already hold the new rotation.
            if (!cmd.IsNoOp())
                CommandManager.Instance.PushWithoutExecute(cmd);

            Hide();
        }

        private void OnCancel()
        {
            if (_beforeSnapshots != null)
            {
                // Restores position and scale as well as rotation, and skips targets whose
                // transform has been destroyed.
                foreach (var snap in _beforeSnapshots)
                {
                    if (snap.Target != null)
                    {
                        snap.Target.position = snap.Position;
                        snap.Target.rotation = snap.Rotation;
                        snap.Target.localScale = snap.Scale;
                    }
                }
                Safezone.SafezoneManager.Instance.RecheckCollisions();
            }
            Hide();
        }

        private TransformCommand.Snapshot[] CaptureSnapshots()
        {
            // One snapshot per target, in the same order as _targets.
            var snaps = new TransformCommand.Snapshot[_targets.Count];
            for (int i = 0; i < _targets.Count; i++)
            {
                Transform t = _targets[i].transform;
                snaps[i] = new TransformCommand.Snapshot
                {
                    Target = t,
                    Position = t.position,
                    Rotation = t.rotation,
                    Scale = t.localScale
                };
            }
            return snaps;
        }

        // =======================================================================
        // UI Toolkit — panel build
        // =======================================================================

        private void SetupUIDocument()
        {
            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            PanelSettings ps;
            if (panelSettings != null)
            {
                // A sorting order of 150 is below ProductInfoPanel's 200, so that panel draws on
                // top of this popup.
                ps = Object.Instantiate(panelSettings);
                ps.sortingOrder = 150;
            }
            else
            {
                ps = ScriptableObject.CreateInstance<PanelSettings>();
                ps.scaleMode = PanelScaleMode.ConstantPixelSize;
                ps.sortingOrder = 150;
            }
            _uiDocument = gameObject.AddComponent<UIDocument>();
            _uiDocument.panelSettings = ps;
        }

        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;

            var uss = Resources.Load<StyleSheet>("RotationPopup");
            if (uss != null) root.styleSheets.Add(uss);

            root.pickingMode = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;

            ApplyThemeClass(root, Shell.AppShell.Instance.CurrentTheme);
            _onThemeChanged = theme => ApplyThemeClass(root, theme);
            Shell.AppShell.Instance.OnThemeChanged += _onThemeChanged;

            _container = new VisualElement { name = "rp-container" };
            // The root ignores picking, so the container opts in itself to receive pointer events.
            _container.pickingMode = PickingMode.Position;
            // Entering the popup flags the tool manager's input as consumed.
            _container.RegisterCallback<PointerEnterEvent>(_ => ToolManager.Instance.InputConsumed = true);
            root.Add(_container);

            var header = new VisualElement { name = "rp-header" };
            _container.Add(header);

            _angleLabel = new Label("Angle: 0°") { name = "rp-angle-label" };
            header.Add(_angleLabel);

            // The close button cancels, so the preview is reverted rather than kept.
            var closeBtn = new Button(OnCancel) { name = "rp-close-btn" };
            closeBtn.text = "X";
            header.Add(closeBtn);

            // The 0–359 range matches the wrapping done in StepAngle and the rounding in Show.
            _slider = new SliderInt(0, 359) { name = "rp-slider" };
            _slider.RegisterValueChangedCallback(OnSliderChanged);
            _container.Add(_slider);

            var controls = new VisualElement { name = "rp-controls" };
            _container.Add(controls);

            var btnCcw = new Button(() => StepAngle(-1)) { text = "<" };
            btnCcw.AddToClassList("rp-step-btn");
            controls.Add(btnCcw);

            var btnConfirm = new Button(OnConfirm) { name = "rp-confirm-btn" };
            btnConfirm.text = "OK";
            controls.Add(btnConfirm);

            var btnCw = new Button(() => StepAngle(1)) { text = ">" };
            btnCw.AddToClassList("rp-step-btn");
            controls.Add(btnCw);
        }

        private static void ApplyThemeClass(VisualElement root, Shell.ShellTheme theme)
        {
            // Sets both classes on each call, so only the class for the current theme stays on.
            root.EnableInClassList("theme-light", theme == Shell.ShellTheme.Light);
            root.EnableInClassList("theme-dark", theme == Shell.ShellTheme.Dark);
        }

        private static void Create()
        {
            var go = new GameObject("[RotationPopup]");
            go.AddComponent<RotationPopup>();
        }
    }
}
