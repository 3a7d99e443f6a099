// Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass. There is no Java here: calls do nothing and
// answer default values.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }

        /// <summary>
        /// Always default(T); Unity returns the Java method's result.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { return default(T); }

        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }

        public T Get<T>(string fieldName) { return default(T); }

        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
