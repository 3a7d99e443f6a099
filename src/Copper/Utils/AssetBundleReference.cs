using UnityEngine;

namespace Copper.Utils
{
    /// <summary>An asset bundle known by the path of its file, and its loading state.</summary>
    public class AssetBundleReference
    {
        public readonly string path;
        public AssetBundle assetBundle;
        public bool isLoading;

        public AssetBundleReference(string path)
        {
            this.path = path;
        }

        public bool IsLoaded
        {
            get { return assetBundle != null; }
        }
    }
}
