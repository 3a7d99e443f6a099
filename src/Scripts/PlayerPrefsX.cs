using UnityEngine;

/// <summary>
/// PlayerPrefs for more kinds of values, kept in PlayerPrefs under the same key (a bool as the int 1 or 0), so that
/// PlayerPrefs reads what PlayerPrefsX writes.
/// </summary>
public static class PlayerPrefsX
{
    public static void SetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, value ? 1 : 0);
    }

    public static bool GetBool(string name)
    {
        return PlayerPrefs.GetInt(name) == 1;
    }

    public static bool GetBool(string name, bool defaultValue)
    {
        return PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) == 1;
    }

    public static void SetString(string name, string value)
    {
        PlayerPrefs.SetString(name, value);
    }
}
