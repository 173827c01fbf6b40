using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The network side of a round: connecting, the room, its AI seats, and the RPCs that carry card
/// counts, AI cards, the countdown, drawn balls and bingo reports to every client.
/// </summary>
public class PhotonManager : MonoBehaviour
{
    public static PhotonManager instance = null;

    public string gameVersion = "1.0";
    public byte maxPlayersInRoom = 10;
    [Header("AI seats")]
    public string[] aiPlayFabIDs;

    PhotonView photonView;
    bool disconnectedByPlayer;

    public bool isMasterClient { get { return PhotonNetwork.isMasterClient; } }
    public PhotonPlayer player { get { return PhotonNetwork.player; } }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            photonView = GetComponent<PhotonView>();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    #region Connection -------------------------------------------------------------------------
    public void StartPhoton()
    {
        if (GameManager.instance.onlineMultiplayerEnabled)
        {
            Debug.Log("Connecting to Photon");
            PhotonNetwork.ConnectUsingSettings(gameVersion);
        }
        else
        {
            PhotonNetwork.offlineMode = true;
        }
    }

    void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby();
    }

    void OnJoinedLobby()
    {
        GameManager.instance.ShowMainMenu();
    }

    /// <summary>
    /// A disconnect the player did not ask for (for example a round that never started) ends with a
    /// dialog and a fresh game scene; the other callers reload the scene themselves.
    /// </summary>
    public void DisconnectPhoton(bool byPlayer, float delay)
    {
        disconnectedByPlayer = byPlayer;
        Invoke("Disconnect", delay);
    }

    void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    void OnDisconnectedFromPhoton()
    {
        Debug.Log("Disconnected from Photon, by player " + disconnectedByPlayer);
        if (!disconnectedByPlayer)
        {
            DialogBox.Show("Alert", "The game could not start. Please try again.", "OK", (ok) =>
            {
                SceneManager.LoadScene(Game.gameSceneName);
                DialogBox.ShowLoadingScreen("Please wait...");
            });
        }
        disconnectedByPlayer = false;
    }
    #endregion -------------------------------------------------------------------------

    #region Room -------------------------------------------------------------------------
    public void JoinRandomRoom()
    {
        PhotonNetwork.JoinRandomRoom();
    }

    void OnPhotonRandomJoinFailed()
    {
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = maxPlayersInRoom });
    }

    /// <summary>
    /// Creates the local player; GameManager.OnJoinedRoom, which Photon calls after this manager's,
    /// then tells the room.
    /// </summary>
    void OnJoinedRoom()
    {
        Debug.Log("Joined room " + PhotonNetwork.room.Name + " master " + isMasterClient);
        GameManager.instance.CreatePlayerObject(PlayFabManager.instance.playFabID, PlayerType.Player);
        if (isMasterClient)
        {
            FillRoomWithAI();
        }
    }

    /// <summary>
    /// The master gives each AI seat one to four cards, dealt by the same rule as the player's.
    /// </summary>
    void FillRoomWithAI()
    {
        AIPlayerCards[] aiCards = new AIPlayerCards[aiPlayFabIDs.Length];
        for (int i = 0; i < aiCards.Length; i++)
        {
            AICardData[] cards = new AICardData[Random.Range(1, 5)];
            for (int j = 0; j < cards.Length; j++)
            {
                cards[j] = new AICardData { numbers = Card.DealNumbers() };
            }
            aiCards[i] = new AIPlayerCards { aiPlayerPlayfabID = aiPlayFabIDs[i], cards = cards };
        }
        GameManager.instance.CreateAiPlayerObjects(aiCards);
        GameManager.instance.ShareCreatedAICardsToAll();
    }

    public void LockTheRoom()
    {
        PhotonNetwork.room.IsOpen = false;
        Debug.Log("Room locked");
    }
    #endregion -------------------------------------------------------------------------

    #region RPC -------------------------------------------------------------------------
    public void UpdatePlayerCardSelectedToAll(PhotonPlayer player, int selectedCardsCount, string playFabID)
    {
        photonView.RPC("PlayerCardSelected", PhotonTargets.Others, player.ID, selectedCardsCount, playFabID);
    }

    /// <summary>
    /// Another client's player gets a standings row; AI is the game's only type for a player not on
    /// this device, and with no card data it deals no cards here.
    /// </summary>
    [PunRPC]
    void PlayerCardSelected(int playerID, int selectedCardsCount, string playFabID)
    {
        GameManager.instance.CreatePlayerObject(playFabID, PlayerType.AI);
        GameManager.instance.players.Find(c => c.playfabID == playFabID).UpdateCardsCount(selectedCardsCount);
    }

    public void UpdateAICardsDataToAll(AIPlayerCards[] cards)
    {
        photonView.RPC("ReceiveAICards", PhotonTargets.Others, JsonUtility.ToJson(cards));
    }

    [PunRPC]
    void ReceiveAICards(string cardsJson)
    {
        GameManager.instance.CreateAiPlayerObjects(JsonUtility.FromJson<AIPlayerCards[]>(cardsJson));
    }

    public void UpdateCoutDownTimer(int counter)
    {
        photonView.RPC("CountDown", PhotonTargets.All, counter);
    }

    [PunRPC]
    void CountDown(int counter)
    {
        GameManager.instance.HandlePreGameActivities(counter);
    }

    public void SendBall(int ball)
    {
        photonView.RPC("BallDrawn", PhotonTargets.All, ball);
    }

    [PunRPC]
    void BallDrawn(int ball)
    {
        GameManager.instance.ballSpawner.ShowBall(ball);
    }

    public void ReportALLAboutPlayerBingo(string playFabID, float delay)
    {
        StartCoroutine(ReportBingo(playFabID, delay));
    }

    IEnumerator ReportBingo(string playFabID, float delay)
    {
        yield return new WaitForSeconds(delay);
        photonView.RPC("PlayerBingo", PhotonTargets.All, playFabID);
    }

    [PunRPC]
    void PlayerBingo(string playFabID)
    {
        Player player = GameManager.instance.players.Find(c => c.playfabID == playFabID);
        if (player != null)
        {
            GameManager.instance.ReportWin(player);
        }
    }
    #endregion -------------------------------------------------------------------------
}
