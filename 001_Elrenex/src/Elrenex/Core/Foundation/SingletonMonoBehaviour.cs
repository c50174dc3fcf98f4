using UnityEngine;

namespace Elrenex.Core.Foundation
{
    /// <summary>
    /// One shared instance of T: the first that wakes, or the first found in the scene when it is asked for earlier.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : Component
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<T>();
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
                _instance = this as T;
        }
    }
}
