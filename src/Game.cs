using System;
using UnityEngine;

/// <summary>
/// Global game state and helpers that live across scene loads.
/// </summary>
public static class Game
{
    public static event Action<int, float, bool> OnPlayerXPUpdatedEvent;

    public static string gameSceneName = "GameScene";

    public static bool giveRewardCredits;
    public static bool WildCardInviteAndEarnCredit;
    public static bool WildCardShareAndEarnCredit;
    public static bool canShowRewardAd;
    public static bool didCheckForReward;

    /// <summary>
    /// The level last reported; 0 until the first report, which is never a level-up.
    /// </summary>
    public static int playerLevel;

    public static CurrentPlantform currentPlantform
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return CurrentPlantform.Ios;
                case RuntimePlatform.WebGLPlayer:
                    return CurrentPlantform.WebGL;
                default:
                    return CurrentPlantform.Android;
            }
        }
    }

    /// <summary>
    /// Tablets have squarer screens (4:3 is 1.33) than phones (16:9 is 1.78).
    /// </summary>
    public static bool isTablet(Camera camera)
    {
        float aspect = camera.aspect < 1f ? 1f / camera.aspect : camera.aspect;
        return aspect < 1.5f;
    }

    public static LoginType GetLoginTypeFromString(string loginType)
    {
        LoginType type;
        return Enum.TryParse(loginType, out type) ? type : LoginType.Guest;
    }

    /// <summary>
    /// Level n takes n * 100 XP, so level 2 starts at 100 XP and level 3 at 300 XP. Raises
    /// OnPlayerXPUpdatedEvent with the level, the progress through it (0 to 1), and whether the level
    /// is higher than the last one reported.
    /// </summary>
    public static void GetLevelData(int playerXP)
    {
        int level = 1;
        int levelStart = 0;
        while (playerXP >= levelStart + level * 100)
        {
            levelStart += level * 100;
            level++;
        }
        float normalizedXP = (playerXP - levelStart) / (level * 100f);
        bool didLevelUp = playerLevel > 0 && level > playerLevel;
        playerLevel = level;
        Debug.Log("GetLevelData xp " + playerXP + " level " + level + " progress " + normalizedXP + " levelUp " + didLevelUp);
        if (OnPlayerXPUpdatedEvent != null)
            OnPlayerXPUpdatedEvent(level, normalizedXP, didLevelUp);
    }
}
