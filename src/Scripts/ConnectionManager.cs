using System.Collections;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using UnityEngine;

/// <summary>
/// Checks whether the device can reach the network. A check answers on the next frame: callers start it, wait for
/// checkingDone, then read hasInternetConnection.
/// </summary>
public static class ConnectionManager
{
    public static bool checkingDone;
    public static bool hasInternetConnection;

    /// <summary>Starts a check; when it finds no connection, the player is told the text of errorMessageKey (if any).</summary>
    public static void StartCheckForInternetConnection(string errorMessageKey = "")
    {
        checkingDone = false;
        CoroutineRunner.RunCoroutine(CheckForInternetConnection(errorMessageKey));
    }

    private static IEnumerator CheckForInternetConnection(string errorMessageKey)
    {
        yield return null;
        hasInternetConnection = Application.internetReachability != NetworkReachability.NotReachable;
        if (!hasInternetConnection && !string.IsNullOrEmpty(errorMessageKey))
        {
            Debug.LogWarning(Localization.Instance.GetLocalizedString(errorMessageKey));
        }
        checkingDone = true;
    }
}
