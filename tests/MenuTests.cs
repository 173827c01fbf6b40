/*
 * Covers menu-level behaviour: pausing, abandoning a round, Escape handling, the store, linking
 * Facebook from the tournament dialog, sound settings, the rating prompt and the long-pause
 * reload. Each test launches to card selection, issues host commands, and checks
 * manager.currentGameState along with which screens are active. Several tests rely on saved data
 * surviving a relaunch within the same test.
 */
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void PauseShowsItsScreenAndResumeRestoresTheState()
    {
        Launch();
        StartRound(1);
        Do("key Escape");
        Assert.True(manager.pauseScreen.activeSelf);
        Assert.Equal(InGameState.PauseScreen, manager.currentGameState);
        Do("GameManager.ResumeGame");
        Assert.False(manager.pauseScreen.activeSelf);
        Assert.Equal(InGameState.GameScene, manager.currentGameState);
    }

    [Fact]
    public void AbandoningARoundReloadsTheSceneKeepsTheManagersAndShowsAnAd()
    {
        Launch();
        StartRound(1);
        GameManager first = manager;
        PlayFabManager playFab = PlayFabManager.instance;
        // No cancels the abandon, which is still logged to Facebook as QuitGame Canceled.
        Do("key Escape", "GameManager.QuitGame", "DialogBox.No");
        Assert.Contains("Are you sure you want to abandon the game?", Output);
        Assert.Contains(FB.loggedEvents, e => e.StartsWith("QuitGame Canceled"));
        Do("GameManager.QuitGame", "DialogBox.Yes", "wait 2");
        // Unity's == treats a destroyed object as null, so this shows the reload destroyed the old
        // GameManager, which Assert.Null would not detect.
        Assert.True(first == null);
        Assert.NotNull(manager);
        // PlayFabManager is the same instance after the reload, unlike GameManager.
        Assert.Same(playFab, PlayFabManager.instance);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
        Assert.Contains("Ad: showing video", Output);
        Assert.False(manager.didSelectCards);
    }

    [Fact]
    public void EscapeClosesADialogFirstThenActsOnTheScreenShown()
    {
        Launch();
        // QuitGame on the stats screen opens a dialog; the first Escape only closes it, leaving
        // the stats screen up.
        Do("wait 2", "GameManager.ShowPlayerStatsScreen", "GameManager.QuitGame", "key Escape");
        Assert.False(DialogBox.showingDialog);
        Assert.Equal(InGameState.StatsScreen, manager.currentGameState);
        Do("key Escape");
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
        Do("GameManager.ShowWinPatternsScreen", "key Escape");
        Assert.False(manager.winPatternScreen.activeSelf);
        // Escape closes the store opened from the menu and returns to card selection.
        Do("GameManager.OpenStore 2", "key Escape");
        Assert.False(manager.uiStore.gameObject.activeSelf);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
    }

    [Fact]
    public void TheStoreOpensTheAskedTabAndClosesToTheStateItWasOpenedFrom()
    {
        Launch();
        // OpenStore 1 selects the coins tab.
        Do("wait 2", "GameManager.OpenStore 1");
        Assert.Equal(InGameState.StoreScreen, manager.currentGameState);
        Assert.True(manager.uiStore.coinsTab.activeSelf);
        Assert.False(manager.uiStore.creditsTab.activeSelf);
        Do("uiStore.CloseStore");
        Assert.False(manager.uiStore.gameObject.activeSelf);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
    }

    [Fact]
    public void AGuestLinksFacebookFromTheTournamentDialogThenSeesTheTournament()
    {
        Launch();
        Do("wait 2", "GameManager.ShowTournamentPanel");
        // As a guest the panel stays hidden and a link dialog is shown instead.
        Assert.False(manager.tournamentPanel.activeSelf);
        Assert.Contains("Link your facebook account", Output);
        Do("DialogBox.Yes", "wait 1");
        Assert.Equal("Facebook", PreferenceManager.loginType);
        Assert.False(manager.linkFacebookButton.activeSelf);
        Do("GameManager.ShowTournamentPanel");
        Assert.True(manager.tournamentPanel.activeSelf);
        Assert.Equal(InGameState.TournamentScreen, manager.currentGameState);
        Do("key Escape");
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
    }

    [Fact]
    public void MusicAndEffectsSettingsFlipLastToTheNextStartAndTheirSpritesFollow()
    {
        Launch();
        Do("wait 2", "GameManager.ToggleMusic", "GameManager.ToggleFX");
        Assert.False(PreferenceManager.isMusicEnabled);
        Assert.Same(manager.settingsSoundOffSprite, manager.settingsMusicToggleSprite.sprite2D);
        Assert.Same(manager.settingsFxOffSprite, manager.settingsFxToggleSprite.sprite2D);
        // The relaunch reads the saved settings, so both stay off and the music sprite still shows
        // off.
        Launch();
        Do("wait 1");
        Assert.False(PreferenceManager.isSFXEnabled);
        Assert.Same(manager.settingsSoundOffSprite, manager.settingsMusicToggleSprite.sprite2D);
        Do("GameManager.ToggleMusic");
        Assert.True(PreferenceManager.isMusicEnabled);
    }

    [Fact]
    public void RatingFromTheFifthLaunchUntilRatedLaterStartsTheCountAgain()
    {
        for (int launch = 1; launch <= 4; launch++)
        {
            Launch();
            Do("wait 3");
        }
        Assert.DoesNotContain("please take a moment to Rate us", Output);
        Launch();
        Do("wait 3", "DialogBox.No");
        Assert.Contains("please take a moment to Rate us", Output);
        // Answering No resets the launch count to 0, so five more launches pass before the prompt
        // shows again.
        Assert.Equal(0, PreferenceManager.launchCount);
        for (int launch = 1; launch <= 5; launch++)
        {
            Launch();
            Do("wait 3");
        }
        Do("DialogBox.Yes", "GameManager.MoreGames");
        Assert.True(PreferenceManager.didRate);
        // On Android, Yes opens the Play store page and MoreGames opens the developer page.
        Assert.Contains("Application.OpenURL http://play.google.com/store/apps/details?id=com.example.bingo", Output);
        Assert.Contains("Application.OpenURL https://play.google.com/store/apps/dev?id=0000000000", Output);
    }

    [Fact]
    public void APauseOfOverThirtySecondsInARoundReloadsTheScene()
    {
        Launch();
        StartRound(1);
        GameManager first = manager;
        // A 10-second pause keeps the same GameManager; a 31-second one passes the 30-second limit
        // and reloads to card selection.
        Do("pause", "wait 10", "resume", "wait 1");
        Assert.True(first == manager);
        Do("pause", "wait 31", "resume", "wait 2");
        Assert.True(first == null);
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
    }
}
