/*
 * Start initialises the Facebook SDK, and its callback runs Login, which picks a Facebook login or
 * a device-id login from the saved login type. Either path creates the account if it is missing
 * and ends in OnLoggedIn. OnLoggedIn seeds a new account's data, then calls LoadPlayerData, whose
 * GetUserData callback fills the fields, sets the balances and raises OnLoginSuccess. Any failure
 * along that chain goes to LoginFailed and OnLoginFail. The stat fields are local totals: each
 * Update method increments one and saves the whole value back under the same key. Listeners
 * subscribe to static events, so they need no reference to the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using Facebook.Unity;

/// <summary>
/// The player's account: logs in as a guest by device id, or with Facebook once the account is linked,
/// then loads and keeps the player's stats, balances and boosters.
/// </summary>
public class PlayFabManager : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake survives scene loads through DontDestroyOnLoad, and later copies
    /// destroy themselves, so other classes reach the manager only through this field.
    /// </summary>
    public static PlayFabManager instance = null;

    #region Global Listeners -------------------------------------------------------------------------
    /// <summary>
    /// The arguments are the PlayFab id, how the player logged in, and whether the account was just
    /// created. It is raised only after the user data has loaded.
    /// </summary>
    public static event Action<string, LoginType, bool> OnLoginSuccess;
    /// <summary>
    /// Receives the error text from the Facebook login, the PlayFab login, the seeding of a new
    /// account, or the loading of user data.
    /// </summary>
    public static event Action<string> OnLoginFail;
    public static event Action OnLinkedToFacebookEvent;
    /// <summary>
    /// The arguments are whether the opponent was found, its Facebook id (empty when none was
    /// stored), its display name and its PlayFab id.
    /// </summary>
    public static event Action<bool, string, string, string> OnFetchedOpponentFacebookIDEvent;
    #endregion -------------------------------------------------------------------------

    /// <summary>
    /// These are written once, only when PlayFab reports the account as newly created, so changing
    /// them affects new accounts only.
    /// </summary>
    [Header("New account")]
    public int startingCoins = 500;
    public int startingCredits = 20;
    /// <summary>
    /// With the default of 2, a new account holds 2 of each of the five booster types, ten boosters
    /// in all.
    /// </summary>
    public int startingBoostersOfEachType = 2;

    /// <summary>
    /// Set from the login result; Player compares row ids against it to find the local player's own
    /// row.
    /// </summary>
    [HideInInspector] public string playFabID;
    [HideInInspector] public string playerTitleDataName;
    [HideInInspector] public string titleDataRewardedFrom;
    /// <summary>
    /// These start at zero and are filled by LoadPlayerData. An Update call made before the load
    /// finishes would save a total counted from zero over the stored one.
    /// </summary>
    [HideInInspector] public int playerXP;
    [HideInInspector] public int wins;
    [HideInInspector] public int gamesPlayed;
    [HideInInspector] public int cardsPlayed;
    [HideInInspector] public int coinsSpent;
    /// <summary>
    /// Replaced whole by the loaded JSON when the boosters key exists; otherwise this empty
    /// instance is kept.
    /// </summary>
    [HideInInspector] public BoostersData boostersData = new BoostersData();
    /// <summary>
    /// Set when a looked-up opponent has a Facebook id; nothing in this class clears it.
    /// </summary>
    [HideInInspector] public bool showFrinedsDialogAfterGame;

    /// <summary>
    /// Read from PreferenceManager at login and switched to Facebook once linking succeeds.
    /// </summary>
    LoginType loginType;
    bool isNewAccount;
    static readonly List<string> readPermissions = new List<string>() { "public_profile", "email", "user_friends" };

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Login runs only once the SDK has initialised, because both paths call FB.ActivateApp and
        // the Facebook path also needs FB login.
        FB.Init(Login);
    }

    #region Login -------------------------------------------------------------------------
    void Login()
    {
        FB.ActivateApp();
        // On first launch the preference defaults to Guest, so the device-id path is taken.
        loginType = Game.GetLoginTypeFromString(PreferenceManager.loginType);
        Debug.Log("PlayFab login as " + loginType);
        if (loginType == LoginType.Facebook)
        {
            FB.LogInWithReadPermissions(readPermissions, result =>
            {
                // The check uses FB.IsLoggedIn rather than the result, so a cancelled login also
                // counts as a failure.
                if (!FB.IsLoggedIn)
                {
                    LoginFailed("Facebook login failed " + result.Error);
                    return;
                }
                // With CreateAccount set, a Facebook token linked to no account creates a new
                // PlayFab account.
                PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = AccessToken.CurrentAccessToken.TokenString, CreateAccount = true },
                    OnLoggedIn, error => LoginFailed(error.ErrorMessage));
            });
        }
        else
        {
            // The guest account is keyed by the device id, so the same device returns to the same
            // account.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, CreateAccount = true },
                OnLoggedIn, error => LoginFailed(error.ErrorMessage));
        }
    }

    void LoginFailed(string message)
    {
        Debug.Log("Login failed " + message);
        if (OnLoginFail != null)
            OnLoginFail(message);
    }

    /// <summary>
    /// A new account is given the starting balances and boosters before its data is loaded.
    /// </summary>
    void OnLoggedIn(LoginResult result)
    {
        playFabID = result.PlayFabId;
        isNewAccount = result.NewlyCreated;
        Debug.Log("Logged in " + playFabID + " new account " + isNewAccount);
        if (isNewAccount)
        {
            // The five types are listed explicitly, so a type added to WildCardType gets no
            // starting boosters unless it is added here.
            BoostersData starting = new BoostersData();
            foreach (WildCardType type in new[] { WildCardType.InstantWin, WildCardType.DoublePayout, WildCardType.SingleDaub, WildCardType.DoubleDaub, WildCardType.CoinReward })
                starting.boosters.Add(new Booster(type, startingBoostersOfEachType));
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "coins", startingCoins.ToString() },
                { "credits", startingCredits.ToString() },
                { "boosters", JsonUtility.ToJson(starting) }
            };
            // LoadPlayerData waits until the seed is saved, so the first load reads the starting
            // balances rather than zeros.
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data, Permission = UserDataPermission.Private },
                r => LoadPlayerData(), error => LoginFailed(error.ErrorMessage));
        }
        else
        {
            LoadPlayerData();
        }
        // The profile fetch starts at once, alongside the data load, without waiting for it.
        if (loginType == LoginType.Facebook)
        {
            FacebookManager.instance.GetProfileInfo();
        }
    }

    /// <summary>
    /// Reads the player's stats, balances, boosters and gift sender from the server.
    /// </summary>
    public void LoadPlayerData()
    {
        // This request runs independently of the user-data load. The display name may arrive after
        // OnLoginSuccess, and a failure here is only logged.
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
        {
            playerTitleDataName = result.AccountInfo.TitleInfo.DisplayName;
        }, error => Debug.Log(error.GenerateErrorReport()));
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), result =>
        {
            Dictionary<string, UserDataRecord> data = result.Data;
            playerXP = GetInt(data, "playerXP");
            wins = GetInt(data, "wins");
            gamesPlayed = GetInt(data, "gamesPlayed");
            cardsPlayed = GetInt(data, "cardsPlayed");
            coinsSpent = GetInt(data, "coinsSpent");
            titleDataRewardedFrom = data.ContainsKey("RewardedFrom") ? data["RewardedFrom"].Value : string.Empty;
            if (data.ContainsKey("boosters"))
                boostersData = JsonUtility.FromJson<BoostersData>(data["boosters"].Value);
            // A missing coins or credits key loads as 0 through GetInt.
            CurrencyManager.instance.SetBalances(GetInt(data, "coins"), GetInt(data, "credits"));
            // The loaded XP is the first report, not a level-up.
            Game.playerLevel = 0;
            Game.GetLevelData(playerXP);
            Debug.Log("Player data loaded: xp " + playerXP + " wins " + wins + " games " + gamesPlayed + " boosters " + CurrencyManager.instance.Boosters);
            if (OnLoginSuccess != null)
                OnLoginSuccess(playFabID, loginType, isNewAccount);
        }, error => LoginFailed(error.ErrorMessage));
    }

    /// <summary>
    /// A missing key or a non-numeric value gives 0; for example "12" gives 12 and "abc" gives 0.
    /// </summary>
    static int GetInt(Dictionary<string, UserDataRecord> data, string key)
    {
        int value;
        return data.ContainsKey(key) && int.TryParse(data[key].Value, out value) ? value : 0;
    }
    #endregion -------------------------------------------------------------------------

    #region Player Data -------------------------------------------------------------------------
    /// <summary>
    /// Writes a single key with the given permission. A failed save is only logged, and the
    /// caller's local field keeps its new value.
    /// </summary>
    public void UpdateUserData(string key, string value, UserDataPermission permission)
    {
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string>() { { key, value } }, Permission = permission },
            result => Debug.Log("Saved " + key), error => Debug.Log(error.GenerateErrorReport()));
    }

    public void SaveStat(string key, int value)
    {
        UpdateUserData(key, value.ToString(), UserDataPermission.Private);
    }

    public void SaveBoosters()
    {
        UpdateUserData("boosters", JsonUtility.ToJson(boostersData), UserDataPermission.Private);
    }

    public void UpdateGamesPlayed()
    {
        // The new total, not the increment, is saved, so the server holds whatever this client
        // last counted.
        gamesPlayed++;
        SaveStat("gamesPlayed", gamesPlayed);
    }

    public void UpdateCardsPlayed(int count)
    {
        cardsPlayed += count;
        SaveStat("cardsPlayed", cardsPlayed);
    }

    public void UpdateWins()
    {
        wins++;
        SaveStat("wins", wins);
    }

    /// <summary>
    /// Adds XP and reports the level, which raises a level-up when it went up.
    /// </summary>
    public void AddXP(int xp)
    {
        // The total, not the gain, is both saved and passed to Game.GetLevelData.
        playerXP += xp;
        SaveStat("playerXP", playerXP);
        Game.GetLevelData(playerXP);
    }

    public void UpdateUserTitleDisplayName(string displayName)
    {
        // The local name changes only when the server accepts it, and it takes the name the server
        // returns.
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = displayName },
            result => playerTitleDataName = result.DisplayName, error => Debug.Log(error.GenerateErrorReport()));
    }

    /// <summary>
    /// Public, so that other players can find this player on Facebook.
    /// </summary>
    public void UpdateFacebookUserID(string facebookID)
    {
        UpdateUserData("FacebookID", facebookID, UserDataPermission.Public);
    }
    #endregion -------------------------------------------------------------------------

    #region Facebook Link -------------------------------------------------------------------------
    /// <summary>
    /// Logs in to Facebook and links it to the guest account, which then logs in with Facebook.
    /// </summary>
    public void LinkFacebookToGuestAccount()
    {
        FB.LogInWithReadPermissions(readPermissions, result =>
        {
            if (!FB.IsLoggedIn)
            {
                DialogBox.Show("Alert", "Could not log in to Facebook", "OK");
                return;
            }
            PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = AccessToken.CurrentAccessToken.TokenString }, linked =>
            {
                Debug.Log("Linked Facebook to " + playFabID);
                // Saving the login type makes the next launch's Login take the Facebook path.
                PreferenceManager.loginType = LoginType.Facebook.ToString();
                loginType = LoginType.Facebook;
                FacebookManager.instance.GetProfileInfo();
                if (OnLinkedToFacebookEvent != null)
                    OnLinkedToFacebookEvent();
            }, error => DialogBox.Show("Alert", "Could not link your Facebook account. " + error.ErrorMessage, "OK"));
        });
    }
    #endregion -------------------------------------------------------------------------

    #region Opponents -------------------------------------------------------------------------
    /// <summary>
    /// Looks up another player's display name and Facebook id, and raises
    /// OnFetchedOpponentFacebookIDEvent with what was found; an unknown id raises it with false.
    /// </summary>
    public void FetchOpponentNameAndFacebookID(string opponentID, Action<string> onName)
    {
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest { PlayFabId = opponentID }, account =>
        {
            string displayName = account.AccountInfo.TitleInfo.DisplayName;
            // onName is called as soon as the account is found, before the Facebook id lookup, so
            // the row shows the name even if the second request fails.
            onName(displayName);
            // Keys restricts the read to the public FacebookID entry.
            PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = opponentID, Keys = new List<string>() { "FacebookID" } }, result =>
            {
                string facebookID = result.Data.ContainsKey("FacebookID") ? result.Data["FacebookID"].Value : string.Empty;
                // Only a non-empty id sets the flag. A found opponent without an id still raises
                // the event with true and an empty id.
                if (!string.IsNullOrEmpty(facebookID))
                {
                    showFrinedsDialogAfterGame = true;
                }
                if (OnFetchedOpponentFacebookIDEvent != null)
                    OnFetchedOpponentFacebookIDEvent(true, facebookID, displayName, opponentID);
            }, error => OpponentNotFound(opponentID));
        }, error => OpponentNotFound(opponentID));
    }

    /// <summary>
    /// Either failed request lands here, so a name already passed to onName can still be followed
    /// by a not-found event.
    /// </summary>
    void OpponentNotFound(string opponentID)
    {
        Debug.Log("Opponent not found " + opponentID);
        if (OnFetchedOpponentFacebookIDEvent != null)
            OnFetchedOpponentFacebookIDEvent(false, string.Empty, string.Empty, opponentID);
    }
    #endregion -------------------------------------------------------------------------
}
