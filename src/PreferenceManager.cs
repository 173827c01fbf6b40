/*
 * Each setting reads and writes PlayerPrefs under a key equal to its own property name. Defaults
 * apply when a key is unset: music and effects on, a launch count of zero, not rated, no ad time,
 * and a Guest login. Booleans are stored as 1 or 0.
 */
using UnityEngine;

/// <summary>
/// The player's settings, each kept in PlayerPrefs so it lasts from one launch to the next.
/// </summary>
public static class PreferenceManager
{
    public static bool isMusicEnabled
    {
        // Any stored value other than 1 reads as false.
        get { return PlayerPrefs.GetInt("isMusicEnabled", 1) == 1; }
        set { PlayerPrefs.SetInt("isMusicEnabled", value ? 1 : 0); }
    }

    public static bool isSFXEnabled
    {
        get { return PlayerPrefs.GetInt("isSFXEnabled", 1) == 1; }
        set { PlayerPrefs.SetInt("isSFXEnabled", value ? 1 : 0); }
    }

    public static string lastAdDialogShowTime
    {
        get { return PlayerPrefs.GetString("lastAdDialogShowTime", string.Empty); }
        set { PlayerPrefs.SetString("lastAdDialogShowTime", value); }
    }

    public static int launchCount
    {
        get { return PlayerPrefs.GetInt("launchCount", 0); }
        set { PlayerPrefs.SetInt("launchCount", value); }
    }

    public static bool didRate
    {
        get { return PlayerPrefs.GetInt("didRate", 0) == 1; }
        set { PlayerPrefs.SetInt("didRate", value ? 1 : 0); }
    }

    public static string loginType
    {
        // The stored text is turned back into a LoginType by Game.GetLoginTypeFromString.
        get { return PlayerPrefs.GetString("loginType", LoginType.Guest.ToString()); }
        set { PlayerPrefs.SetString("loginType", value); }
    }
}
