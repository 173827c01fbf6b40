/*
 * Shows ads through the ads service and pays out for finished rewarded videos. A single instance
 * survives scene loads and initializes the service with gameId in Start. ShowRewardVideo routes
 * the result to OnRewardVideoResult, which pays through CurrencyManager and then notifies
 * OnRewarded listeners. Game.giveRewardCredits acts as a one-shot request: it is consumed by the
 * first finished video that sees it.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded videos and interstitials. A finished video gives credits when Game.giveRewardCredits
/// asked for them, else the double reward in coins, and raises OnRewarded with the amount.
/// </summary>
public class AdsManager : MonoBehaviour
{
    /// <summary>
    /// The first instance is kept across scene loads; any later copy destroys itself in Awake.
    /// </summary>
    public static AdsManager instance = null;
    public static event Action<int> OnRewarded;

    public string gameId = "1000000";
    public string rewardedPlacement = "rewardedVideo";
    public string interstitialPlacement = "video";
    public int rewardCredits = 5;
    public int rewardCoins = 100;

    public bool rewardVideoReady
    {
        get { return Advertisement.IsReady(rewardedPlacement); }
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

    void Start()
    {
        Advertisement.Initialize(gameId);
    }

    public void ShowRewardVideo()
    {
        Advertisement.Show(rewardedPlacement, new ShowOptions { resultCallback = OnRewardVideoResult });
    }

    public void ShowInterstitial()
    {
        if (Advertisement.IsReady(interstitialPlacement))
            Advertisement.Show(interstitialPlacement);
    }

    void OnRewardVideoResult(ShowResult result)
    {
        Debug.Log("Reward video " + result);
        // A skipped or failed video pays nothing and leaves giveRewardCredits set for the next
        // finished one.
        if (result != ShowResult.Finished)
            return;
        int amount;
        if (Game.giveRewardCredits)
        {
            // Clearing the flag makes one request pay credits once: 5 credits by default,
            // otherwise 100 coins.
            Game.giveRewardCredits = false;
            amount = rewardCredits;
            CurrencyManager.instance.AddCredits(amount);
        }
        else
        {
            amount = rewardCoins;
            CurrencyManager.instance.AddCoins(amount);
        }
        if (OnRewarded != null)
            OnRewarded(amount);
    }
}
