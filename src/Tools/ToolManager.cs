using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Commands;
using UIOverhaul.Selection;
using UIOverhaul.UI;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// Keyboard shortcuts and clicks on the scene. Made by the AppShell; null before.
    /// </summary>
    public class ToolManager : MonoBehaviour
    {
        public static ToolManager Instance { get; private set; }

        /// <summary>True while the pointer is over UI, so its clicks don't reach the scene.</summary>
        public bool InputConsumed { get; set; }

        /// <summary>True while a UI text field takes the keys; shortcuts are off.</summary>
        public bool UITextFieldHasFocus { get; set; }

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            if (!UITextFieldHasFocus)
            {
                bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                if (ctrl && Input.GetKeyDown(KeyCode.Z)) CommandManager.Instance.Undo();
                if (ctrl && Input.GetKeyDown(KeyCode.Y)) CommandManager.Instance.Redo();
                if (Input.GetKeyDown(KeyCode.Escape)) OverlayManager.Instance.DismissNewest();
            }

            // A click on the empty scene clears the selection.
            if (Input.GetMouseButtonDown(0) && !InputConsumed)
            {
                var cmd = new SelectionCommand(SelectionManager.Instance.GetSelectionSnapshot(), new HashSet<SceneObject>());
                if (!cmd.IsNoOp()) CommandManager.Instance.Execute(cmd);
            }
        }
    }
}
