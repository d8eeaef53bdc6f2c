/*
 * Tests CommandManager's undo history, deleting placed models through a command, and Escape
 * closing overlays newest first. Counter makes the history easy to check by number: Execute adds
 * one and Undo takes one away.
 */
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Commands;
using UIOverhaul.Selection;
using UIOverhaul.UI;
using UnityEngine;
using Xunit;
using static UIOverhaul.Tests.TestApp;

namespace UIOverhaul.Tests;

public class CommandTests
{
    class Counter : ICommand
    {
        public int Value;
        public void Execute() => Value++;
        public void Undo() => Value--;
    }

    [Fact]
    public void HistoryExecutesPushesUndoesRedoesAndNewRecordDropsRedo()
    {
        Start();
        var history = CommandManager.Instance;
        var a = new Counter();
        // pushed starts at 1, and PushWithoutExecute must record it without running it, so it
        // stays at 1.
        var pushed = new Counter { Value = 1 };

        history.Execute(a);
        history.PushWithoutExecute(pushed);
        Assert.Equal((1, 1), (a.Value, pushed.Value));
        // The first undo takes pushed to 0, the second takes a to 0, and Redo re-runs only the
        // newest undone entry, a.
        history.Undo();
        history.Undo();
        Assert.Equal((0, 0), (a.Value, pushed.Value));
        history.Redo();
        Assert.Equal(1, a.Value);

        // A new command drops the remaining redo entry, so the Redo that follows does nothing and
        // pushed stays 0.
        history.Execute(new Counter());
        history.Redo();
        Assert.Equal(0, pushed.Value);
    }

    [Fact]
    public void DeleteModelTakesObjectsOutAndUndoPutsThemBack()
    {
        Start();
        var obj = Place("SW-100");
        var other = Place("SL-200");
        CommandManager.Instance.Execute(new SelectionCommand([], [obj]));

        CommandManager.Instance.Execute(new DeleteModelCommand([obj]));
        // Deleting also clears the selection. Undo puts obj back at the end of the registry, after
        // other.
        Assert.Equal([other], SceneObjectRegistry.All);
        Assert.Equal(0, SelectionManager.Instance.Count);

        CommandManager.Instance.Undo();
        Assert.Equal([other, obj], SceneObjectRegistry.All);
    }

    [Fact]
    public void EscapeDismissesTheNewestOfTwoOverlays()
    {
        Start();
        var obj = Place("SW-100");
        CommandManager.Instance.Execute(new SelectionCommand([], [obj]));
        ProductInfoPanel.Instance.Show(obj);
        RotationPopup.Instance.Show();

        // The popup was shown last, so the first Escape closes only it and the second closes the
        // info panel.
        Host.Keys(KeyCode.Escape);
        Assert.False(RotationPopup.Instance.IsVisible);
        Assert.True(ProductInfoPanel.Instance.IsVisible);
        Host.Keys(KeyCode.Escape);
        Assert.False(ProductInfoPanel.Instance.IsVisible);
    }
}
