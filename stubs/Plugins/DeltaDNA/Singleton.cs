// Stand-in for the DeltaDNA SDK's DeltaDNA.Singleton<T>: a component on its own object kept across scenes, made on
// first use (again after the engine has destroyed it).
using UnityEngine;

namespace DeltaDNA
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("(singleton) " + typeof(T));
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }
}
