/*
 * Runs the bingo scene as a single MonoBehaviour: the main menu, buying cards with credits, laying
 * the cards out for tablet or phone, the start countdown, starting the ball spawner, tracking
 * winners and ranks, the three-star wild card cycle, and the coin, credit, booster and XP labels.
 * Screens and overlays share the currentGameState/prevGameState pair: opening one saves the
 * current state, closing it restores that state, and Update maps the Escape key onto that state.
 * The normal sequence is SelectNumberOfCards, then CreateSelectedCards joins a room and raises
 * OnCardsSelected, then CreatePlayerObject for the local player calls CreateCards, which starts
 * StartPreGameActivities. When HandlePreGameActivities reaches 0 the game switches to GameScene.
 * During play, wins go through ReportWin to ProcessLocalWinner, which opens the game over screen.
 */
using System.Collections.Generic;
using UnityEngine;
using GoKit;
using System.Collections;
using GAF.Core;
using System;
using UnityEngine.SceneManagement;
using NiobiumStudios;

/// <summary>
/// Acts as a per-scene singleton: Awake keeps the first instance in the static field and destroys
/// the GameObject of any later copy.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first GameManager to wake. Other classes reach the manager through this
    /// field.
    /// </summary>
    public static GameManager instance = null;
    #region Global Listeners -------------------------------------------------------------------------
    /// <summary>
    /// Raised by CreateSelectedCards right after it asks PhotonManager to join a random room. It is
    /// raised only when at least one handler is subscribed.
    /// </summary>
    public static event Action OnCardsSelected;
    /// <summary>
    /// Raised by the currentGameState setter on every assignment, including one that sets the same
    /// value again.
    /// </summary>
    public static event Action<InGameState> OnGameStateChanged;

    #endregion -------------------------------------------------------------------------
    /// <summary>
    /// Upper bound on how many bingos count as wins. At the end of the countdown it is lowered to
    /// players.Count when fewer players are present, so 4 players turn a value of 10 into 4.
    /// </summary>
    public int maxWinners = 10;
    /// <summary>
    /// Appended as the developer id to the store listing address opened by MoreGames.
    /// </summary>
    public string playStoreDevID;
    /// <summary>
    /// When false, Start opens the main menu itself and the countdown runs locally. When true, the
    /// countdown ticks are broadcast by the master client through PhotonManager, and only the
    /// master client starts spawning balls.
    /// </summary>
    public bool onlineMultiplayerEnabled;

    public GameObject mainMenu;
    public GameObject gameScene;

    public UIGameOverScreen uiGameOverScreen;
    public UIStore uiStore;

    /// <summary>
    /// Parent object under which CreateCards instantiates one clone of cardPrefab per selected
    /// card.
    /// </summary>
    public GameObject cardsTable;
    /// <summary>
    /// Each CardsGridPosition is read as positions[i], giving the local position and scale for card
    /// i in a layout with that many cards.
    /// </summary>
    [Header("WebglCards Ref")]
    public CardsGridPosition cardOnePositions;
    public CardsGridPosition cardTwoPositions;
    public CardsGridPosition cardThreePositions;
    public CardsGridPosition cardFourPositions;

    /// <summary>
    /// Phone layouts are used when Game.isTablet is false. The three- and four-card phone layouts
    /// also reveal boardSwapButton, because there those cards are shown two at a time.
    /// </summary>
    [Header("Phone Ref")]
    public CardsGridPosition cardOnePhonePositions;
    public CardsGridPosition cardTwoPhonePositions;
    public CardsGridPosition cardThreePhonePositions;
    public CardsGridPosition cardFourPhonePositions;
    /// <summary>
    /// Rotated by ToggleCardsPosition to 0 or 180 degrees so the arrow points to whichever pair of
    /// cards is hidden.
    /// </summary>
    public GameObject boardSwapButton;
    /// <summary>
    /// True while cards 0 and 1 are moved up out of view and cards 2 and 3 sit in their slots.
    /// </summary>
    bool toggleCardsPosition;
    /// <summary>
    /// Cleared for 0.5 s after each toggle. This is longer than the 0.4 s move tweens, so the next
    /// toggle reads settled positions.
    /// </summary>
    bool toggleCardsButtonReady;

    [Header("Tab Ref")]
    public CardsGridPosition cardOneTabPositions;
    public CardsGridPosition cardTwoTabPositions;
    public CardsGridPosition cardThreeTabPositions;
    public CardsGridPosition cardFourTabPositions;

    [Space(20)] public Transform refSelectCardsIn;
    public Transform refSelectCardsOut;

    public GameObject refNumberPanel;
    public Transform refNumberPanelIn;
    public Transform refNumberPanelOut;

    /// <summary>
    /// Start replaces this with 75 entries, all false.
    /// </summary>
    public bool[] spawnedBalls;

    /// <summary>
    /// Backing field for currentGameState. Write through the property so OnGameStateChanged
    /// listeners are notified.
    /// </summary>
    InGameState _currentGameState;
    public InGameState currentGameState
    {
        get
        {
            return _currentGameState;
        }
        set
        {
            // The value is stored before the event fires, so handlers reading currentGameState see
            // the new state.
            _currentGameState = value;
            if (OnGameStateChanged != null)
                OnGameStateChanged(value);
        }
    }

    /// <summary>
    /// Holds a single saved state, not a stack. Every Show* method and TogglePause overwrite it, so
    /// opening a second overlay over a first one loses the first overlay's return state.
    /// </summary>
    [HideInInspector] public InGameState prevGameState;

    /// <summary>
    /// Searches players for the first entry whose type is PlayerType.Player. It returns null until
    /// CreatePlayerObject has added that entry, so callers such as OnJoinedRoom depend on that
    /// order.
    /// </summary>
    public Player localPlayer
    {
        get
        {
            return players.Find(c => c.playerType == PlayerType.Player);
        }
    }
    //cut
    public BallSpawner ballSpawner;
    public GameObject NumberPanelObject;
    public Sprite ToggleIn;
    public Sprite ToggleOut;

    [HideInInspector] public bool PlayerBingoComplete;   //Game Over

    //Case Select
    public GameObject cardPrefab;
    /// <summary>
    /// Filled by CreateCards in creation order. Index 0 to 3 decides each card's layout slot and
    /// its role in ToggleCardsPosition.
    /// </summary>
    [HideInInspector] public List<Card> cards = new List<Card>();
    bool isGamePaused;

    //Opponent Panel References
    public GameObject opponentPrefab;
    public Transform playersTransParent;

    /// <summary>
    /// Holds the local player, AI players and remote players. The list order is the row order of
    /// the standings table, and duplicate playfabIDs are pruned when the countdown ends.
    /// </summary>
    public List<Player> players = new List<Player>();
    /// <summary>
    /// Winners in the order their wins were accepted. A player's position here plus one is the rank
    /// passed to UpdateStandingUI.
    /// </summary>
    public List<Player> winners = new List<Player>();

    //Top Panel
    public UIPanel topPanel;
    public GameObject winPatternScreen;

    [Header("Player Stats")]
    public GameObject statsScreen;
    public UILabel levelStatLabel;
    public UILabel winsStatLabel;
    public UILabel gamesPlayedStatLabel;
    public UILabel cardsPlayedStatLabel;
    public UILabel coinsSpentStatLabel;
    public UILabel statsScreenTitleLabel;

    //WildCard Start Platform
    [Header("Wild Card")]
    public UI2DSprite star1Sprite;
    public UI2DSprite star2Sprite;
    public UI2DSprite star3Sprite;
    public Sprite disabledStarSprite;
    public Sprite enabledStarSprite;
    public UI2DSprite useWildCardSprite;
    public GameObject wildCardObjectsParent;
    public GameObject wildCardObjectsParentRoot;
    public UI2DSprite wildCardLoader;
    public Sprite InstantWinSprite;
    public Sprite DoublePayoutSprite;
    public Sprite SingleDaubSprite;
    public Sprite DoubleDaubSprite;
    public Sprite CoinRewardSprite;

    public Sprite InstantWinCellSprite;
    public Sprite DoublePayoutCellSprite;
    public Sprite SingleDaubCellSprite;
    public Sprite DoubleDaubCellSprite;
    public Sprite CoinRewardCellSprite;

    /// <summary>
    /// Stars collected toward the next wild card. The third star schedules ShowWildCardButton,
    /// later stars are ignored, and only UseWildCard resets the count to 0.
    /// </summary>
    int starsEarnedCount;
    /// <summary>
    /// Cleared by UseWildCard and set again by ResetWildCards after the cooldown. While it is
    /// false, HandleStars does nothing.
    /// </summary>
    public bool canUpdateWildCards;
    public GameObject getBoostersButton;
    /// <summary>
    /// Start seeds this with a SingleDaub booster of count 0 so the sprite lookups have a value.
    /// ShowWildCardButton replaces it with a random owned booster, or with null when none remain.
    /// </summary>
    Booster curBooster;
    //WildCard End Platform

    //Top Header Start Platform
    [Header("Xp Bar")]
    public GameObject xpBar; //Not currently in use we have UIProgressBar xpProgressBar
    public GameObject xpBarStar; //Not currently in use
    public UILabel xpLabel;
    public UIProgressBar xpProgressBar;

    [Header("Remaining bingos")]
    public UILabel remainingBingosText;
    public UILabel totalPlayersText;

    /// <summary>
    /// Bingos still available. It starts at maxWinners when the countdown starts and becomes
    /// maxWinners minus the number of winners after each accepted win.
    /// </summary>
    int remainingBingos;

    [Header("Coins")]
    public UILabel coinsLabel;
    [Header("Credits")]
    public UILabel creditsLabel;
    [Header("Boosters")]
    public UILabel boostersLabel;

    //Top Header End Platform

    //PauseScreen Start Platform

    [Header("PauseSCreen")]
    public GameObject pauseScreen;
    public GameObject linkFacebookButton;
    public UIGrid pauseScreenButtonsGrid;
    [HideInInspector] public bool gamePaused;

    [Header("Particles")]
    public GameObject star1Clip;
    public GameObject star2Clip;
    public GameObject star3Clip;
    public GameObject wildCardParticle;
    public GameObject coinsAddAnimation;
    public GameObject coinsSubtractAnimation;
    public GameObject levelUpAnimation;
    public GameObject levelUpAnimationBannerAnimation;
    public GameObject xpUpdateAnimation;
    public GameObject creditAddAnimation;
    public GameObject creditSubtractAnimation;
    public GameObject boosterSubtractAnimation;
    public GameObject boosterAddAnimation;

    //PauseScreen End Platform

    //Standing Screen Start Platform
    [Header("Player Standing")]
    public UIScrollView standingScreenScrollView;
    public UIPanel standingScreenUIPanel;
    public GameObject standingScreenToggleButton;
    public UI2DSprite switchPanelSprite;
    /// <summary>
    /// Starts true in Start, so the ToggleStandingScreen(false) call at game start flips it to
    /// hidden.
    /// </summary>
    bool standingScreenIsVisible;
    /// <summary>
    /// Debounce flag. It is false for 0.1 s after each standing-screen toggle.
    /// </summary>
    bool standingScreenReady;
    //Standing Screen End Platform

    //Sounds Start Platform
    [Header("Sound Settings")]
    public UI2DSprite topBarMusicToggleSprite;
    public Sprite topBarSoundOnSprite;
    public Sprite topBarSoundOffSprite;
    public UI2DSprite settingsMusicToggleSprite;
    public Sprite settingsSoundOnSprite;
    public Sprite settingsSoundOffSprite;
    public UI2DSprite settingsFxToggleSprite;
    public Sprite settingsFxOnSprite;
    public Sprite settingsFxOffSprite;
    //Sounds End Platform

    //Double Reward Panel Platform
    [Header("Double Reward")]
    public GameObject doubleRewardPanel;
    //Double Reward Panel End Platform

    #region Swipe -------------------------------------------------------------------------
    [Header("Swipe")]
    Vector2 fingerStart, fingerEnd;
    /// <summary>
    /// Enabled at game start only on non-WebGL phones with more than two cards. While it is false,
    /// Update lets the mouse wheel toggle the card pairs instead.
    /// </summary>
    bool canUseSwipe;
    /// <summary>
    /// Steps recorded by HandleGuesture during one touch.
    /// </summary>
    public enum Movement { Left, Right, Up, Down }// track the swipe history if you want. 
    /// <summary>
    /// HandleGuesture adds one entry per qualifying move and clears the list when the touch ends.
    /// </summary>
    public List<Movement> movements = new List<Movement>();
    #endregion -------------------------------------------------------------------------

    #region Gift ---------------------------------------------------------------------------
    [Header("Gift Recieved panel")]
    public GameObject giftRecievedPanel;
    public UILabel giftRecievedPanelText;
    #endregion --------------------------------------------------------------------------------

    #region Invite ---------------------------------------------------------------------------
    public UIInvitePanel uiInvitePanel;
    #endregion --------------------------------------------------------------------------------

    #region Friends ---------------------------------------------------------------------------
    public UIFriendsPanel uiFriendsPanel;
    #endregion --------------------------------------------------------------------------------

    #region Tournament ---------------------------------------------------------------------------
    [Header("Tournament Leaderboard")]
    public GameObject tournamentPanel;
    #endregion --------------------------------------------------------------------------------

    [Space(20)]
    public Camera uiCamera;

    /// <summary>
    /// Running row offset. UpdatePlayersTableNow resets it on each call.
    /// </summary>
    float initTablePos;
    /// <summary>
    /// Set when CreateCards starts waiting for the room and cleared when the countdown ends.
    /// CheckForInvalidGameStart reads it 30 s later and disconnects if it is still set.
    /// </summary>
    bool pressedPlayAndGameDidNotStart;

    /// <summary>
    /// Subscribes to static events. OnDisable must remove exactly the same handlers, or the static
    /// events keep references to a disabled or destroyed manager.
    /// </summary>
    void OnEnable()
    {
        Game.OnPlayerXPUpdatedEvent += OnPlayerXPUpdated;
        CurrencyManager.OnCoinsUpdatedEvent += OnCoinsUpdated;
        CurrencyManager.OnBoostersUpdatedEvent += OnBoostersUpdated;
        CurrencyManager.OnCreditsUpdatedEvent += OnCreditsUpdated;
        SoundManager.onMusicToggleEvent += onMusicToggle;
        SoundManager.onFXToggleEvent += onFXToggle;
        PlayFabManager.OnLinkedToFacebookEvent += OnLinkedToFacebook;
    }

    void OnDisable()
    {
        Game.OnPlayerXPUpdatedEvent -= OnPlayerXPUpdated;
        CurrencyManager.OnCoinsUpdatedEvent -= OnCoinsUpdated;
        CurrencyManager.OnBoostersUpdatedEvent -= OnBoostersUpdated;
        CurrencyManager.OnCreditsUpdatedEvent -= OnCreditsUpdated;
        SoundManager.onMusicToggleEvent -= onMusicToggle;
        SoundManager.onFXToggleEvent -= onFXToggle;
        PlayFabManager.OnLinkedToFacebookEvent -= OnLinkedToFacebook;
    }

    /// <summary>
    /// The first instance claims the singleton and schedules Photon startup 1 s later. Invoke
    /// resolves the method by its string name, so renaming InitPhoton silently stops Photon from
    /// starting.
    /// </summary>
    private void Awake()
    {

        //Is there already an instance of GameManager?
        if (instance == null)
        {
            //.......? If not, then LETS GO!!!
            instance = this;
            Invoke("InitPhoton", 1f);

        }
        else if (instance != this)
        {
            //And there you have it. If there is already an instance of GameManager, SelfDestruct()
            Destroy(gameObject);
        }

    }

    /// <summary>
    /// Called by the Invoke in Awake, one second after the singleton is claimed.
    /// </summary>
    void InitPhoton()
    {
        PhotonManager.instance.StartPhoton();
    }
    //starting function   
    void Start()
    {
        // These close calls each copy prevGameState into currentGameState and raise
        // OnGameStateChanged. The state is set to Init further down, so that intermediate value
        // does not last.
        HideInvitePanel();
        CloseTournamentPanel();
        HideFriendsPanel();
        giftRecievedPanel.SetActive(false);

        uiStore.gameObject.SetActive(false);
        // Placeholder booster so GetWildCardSprite and GetWildCardCellSprite have a non-null
        // current booster before the first star cycle.
        curBooster = new Booster(WildCardType.SingleDaub, 0);
        doubleRewardPanel.SetActive(false);

        //Cut StartPlatform
        settingsMusicToggleSprite.sprite2D = PreferenceManager.isMusicEnabled ? settingsSoundOnSprite : settingsSoundOffSprite;
        settingsFxToggleSprite.sprite2D = PreferenceManager.isSFXEnabled ? settingsFxOnSprite : settingsFxOffSprite;
        //Cut EndPlatform
        didSelectCards = false;
        toggleCardsButtonReady = true;
        toggleCardsPosition = false;

        standingScreenIsVisible = true;
        standingScreenReady = true;

        canUpdateWildCards = true;

        wildCardObjectsParent.SetActive(false);
        wildCardObjectsParentRoot.SetActive(false);
        if (boardSwapButton)
            boardSwapButton.SetActive(false);
        statsScreen.SetActive(false);

        mainMenu.SetActive(false);
        remainingBingosText.text = string.Empty;

        pauseScreen.SetActive(false);
        gamePaused = false;

        // The loading screen stays up until ShowMainMenu or the end of the countdown hides it.
        DialogBox.ShowLoadingScreen("Preparing the game...");
        // The prefabs sit in the scene as disabled templates. CreateCards and CreatePlayerObject
        // activate each clone after adding it.
        cardPrefab.SetActive(false);
        useWildCardSprite.gameObject.SetActive(false);
        opponentPrefab.SetActive(false);

        // In Init the Escape key asks to quit.
        currentGameState = InGameState.Init;
        NumberPanelToggled = false;

        // One flag per ball slot, reset on every Start.
        spawnedBalls = new bool[75];
        for (int i = 0; i < 75; i++)
        {
            spawnedBalls[i] = false;

        }

        uiGameOverScreen.HideGameOverScreen();
        // Online, Start leaves the loading screen up and does not open the menu here.
        if (!onlineMultiplayerEnabled)
        {
            ShowMainMenu();
        }

        InitXP();
        // Each call passes true, so the "add" animations play on launch. These handlers parse the
        // current label text with int.Parse, so the labels must start with integer text.
        OnCoinsUpdated(CurrencyManager.instance.Coins, true);
        OnBoostersUpdated(CurrencyManager.instance.Boosters, true);
        OnCreditsUpdated(CurrencyManager.instance.Credits, true);

        SoundManager.instance.StopAllSFX();
        // Facebook logins need no link button. Reposition closes the gap it leaves in the pause
        // grid.
        if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            linkFacebookButton.SetActive(false);
            pauseScreenButtonsGrid.Reposition();
        }
    }

    //functions which update every frame while keeping the game running smoothly    
    void Update()
    {
        // Escape acts as a back key. An open dialog is closed first, unless it is the loading
        // screen; otherwise the current state decides the action.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (DialogBox.showingDialog && !DialogBox.showingLoadingScreen)
            {
                DialogBox.CloseDialog();
            }

            else {
                // States with no case, and PreGameActivity, ignore Escape, so the countdown cannot
                // be left with the back key.
                switch (currentGameState)
                {
                    case InGameState.PauseScreen:
                        TogglePause();
                        break;

                    case InGameState.Init:
                        QuitGame();
                        break;

                    case InGameState.CardSelection:
                        QuitGame();
                        break;

                    case InGameState.PreGameActivity:
                        break;

                    case InGameState.GameScene:
                        TogglePause();
                        break;


                    case InGameState.InviteScreen:
                        HideInvitePanel();
                        break;


                    case InGameState.FriendsPanel:
                        HideFriendsPanel();
                        break;


                    case InGameState.ResultScreen:
                        QuitGame();
                        break;


                    case InGameState.RecievedGiftScreen:
                        CloseGiftRecievedPanel();
                        break;


                    case InGameState.WinPatternScreen:
                        HideWinPatternsScreen();
                        break;


                    case InGameState.StatsScreen:
                        HidePlayerStatsScreen();
                        break;

                    case InGameState.TournamentScreen:
                        CloseTournamentPanel();
                        break;

                    case InGameState.StoreScreen:
                        uiStore.CloseStore();
                        break;
                }
            }
        }

        // Touch swipes are handled every frame, but HandleGuesture acts only when canUseSwipe is
        // true.
        HandleGuesture();
        // The mouse wheel replaces swipes once cards exist. Scrolling up while the top pair is
        // shown behaves like a swipe up and brings the other pair into view; scrolling down does
        // the reverse.
        if (!canUseSwipe && didSelectCards)
        {
            if (Input.GetAxis("Mouse ScrollWheel") > 0f)
            {
                if (showingTopCards && toggleCardsButtonReady)
                    ToggleCardsPosition();
            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
            {
                if (!showingTopCards && toggleCardsButtonReady)
                    ToggleCardsPosition();
            }
        }
    }

    /// <summary>
    /// Time of the last suspension. The resume branch compares against it.
    /// </summary>
    DateTime pauseTime;
    void OnApplicationPause(bool paused)
    {
        Debug.Log("OnApplicationPause > " + PhotonManager.instance.isMasterClient + " Player.GetNext() available " + (PhotonManager.instance.player.GetNext() != null) + " paused " + paused);
        if (paused)
        {
            // Records the suspension time, then hands the master role to the next player so the
            // room keeps a host.
            pauseTime = DateTime.Now;
            if (PhotonManager.instance.isMasterClient && PhotonManager.instance.player.GetNext() != null)
            {
                Debug.Log("Switching MC to " + PhotonManager.instance.player.GetNext().ID);
                PhotonNetwork.SetMasterClient(PhotonManager.instance.player.GetNext());
                // Sends the master client change now instead of at the next network update.
                PhotonNetwork.networkingPeer.SendOutgoingCommands();
            }
        }
        else
        {
            Debug.Log("OnApplicationPause Resume " + currentGameState);
            // Only the card selection, countdown and in-game states react to a long absence.
            // Example: resuming after 45 s disconnects and reloads the game scene, while resuming
            // after 20 s continues the round.
            if (currentGameState == InGameState.CardSelection || currentGameState == InGameState.PreGameActivity || currentGameState == InGameState.GameScene)
            {
                DateTime current = DateTime.Now;
                TimeSpan t = current - pauseTime;
                Debug.Log("OnApplicationPause Resume t.Seconds " + t.TotalSeconds);
                if (t.TotalSeconds > 30)
                {
                    PhotonManager.instance.DisconnectPhoton(true, 0.01f);
                    SceneManager.LoadScene(Game.gameSceneName);
                    DialogBox.ShowLoadingScreen("Please wait...");
                }
            }
        }
    }
    /// <summary>
    /// Each Moved event is measured against the previous move's position, because fingerStart is
    /// reset at the end of the step. A slow vertical drag that moves 10 px or less per event
    /// therefore never counts as Up or Down.
    /// </summary>
    void HandleGuesture()
    {
        if (canUseSwipe)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    fingerStart = touch.position;
                    fingerEnd = touch.position;
                }

                // Touches that started in the outer fifth of the screen are ignored. On a 1080 px
                // wide screen that is a start x below 216 or above 864. The return leaves the
                // whole method, so the other touches are skipped for this frame.
                if (touch.phase == TouchPhase.Moved)
                {
                    // Make sure it was a legit swipe, not a tap
                    if (fingerStart.x < Screen.width * 0.2 || fingerStart.x > Screen.width * 0.8)
                    {
                        return;
                    }
                    fingerEnd = touch.position;
                    // Horizontal moves are recorded but do not move cards. Only a dominant
                    // vertical move of more than 10 px toggles the card pairs, and only when the
                    // toggle is ready.
                    if (Mathf.Abs(fingerStart.x - fingerEnd.x) > Mathf.Abs(fingerStart.y - fingerEnd.y))
                    {
                        if (fingerEnd.x - fingerStart.x > 0)
                        {
                            movements.Add(Movement.Right);
                        }
                        else
                        {
                            movements.Add(Movement.Left);
                        }
                    }
                    else
                    {
                        // A swipe up while the top pair is visible pushes it away and shows the
                        // bottom pair. A swipe down does the reverse.
                        if (fingerEnd.y - fingerStart.y > 10)
                        {
                            movements.Add(Movement.Up);
                            if (showingTopCards && toggleCardsButtonReady)
                                ToggleCardsPosition();
                        }
                        else if (fingerEnd.y - fingerStart.y < -10)
                        {
                            movements.Add(Movement.Down);
                            if (!showingTopCards && toggleCardsButtonReady)
                                ToggleCardsPosition();
                        }
                    }

                    fingerStart = touch.position;
                }

                // Resets the tracking so the next touch starts from a clean state.
                if (touch.phase == TouchPhase.Ended)
                {
                    fingerStart = Vector2.zero;
                    fingerEnd = Vector2.zero;
                    movements.Clear();
                }
            } }
    }

    /// <summary>
    /// Reacts to a completed Facebook link the same way Start does for an existing Facebook login.
    /// </summary>
    void OnLinkedToFacebook()
    {
        if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            linkFacebookButton.SetActive(false);
            pauseScreenButtonsGrid.Reposition();
        }
    }

    /// <summary>
    /// The argument is the new muted state. It chooses the settings sprite and is logged as an
    /// analytics event.
    /// </summary>
    void onMusicToggle(bool muted)
    {
        Debug.Log("onMusicToggle " + muted);
        settingsMusicToggleSprite.sprite2D = muted ? settingsSoundOffSprite : settingsSoundOnSprite;
        FacebookManager.instance.LogEvent("Toggle Music", new Dictionary<string, object>() { { "muted", muted } });
    }
    void onFXToggle(bool muted)
    {
        Debug.Log("onFXToggle " + muted);
        settingsFxToggleSprite.sprite2D = muted ? settingsFxOffSprite : settingsFxOnSprite;
        FacebookManager.instance.LogEvent("Toggle FX", new Dictionary<string, object>() { { "muted", muted } });
    }

    /// <summary>
    /// The settings sprite changes later, when SoundManager raises onMusicToggleEvent and
    /// onMusicToggle runs.
    /// </summary>
    public void ToggleMusic()
    {
        Debug.Log("ToggleMusic " + PreferenceManager.isMusicEnabled);
        SoundManager.instance.ToggleMusic();
    }


    #region Game Functions -------------------------------------------------------------------------
    /// <summary>
    /// Each call flips pause. Pausing saves the current state and enters PauseScreen; resuming
    /// restores the saved state, which is why Escape in PauseScreen calls this method again.
    /// </summary>
    public void TogglePause()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        gamePaused = !gamePaused;
        pauseScreen.SetActive(gamePaused);

        if (gamePaused)
        {
            prevGameState = currentGameState;
            currentGameState = InGameState.PauseScreen;
        }
        else
        {
            currentGameState = prevGameState;
        }
    }
    /// <summary>
    /// Button entry point. It is identical to a second TogglePause call.
    /// </summary>
    public void ResumeGame()
    {
        TogglePause();
    }

    /// <summary>
    /// The wording and branching use prevGameState. When the pause screen was opened from
    /// GameScene, prevGameState is GameScene and the dialog says "abandon".
    /// </summary>
    public void QuitGame()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        FacebookManager.instance.LogEvent("QuitGame", new Dictionary<string, object>() { { "Game State", prevGameState } });
        DialogBox.Show("Quit Game", "Are you sure you want to" + (prevGameState == InGameState.GameScene ? " abandon" : " quit") + " the game?", "Yes", "No", (yes) =>
        {
            if (yes)
            {
                FacebookManager.instance.LogEvent("QuitGame Confirmed", new Dictionary<string, object>() { { "Game State", prevGameState } });
                Debug.Log("Quit Game Dialog " + currentGameState);
                // Leaving a round in progress, or a result screen, after cards were bought
                // disconnects, reloads the game scene and shows an interstitial. In every other
                // case the application quits.
                if (prevGameState == InGameState.GameScene || currentGameState == InGameState.ResultScreen)
                {
                    if (didSelectCards)
                    {
                        PhotonManager.instance.DisconnectPhoton(true, 0.01f);
                        SceneManager.LoadScene(Game.gameSceneName);
                        DialogBox.ShowLoadingScreen("Please wait...");
                        AdsManager.instance.ShowInterstitial();
                    }
                    else
                    {
                        Application.Quit();
                    }
                }
                else
                {
                    Application.Quit();
                }
            }
            else
            {
                FacebookManager.instance.LogEvent("QuitGame Canceled", new Dictionary<string, object>() { { "Game State", prevGameState } });
            }
        });

    }

    public void LinkFacebook()
    {
        PlayFabManager.instance.LinkFacebookToGuestAccount();
    }

    /// <summary>
    /// Opens the developer's store listing, built from playStoreDevID.
    /// </summary>
    public void MoreGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/dev?id=" + playStoreDevID);
    }

    public void ToggleFX()
    {
        SoundManager.instance.ToggleFX();
    }

    /// <summary>
    /// Shows the level, tweens the XP bar, and on a level-up pulses the label, plays both banner
    /// clips and grants credits equal to the new level. Reaching level 7 grants 7 credits.
    /// </summary>
    void OnPlayerXPUpdated(int curLevel, float normalizedXP, bool didLevelup)
    {
        xpLabel.text = curLevel.ToString();
        TweenXPBar(normalizedXP);
        if (didLevelup)
        {
            xpLabel.transform.scaleTo(0.3f, new Vector3(2, 2), false).setOnCompleteHandler((a) => { xpLabel.transform.scaleTo(0.1f, Vector3.one, false); });
            levelUpAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
            levelUpAnimationBannerAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
            CurrencyManager.instance.AddCredits(curLevel);
        }
    }

    /// <summary>
    /// The tween starts from the number currently shown on the label, not from the previous
    /// balance. The jingle is skipped when the label shows 0.
    /// </summary>
    void OnCoinsUpdated(int coins, bool isIncrement)
    {
        curCoinsVal = int.Parse(coinsLabel.text);
        if (curCoinsVal > 0)
        {
            SoundManager.instance.PlayOneShot(AudioClips.Coin_Jingle);
        }
        // GoKit animates the property whose name is given as a string, so renaming curCoinsVal
        // breaks this tween without a compile error. The update handler copies each step into the
        // label.
        Go.to(this, 0.5f, new GoTweenConfig()
           .intProp("curCoinsVal", coins, false)
        ).setOnUpdateHandler((a) => { coinsLabel.text = curCoinsVal.ToString(); });
        Debug.Log("OnCoinsUpdated at " + currentGameState + " Coins " + coins);
        if (isIncrement)
        {
            coinsAddAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
        else
        {
            coinsSubtractAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
    }
    /// <summary>
    /// Same scheme as OnCoinsUpdated, driving the curCreditsVal property and creditsLabel.
    /// </summary>
    void OnCreditsUpdated(int credits, bool isIncrement)
    {
        curCreditsVal = int.Parse(creditsLabel.text);
        if (curCreditsVal > 0)
        {
            SoundManager.instance.PlayOneShot(AudioClips.Coin_Jingle);
        }
        Go.to(this, 0.5f, new GoTweenConfig()
           .intProp("curCreditsVal", credits, false)
        ).setOnUpdateHandler((a) => { creditsLabel.text = curCreditsVal.ToString(); });
        Debug.Log("OnCreditsUpdated at " + currentGameState + " credits " + credits);
        if (isIncrement)
        {
            creditAddAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
        else
        {
            creditSubtractAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
    }

    /// <summary>
    /// Boosters are written straight to the label with no tween. A count below 1 swaps the wild
    /// card widgets for the get-boosters button.
    /// </summary>
    void OnBoostersUpdated(int boosters, bool isIncrement)
    {
        boostersLabel.text = boosters.ToString();
        if (curBoostersVal > 0)
        {
            SoundManager.instance.PlayOneShot(AudioClips.Coin_Jingle);
        }
        if (boosters < 1)
        {
            getBoostersButton.SetActive(true);
            wildCardObjectsParent.SetActive(false);
            wildCardLoader.gameObject.SetActive(false);
        }
        else
        {
            getBoostersButton.SetActive(false);
            wildCardObjectsParent.SetActive(true);
            wildCardLoader.gameObject.SetActive(true);
        }
        if (isIncrement)
        {
            boosterAddAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
        else
        {
            boosterSubtractAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
    }

    /// <summary>
    /// These must stay public properties with getters and setters, because the GoKit tweens find
    /// them by name.
    /// </summary>
    public float curXpBarVal { get; set; }
    public int curCoinsVal { get; set; }
    public int curCreditsVal { get; set; }
    public int curBoostersVal { get; set; }

    /// <summary>
    /// The bar drops in 0.1 s and rises over 1 s. A level-up that moves the value from 0.8 to 0.2
    /// snaps down quickly, while a gain from 0.2 to 0.5 fills slowly.
    /// </summary>
    void TweenXPBar(float normalizedXP)
    {
        curXpBarVal = xpProgressBar.value;
        xpUpdateAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        Go.to(this, normalizedXP < curXpBarVal ? 0.1f : 1f, new GoTweenConfig()
           .floatProp("curXpBarVal", normalizedXP, false)
        ).setOnUpdateHandler((a) => { xpProgressBar.value = curXpBarVal; });
    }

    /// <summary>
    /// Passes the stored XP to Game.GetLevelData. The XP label and bar are updated through
    /// OnPlayerXPUpdated.
    /// </summary>
    void InitXP()
    {
        Game.GetLevelData(PlayFabManager.instance.playerXP);
    }

    /// <summary>
    /// Both the rate prompt and the gift dialog are delayed 2 s by Invoke with method names as
    /// strings. The gift panel is closed first, so the CardSelection state set below is not
    /// overwritten by prevGameState.
    /// </summary>
    public void ShowMainMenu()
    {

        Invoke("Rate", 2f);
        CloseGiftRecievedPanel();
        DialogBox.HideLoadingScreen();
        mainMenu.SetActive(true);
        currentGameState = InGameState.CardSelection;
        topPanel.depth = 4;
        topPanel.sortingOrder = 4;
        topPanel.SetDirty();


        star1Clip.SetActive(false);
        star2Clip.SetActive(false);
        star3Clip.SetActive(false);
        Invoke("ShowGiftDialog", 2f);
        // DateTime.TryParse overwrites this value and sets DateTime.MinValue when the stored text
        // cannot be parsed. A missing time therefore counts as very long ago, and the ad offer
        // becomes eligible.
        DateTime lastDateTime = DateTime.Now;
        DateTime.TryParse(PreferenceManager.lastAdDialogShowTime, out lastDateTime);
        TimeSpan dt = DateTime.Now - lastDateTime;
        Debug.Log("can Show Ads Dialog  ? " + dt.TotalMinutes);
        Debug.Log("rewardVideoReady ? " + AdsManager.instance.rewardVideoReady);
        Debug.Log("canShowRewardAd ? " + Game.canShowRewardAd);

        // The friends panel is offered once after a game, and only to Facebook logins. The flag is
        // cleared right away.
        if (PlayFabManager.instance.showFrinedsDialogAfterGame && Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            ShowFriendsPanel();
            PlayFabManager.instance.showFrinedsDialogAfterGame = false;
        }
        // The double-reward offer needs a ready reward video, more than 5 minutes since it was
        // last shown, and Game.canShowRewardAd. Example: if it was shown 3 minutes ago, daily
        // rewards start directly.
        if (AdsManager.instance.rewardVideoReady && dt.TotalMinutes > 5 && Game.canShowRewardAd)
        {
            Debug.Log("Show Ads Dialog " + dt.TotalMinutes);
            doubleRewardPanel.SetActive(true);
            // Storing the time here throttles the next offer. Daily rewards are deferred until the
            // panel is answered through HideDoubleRewardPanel or GetDoubleReward.
            PreferenceManager.lastAdDialogShowTime = System.DateTime.Now.ToString();
        }
        else
        {
            Debug.Log("InitRewards");
            Invoke("InitRewards", 0.01f);

        }

    }

    /// <summary>
    /// Shows the gift once. The sender name is cleared both in the remote user data and locally, so
    /// later menu visits find it empty.
    /// </summary>
    void ShowGiftDialog()
    {
        if (!string.IsNullOrEmpty(PlayFabManager.instance.titleDataRewardedFrom))
        {
            Debug.Log("Showing dialog about Gift recieved from " + PlayFabManager.instance.titleDataRewardedFrom);
            giftRecievedPanel.SetActive(true);
            // The amount in this text is fixed. Nothing in this method adds credits.
            giftRecievedPanelText.text = PlayFabManager.instance.titleDataRewardedFrom + " Gifted you " + 5 + " Credits. \n Enjoy the game";
            PlayFabManager.instance.UpdateUserData("RewardedFrom", string.Empty, PlayFab.ClientModels.UserDataPermission.Public);
            prevGameState = currentGameState;
            currentGameState = InGameState.RecievedGiftScreen;
            PlayFabManager.instance.titleDataRewardedFrom = string.Empty;
        }

    }

    /// <summary>
    /// Restores the state saved when the gift panel opened. Start and ShowMainMenu also call it
    /// when no gift panel is open.
    /// </summary>
    public void CloseGiftRecievedPanel()
    {
        currentGameState = prevGameState;
        giftRecievedPanel.SetActive(false);
    }

    /// <summary>
    /// Tournaments need a Facebook login. Other logins get a prompt offering to link the guest
    /// account instead.
    /// </summary>
    public void ShowTournamentPanel()
    {
        if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            prevGameState = currentGameState;
            currentGameState = InGameState.TournamentScreen;
            tournamentPanel.SetActive(true);
        }
        else
        {
            DialogBox.Show("Alert", "Link your facebook account to participate in the tournament", "Link", "Cancel", (link) =>
            {
                if (link)
                {
                    PlayFabManager.instance.LinkFacebookToGuestAccount();
                }
            });
        }
    }

    public void CloseTournamentPanel()
    {
        // Restores prevGameState. Start calls this too, before the state is set to Init.
        currentGameState = prevGameState;
        tournamentPanel.SetActive(false);
    }

    /// <summary>
    /// Game.didCheckForReward keeps the daily rewards Init to one call for as long as that flag
    /// stays set.
    /// </summary>
    void InitRewards()
    {
        if (!Game.didCheckForReward)
        {
            NiobiumStudios.DailyRewardsInterface.instance.Init();
            Game.didCheckForReward = true;
        }
    }

    public void HideDoubleRewardPanel()
    {
        FacebookManager.instance.LogEvent("HideDoubleRewardPanel");
        // Declining the offer still starts daily rewards.
        Invoke("InitRewards", 0.01f);
        doubleRewardPanel.SetActive(false);
    }

    /// <summary>
    /// The reward handler is attached after the video is requested. OnWatchedRewardVideo removes it
    /// on the first reward, so repeated calls do not stack handlers.
    /// </summary>
    public void GetDoubleReward()
    {
        doubleRewardPanel.SetActive(false);
        AdsManager.instance.ShowRewardVideo();
        AdsManager.OnRewarded += OnWatchedRewardVideo;
        Invoke("InitRewards", 0.01f);
        FacebookManager.instance.LogEvent("GetDoubleReward");

    }

    /// <summary>
    /// Detaches itself first, so each subscription handles a single reward.
    /// </summary>
    void OnWatchedRewardVideo(int amount)
    {
        AdsManager.OnRewarded -= OnWatchedRewardVideo;
        FacebookManager.instance.LogEvent("OnWatchedRewardVideo");
    }

    /// <summary>
    /// Guards against buying cards twice. Nothing here sets it back to false after Start; leaving a
    /// round goes through a scene reload.
    /// </summary>
    public bool didSelectCards;
    public void SelectNumberOfCards(int count)
    {
        if (!didSelectCards)
        {
            // Stored before the affordability check. It is used later by CreateSelectedCards and
            // CreatePlayerObject.
            tmpSelectedCardCount = count;
            // Each card costs 2 credits. Three cards need 6 credits; with exactly 6 credits the
            // purchase goes through, with 5 it is refused.
            int creditsRequired = count * 2;
            if (creditsRequired <= CurrencyManager.instance.Credits)
            {
                SoundManager.instance.PlayOneShot(AudioClips.CardSelect_Sound);
                FacebookManager.instance.LogEvent("SelectNumberOfCards", new Dictionary<string, object>() { { "Count", count } });
                CurrencyManager.instance.SubtractCredits(creditsRequired);
                // Stats are counted when credits are spent, not when the round actually starts.
                PlayFabManager.instance.UpdateGamesPlayed();
                PlayFabManager.instance.UpdateCardsPlayed(count);
                // The room join happens 1 s later via a string-named Invoke. didSelectCards is set
                // immediately, which blocks repeat taps in between.
                Invoke("CreateSelectedCards", 1f);
                didSelectCards = true;
            }
            else
            {
                // On Android and iOS a shortfall offers a reward video, or opens the credits tab
                // of the store when no video is ready. Other platforms offer a Facebook invite.
                if (Game.currentPlantform == CurrentPlantform.Android || Game.currentPlantform == CurrentPlantform.Ios)
                {
                    DialogBox.Show("Alert", "Looks like you ran out of Credits", "Get Credits", "Later", (watchVideo) =>
                    {
                        if (watchVideo)
                        {
                            if (AdsManager.instance.rewardVideoReady)
                            {
                                // Flags the reward so the credit grant can happen once the video
                                // finishes.
                                Game.giveRewardCredits = true;
                                AdsManager.instance.ShowRewardVideo();
                            }
                            else
                            {
                                OpenStore(0);
                            }
                        }
                    });
                }
                else
                {
                    DialogBox.Show("Alert", "Looks like you ran out of coins", "Get Coins", "Later", (invite) =>
                    {
                        if (invite)
                        {
                            Game.giveRewardCredits = true;
                            FacebookManager.instance.Invite();
                        }
                    });
                }
            }
        }
    }

    void CreateSelectedCards()
    {
        PhotonManager.instance.JoinRandomRoom();
        if (OnCardsSelected != null)
            OnCardsSelected();

        // The loading text uses the singular "Card" only when the count is 1.
        DialogBox.ShowLoadingScreen("Playing with " + tmpSelectedCardCount + (tmpSelectedCardCount == 1 ? " Card" : " Cards"));
        mainMenu.SetActive(false);

        // Drops the top panel back below the card table; ShowMainMenu had raised it to 4.
        topPanel.sortingOrder = 0;
        topPanel.SetDirty();
    }

    /// <summary>
    /// Announces this client's card count and PlayFab id to the room. It requires the local Player
    /// entry in players, because localPlayer is null before that.
    /// </summary>
    public void OnJoinedRoom()
    {
        PhotonManager.instance.UpdatePlayerCardSelectedToAll(PhotonManager.instance.player, localPlayer.selectedCardsCount, PlayFabManager.instance.playFabID);
        Debug.Log("OnJoinedRoom " + PhotonManager.instance.isMasterClient);
    }
    int tmpSelectedCardCount;
    /// <summary>
    /// Expects cards to be empty. The first loop appends count new cards, but the second loop and
    /// the layout index from 0 and use cards.Count.
    /// </summary>
    public void CreateCards(int count)
    {
        DialogBox.ShowLoadingScreen("Connecting to Game Room");
        pressedPlayAndGameDidNotStart = true;
        // Watchdog for rooms that never start. If the countdown has not finished after 30 s,
        // CheckForInvalidGameStart disconnects.
        Invoke("CheckForInvalidGameStart", 30);

        currentGameState = InGameState.PreGameActivity;
        Debug.Log("CreateCards " + count);
        for (int i = 0; i < count; i++)
        {
            cards.Add(cardsTable.gameObject.AddChild(cardPrefab).GetComponent<Card>());
        }

        // Clones are activated and initialized after all of them exist, and named Card_1, Card_2
        // and so on.
        for (int i = 0; i < count; i++)
        {
            cards[i].gameObject.SetActive(true);
            cards[i].Init();
            cards[i].name = "Card_" + (i + 1);
        }




        // Tablets use the Tab layouts. Counts outside 1 to 4 match no branch and leave the cards
        // where they were instantiated.
        if (Game.isTablet(uiCamera))
        {
            if (cards.Count == 1)
            {
                cards[0].transform.localPosition = cardOneTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardOneTabPositions.positions[0].localScale;
            }
            else if (cards.Count == 2)
            {
                cards[0].transform.localPosition = cardTwoTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardTwoTabPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardTwoTabPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardTwoTabPositions.positions[1].localScale;
            }
            else if (cards.Count == 3)
            {
                cards[0].transform.localPosition = cardThreeTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardThreeTabPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardThreeTabPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardThreeTabPositions.positions[1].localScale;

                cards[2].transform.localPosition = cardThreeTabPositions.positions[2].localPosition;
                cards[2].transform.localScale = cardThreeTabPositions.positions[2].localScale;

            }
            else if (cards.Count == 4)
            {
                cards[0].transform.localPosition = cardFourTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardFourTabPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardFourTabPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardFourTabPositions.positions[1].localScale;

                cards[2].transform.localPosition = cardFourTabPositions.positions[2].localPosition;
                cards[2].transform.localScale = cardFourTabPositions.positions[2].localScale;

                cards[3].transform.localPosition = cardFourTabPositions.positions[3].localPosition;
                cards[3].transform.localScale = cardFourTabPositions.positions[3].localScale;

            }
        }
        else
        {
            if (cards.Count == 1)
            {
                cards[0].transform.localPosition = cardOnePhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardOnePhonePositions.positions[0].localScale;
            }
            else if (cards.Count == 2)
            {
                cards[0].transform.localPosition = cardTwoPhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardTwoPhonePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardTwoPhonePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardTwoPhonePositions.positions[1].localScale;
            }
            else if (cards.Count == 3)
            {
                cards[0].transform.localPosition = cardThreePhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardThreePhonePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardThreePhonePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardThreePhonePositions.positions[1].localScale;

                cards[2].transform.localPosition = cardThreePhonePositions.positions[2].localPosition;
                cards[2].transform.localScale = cardThreePhonePositions.positions[2].localScale;

                // On phones, three or more cards are shown two at a time, so the swap button is
                // revealed.
                boardSwapButton.SetActive(true);
            }
            else if (cards.Count == 4)
            {
                cards[0].transform.localPosition = cardFourPhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardFourPhonePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardFourPhonePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardFourPhonePositions.positions[1].localScale;

                cards[2].transform.localPosition = cardFourPhonePositions.positions[2].localPosition;
                cards[2].transform.localScale = cardFourPhonePositions.positions[2].localScale;

                cards[3].transform.localPosition = cardFourPhonePositions.positions[3].localPosition;
                cards[3].transform.localScale = cardFourPhonePositions.positions[3].localScale;

                boardSwapButton.SetActive(true);
            }
        }
        // Starts the 10-second countdown. Online, only the master client actually ticks it.
        StartCoroutine(StartPreGameActivities(10));
    }

    /// <summary>
    /// Runs 30 s after CreateCards. The flag is cleared when the countdown ends, so a game that
    /// started in time is left alone.
    /// </summary>
    void CheckForInvalidGameStart()
    {
        if (pressedPlayAndGameDidNotStart)
        {
            Debug.Log("Disconnecting because game did not start in time");
            FacebookManager.instance.LogEvent("TimeoutDisconnect");
            PhotonManager.instance.DisconnectPhoton(false, 0);
        }
    }

    /// <summary>
    /// Requires at least three cards and a ready toggle. The shown pair always uses the top slots,
    /// and the hidden pair is parked 900 units above or below them.
    /// </summary>
    public void ToggleCardsPosition()
    {
        if (!toggleCardsButtonReady || cards.Count < 3)
        {
            return;
        }

        // Trace with cards at slots A, B, C, D: the first toggle moves card 2 to A, card 3 to B,
        // and cards 0 and 1 to A and B raised by 900. The next toggle brings cards 0 and 1 back to
        // A and B, and moves cards 2 and 3 to 900 below.
        toggleCardsPosition = !toggleCardsPosition;
        if (toggleCardsPosition)
        {
            cards[2].transform.localPositionTo(0.4f, cards[0].transform.localPosition, false);
            if (cards.Count == 4)
                cards[3].transform.localPositionTo(0.4f, cards[1].transform.localPosition, false);

            // Target positions are read when each tween is created. Cards 0 and 1 are therefore
            // raised from where they stood at the call, not from where the tweens above send cards
            // 2 and 3.
            cards[0].transform.localPositionTo(0.4f, new Vector3(cards[0].transform.localPosition.x, cards[0].transform.localPosition.y + 900, 0), false);
            cards[1].transform.localPositionTo(0.4f, new Vector3(cards[1].transform.localPosition.x, cards[1].transform.localPosition.y + 900, 0), false);
            boardSwapButton.transform.eulerAnglesTo(0.4f, new Vector3(0, 0, 0), false);
            toggleCardsButtonReady = false;
            showingTopCards = false;
        }
        else
        {
            cards[0].transform.localPositionTo(0.4f, cards[2].transform.localPosition, false);
            // With three cards there is no card 3, so card 1 returns to its own x at card 2's
            // current height.
            if (cards.Count == 4)
                cards[1].transform.localPositionTo(0.4f, cards[3].transform.localPosition, false);
            else
                cards[1].transform.localPositionTo(0.4f, new Vector3(cards[1].transform.localPosition.x, cards[2].transform.localPosition.y, 0), false);

            cards[2].transform.localPositionTo(0.4f, new Vector3(cards[2].transform.localPosition.x, cards[2].transform.localPosition.y - 900, 0), false);
            if (cards.Count == 4)
                cards[3].transform.localPositionTo(0.4f, new Vector3(cards[3].transform.localPosition.x, cards[3].transform.localPosition.y - 900, 0), false);

            boardSwapButton.transform.eulerAnglesTo(0.4f, new Vector3(0, 0, 180), false);
            toggleCardsButtonReady = false;
            showingTopCards = true;
        }

        // String-named Invoke that re-enables toggling after 0.5 s.
        Invoke("ResetTogglePositionButton", 0.5f);
    }

    void ResetTogglePositionButton()
    {
        toggleCardsButtonReady = true;
    }

    /// <summary>
    /// True while cards 0 and 1 are in view. Swipes and the wheel compare against it to decide the
    /// direction.
    /// </summary>
    bool showingTopCards = true;
    /// <summary>
    /// Resets remainingBingos, then ticks the countdown once per second. The counter parameter is
    /// used only in the online master branch; the offline branch uses fixed values from 10 to 0. An
    /// online non-master client does nothing here.
    /// </summary>
    public IEnumerator StartPreGameActivities(int counter)
    {
        remainingBingos = maxWinners;
        Debug.Log("StartPreGameActivities onlineMultiplayerEnabled " + onlineMultiplayerEnabled + " isMasterClient " + PhotonManager.instance.isMasterClient);
        if (onlineMultiplayerEnabled && PhotonManager.instance.isMasterClient)
        {
            Debug.Log("Online Game Preactivities");
            // Broadcasts 10, 9, 8 and so on down to 0, eleven values in total, with counter
            // decremented after each send.
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            // The room is locked right after tick 2 is sent, about 8 s in, so no players join
            // during the last two seconds.
            PhotonManager.instance.LockTheRoom();
            yield return new WaitForSeconds(1f);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1f);
            // All players ranked. Lets move to next activity, gameplay
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
        }

        // Offline, the ticks call HandlePreGameActivities directly, and the value 0 starts the
        // game.
        if (!onlineMultiplayerEnabled)
        {
            Debug.Log("Offline Game Preactivities");
            HandlePreGameActivities(10);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(9);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(8);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(7);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(6);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(5);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(4);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(3);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(2);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(1);
            yield return new WaitForSeconds(1f);
            HandlePreGameActivities(0);
            yield return new WaitForSeconds(1f);
        }
    }
    bool initComplete = false;
    bool NumberPanelToggled;

    /// <summary>
    /// Every tick updates the loading text, and ticks of 1 or more play a sound. The value 0 runs
    /// the game start once; initComplete ignores any repeat.
    /// </summary>
    public void HandlePreGameActivities(int counter)
    {
        DialogBox.ShowLoadingScreen("Game starts in " + counter);
        if (counter >= 1)
        {
            SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        }
        if (counter < 1)
        {
            if (!initComplete)
            {
                initComplete = true;
                DialogBox.HideLoadingScreen();
                NumberPanelObject.SetActive(true);
                ballSpawner.enabled = true;

                // The state is set before ToggleStandingScreen runs below, because that method
                // does nothing outside GameScene.
                currentGameState = InGameState.GameScene;
                // Balls are spawned by the online master client or by an offline game.
                if (PhotonManager.instance.isMasterClient && onlineMultiplayerEnabled)
                {
                    ballSpawner.StartSpawningBalls();
                }
                if (!onlineMultiplayerEnabled)
                {
                    ballSpawner.StartSpawningBalls();
                }
                //Start Platform

                if (players.Count < maxWinners)
                    maxWinners = players.Count;

                // maxWinners was just lowered to players.Count when fewer players are present. The
                // clamp uses the count before duplicates are removed, so 5 entries with one
                // duplicate pair give maxWinners 5 while 4 players remain.
                remainingBingosText.text = maxWinners + " BINGOS REMAINING";

                List<Player> duplicatePlayers = new List<Player>();
                int length = players.Count;
                // Compares every pair once. For a pair with the same playfabID, the entry at i is
                // chosen when it has the local-player type, otherwise the later entry at j. An id
                // that appears three times adds more than one entry.
                for (int i = 0; i < length; ++i)
                {
                    for (int j = i + 1; j < length; ++j)
                    {
                        if (players[i].playfabID == players[j].playfabID)
                        {
                            duplicatePlayers.Add(players[i].playerType == PlayerType.Player ? players[i] : players[j]);
                        }
                    }
                }
                Debug.Log("Player count " + players.Count + " duplicates Count " + duplicatePlayers.Count);
                // When the duplicates would cover the whole list, the method logs an error and
                // removes nothing.
                if (duplicatePlayers.Count >= players.Count)
                {
                    Debug.LogError("Something went wrong while removing duplicate entries");
                }
                else
                {
                    for (int i = 0; i < duplicatePlayers.Count; i++)
                    {
                        // Matches by reference, then removes the entry and destroys its
                        // GameObject.
                        Player dup = players.Find(c => c == duplicatePlayers[i]);
                        if (dup != null)
                        {
                            Debug.Log("Removing Duplicate " + dup.playerName + " Type " + dup.playerType);
                            players.Remove(dup);
                            Destroy(dup.gameObject);
                        }
                    }
                }

                totalPlayersText.text = players.Count.ToString();

                // Relayouts the standings every 5 s through a string-named InvokeRepeating.
                InvokeRepeating("UpdatePlayersTableNow", 0.01f, 5);

                // On mobile the standings panel is pushed behind the cards at sorting order -2 and
                // its scroll view is reset.
                if (Game.currentPlantform == CurrentPlantform.Android || Game.currentPlantform == CurrentPlantform.Ios)
                {
                    standingScreenScrollView.UpdatePosition();
                    standingScreenScrollView.ResetPosition();
                    standingScreenScrollView.GetComponent<UIPanel>().sortingOrder = -2;
                    if (standingScreenUIPanel)
                    {
                        standingScreenUIPanel.sortingOrder = -2;
                    }
                }
                pressedPlayAndGameDidNotStart = false;
                //End Platform
                if (CurrencyManager.instance.Boosters > 0)
                {
                    wildCardObjectsParent.SetActive(true);
                }
                // Allows the double-reward offer on the next visit to the main menu.
                Game.canShowRewardAd = true;

                wildCardObjectsParentRoot.SetActive(true);
                if (Game.currentPlantform != CurrentPlantform.WebGL)
                {
                    // Swipe toggling is enabled only on non-WebGL phones where the local player
                    // has three or more cards.
                    if (localPlayer.selectedCardsCount > 2 && !Game.isTablet(uiCamera))
                    {
                        canUseSwipe = true;
                    }
                }
                // The sound is suppressed because no one tapped. The standings start hidden in
                // play.
                ToggleStandingScreen(false); // Toggle standing screen off after the game starts
            }

        }
    }


    /// <summary>
    /// Adds a star toward a wild card. It does nothing during the wild card cooldown or without
    /// boosters. Each call resets all three star sprites to disabled and plays the particle for the
    /// newly earned star.
    /// </summary>
    public void HandleStars()
    {
        if (!canUpdateWildCards)
        {
            return;
        }

        if (CurrencyManager.instance.Boosters < 1)
        {
            return;
        }

        starsEarnedCount++;
        // The count keeps rising past 3, but stars beyond the third are ignored until UseWildCard
        // resets it.
        if (starsEarnedCount > 3)
        {
            return;
        }

        useWildCardSprite.gameObject.SetActive(false);
        star1Sprite.sprite2D = disabledStarSprite;
        star2Sprite.sprite2D = disabledStarSprite;
        star3Sprite.sprite2D = disabledStarSprite;

        switch (starsEarnedCount)
        {
            case 1:
                star1Clip.SetActive(true);
                star1Clip.transform.localPosition = star1Sprite.transform.localPosition;
                star1Clip.GetComponent<ParticleSystem>().Play();
                break;

            case 2:
                star2Clip.SetActive(true);
                star2Clip.transform.localPosition = star2Sprite.transform.localPosition;
                star2Clip.GetComponent<ParticleSystem>().Play();
                break;

            case 3:
                star3Clip.SetActive(true);
                star3Clip.transform.localPosition = star3Sprite.transform.localPosition;
                star3Clip.GetComponent<ParticleSystem>().Play();
                // The third star reveals the wild card button 1 s later.
                Invoke("ShowWildCardButton", 1f);
                break;
        }
    }

    /// <summary>
    /// Maps the current booster type to its button sprite. Types not listed, such as None, give
    /// null.
    /// </summary>
    public Sprite GetWildCardSprite()
    {
        Sprite s = null;
        switch (curBooster.type)
        {
            case WildCardType.InstantWin:
                s = InstantWinSprite;
                break;
            case WildCardType.DoublePayout:
                s = DoublePayoutSprite;
                break;
            case WildCardType.SingleDaub:
                s = SingleDaubSprite;
                break;
            case WildCardType.DoubleDaub:
                s = DoubleDaubSprite;
                break;
            case WildCardType.CoinReward:
                s = CoinRewardSprite;
                break;
        }
        return s;
    }

    /// <summary>
    /// Same mapping as GetWildCardSprite, but for the sprites drawn on card cells.
    /// </summary>
    public Sprite GetWildCardCellSprite()
    {
        Sprite s = null;
        switch (curBooster.type)
        {
            case WildCardType.InstantWin:
                s = InstantWinCellSprite;
                break;
            case WildCardType.DoublePayout:
                s = DoublePayoutCellSprite;
                break;
            case WildCardType.SingleDaub:
                s = SingleDaubCellSprite;
                break;
            case WildCardType.DoubleDaub:
                s = DoubleDaubCellSprite;
                break;
            case WildCardType.CoinReward:
                s = CoinRewardCellSprite;
                break;
        }
        return s;
    }

    /// <summary>
    /// Copies the booster data, drops entries with a count below 1, and picks uniformly among the
    /// remaining types. Counts of 5 and 1 still give each type a 50% chance. It returns null when
    /// nothing remains.
    /// </summary>
    Booster GetRandomWildCard()
    {
        Booster b = null;
        List<Booster> boosterList = new List<Booster>();
        Debug.Log("GetRandomWildCard boostersData " + PlayFabManager.instance.boostersData.boosters.Count);
        boosterList.AddRange(PlayFabManager.instance.boostersData.boosters);
        Debug.Log("GetRandomWildCard 1 : " + boosterList.Count);
        for (int i = 0; i < boosterList.Count; i++)
        {
            Debug.Log("GetRandomWildCard 2 :  " + boosterList[i].count);
        }
        boosterList.RemoveAll(c => c.count < 1);
        Debug.Log("GetRandomWildCard 3 : " + boosterList.Count);
        if (boosterList.Count > 0)
            b = boosterList[UnityEngine.Random.Range(0, boosterList.Count)];
        return b;
    }

    /// <summary>
    /// When no booster is owned, the method returns and leaves the three stars as they are.
    /// Otherwise it shows the button scaled up from zero and pulls stars 1 and 3 onto star 2 before
    /// HideStars runs.
    /// </summary>
    void ShowWildCardButton()
    {
        curBooster = GetRandomWildCard();
        if (curBooster == null)
        {
            Debug.Log("No boosters remaining");
            return;
        }

        useWildCardSprite.sprite2D = GetWildCardSprite();

        useWildCardSprite.gameObject.SetActive(true);
        useWildCardSprite.transform.localScale = Vector3.zero;
        useWildCardSprite.transform.scaleTo(0.3f, Vector3.one, false);

        star1Sprite.gameObject.SetActive(false);
        star2Sprite.gameObject.SetActive(false);
        star3Sprite.gameObject.SetActive(false);

        star1Clip.transform.localPositionTo(0.2f, star2Sprite.transform.localPosition, false);
        star3Clip.transform.localPositionTo(0.2f, star2Sprite.transform.localPosition, false);
        Invoke("HideStars", 0.2f);
        SoundManager.instance.PlayOneShot(AudioClips.BigStarEarned);
    }

    /// <summary>
    /// Runs 0.2 s after the stars start converging. It plays the wild card burst and hides the star
    /// particles.
    /// </summary>
    void HideStars()
    {
        wildCardParticle.GetComponent<ParticleSystem>().Play();
        star1Clip.SetActive(false);
        star2Clip.SetActive(false);
        star3Clip.SetActive(false);

    }

    /// <summary>
    /// Needs a non-null curBooster, which ShowWildCardButton guarantees before it shows the button.
    /// The method spends one booster of that type, resets the star cycle, applies the reward to the
    /// cards and starts a 10 s cooldown.
    /// </summary>
    public void UseWildCard()
    {
        CurrencyManager.instance.SubtractBoosters(1, curBooster);
        switch (curBooster.type)
        {
            case WildCardType.None:
                break;
            case WildCardType.InstantWin:
                break;
            case WildCardType.DoublePayout:
                break;
            case WildCardType.SingleDaub:
                break;
            case WildCardType.DoubleDaub:
                break;
            case WildCardType.CoinReward:
                break;
        }
        starsEarnedCount = 0;
        useWildCardSprite.gameObject.SetActive(false);
        star1Sprite.gameObject.SetActive(true);
        star2Sprite.gameObject.SetActive(true);
        star3Sprite.gameObject.SetActive(true);
        star1Sprite.sprite2D = disabledStarSprite;
        star2Sprite.sprite2D = disabledStarSprite;
        star3Sprite.sprite2D = disabledStarSprite;

        //RewardWildCard() is the main function which gives the card a automatic chance of daubing

        RewardWildCard();

        //Start cool down timer for wild card
        wildCardObjectsParent.SetActive(false);
        wildCardLoader.fillAmount = 1f;
        AnimateWildCardFiller(10f);
        // HandleStars ignores new stars until ResetWildCards runs.
        canUpdateWildCards = false; //Setting this flag to off until the counter gets retarted
        FacebookManager.instance.LogEvent("UseWildCard");
    }
    /// <summary>
    /// Public property so the GoKit tween can find it by name.
    /// </summary>
    public float curWildCardLoaderVal { get; set; }
    /// <summary>
    /// Drains the loader fill from its current value to 0 over the given duration. The reset
    /// follows one second later, so a 10 s cooldown re-enables after 11 s.
    /// </summary>
    void AnimateWildCardFiller(float duration)
    {
        curWildCardLoaderVal = wildCardLoader.fillAmount;
        Go.to(this, duration, new GoTweenConfig()
           .floatProp("curWildCardLoaderVal", 0.0f, false)
        ).setOnUpdateHandler((a) => { wildCardLoader.fillAmount = curWildCardLoaderVal; });
        Invoke("ResetWildCards", duration + 1f); //1 more second for WildCardLoader to fill
    }

    /// <summary>
    /// With no boosters left, the widgets stay hidden and canUpdateWildCards stays false, so
    /// HandleStars keeps returning early.
    /// </summary>
    void ResetWildCards()
    {
        if (CurrencyManager.instance.Boosters < 1)
        {
            return; // Booster count has changed while loader was running
        }
        wildCardObjectsParent.SetActive(true);
        canUpdateWildCards = true;
    }

    /// <summary>
    /// Every type except DoubleDaub gives each card one call with its own type. DoubleDaub gives
    /// two, and None gives nothing.
    /// </summary>
    void RewardWildCard()
    {
        Debug.Log("Rewarding " + curBooster);
        switch (curBooster.type)
        {
            case WildCardType.InstantWin:
            case WildCardType.DoublePayout:
            case WildCardType.SingleDaub:
            case WildCardType.CoinReward:
                RewardDaub();
                break;
            case WildCardType.DoubleDaub:
                RewardDoubleDaub();
                break;
        }
    }
    /// <summary>
    /// Each card receives one GiveRandomWildCard call with the current booster type.
    /// </summary>
    void RewardDaub()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GiveRandomWildCard(curBooster.type);
        }
    }
    /// <summary>
    /// Two full passes, so each card receives two DoubleDaub calls; the second starts after all
    /// cards have had their first.
    /// </summary>
    void RewardDoubleDaub()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GiveRandomWildCard(WildCardType.DoubleDaub);
        }
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GiveRandomWildCard(WildCardType.DoubleDaub);
        }
    }

    /// <summary>
    /// Creates one AI player entry per element, each with its card data.
    /// </summary>
    public void CreateAiPlayerObjects(AIPlayerCards[] aiCards)
    {
        Debug.Log("CreateAiPlayerObjects " + aiCards.Length);
        for (int i = 0; i < aiCards.Length; i++)
        {
            CreatePlayerObject(aiCards[i].aiPlayerPlayfabID, PlayerType.AI, aiCards[i].cards);
        }
    }


    /// <summary>
    /// The Player is added to players before its type is set. The type is assigned before the
    /// local-player branch, which looks the entry up through localPlayer and needs
    /// PlayerType.Player to find it.
    /// </summary>
    public void CreatePlayerObject(string playFabID, PlayerType type, AICardData[] aiCardData = null)
    {
        GameObject player = playersTransParent.gameObject.AddChild(opponentPrefab);
        Player p = player.GetComponent<Player>();
        p.playfabID = playFabID;
        player.transform.localPosition = Vector3.zero;
        player.SetActive(true);
        players.Add(p);
        p.GetOpponentsNameAndFacebookIDFromPlayFab(playFabID);
        p.playerType = type;
        player.GetComponent<UIDragScrollView>().scrollView = playersTransParent.GetComponent<UIScrollView>();
        if (aiCardData != null)
        {
            p.CreateCardsInOtherPlayersGame(aiCardData);
        }
        if (type == PlayerType.Player)
        {
            // The count chosen in SelectNumberOfCards becomes the local player's card count and
            // drives CreateCards.
            localPlayer.selectedCardsCount = tmpSelectedCardCount;
            CreateCards(localPlayer.selectedCardsCount);
            localPlayer.UpdateCardsCount(localPlayer.selectedCardsCount);
        }
    }


    /// <summary>
    /// Gathers the card data of every AI player, updates their shown card counts, and broadcasts
    /// the array to the room. The local array named cards hides the field of the same name.
    /// </summary>
    public void ShareCreatedAICardsToAll()
    {
        List<Player> aiPlayers = players.FindAll(c => c.playerType == PlayerType.AI);
        Debug.Log("ShareCreatedAICardsToAll " + aiPlayers.Count);
        AIPlayerCards[] cards = new AIPlayerCards[aiPlayers.Count];
        for (int i = 0; i < aiPlayers.Count; i++)
        {
            cards[i] = aiPlayers[i].aiPlayerCards;
            aiPlayers[i].UpdateCardsCount(cards[i].cards.Length);
        }

        PhotonManager.instance.UpdateAICardsDataToAll(cards);
        Debug.Log("ShareCreatedAICardsToAll Done " + cards.Length);
    }

    /// <summary>
    /// Vertical spacing between standings rows.
    /// </summary>
    const float TABLEITEMOFFSET = 60;
    /// <summary>
    /// Resets rows to zero, lays them out again in list order, then pulses the winner to 1.2 scale
    /// and back to 1 over 0.5 s each way.
    /// </summary>
    public void UpadatePlayersTable(Player winner)
    {
        for (int i = 0; i < players.Count; i++)
        {
            players[i].transform.localPosition = Vector3.zero;
        }

        UpdatePlayersTableNow();
        winner.transform.scaleTo(0.5f, 1.2f, false).setOnCompleteHandler(a =>
        {
            winner.transform.scaleTo(0.5f, 1f, false);
        });
    }



    /// <summary>
    /// Row i lands at y = -60 * i: 0, -60, -120 for three players. Reordering players changes the
    /// displayed order.
    /// </summary>
    public void UpdatePlayersTableNow()
    {
        initTablePos = TABLEITEMOFFSET;
        for (int i = 0; i < players.Count; i++)
        {
            float offset = initTablePos - TABLEITEMOFFSET;
            players[i].transform.localPosition = new Vector3(0, offset, 0);
            initTablePos -= TABLEITEMOFFSET;
        }
    }

    /// <summary>
    /// Accepts a win only below the cap and once per player. Rank is the winners count after
    /// adding, so with maxWinners 3 the first winner gets rank 1 and 2 bingos remain.
    /// </summary>
    public void ReportWin(Player player)
    {
        Debug.Log("ReportWin " + player.name + " ID " + player.playfabID + " player.playerType " + player.playerType);

        if (winners.Count < maxWinners && !winners.Contains(player))
        {
            winners.Add(player);
            Debug.Log("Adding Player to the winner list " + winners.Count);

            // remainingBingos cannot go below 0 here, because a winner is added only while the
            // count is below maxWinners.
            int order = winners.Count;
            remainingBingos = maxWinners - order;
            Debug.Log("remainingBingos " + remainingBingos);

            player.UpdateStandingUI(order);
            if (player.playerType == PlayerType.Player)
            {
                ProcessLocalWinner(true);
            }
            else
            {
                // Another player's win ends the local game only when it uses up the last bingo.
                if (remainingBingos <= 0)
                {
                    remainingBingos = 0;
                    Debug.Log("Reached max winners count " + order);
                    ProcessLocalWinner(didBingo: false);
                }
            }
            // The singular "BINGO" is used for 1 and also for 0.
            remainingBingosText.text = remainingBingos + (remainingBingos <= 1 ? " BINGO REMAINING" : " BINGOS REMAINING");

            Debug.Log("Winners " + order);
        }
        else
        {
            // A repeat win, or any win after the cap, still counts a bingo for the local player,
            // which can complete all of their cards.
            if (player.playerType == PlayerType.Player)
            {
                ProcessLocalWinner(true);
            }
            else
            {
                if (remainingBingos <= 0)
                {
                    remainingBingos = 0;
                    ProcessLocalWinner(didBingo: false);
                }
            }
        }
    }

    /// <summary>
    /// Offline play reports the win to ReportWin here. Online play waits for the room broadcast,
    /// which is expected to come back through ReportWin.
    /// </summary>
    public void PlayerReportWin()
    {
        // Offline, the local player goes straight through ReportWin, so rank and remaining bingos
        // update immediately.
        if (!onlineMultiplayerEnabled)
        {
            ReportWin(localPlayer);
        }
        else
        {
            FacebookManager.instance.LogEvent("PlayerReportWin");
            PhotonManager.instance.ReportALLAboutPlayerBingo(PlayFabManager.instance.playFabID, 0.5f);
        }
    }

    /// <summary>
    /// A bingo increments the local total before the end checks run.
    /// </summary>
    void ProcessLocalWinner(bool didBingo)
    {
        Debug.Log("Processing local winner didBingo " + didBingo);
        if (didBingo)
        {
            localPlayer.totalBingos++;
        }

        Debug.Log("ProcessLocalWinner " +
           "\nmaxWinners " + maxWinners +
           " \nlocalPlayer.totalBingos " + localPlayer.totalBingos +
           " \nlocalPlayer.earnedRank " + localPlayer.earnedRank +
           " \nlocalPlayer.selectedCardsCount " + localPlayer.selectedCardsCount
            + "\nWinners count " + winners.Count
        );

        // The round ends for this client when every card has a bingo (2 cards and a second bingo)
        // or when the winners list has reached maxWinners.
        if (localPlayer.totalBingos == localPlayer.selectedCardsCount || winners.Count >= maxWinners)
        {
            // A rank within the cap counts as a win at that rank.
            if (localPlayer.earnedRank <= maxWinners)
            {
                Debug.Log("Player Won ");
                uiGameOverScreen.Init(isPlayerWinner: true, rank: localPlayer.earnedRank);
            }
            else
            {
                // When the local rank is above the cap and the winners list is not full, no screen
                // opens and play continues.
                if (winners.Count >= maxWinners)
                {
                    Debug.Log("Player Lost ");
                    // A bingo that arrives exactly as the last winner slot fills is shown as a win
                    // at rank maxWinners; any other case is a loss.
                    if (didBingo && winners.Count == maxWinners)
                    {
                        uiGameOverScreen.Init(isPlayerWinner: true, rank: maxWinners);
                    }
                    else
                    {
                        uiGameOverScreen.Init(isPlayerWinner: false);
                    }
                }
            }
        }
    }

    #endregion -------------------------------------------------------------------------

    #region Player Stats Menu -------------------------------------------------------------------------

    /// <summary>
    /// The level shown is copied from the XP label. The greeting changes only when a display name
    /// exists, so otherwise the previous title text stays.
    /// </summary>
    public void ShowPlayerStatsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        FacebookManager.instance.LogEvent("ShowPlayerStatsScreen");
        if (!string.IsNullOrEmpty(PlayFabManager.instance.playerTitleDataName))
        {
            statsScreenTitleLabel.text = ("Hello " + PlayFabManager.instance.playerTitleDataName).ToUpper();
        }
        levelStatLabel.text = xpLabel.text;
        winsStatLabel.text = PlayFabManager.instance.wins.ToString();
        gamesPlayedStatLabel.text = PlayFabManager.instance.gamesPlayed.ToString();
        cardsPlayedStatLabel.text = PlayFabManager.instance.cardsPlayed.ToString();
        coinsSpentStatLabel.text = PlayFabManager.instance.coinsSpent.ToString();

        statsScreen.SetActive(true);
        prevGameState = currentGameState;
        currentGameState = InGameState.StatsScreen;
    }

    /// <summary>
    /// Restores the state that was current when the stats screen opened.
    /// </summary>
    public void HidePlayerStatsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        statsScreen.SetActive(false);
        currentGameState = prevGameState;
    }

    #endregion -------------------------------------------------------------------------

    #region InvitePanel ------------------------------------------------------
    /// <summary>
    /// Called by Start and by Escape. It restores prevGameState even when the panel was not open.
    /// </summary>
    public void HideInvitePanel()
    {
        currentGameState = prevGameState;
        uiInvitePanel.gameObject.SetActive(false);
    }
    /// <summary>
    /// For non-Facebook logins this does nothing; no prompt is shown.
    /// </summary>
    public void ShowInvitePanel()
    {
        if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            uiInvitePanel.gameObject.SetActive(true);
            prevGameState = currentGameState;
            currentGameState = InGameState.InviteScreen;
        }
    }
    #endregion ----------------------------------------------------------------
    #region FriendsPanel ------------------------------------------------------
    /// <summary>
    /// Restores prevGameState and hides the panel, whether or not the panel was open.
    /// </summary>
    public void HideFriendsPanel()
    {
        currentGameState = prevGameState;
        uiFriendsPanel.gameObject.SetActive(false);
    }
    /// <summary>
    /// No login check is made here; ShowMainMenu makes that check before offering the panel.
    /// </summary>
    public void ShowFriendsPanel()
    {
        uiFriendsPanel.gameObject.SetActive(true);
        uiFriendsPanel.Init();
        prevGameState = currentGameState;
        currentGameState = InGameState.FriendsPanel;
    }
    #endregion ----------------------------------------------------------------

    #region Win Pattern Panel Display -------------------------------------------------------------------------
    /// <summary>
    /// Saves the current state so HideWinPatternsScreen and Escape can return to it.
    /// </summary>
    public void ShowWinPatternsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        FacebookManager.instance.LogEvent("ShowWinPatternsScreen");
        winPatternScreen.SetActive(true);
        prevGameState = currentGameState;
        currentGameState = InGameState.WinPatternScreen;
    }

    /// <summary>
    /// Restores the state saved by ShowWinPatternsScreen.
    /// </summary>
    public void HideWinPatternsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        winPatternScreen.SetActive(false);
        currentGameState = prevGameState;

    }

    #endregion -------------------------------------------------------------------------

    #region StoreScreen -------------------------------------------------------------------------

    /// <summary>
    /// The store returns to the state it was opened from when closed.
    /// </summary>
    public void OpenStore(int index)
    {
        // Index 0 opens credits, 1 coins and 2 boosters. Any other value opens the store on
        // whatever tab it last showed.
        prevGameState = currentGameState;
        currentGameState = InGameState.StoreScreen;
        uiStore.gameObject.SetActive(true);
        switch (index)
        {
            case 0:
                uiStore.ShowCreditsTab();
                break;
            case 1:
                uiStore.ShowCoinsTab();
                break;
            case 2:
                uiStore.ShowBoostersTab();
                break;
            default:
                break;
        }
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
    }

    #endregion ------------------------------------------------------------------------------

    #region StandingScreen -------------------------------------------------------------------------

    /// <summary>
    /// The tap sound plays even when the toggle is refused. Toggling works only in GameScene and
    /// not within 0.1 s of the previous toggle.
    /// </summary>
    public void ToggleStandingScreen(bool playSound = true)
    {
        Debug.Log("ToggleStandingScreen " + currentGameState);
        if (playSound)
        {
            SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        }
        if (currentGameState != InGameState.GameScene || !standingScreenReady)
        {
            return;
        }

        standingScreenIsVisible = !standingScreenIsVisible;
        standingScreenScrollView.UpdatePosition();
        standingScreenScrollView.ResetPosition();

        // Shown standings use sorting order 2, and hidden ones use -2 behind the cards. The button
        // squashes horizontally and springs back in 0.2 s in total.
        if (standingScreenIsVisible)
        {
            standingScreenScrollView.GetComponent<UIPanel>().sortingOrder = 2;
            if (standingScreenUIPanel)
            {
                standingScreenUIPanel.sortingOrder = 2;
            }
            if (standingScreenToggleButton)
            {
                standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(0.1f, 1f, 1f), false).setOnCompleteHandler(a =>
                {
                    standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(1f, 1f, 1f), false);
                });
            }
            standingScreenReady = false;
        }
        else
        {
            standingScreenScrollView.GetComponent<UIPanel>().sortingOrder = -2;
            if (standingScreenUIPanel)
            {
                standingScreenUIPanel.sortingOrder = -2;
            }
            if (standingScreenToggleButton)
            {
                standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(0.1f, 1f, 1f), false).setOnCompleteHandler(a =>
                {
                    standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(1f, 1f, 1f), false);
                });
            }
            standingScreenReady = false;
        }
        Invoke("ResetStadingScreen", 0.1f);

    }

    /// <summary>
    /// Ends the 0.1 s debounce started by ToggleStandingScreen.
    /// </summary>
    void ResetStadingScreen()
    {
        standingScreenReady = true;
    }

    #endregion ------------------------------------------------------------------------------

    /// <summary>
    /// The prompt needs at least 5 launches and no earlier rating. Answering "Later" resets
    /// launchCount to 0, so the check fails until the count reaches 5 again.
    /// </summary>
    void Rate()
    {
        print("Rate..........!!!!!" + PreferenceManager.launchCount + " PreferenceManager.didRate " + PreferenceManager.didRate);

        if (PreferenceManager.launchCount >= 5)
        {
            if (!PreferenceManager.didRate)
            {
                DialogBox.Show(FacebookManager.instance.gameName,
                    "If you enjoy playing " + FacebookManager.instance.gameName + ", please take a moment to Rate us. Thanks!",
                    "Rate now",
                    "Later",
                    (rateNow) =>
                    {
                        if (rateNow)
                        {
                            RateNow();
                        }
                        else
                        {
                            PreferenceManager.launchCount = 0;
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Marks the app as rated before opening its own store page, built from Application.identifier,
    /// so Rate stops prompting.
    /// </summary>
    public void RateNow()
    {
        PreferenceManager.didRate = true;
        print("RateMe..........!!!!!" + Application.identifier);

        Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.identifier);
    }

}
