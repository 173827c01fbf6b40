/*
 * Checks the Facebook side of the game: login-time lookups of deep-link requests, inviting
 * friends, sharing links and screenshots, opponent notifications, event logging and the friends
 * list. Most tests launch through LaunchOnFacebook with the stored login type set to Facebook.
 * They then read FB.posts, FB.loggedEvents and the printed output to see what reached the Facebook
 * layer.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class FacebookTests : GameTest
{
    void LaunchOnFacebook(RuntimePlatform platform = RuntimePlatform.Android)
    {
        // Set before Launch so the game starts as a Facebook user rather than a guest; the
        // two-second wait gives the login time to finish.
        PreferenceManager.loginType = "Facebook";
        Launch(platform: platform);
        Do("wait 2");
    }

    [Fact]
    public void AfterAFacebookLoginTheDeepLinksLastThreeRequestsAreLookedUpAndThePictureFetched()
    {
        LaunchOnFacebook();
        Assert.Contains("invitationCallback {\"id\":\"5554_100001\"", Output);
        Assert.Contains("invitationCallback {\"id\":\"5552_100001\"", Output);
        // Only the newer requests are looked up, and 5551 is not among them.
        Assert.DoesNotContain("5551_100001", Output);
        Assert.Equal(0, FacebookManager.instance.profilePic.width);

        string graph = Path.Combine(dataPath, "graph.json");
        // Copies the bundled graph fixture with the ids 5551 and 5552 removed from its
        // URL-encoded, comma-separated list, and points FB_GRAPH at the copy for the next launch.
        File.WriteAllText(graph, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json")).Replace("5551%2C5552%2C", ""));
        Environment.SetEnvironmentVariable("FB_GRAPH", graph);
        LaunchOnFacebook();
        // Searching only after the last REQIDS mark limits the check to the second launch, where
        // 5553 is now among the requests looked up.
        Assert.Contains("invitationCallback {\"id\":\"5553_100001\"", Output.Substring(Output.LastIndexOf("REQIDS")));
        Assert.DoesNotContain("does not exist", Output);
    }

    [Fact]
    public void InvitingNeedsAFriendAndWithTheOfferGivesFiveCredits()
    {
        LaunchOnFacebook(RuntimePlatform.WebGLPlayer);
        // Leaves 1 credit, below the 2 that one card costs, so on the web Yes on the
        // out-of-credits dialog leads to the invite screen.
        CurrencyManager.instance.SubtractCredits(19);
        Do("GameManager.SelectNumberOfCards 1", "DialogBox.Yes", "wait 1");
        Assert.Equal(InGameState.InviteScreen, manager.currentGameState);
        Assert.Equal(new[] { "Priya", "Tomas", "Zoe" }, Enumerable.Range(0, 3).Select(i => manager.uiInvitePanel.grid.transform.GetChild(i).GetComponent<UILabel>().text));
        Do("FacebookManager.InviteNow");
        Assert.Contains("Select at least one friend", Output);
        // Yes dismisses the warning; friends 0 and 2 map to inv-1 and inv-3, and the last Yes
        // answers the reward dialog, taking credits from 1 to 6.
        Do("DialogBox.Yes", "uiInvitePanel.SelectFriend 0", "uiInvitePanel.SelectFriend 2", "FacebookManager.InviteNow", "wait 1", "DialogBox.Yes", "wait 1");
        Assert.Contains("REQUEST Come Play Bingo with me to: inv-1,inv-3", FB.posts);
        Assert.Equal(6, CurrencyManager.instance.Credits);
        Assert.False(manager.uiInvitePanel.gameObject.activeSelf);
        // A second invite, made without the offer, rebuilds the grid rather than adding to it, so
        // it still holds three friends.
        Do("FacebookManager.Invite", "wait 1", "uiInvitePanel.SelectFriend 1", "FacebookManager.InviteNow", "wait 1");
        Assert.Equal(3, manager.uiInvitePanel.grid.transform.childCount);
        Assert.Equal("REQUEST Come Play Bingo with me to: inv-2", FB.posts.Last());
        Do("FacebookManager.InviteWithFacebookDialog", "wait 1");
        // The Facebook dialog variant posts a request with no recipients listed.
        Assert.Contains("REQUEST Come Play Bingo with me to: ", FB.posts);
    }

    [Fact]
    public void ASharedLinkGivesFiveCreditsOnlyWhenOffered()
    {
        LaunchOnFacebook();
        Do("FacebookManager.Share", "wait 1");
        Assert.Contains("SHARE https://fb.me/bingo-game Bingo", FB.posts);
        // Without the offer, sharing posts the link but opens no dialog.
        Assert.False(DialogBox.showingDialog);
        Game.giveRewardCredits = true;
        Do("FacebookManager.Share", "wait 1", "DialogBox.Yes", "wait 1");
        Assert.Equal(25, CurrencyManager.instance.Credits);
    }

    [Fact]
    public void AScreenshotIsPostedFromTheScreenOnAndroidAndFromTheFileOnIOS()
    {
        Launch();
        Do("wait 2", "FacebookManager.ShareScreenshot", "wait 1");
        Assert.Matches(@"POST me/photos image=ScreenShot.png \(\d+ bytes\) message=Friends Check this new game out", FB.posts.Last());
        Assert.DoesNotContain("ReadPixels: the frame is still being drawn", Output);
        string fromTheScreen = FB.posts.Last();
        Launch(platform: RuntimePlatform.IPhonePlayer);
        Do("wait 2", "FacebookManager.ShareScreenshot", "wait 1");
        // On iPhone the post is identical, byte count included, and the capture is also written to
        // Screenshot.png in the data folder.
        Assert.Equal(fromTheScreen, FB.posts.Last());
        Assert.True(File.Exists(Path.Combine(dataPath, "Screenshot.png")));
    }

    [Fact]
    public void AnOpponentIsNotifiedButNeverTwiceInARow()
    {
        LaunchOnFacebook();
        // Seeding Unity's random generator makes any random choice on the notification path repeat
        // from run to run.
        UnityEngine.Random.InitState(7);
        for (int i = 0; i < 4; i++)
            FacebookManager.instance.SendNotification(i % 2 == 0 ? "100002" : "100003", "Maya");
        // This fifth call repeats the last recipient, 100003, so only four of the five calls log a
        // notification.
        FacebookManager.instance.SendNotification("100003", "Leo");
        Do("wait 1");
        Assert.Equal(4, Output.Split("SendNotification : ").Length - 1);
        Assert.Contains(FB.posts, p => p.StartsWith("POST 100002/notifications"));
    }

    [Fact]
    public void EventsReachFacebookOnceItIsInitialised()
    {
        Launch();
        FacebookManager.instance.LogEvent("Plain");
        FacebookManager.instance.LogEvent("WithValues", new System.Collections.Generic.Dictionary<string, object>() { { "Count", 2 } });
        // Parameters are recorded as name=value after the event name.
        Assert.Equal(new[] { "Plain", "WithValues Count=2" }, FB.loggedEvents);
        // Once FB is reset, events logged afterwards are not recorded at all.
        FB.Reset();
        FacebookManager.instance.LogEvent("Lost");
        Assert.Empty(FB.loggedEvents);
    }

    [Fact]
    public void FriendsWhoPlayAreListedAndOpenAfterARoundWithOne()
    {
        LaunchOnFacebook();
        // The callback prints the looked-up name, which is checked after the round.
        FacebookManager.instance.GetUserNameFromID("100002", r => Debug.Log("user " + r.ResultDictionary["name"]));
        StartRound(1);
        Do("key Escape", "GameManager.QuitGame", "DialogBox.Yes", "wait 2");
        Assert.Contains("user Maya Chen", Output);
        // Leaving a round with a friend who plays opens the friends panel, listing three friends
        // with Maya Chen first.
        Assert.Equal(InGameState.FriendsPanel, manager.currentGameState);
        Assert.Equal("Maya Chen", manager.uiFriendsPanel.grid.transform.GetChild(0).GetComponent<UILabel>().text);
        Assert.Equal(3, manager.uiFriendsPanel.grid.transform.childCount);
    }
}
