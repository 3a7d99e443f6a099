using System.IO;
using UnityEngine;

namespace Copper.Utils
{
    /// <summary>
    /// The Android expansion file (OBB) that holds the asset bundles: where it is, and fetching it when it is missing.
    /// </summary>
    public static class GooglePlayDownloader
    {
        private const string EXPANSION_FOLDER = "Android/obb";

        public static bool RunningOnAndroid()
        {
            return Application.platform == RuntimePlatform.Android;
        }

        /// <summary>The folder that holds the expansion files.</summary>
        public static string GetExpansionFilePath()
        {
            return Path.Combine(Application.persistentDataPath, EXPANSION_FOLDER);
        }

        /// <summary>The main expansion file (main.VERSION.PACKAGE.obb) in that folder, or null when there is none.</summary>
        public static string GetMainOBBPath(string expansionFilePath)
        {
            if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
            {
                return null;
            }
            string[] mainFiles = Directory.GetFiles(expansionFilePath, "main.*.obb");
            return mainFiles.Length > 0 ? mainFiles[0] : null;
        }

        /// <summary>Starts the download of the expansion file: on Android, Google Play's downloader activity.</summary>
        public static void FetchOBB()
        {
            if (!RunningOnAndroid())
            {
                Debug.Log("GooglePlayDownloader: no expansion file in " + GetExpansionFilePath() + "; only Android downloads one");
                return;
            }
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", currentActivity, new AndroidJavaClass("com.unity3d.plugin.downloader.UnityDownloaderActivity"));
            if (currentActivity != null)
            {
                currentActivity.Call("startActivity", intent);
            }
        }
    }
}
