using UnityEngine;

namespace Ralsalor.SceneBuilder.Core
{
    /// <summary>
    /// A manager that lives on its own GameObject, made on first use of <see cref="Instance"/>.
    /// Destroying that GameObject clears the instance, so the next use makes a fresh one.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
    {
        private static T _instance;

        public static bool Exists => _instance != null;

        public static T Instance
        {
            get
            {
                // Unity runs Awake inside AddComponent, so _instance is set when this returns.
                if (_instance == null) new GameObject("[" + typeof(T).Name + "]").AddComponent<T>();
                return _instance;
            }
        }

        protected virtual void Awake() => _instance = (T)this;

        protected virtual void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }
    }
}
