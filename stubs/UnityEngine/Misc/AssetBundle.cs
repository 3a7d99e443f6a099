// Stand-in for the Unity engine: AssetBundle, Caching and WWW. A bundle file that does not exist loads as null, as in
// Unity; an existing one hands out the assets of Resources by name. There is no network here: a WWW is done at once with
// the error "no network" and contacts no address.
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        internal AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle { name = Path.GetFileNameWithoutExtension(path) } : null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), isDone = true };
        }

        public Object LoadAsset(string name) { return Resources.Load(name); }

        public void Unload(bool unloadAllLoadedObjects) { DestroyImmediate(this); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public static class Caching
    {
        public static bool CleanCache() { return true; }
    }

    public class WWW
    {
        public WWW(string url) { }

        public bool isDone { get { return true; } }

        public string error { get { return "no network"; } }

        public string text { get { return ""; } }

        public AssetBundle assetBundle { get { return null; } }
    }
}
