// Stand-in for Stan's Assets SA.Common.Models.WWWTextureLoader: nothing is downloaded; the next frame answers with a
// blank texture.
using System;
using StandIn;
using UnityEngine;

namespace SA.Common.Models
{
    public class WWWTextureLoader
    {
        public event Action<Texture2D> OnLoad;

        public static WWWTextureLoader Create()
        {
            return new WWWTextureLoader();
        }

        public void LoadTexture(string url)
        {
            Debug.Log("[WWWTextureLoader stand-in] LoadTexture (not downloaded): " + url);
            PluginRunner.NextFrame(() => OnLoad?.Invoke(new Texture2D(50, 50) { name = "LoadedTexture" }));
        }
    }
}
