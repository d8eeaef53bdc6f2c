using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;

namespace UIOverhaul.Commands
{
    public interface ICommand
    {
        void Execute();
        void Undo();
    }

    /// <summary>The undo and redo history. A newly recorded command drops what could be redone.</summary>
    public class CommandManager : Singleton<CommandManager>
    {
        private readonly Stack<ICommand> _undo = new Stack<ICommand>();
        private readonly Stack<ICommand> _redo = new Stack<ICommand>();

        public void Execute(ICommand command)
        {
            command.Execute();
            PushWithoutExecute(command);
        }

        /// <summary>Records a command whose change has already been made.</summary>
        public void PushWithoutExecute(ICommand command)
        {
            _undo.Push(command);
            _redo.Clear();
        }

        public void Undo()
        {
            if (_undo.Count == 0) return;
            var command = _undo.Pop();
            command.Undo();
            _redo.Push(command);
        }

        public void Redo()
        {
            if (_redo.Count == 0) return;
            var command = _redo.Pop();
            command.Execute();
            _undo.Push(command);
        }
    }
}
