/*
 * Wild card booster tests: a helper launches a round with a chosen booster list and earns three
 * stars by daubing three drawn numbers. The tests then check what using the wild card spends and
 * daubs and how the cooldown behaves, plus what each wild cell type does to coins, payout and
 * bingos.
 */
using System.Linq;
using Xunit;

public class WildCardTests : GameTest
{
    /// <summary>Starts a round holding only the given boosters, then daubs three drawn numbers.</summary>
    void EarnThreeStars(params Booster[] boosters)
    {
        Launch();
        Do("wait 2");
        // The booster list is replaced before StartRound so that the round sees only the given
        // boosters.
        PlayFabManager.instance.boostersData.boosters = boosters.ToList();
        StartRound(2);
        Card card = manager.cards[0];
        // Each of cells 0, 6 and 18 of the first card has its number shown as a ball first, so the
        // tap that follows counts as a daub.
        foreach (int i in new[] { 0, 6, 18 })
        {
            manager.ballSpawner.ShowBall(card.numbers[i]);
            Do("Card_1.TapCell " + i);
        }
        Do("wait 1.5");
    }

    /// <summary>
    /// Counts the true entries in daubed, so a card with three daubed cells returns 3.
    /// </summary>
    static int Daubs(Card card) { return card.daubed.Count(d => d); }

    [Fact]
    public void ThreeStarsShowTheWildCardWhichSpendsOneDaubsEveryCardThenCoolsDown()
    {
        EarnThreeStars(new Booster(WildCardType.SingleDaub, 2));
        Assert.True(manager.useWildCardSprite.gameObject.activeSelf);
        Assert.Equal("SingleDaubSprite", manager.useWildCardSprite.sprite2D.name);
        int[] before = manager.cards.Select(Daubs).ToArray();
        Do("GameManager.UseWildCard");
        // One use takes the booster's count from 2 to 1, and the label follows.
        Assert.Equal(1, PlayFabManager.instance.boostersData.boosters[0].count);
        Assert.Equal("1", manager.boostersLabel.text);
        // Each card gains exactly one daub, compared one by one against the counts taken before
        // the use.
        Assert.Equal(before.Select(n => n + 1), manager.cards.Select(Daubs));
        Assert.Contains(manager.cards[1].cellSprites, s => s.sprite2D == manager.SingleDaubCellSprite);
        Assert.False(manager.canUpdateWildCards);
        // The cooldown is still running at 10.5 seconds and has ended by 11.1 seconds.
        Do("wait 10.5");
        Assert.False(manager.canUpdateWildCards);
        Do("wait 0.6");
        Assert.True(manager.canUpdateWildCards);
    }

    [Fact]
    public void TheLastDoubleDaubDaubsTwiceThenStarsStopAndTheGetBoostersButtonShows()
    {
        // DoubleDaub holds its last charge and CoinReward has 0, so once it is spent no booster is
        // left to show.
        EarnThreeStars(new Booster(WildCardType.DoubleDaub, 1), new Booster(WildCardType.CoinReward, 0));
        int[] before = manager.cards.Select(Daubs).ToArray();
        Do("GameManager.UseWildCard", "wait 12");
        Assert.Equal(before.Select(n => n + 2), manager.cards.Select(Daubs));
        Assert.True(manager.getBoostersButton.activeSelf);
        Assert.False(manager.wildCardObjectsParent.activeSelf);
        Assert.False(manager.canUpdateWildCards);
    }

    [Fact]
    public void WildCellsDoWhatTheirTypeSays()
    {
        EarnThreeStars(new Booster(WildCardType.CoinReward, 1));
        Card card = manager.cards[1];
        card.GiveRandomWildCard(WildCardType.CoinReward);
        Do("wait 1");
        // The CoinReward cell is expected to bring the coins to 550 after a one-second wait.
        Assert.Equal(550, CurrencyManager.instance.Coins);
        card.GiveRandomWildCard(WildCardType.DoublePayout);
        Assert.True(card.doublePayout);
        card.GiveRandomWildCard(WildCardType.InstantWin);
        // Two InstantWin cells on the same card are expected to add up to one bingo.
        card.GiveRandomWildCard(WildCardType.InstantWin);
        Assert.Equal(1, manager.localPlayer.totalBingos);
        manager.cards[0].GiveRandomWildCard(WildCardType.InstantWin);
        Do("wait 1");
        Assert.Equal("BINGO! YOU WON", manager.uiGameOverScreen.resultLabel.text);
        // Winning adds 200 coins on top of the 550.
        Assert.Equal(550 + 200, CurrencyManager.instance.Coins);
    }
}
