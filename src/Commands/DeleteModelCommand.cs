using Ralsalor.SceneBuilder.Core;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Takes models out of the scene by deactivating them, so they leave the registry and the
    /// selection; undo activates them again. The registry's change rechecks the safety zones.
    /// </summary>
    public class DeleteModelCommand : ICommand
    {
        private readonly SceneObject[] _targets;

        public DeleteModelCommand(SceneObject[] targets) => _targets = targets;

        public void Execute() => SetInScene(false);

        public void Undo() => SetInScene(true);

        private void SetInScene(bool inScene)
        {
            foreach (var target in _targets)
                if (target != null) target.gameObject.SetActive(inScene);
        }
    }
}
