// Stand-in for Stan's Assets Android Native runtime permissions: every permission is granted.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using StandIn;
using UnityEngine;

public enum AN_Permission
{
    WRITE_EXTERNAL_STORAGE
}

public enum AN_PermissionState
{
    PERMISSION_GRANTED = 0,
    PERMISSION_DENIED = -1
}

public class AN_GrantPermissionsResult
{
    public Dictionary<AN_Permission, AN_PermissionState> RequestedPermissionsState { get; } = new Dictionary<AN_Permission, AN_PermissionState>();

    public bool IsFailed { get { return false; } }
}

public class PermissionsManager : Singleton<PermissionsManager>
{
    public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted;

    public static bool IsPermissionGranted(AN_Permission permission)
    {
        return true;
    }

    public static bool ShouldShowRequestPermission(AN_Permission permission)
    {
        return false;
    }

    public void RequestPermissions(params AN_Permission[] permissions)
    {
        Debug.Log("[Android Native stand-in] RequestPermissions: " + string.Join(", ", permissions) + " (granted)");
        var result = new AN_GrantPermissionsResult();
        foreach (AN_Permission permission in permissions) result.RequestedPermissionsState[permission] = AN_PermissionState.PERMISSION_GRANTED;
        PluginRunner.NextFrame(() => ActionPermissionsRequestCompleted?.Invoke(result));
    }
}
