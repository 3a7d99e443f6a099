// Stand-in for Stan's Assets Facebook (SPFacebook, FB_*): one local player with no friends. Init and Login succeed
// on the next frame with a local token; the profile image is a blank texture.
using System;
using SA.Common.Pattern;
using StandIn;
using UnityEngine;

public enum FB_ProfileImageSize
{
    small,
    SQUARE
}

public class FB_Result
{
    public FB_Result(bool succeeded)
    {
        IsSucceeded = succeeded;
    }

    public bool IsSucceeded { get; }
    public bool IsFailed { get { return !IsSucceeded; } }
}

public class FB_LoginResult : FB_Result
{
    public FB_LoginResult(bool succeeded, bool canceled) : base(succeeded)
    {
        IsCanceled = canceled;
    }

    public bool IsCanceled { get; }
}

public class FB_UserInfo
{
    Texture2D profileImage;

    public event Action<FB_UserInfo> OnProfileImageLoaded;

    public string FirstName { get; set; }

    public void LoadProfileImage(FB_ProfileImageSize size)
    {
        PluginRunner.NextFrame(() => OnProfileImageLoaded?.Invoke(this));
    }

    public Texture2D GetProfileImage(FB_ProfileImageSize size)
    {
        if (profileImage == null) profileImage = new Texture2D(50, 50) { name = "ProfileImage" };
        return profileImage;
    }
}

public class SPFacebook : Singleton<SPFacebook>
{
    public static event Action OnInitCompleteAction;
    public static event Action<FB_Result> OnAuthCompleteAction;
    public static event Action<FB_Result> OnUserDataRequestCompleteAction;

    public bool IsInited { get; private set; }
    public bool IsLoggedIn { get; private set; }
    public string UserId { get; private set; }
    public string AccessToken { get; private set; }
    public FB_UserInfo userInfo { get; private set; }

    public void Init()
    {
        Debug.Log("[Facebook stand-in] Init");
        PluginRunner.NextFrame(() =>
        {
            IsInited = true;
            OnInitCompleteAction?.Invoke();
        });
    }

    public void Login()
    {
        Debug.Log("[Facebook stand-in] Login");
        PluginRunner.NextFrame(() =>
        {
            IsLoggedIn = true;
            UserId = "local-player";
            AccessToken = "local-facebook-token";
            OnAuthCompleteAction?.Invoke(new FB_LoginResult(true, false));
        });
    }

    public void Logout()
    {
        Debug.Log("[Facebook stand-in] Logout");
        IsLoggedIn = false;
        UserId = null;
        AccessToken = null;
        userInfo = null;
    }

    public void LoadUserData()
    {
        Debug.Log("[Facebook stand-in] LoadUserData");
        PluginRunner.NextFrame(() =>
        {
            if (IsLoggedIn) userInfo = new FB_UserInfo { FirstName = "Player" };
            OnUserDataRequestCompleteAction?.Invoke(new FB_Result(IsLoggedIn));
        });
    }
}
