using UnityEngine;

namespace Framework.Utils.Patterns
{
    /// <summary>
    /// One live instance per type, placed in the scene like any other component. Instance is the
    /// object whose Awake ran first, else the first live one found; it is null while none exists.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Object.FindObjectOfType<T>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A second instance is rejected: it does not replace the first and is destroyed.
        /// </summary>
        public virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
            else if (_instance != this)
            {
                Destroy(this);
            }
        }
    }
}
