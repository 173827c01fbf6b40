/*
 * Checks the game's PlayFab account handling: Facebook login, reading stored stats and currencies
 * back, a failed Facebook link, the gift notice and opponent lookups. Tests subscribe to
 * PlayFabManager's static events before Launch so that callbacks raised during start-up are
 * caught. They then call LoadPlayerData to read back what the server holds.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

public class PlayFabTests : GameTest
{
    [Fact]
    public void AFacebookAccountLogsInThroughFacebookAndStoresItsProfile()
    {
        PreferenceManager.loginType = "Facebook";
        List<string> logins = new List<string>();
        // Subscribed before Launch so the login during start-up is recorded; isNew is True for a
        // first login.
        PlayFabManager.OnLoginSuccess += (id, type, isNew) => logins.Add(type + " " + isNew);
        Launch();
        Do("wait 2");
        Assert.Equal(new[] { "Facebook True" }, logins);
        Assert.Equal("Alex", PlayFabManager.instance.playerTitleDataName);
        Assert.Equal("100001", FacebookManager.instance.facebookID);
        PlayFabManager.instance.LoadPlayerData();
        Do("wait 1");
        Assert.Equal(500, CurrencyManager.instance.Coins);
        Assert.False(manager.linkFacebookButton.activeSelf);
    }

    [Fact]
    public void WhatTheGameStoresIsReadBackFromTheServer()
    {
        Launch();
        Do("wait 2", "GameManager.SelectNumberOfCards 2", "wait 1");
        // Zeroing the local counters proves the values shown come from the server read, not from
        // memory.
        PlayFabManager.instance.gamesPlayed = PlayFabManager.instance.cardsPlayed = 0;
        PlayFabManager.instance.LoadPlayerData();
        Do("wait 1", "GameManager.ShowPlayerStatsScreen");
        Assert.Equal("1", manager.gamesPlayedStatLabel.text);
        Assert.Equal("2", manager.cardsPlayedStatLabel.text);
        // 20 starting credits less 2 for each of the 2 cards leaves 16.
        Assert.Equal(16, CurrencyManager.instance.Credits);
    }

    [Fact]
    public void LinkingAFacebookAccountThatAnotherAccountHoldsFails()
    {
        Launch();
        Do("wait 2");
        // Creates an account for Facebook user 100001, then logs back in by device id, so linking
        // that Facebook account finds it already held.
        PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = "EAAB-local-token-100001", CreateAccount = true }, r => { }, e => { });
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier }, r => { }, e => { });
        Do("GameManager.LinkFacebook", "wait 1");
        Assert.Contains("Could not link your Facebook account. LinkedAccountAlreadyClaimed", Output);
        Assert.Equal("Guest", PreferenceManager.loginType);
        Assert.True(manager.linkFacebookButton.activeSelf);
    }

    [Fact]
    public void AGiftShowsOnceTwoSecondsAfterTheMenuAndIsCleared()
    {
        Launch(online: true);
        // The gift is stored and the data reloaded at 0.5 seconds; at 2.5 seconds the panel is
        // still hidden, and by 4.0 it shows.
        Do("wait 0.5", "PlayFabManager.UpdateUserData RewardedFrom Maya Public", "PlayFabManager.LoadPlayerData", "wait 2");
        Assert.False(manager.giftRecievedPanel.activeSelf);
        Do("wait 1.5");
        Assert.True(manager.giftRecievedPanel.activeSelf);
        Assert.Equal(InGameState.RecievedGiftScreen, manager.currentGameState);
        Assert.StartsWith("Maya Gifted you 5 Credits", manager.giftRecievedPanelText.text);
        Do("key Escape");
        Assert.Equal(InGameState.CardSelection, manager.currentGameState);
        // Reloading confirms the gift was cleared on the server after it was shown.
        PlayFabManager.instance.LoadPlayerData();
        Do("wait 1");
        Assert.Equal("", PlayFabManager.instance.titleDataRewardedFrom);
    }

    [Fact]
    public void OpponentsAreLookedUpAndAnUnknownIdKeepsAPlainName()
    {
        List<string> fetched = new List<string>();
        PlayFabManager.OnFetchedOpponentFacebookIDEvent += (ok, fbID, name, id) => fetched.Add(ok + " " + fbID + " " + name + " " + id);
        Launch();
        StartRound(1);
        // An id with no account, added as an AI player, fails the lookup and keeps the plain name
        // Guest.
        manager.CreatePlayerObject("NOBODY", PlayerType.AI);
        Do("wait 1");
        Assert.Contains("True 100002 Maya AI000001", fetched);
        // Sam has no Facebook id, so that field is empty, but the lookup still succeeds.
        Assert.Contains("True  Sam AI000004", fetched);
        Assert.Contains("False   NOBODY", fetched);
        Assert.Equal("Guest", manager.players.Find(p => p.playfabID == "NOBODY").nameLabel.text);
        Assert.True(PlayFabManager.instance.showFrinedsDialogAfterGame);
    }
}
