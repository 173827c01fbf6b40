/*
 * Drives the reward and ad flows through the GameTest host commands: each test launches the game,
 * plays or abandons a round or spends credits, then checks panels, balances and printed output.
 * BackAtTheMenuAfterARound is the shared setup that returns from a started round to the menu,
 * where the double-reward offer appears.
 */
using NiobiumStudios;
using UnityEngine.Advertisements;
using Xunit;

public class AdsTests : GameTest
{
    /// <summary>A round played and abandoned brings the menu back with the offer due.</summary>
    void BackAtTheMenuAfterARound()
    {
        Launch();
        StartRound(1);
        // Escape pauses, QuitGame asks to abandon and Yes confirms; the two-second wait lets the
        // scene reload to the menu before any panel is checked.
        Do("key Escape", "GameManager.QuitGame", "DialogBox.Yes", "wait 2");
    }

    [Fact]
    public void AfterARoundTheMenuOffersTheDoubleRewardWhichPaysWhenTheVideoEnds()
    {
        BackAtTheMenuAfterARound();
        Assert.True(manager.doubleRewardPanel.activeSelf);
        Do("GameManager.GetDoubleReward", "wait 1");
        // Coins stand at 500 for a new player, so 600 shows the reward was paid once the video
        // finished.
        Assert.Equal(600, CurrencyManager.instance.Coins);
        Assert.Contains("FB.LogAppEvent OnWatchedRewardVideo", Output);
    }

    [Fact]
    public void DecliningTheOfferClosesItAndTheNextOfferWaitsFiveMinutes()
    {
        BackAtTheMenuAfterARound();
        Do("GameManager.HideDoubleRewardPanel", "wait 1");
        Assert.False(manager.doubleRewardPanel.activeSelf);
        StartRound(1);
        Do("key Escape", "GameManager.QuitGame", "DialogBox.Yes", "wait 2");
        // The second return comes seconds after the decline, so the offer stays closed.
        Assert.False(manager.doubleRewardPanel.activeSelf);
    }

    [Fact]
    public void OutOfCreditsGetCreditsPlaysTheVideoForCreditsOrOpensTheStore()
    {
        Launch();
        Do("wait 2");
        CurrencyManager.instance.SubtractCredits(20);
        // Credits start at 20, so taking 20 leaves none and one card cannot be bought; Yes plays
        // the video, which pays 5 credits and leaves coins at 500.
        Do("GameManager.SelectNumberOfCards 1", "DialogBox.Yes", "wait 1");
        Assert.Equal(5, CurrencyManager.instance.Credits);
        Assert.Equal(500, CurrencyManager.instance.Coins);
        Assert.False(Game.giveRewardCredits);
        // After Advertisement.Reset, with credits back at 0, the same answer opens the store on
        // its credits tab.
        Advertisement.Reset();
        CurrencyManager.instance.SubtractCredits(5);
        Do("GameManager.SelectNumberOfCards 1", "DialogBox.Yes");
        Assert.Equal(InGameState.StoreScreen, manager.currentGameState);
        Assert.True(manager.uiStore.creditsTab.activeSelf);
    }

    [Fact]
    public void TheDailyRewardShowsUntilClaimedThatDay()
    {
        Launch();
        Do("wait 1");
        Assert.True(DailyRewardsInterface.instance.canvas.activeSelf);
        Do("DailyRewardsInterface.Claim");
        Assert.False(DailyRewardsInterface.instance.canvas.activeSelf);
        // Relaunching keeps this test's saved data, so the claim from the first launch still
        // counts for today.
        Launch();
        Do("wait 1");
        Assert.Contains("Daily reward already claimed today", Output);
        Assert.False(DailyRewardsInterface.instance.canvas.activeSelf);
    }
}
