/*
 * Tests the layers panel and LayerManager: adding, renaming and deleting through the panel's
 * buttons and undoing those actions, area visibility through nested layers, dragging rows, and
 * expansion kept when the tree changes. The helpers find things as a user would. Row finds a tree
 * row by the text of its name label, and HeaderButton picks the nth layers header button shown.
 * Rename clicks the row's rename button, waits a frame, types into the name field and ends with a
 * key.
 */
using UIOverhaul.Commands;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static UIOverhaul.Tests.TestApp;

namespace UIOverhaul.Tests;

public class LayerTests
{
    static LayerManager Layers => LayerManager.Instance;

    /// <summary>
    /// Names lists items depth-first, so ["Layer 1", "Lawn", "Sandpit", "Layer 2"] means both areas
    /// sit inside Layer 1.
    /// </summary>
    static string[] Names() => Layers.DepthFirstTraversal().Select(i => i.Name).ToArray();

    // The tree row showing the item, by its name.
    static VisualElement Row(string name) =>
        Shown().First(e => e.ClassListContains("layer-row") && e.Q<Label>("name").text == name);

    static Button HeaderButton(int index) => Shown().OfType<Button>().Where(b => b.ClassListContains("layers-header-btn")).ElementAt(index);

    static void Rename(string name, string newName, KeyCode key)
    {
        Click(Row(name).Q<Button>("rename-btn"));
        Host.Frame();
        Shown().OfType<TextField>().Single(f => f.name == "name-field").value = newName;
        Host.Keys(key);
    }

    [Fact]
    public void PanelAddsRenamesDeletesAndUndoes()
    {
        Start();
        Area("Lawn");
        Area("Sandpit");
        Click(HeaderButton(0));
        // Areas made before any layer exists land in Layer 1, and header button 0 adds Layer 2 at
        // the root.
        Assert.Equal(["Layer 1", "Lawn", "Sandpit", "Layer 2"], Names());

        Rename("Layer 2", "Play", KeyCode.Return);
        Assert.Equal("Play", Layers.RootItems[1].Name);
        // Escape cancels the edit and a blank name is refused, so the name stays Play. Ctrl+Z then
        // undoes the one recorded rename, back to Layer 2.
        Rename("Play", "Other", KeyCode.Escape);
        Rename("Play", " ", KeyCode.Return);
        Assert.Equal("Play", Layers.RootItems[1].Name);
        Host.Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal("Layer 2", Layers.RootItems[1].Name);

        // A layer and an area inside it: one delete, which one undo takes back.
        Click(Find<Button>("unity-tree-view__item-toggle"));
        Click(Row("Layer 1"));
        Click(Row("Sandpit"), ctrl: true);
        Click(HeaderButton(1));
        Assert.Equal(["Layer 2"], Names());
        Assert.Empty(GroundAreaManager.Instance.Areas);

        CommandManager.Instance.Undo();
        Assert.Equal(["Layer 1", "Lawn", "Sandpit", "Layer 2"], Names());
        Assert.Equal(2, GroundAreaManager.Instance.Areas.Count);
    }

    [Fact]
    public void AreaIsShownOnlyWhileEveryLayerAboveIsVisible()
    {
        Start();
        var lawn = Area("Lawn");
        var outer = Layers.CreateLayer("Outer");
        var inner = Layers.CreateLayer("Inner", outer);
        // This puts Lawn inside Inner, which sits inside Outer, so two layers lie above it.
        Layers.Move(Layers.DepthFirstTraversal().Single(i => i.AreaRef == lawn), inner);

        // Shown needs every layer above to be visible. Showing Outer again while Inner is hidden
        // keeps Lawn hidden.
        Layers.SetVisibility(outer, false);
        Assert.False(lawn.Shown);
        Layers.SetVisibility(inner, false);
        Layers.SetVisibility(outer, true);
        Assert.False(lawn.Shown);
        Layers.SetVisibility(inner, true);
        Assert.True(lawn.Shown);
    }

    [Fact]
    public void DragMovesToTheEndOfTheRowsLayerButNeverBelowItself()
    {
        Start();
        Area("Lawn");
        var play = Layers.CreateLayer("Play", Layers.RootItems[0]);
        Layers.CreateLayer("Other");
        var tree = Find<TreeView>("layers-tree");
        tree.ExpandItem(Layers.RootItems[0].Id);

        // Dropping Layer 1 onto its own child Play would put it below itself, so the order stays
        // as it was.
        Drag("Layer 1", "Play");
        Assert.Equal(["Layer 1", "Lawn", "Play", "Other"], Names());

        // Dropping Lawn on the Other row makes Lawn a child of Other, while Play keeps Layer 1 as
        // its parent.
        Drag("Lawn", "Other");
        Assert.Same(Layers.RootItems[1], Layers.DepthFirstTraversal().Single(i => i.Name == "Lawn").Parent);
        Assert.Same(Layers.RootItems[0], play.Parent);
    }

    static void Drag(string from, string to)
    {
        // A drag is pointer over the source row, press, pointer over the target row, release.
        Host.PointerOver(Row(from));
        Host.PointerDown();
        Host.PointerOver(Row(to));
        Host.PointerUp();
    }

    [Fact]
    public void ExpandedLayerStaysExpandedWhenTheTreeChanges()
    {
        Start();
        Area("Lawn");
        Click(Find<Button>("unity-tree-view__item-toggle"));

        // Adding a layer rebuilds the tree, and Layer 1 must stay expanded with Lawn's row still
        // shown.
        Click(HeaderButton(0));
        Assert.True(Find<TreeView>("layers-tree").IsExpanded(Layers.RootItems[0].Id));
        Assert.Contains("Lawn", Texts("layer-name"));
    }
}
