// Stand-in for Stan's Assets Ultimate Mobile game services (UM_GameServiceManager) and Android Native
// GooglePlayManager: one local player, connected on the next frame; the OAuth token is a local one.
using System;
using SA.Common.Pattern;
using StandIn;
using UnityEngine;

public class UM_PlayerTemplate
{
    public string PlayerId { get; set; }
    public string Name { get; set; }
}

public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected;
    public static event Action OnPlayerDisconnected;

    public bool IsConnected { get; private set; }

    public UM_PlayerTemplate Player { get; private set; }

    public void Connect()
    {
        Debug.Log("[Ultimate Mobile game services stand-in] Connect");
        PluginRunner.NextFrame(() =>
        {
            IsConnected = true;
            Player = new UM_PlayerTemplate { PlayerId = "local-player", Name = "Player" };
            OnPlayerConnected?.Invoke();
        });
    }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    public static event Action<string> ActionOAuthTokenLoaded;

    public string loadedAuthToken { get; private set; }

    public void LoadToken()
    {
        Debug.Log("[Google Play stand-in] LoadToken");
        PluginRunner.NextFrame(() =>
        {
            loadedAuthToken = "local-google-token";
            ActionOAuthTokenLoaded?.Invoke(loadedAuthToken);
        });
    }
}
