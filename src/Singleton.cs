using UnityEngine;

namespace Assets.Scripts.TortaRa
{
    /// <summary>
    /// One instance of T for the whole run, made on first use and kept across levels.
    /// </summary>
    public class Singleton<T> where T : MonoBehaviour, new()
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    var singleton = new GameObject("(singleton) " + typeof(T));
                    _instance = singleton.AddComponent<T>();
                    Object.DontDestroyOnLoad(singleton);
                }

                return _instance;
            }
        }
    }
}
