/*
 * Tests that Start builds the product list and layers tree and that the Theme button switches
 * every document to dark, the rotation popup's included. Also tests the rules for the undo and
 * redo shortcuts and for clicks on and off the shell. Select records the selection as a command,
 * so that ctrl+Z and ctrl+Y can undo and redo it.
 */
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Commands;
using UIOverhaul.Selection;
using UIOverhaul.Tools;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static UIOverhaul.Tests.TestApp;

namespace UIOverhaul.Tests;

public class ShellTests
{
    static void Select(SceneObject obj) =>
        CommandManager.Instance.Execute(new SelectionCommand(SelectionManager.Instance.GetSelectionSnapshot(), [obj]));

    [Fact]
    public void StartBuildsBothPanelsAndFollowsTheTheme()
    {
        var shell = Start();
        Assert.NotNull(Find<VisualElement>("product-list-panel"));
        Assert.NotNull(Find<TreeView>("layers-tree"));
        // Reading Instance creates the popup with its own document, named [RotationPopup], before
        // the theme changes.
        _ = RotationPopup.Instance;
        var popupRoot = Host.Documents.Single(d => d.gameObject.name == "[RotationPopup]").rootVisualElement;

        Click(Find<Button>("Theme"));

        Assert.Equal(ShellTheme.Dark, shell.CurrentTheme);
        Assert.True(Find<VisualElement>("shell-root").ClassListContains("theme-dark"));
        // The popup's root must gain theme-dark and lose theme-light, not hold both.
        Assert.True(popupRoot.ClassListContains("theme-dark"));
        Assert.False(popupRoot.ClassListContains("theme-light"));
    }

    [Fact]
    public void ShortcutsAndSceneClickFollowTheirRules()
    {
        Start();
        var obj = Place("SW-100");
        Select(obj);

        // While a text field has focus, ctrl+Z is left to the field and the selection is not
        // undone.
        ToolManager.Instance.UITextFieldHasFocus = true;
        Host.Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.True(SelectionManager.Instance.IsSelected(obj));

        ToolManager.Instance.UITextFieldHasFocus = false;
        Host.Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.False(SelectionManager.Instance.IsSelected(obj));
        Host.Keys(KeyCode.LeftControl, KeyCode.Y);
        Assert.True(SelectionManager.Instance.IsSelected(obj));

        // Over the shell the click is the UI's; off it, it reaches the scene.
        Click(Find<Label>("Scene Products"));
        Assert.True(SelectionManager.Instance.IsSelected(obj));
        // With no element under the click, the scene handles it, and hitting nothing there is
        // expected to empty the selection.
        Click(null);
        Assert.Equal(0, SelectionManager.Instance.Count);
    }
}
