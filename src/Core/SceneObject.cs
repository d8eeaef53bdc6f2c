using UnityEngine;

namespace Ralsalor.SceneBuilder.Core
{
    /// <summary>A model placed in the scene, listed in <see cref="SceneObjectRegistry"/> while enabled.</summary>
    public class SceneObject : MonoBehaviour
    {
        public string ProductCode;

        private void OnEnable() => SceneObjectRegistry.Add(this);

        private void OnDisable() => SceneObjectRegistry.Remove(this);
    }
}
