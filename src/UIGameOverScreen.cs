using UnityEngine;

/// <summary>
/// The round's result, which also settles the round once: a win counts, pays coins (twice with a
/// double payout card) and more XP than a loss.
/// </summary>
public class UIGameOverScreen : MonoBehaviour
{
    public UILabel resultLabel;
    public UILabel rankLabel;
    public UILabel rewardLabel;
    public int winCoins = 100;
    public int winXP = 100;
    public int playXP = 20;
    bool settled;

    public void Init(bool isPlayerWinner, int rank = 0)
    {
        if (settled)
            return;
        settled = true;
        gameObject.SetActive(true);
        GameManager.instance.currentGameState = InGameState.ResultScreen;
        int coins = 0;
        int xp = isPlayerWinner ? winXP : playXP;
        if (isPlayerWinner)
        {
            coins = GameManager.instance.cards.Exists(c => c.doublePayout) ? winCoins * 2 : winCoins;
            PlayFabManager.instance.UpdateWins();
            CurrencyManager.instance.AddCoins(coins);
        }
        resultLabel.text = isPlayerWinner ? "BINGO! YOU WON" : "YOU LOST";
        rankLabel.text = rank > 0 ? "RANK " + rank : string.Empty;
        rewardLabel.text = "+" + coins + " COINS +" + xp + " XP";
        Debug.Log("Game over: " + resultLabel.text + " " + rankLabel.text + " " + rewardLabel.text);
        PlayFabManager.instance.AddXP(xp);
    }

    public void HideGameOverScreen()
    {
        gameObject.SetActive(false);
        settled = false;
    }
}
