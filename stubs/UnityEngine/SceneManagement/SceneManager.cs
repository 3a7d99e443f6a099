// Stand-in for the Unity engine: SceneManager. Loading a scene destroys the objects not kept with DontDestroyOnLoad (at
// the end of the frame), makes it the active scene, makes its objects (the children of the prefab Resources/Scenes/<name>,
// if there, each a root of the scene) and raises sceneLoaded.
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        public string name { get { return Engine.sceneNames.TryGetValue(handle, out string n) ? n : ""; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene(Engine.ActiveSceneHandle); }

        public static void LoadScene(string sceneName) { Engine.RequestSceneLoad(sceneName, LoadSceneMode.Single, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            Engine.RequestSceneLoad(sceneName, LoadSceneMode.Single, operation);
            return operation;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers != null) Engine.Call(() => handlers(scene, mode));
        }
    }
}
