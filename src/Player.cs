using UnityEngine;

/// <summary>
/// One row of the standings: a player's name, cards and rank. AI seats also keep their cards and,
/// on the master client, daub each drawn ball and report their bingos.
/// </summary>
public class Player : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel cardsCountLabel;
    public UILabel rankLabel;

    [HideInInspector] public string playfabID;
    [HideInInspector] public string playerName;
    [HideInInspector] public PlayerType playerType;
    [HideInInspector] public int selectedCardsCount;
    [HideInInspector] public int totalBingos;
    [HideInInspector] public AIPlayerCards aiPlayerCards;

    int rank;
    bool[][] aiDaubed;
    bool[] aiReported;

    /// <summary>
    /// The rank once ranked; until then the place the player would take next.
    /// </summary>
    public int earnedRank
    {
        get { return rank > 0 ? rank : GameManager.instance.winners.Count + 1; }
    }

    /// <summary>
    /// The row shows a plain name until PlayFab knows the player's display name.
    /// </summary>
    public void GetOpponentsNameAndFacebookIDFromPlayFab(string playFabID)
    {
        SetName("Guest");
        if (playFabID == PlayFabManager.instance.playFabID)
        {
            SetName(string.IsNullOrEmpty(PlayFabManager.instance.playerTitleDataName) ? "You" : PlayFabManager.instance.playerTitleDataName);
            return;
        }
        PlayFabManager.instance.FetchOpponentNameAndFacebookID(playFabID, SetName);
    }

    void SetName(string displayName)
    {
        playerName = displayName;
        nameLabel.text = displayName;
    }

    public void UpdateCardsCount(int count)
    {
        cardsCountLabel.text = count + (count == 1 ? " Card" : " Cards");
    }

    public void UpdateStandingUI(int order)
    {
        rank = order;
        rankLabel.text = "#" + order;
        Debug.Log(playerName + " ranked " + order);
        GameManager.instance.UpadatePlayersTable(this);
    }

    public void CreateCardsInOtherPlayersGame(AICardData[] aiCardData)
    {
        aiPlayerCards = new AIPlayerCards { aiPlayerPlayfabID = playfabID, cards = aiCardData };
        selectedCardsCount = aiCardData.Length;
        aiDaubed = new bool[aiCardData.Length][];
        aiReported = new bool[aiCardData.Length];
        for (int i = 0; i < aiCardData.Length; i++)
        {
            aiDaubed[i] = new bool[25];
            aiDaubed[i][12] = true;
        }
    }

    /// <summary>
    /// On the master, an AI seat daubs the ball on its cards and reports each card's first bingo.
    /// </summary>
    public void OnBallDrawn(int ball)
    {
        if (aiDaubed == null || !PhotonManager.instance.isMasterClient)
            return;
        for (int i = 0; i < aiDaubed.Length; i++)
        {
            int cell = System.Array.IndexOf(aiPlayerCards.cards[i].numbers, ball);
            if (cell >= 0)
                aiDaubed[i][cell] = true;
            if (!aiReported[i] && Card.HasBingo(aiDaubed[i]))
            {
                aiReported[i] = true;
                Debug.Log(playerName + " BINGO!");
                if (GameManager.instance.onlineMultiplayerEnabled)
                    PhotonManager.instance.ReportALLAboutPlayerBingo(playfabID, 0.5f);
                else
                    GameManager.instance.ReportWin(this);
            }
        }
    }
}
