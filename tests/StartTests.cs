/*
 * Launch-and-menu tests: each starts the game, advances time or sends input through Do, then
 * checks the log, the screen and GameManager state. Together they cover an offline start, an
 * online start that waits for the lobby, and the Escape quit dialog.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void OfflineStartShowsTheMenuWithTheNewAccountsBalances()
    {
        Launch(online: false);
        Do("wait 3");
        Assert.Contains("[Loading] Preparing the game...", Output);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
        Assert.True(manager.mainMenu.activeInHierarchy);
        Assert.False(DialogBox.showingLoadingScreen);
        // The labels must show a fresh account's balances: 500 coins, 20 credits, 10 boosters and
        // XP 1.
        Assert.Equal("500", manager.coinsLabel.text);
        Assert.Equal("20", manager.creditsLabel.text);
        Assert.Equal("10", manager.boostersLabel.text);
        Assert.Equal("1", manager.xpLabel.text);
    }

    [Fact]
    public void OnlineTheLoadingScreenStaysUntilTheLobby()
    {
        Launch(online: true);
        Assert.Contains("loadingLabel: Preparing the game...", Host.ScreenText());
        // At 0.9 seconds the loading screen is still up in Init, and by 1.9 seconds the lobby has
        // been joined and the menu has taken over.
        Do("wait 0.9");
        Assert.True(DialogBox.showingLoadingScreen);
        Assert.Equal(InGameState.Init, manager.currentGameState);
        Do("wait 1");
        Assert.Contains("Photon: OnJoinedLobby", Output);
        Assert.False(DialogBox.showingLoadingScreen);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
    }

    [Fact]
    public void EscapeAtTheMenuAsksToQuitNoGoesOnYesQuits()
    {
        Launch();
        Do("wait 1", "key Escape");
        Assert.True(DialogBox.showingDialog);
        Assert.Contains("Are you sure you want to quit the game?", Output);
        // Answering No closes the dialog and leaves the game in CardSelection.
        Assert.True(Do("DialogBox.No"));
        Assert.False(DialogBox.showingDialog);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
        Do("key Escape");
        // Yes is expected to make Do return false, with Application.Quit written to the log.
        Assert.False(Do("DialogBox.Yes"));
        Assert.Contains("Application.Quit", Output);
    }
}
