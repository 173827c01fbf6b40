using System;
using UnityEngine;

/// <summary>
/// The player's coins, credits and boosters. Every change is saved with the player's PlayFab data
/// and raised through its event, with isIncrement telling a gain from a loss.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager instance = null;
    public static event Action<int, bool> OnCoinsUpdatedEvent;
    public static event Action<int, bool> OnCreditsUpdatedEvent;
    public static event Action<int, bool> OnBoostersUpdatedEvent;

    int coins;
    int credits;

    public int Coins { get { return coins; } }
    public int Credits { get { return credits; } }

    /// <summary>
    /// The sum of every booster type the player owns.
    /// </summary>
    public int Boosters
    {
        get
        {
            int total = 0;
            foreach (Booster b in PlayFabManager.instance.boostersData.boosters)
                total += b.count;
            return total;
        }
    }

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

    /// <summary>
    /// Takes the balances loaded with the player's data.
    /// </summary>
    public void SetBalances(int coins, int credits)
    {
        this.coins = coins;
        this.credits = credits;
        if (OnCoinsUpdatedEvent != null)
            OnCoinsUpdatedEvent(coins, true);
        if (OnCreditsUpdatedEvent != null)
            OnCreditsUpdatedEvent(credits, true);
        if (OnBoostersUpdatedEvent != null)
            OnBoostersUpdatedEvent(Boosters, true);
    }

    public void AddCoins(int amount)
    {
        coins += amount;
        PlayFabManager.instance.SaveStat("coins", coins);
        if (OnCoinsUpdatedEvent != null)
            OnCoinsUpdatedEvent(coins, true);
    }

    public void AddCredits(int amount)
    {
        credits += amount;
        PlayFabManager.instance.SaveStat("credits", credits);
        if (OnCreditsUpdatedEvent != null)
            OnCreditsUpdatedEvent(credits, true);
    }

    public void SubtractCredits(int amount)
    {
        credits -= amount;
        PlayFabManager.instance.SaveStat("credits", credits);
        if (OnCreditsUpdatedEvent != null)
            OnCreditsUpdatedEvent(credits, false);
    }

    /// <summary>
    /// Lowers the count of the booster's type, which is one of PlayFabManager.boostersData's entries.
    /// </summary>
    public void SubtractBoosters(int amount, Booster booster)
    {
        booster.count -= amount;
        PlayFabManager.instance.SaveBoosters();
        if (OnBoostersUpdatedEvent != null)
            OnBoostersUpdatedEvent(Boosters, false);
    }
}
