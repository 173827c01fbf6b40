/*
 * Exercises a round from buying cards to the result screen: credit charges, the out-of-credits
 * offer, the online room with its AI players, and card layout and swapping. It also covers
 * daubing, bingos, winning and losing, standings and the start-up timeout. StartRound and
 * PlayToTheEnd from GameTest do the buying and playing. manager.spawnedBalls, indexed by ball
 * number minus one, tells which numbers have been drawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
    [Fact]
    public void BuyingCardsTakesTwoCreditsEachOncePerRound()
    {
        Launch();
        // The second selection in the same round is ignored, so only the 3 cards are charged: 20
        // minus 6 leaves 14 credits.
        Do("wait 2", "GameManager.SelectNumberOfCards 3", "GameManager.SelectNumberOfCards 2", "wait 1");
        Assert.Equal(14, CurrencyManager.instance.Credits);
        Assert.Equal(1, PlayFabManager.instance.gamesPlayed);
        Assert.Equal(3, PlayFabManager.instance.cardsPlayed);
        Assert.Contains("[Loading] Playing with 3 Cards", Output);
    }

    [Fact]
    public void TooFewCreditsOffersAVideoOnMobileAndAnInviteElsewhere()
    {
        Launch();
        Do("wait 2");
        // Leaves 5 credits, one short of the 6 that three cards cost, so the purchase is refused
        // and nothing is charged.
        CurrencyManager.instance.SubtractCredits(15);
        Do("GameManager.SelectNumberOfCards 3");
        Assert.Contains("Looks like you ran out of Credits", Output);
        Assert.Equal(5, CurrencyManager.instance.Credits);
        Assert.False(manager.didSelectCards);

        // On the web the same shortfall gives the coins message instead of the video offer.
        Launch(platform: RuntimePlatform.WebGLPlayer);
        Do("wait 2");
        CurrencyManager.instance.SubtractCredits(15);
        Do("GameManager.SelectNumberOfCards 3");
        Assert.Contains("Looks like you ran out of coins", Output);
    }

    [Fact]
    public void OnlineTheMasterFillsTheRoomCountsDownLocksItAndDrawsBalls()
    {
        Launch(online: true);
        StartRound(2);
        Assert.Equal(6, manager.players.Count);
        // Of the six players, each of the five AI holds cards.
        Assert.Equal(5, manager.players.Count(p => p.playerType == PlayerType.AI && p.aiPlayerCards.cards.Length > 0));
        Assert.Contains("Game starts in 2\nRoom locked", Output);
        Assert.False(PhotonNetwork.room.IsOpen);
        Assert.Equal("Maya", manager.players.Find(p => p.playfabID == "AI000001").nameLabel.text);
        Do("wait 10");
        Assert.InRange(manager.spawnedBalls.Count(b => b), 3, 4);
    }

    [Fact]
    public void ThreeCardsSwapByButtonAndSwipeOnAPhoneAndByWheelOnTheWeb()
    {
        Launch();
        StartRound(3);
        Assert.True(manager.boardSwapButton.activeSelf);
        Vector3 top = manager.cards[0].transform.localPosition;
        // Toggling moves the bottom card into the top position; swiping down restores the order.
        Do("GameManager.ToggleCardsPosition", "wait 1");
        Assert.Equal(top, manager.cards[2].transform.localPosition);
        Do("swipe down", "wait 1");
        Assert.Equal(top, manager.cards[0].transform.localPosition);

        Launch(platform: RuntimePlatform.WebGLPlayer);
        StartRound(3);
        // On the web the mouse wheel does the same: scrolling 1 swaps and -1 swaps back.
        Do("scroll 1", "wait 1");
        Assert.Equal(top, manager.cards[2].transform.localPosition);
        Do("scroll -1", "wait 1");
        Assert.Equal(top, manager.cards[0].transform.localPosition);
    }

    [Fact]
    public void OnATabletTwoCardsTakeTheTabletSlotsAndDoNotSwap()
    {
        Launch(tablet: true);
        StartRound(2);
        Assert.False(manager.boardSwapButton.activeSelf);
        Assert.Equal(manager.cardTwoTabPositions.positions[1].localPosition, manager.cards[1].transform.localPosition);
        // Neither the button command nor a swipe moves the cards on a tablet.
        Do("GameManager.ToggleCardsPosition", "swipe up", "wait 1");
        Assert.Equal(manager.cardTwoTabPositions.positions[1].localPosition, manager.cards[1].transform.localPosition);
    }

    [Fact]
    public void OnlyADrawnNumberIsDaubedAndEachDaubEarnsAStar()
    {
        Launch();
        StartRound(1);
        Card card = manager.cards[0];
        // Picks a cell whose number has not been drawn, skipping cell 12, the centre of the 25.
        int undrawn = Enumerable.Range(0, 25).First(i => i != 12 && !manager.spawnedBalls[card.numbers[i] - 1]);
        Do("Card_1.TapCell " + undrawn);
        Assert.False(card.daubed[undrawn]);
        Assert.Contains("cannot be daubed", Output);
        // ShowBall draws the number, after which the same tap daubs the cell and plays the first
        // star.
        manager.ballSpawner.ShowBall(card.numbers[undrawn]);
        Do("Card_1.TapCell " + undrawn, "wait 1");
        Assert.True(card.daubed[undrawn]);
        Assert.True(manager.star1Clip.activeSelf);
    }

    [Fact]
    public void OnlineALineReportsTheCardsBingoOnceAndRanksThePlayer()
    {
        Launch(online: true);
        StartRound(2);
        Card card = manager.cards[0];
        // Cells 0 to 5 are each drawn and daubed, yet only one bingo is counted for them.
        foreach (int i in new[] { 0, 1, 2, 3, 4, 5 })
        {
            manager.ballSpawner.ShowBall(card.numbers[i]);
            Do("Card_1.TapCell " + i);
        }
        Do("wait 1");
        Assert.Equal(1, manager.localPlayer.totalBingos);
        Assert.Equal(manager.winners.IndexOf(manager.localPlayer) + 1, manager.localPlayer.earnedRank);
        Assert.StartsWith("#", manager.localPlayer.rankLabel.text);
    }

    [Fact]
    public void CompletingEveryCardFirstWinsAndSettlesTheRound()
    {
        Launch();
        Do("wait 2");
        // Limits the AI ids to one before the round is bought.
        PhotonManager.instance.aiPlayFabIDs = new[] { "AI000004" };
        StartRound(1);
        PlayToTheEnd();
        Assert.True(manager.uiGameOverScreen.gameObject.activeSelf);
        Assert.Equal("BINGO! YOU WON", manager.uiGameOverScreen.resultLabel.text);
        Assert.Equal("#" + (manager.winners.IndexOf(manager.localPlayer) + 1), manager.localPlayer.rankLabel.text);
        // Winning gives 100 XP and takes coins from 500 to 600; the XP label shows 2, and credits
        // end at 20 after the 2 paid for the card.
        Assert.Equal(1, PlayFabManager.instance.wins);
        Assert.Equal(100, PlayFabManager.instance.playerXP);
        Assert.Equal(600, CurrencyManager.instance.Coins);
        Assert.Equal("2", manager.xpLabel.text);
        Assert.Equal(18 + 2, CurrencyManager.instance.Credits);
    }

    [Fact]
    public void WhenTheWinnerListFillsFirstThePlayerLoses()
    {
        Launch();
        StartRound(1);
        // Without daubing, the three winner places fill and the round ends as a loss; a loss earns
        // 20 XP and no coins.
        Do("wait 300");
        Assert.Equal(InGameState.ResultScreen, manager.currentGameState);
        Assert.Equal("YOU LOST", manager.uiGameOverScreen.resultLabel.text);
        Assert.Equal(3, manager.winners.Count);
        Assert.Equal(20, PlayFabManager.instance.playerXP);
        Assert.Equal(500, CurrencyManager.instance.Coins);
    }

    [Fact]
    public void StandingsToggleOnlyDuringPlay()
    {
        Launch();
        Do("wait 2", "GameManager.ToggleStandingScreen");
        // Before play the toggle has no effect; a round starts the panel at -2, and toggling lifts
        // it to 2.
        Assert.Equal(0, manager.standingScreenUIPanel.sortingOrder);
        StartRound(1);
        Assert.Equal(-2, manager.standingScreenUIPanel.sortingOrder);
        Do("GameManager.ToggleStandingScreen", "wait 1");
        Assert.Equal(2, manager.standingScreenUIPanel.sortingOrder);
    }

    [Fact]
    public void ARoundThatNeverStartsDisconnectsAfterThirtySeconds()
    {
        Launch(online: true);
        Do("wait 2", "GameManager.SelectNumberOfCards 1", "wait 1.5");
        // Stopping the manager's coroutines keeps the round from starting, so after 30 seconds the
        // game disconnects with a message.
        manager.StopAllCoroutines();
        Do("wait 30");
        Assert.Contains("Disconnecting because game did not start in time", Output);
        Assert.Contains("The game could not start", Output);
        Assert.False(PhotonNetwork.connected);
    }
}
