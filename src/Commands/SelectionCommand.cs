/*
 * An undoable selection change that keeps the before and after sets as given, without copying
 * them: Execute applies the after set and Undo the before set through SelectionManager, and IsNoOp
 * is true when both sets hold the same objects in any order.
 */
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Selection;

namespace UIOverhaul.Commands
{
    public class SelectionCommand : ICommand
    {
        private readonly HashSet<SceneObject> _before;
        private readonly HashSet<SceneObject> _after;

        public SelectionCommand(HashSet<SceneObject> before, HashSet<SceneObject> after)
        {
            _before = before;
            _after = after;
        }

        public bool IsNoOp() => _before.SetEquals(_after);

        public void Execute() => SelectionManager.Instance.SetSelection(_after);

        public void Undo() => SelectionManager.Instance.SetSelection(_before);
    }
}
