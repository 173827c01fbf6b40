/// <summary>
/// Shared enums: screens and game states, player kind, login kind, platform, wild card effects and
/// sound names, plus the dialog's answer delegate.
/// </summary>
public enum InGameState
{
    Init,
    CardSelection,
    PreGameActivity,
    GameScene,
    PauseScreen,
    InviteScreen,
    FriendsPanel,
    ResultScreen,
    RecievedGiftScreen,
    WinPatternScreen,
    StatsScreen,
    TournamentScreen,
    StoreScreen
}

public enum PlayerType { Player, AI }

public enum LoginType { Guest, Facebook }

public enum CurrentPlantform { Android, Ios, WebGL }

/// <summary>
/// Because None is the first member, an unset WildCardType field is None.
/// </summary>
public enum WildCardType { None, InstantWin, DoublePayout, SingleDaub, DoubleDaub, CoinReward }

public enum AudioClips { Button_Tap, DialogBox, Coin_Jingle, CardSelect_Sound, BigStarEarned }

public delegate void DialogCallback(bool result);
