using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One bingo card: 25 cells row by row, column B holding 1-15 up to column O holding 61-75, with a
/// free centre. A cell is daubed when tapped after its ball was drawn, or by a wild card.
/// </summary>
public class Card : MonoBehaviour
{
    public UILabel[] cellLabels;
    public UI2DSprite[] cellSprites;
    public Sprite daubSprite;
    public int coinRewardAmount = 50;

    [HideInInspector] public int[] numbers;
    [HideInInspector] public bool[] daubed;
    [HideInInspector] public bool doublePayout;
    bool reportedBingo;

    const int FREE_CELL = 12;

    public void Init()
    {
        numbers = DealNumbers();
        daubed = new bool[25];
        daubed[FREE_CELL] = true;
        for (int i = 0; i < 25; i++)
        {
            cellLabels[i].text = i == FREE_CELL ? "FREE" : numbers[i].ToString();
            cellSprites[i].sprite2D = i == FREE_CELL ? daubSprite : null;
        }
    }

    /// <summary>
    /// Each column gets five different numbers of its fifteen; the centre holds 0.
    /// </summary>
    public static int[] DealNumbers()
    {
        int[] dealt = new int[25];
        for (int column = 0; column < 5; column++)
        {
            List<int> pool = new List<int>();
            for (int n = column * 15 + 1; n <= column * 15 + 15; n++)
                pool.Add(n);
            for (int row = 0; row < 5; row++)
            {
                int pick = Random.Range(0, pool.Count);
                dealt[row * 5 + column] = pool[pick];
                pool.RemoveAt(pick);
            }
        }
        dealt[FREE_CELL] = 0;
        return dealt;
    }

    /// <summary>
    /// A tap on cell 0 to 24, row by row. Only a drawn number is daubed, and each daub earns a star.
    /// </summary>
    public void TapCell(int cell)
    {
        if (daubed[cell] || !GameManager.instance.spawnedBalls[numbers[cell] - 1])
        {
            Debug.Log(name + ": " + numbers[cell] + " cannot be daubed");
            return;
        }
        Daub(cell, daubSprite);
        GameManager.instance.HandleStars();
    }

    /// <summary>
    /// Daubs one random cell not yet daubed with the wild cell sprite, then does what the type says.
    /// </summary>
    public void GiveRandomWildCard(WildCardType type)
    {
        List<int> open = new List<int>();
        for (int i = 0; i < 25; i++)
            if (!daubed[i])
                open.Add(i);
        if (open.Count == 0)
            return;
        Daub(open[Random.Range(0, open.Count)], GameManager.instance.GetWildCardCellSprite());
        switch (type)
        {
            case WildCardType.InstantWin:
                ReportBingo();
                break;
            case WildCardType.DoublePayout:
                doublePayout = true;
                break;
            case WildCardType.CoinReward:
                CurrencyManager.instance.AddCoins(coinRewardAmount);
                break;
        }
    }

    void Daub(int cell, Sprite sprite)
    {
        daubed[cell] = true;
        cellSprites[cell].sprite2D = sprite;
        Debug.Log(name + " daubed " + numbers[cell]);
        if (HasBingo(daubed))
            ReportBingo();
    }

    /// <summary>
    /// A card reports one bingo, however many lines it completes.
    /// </summary>
    void ReportBingo()
    {
        if (reportedBingo)
            return;
        reportedBingo = true;
        Debug.Log(name + " BINGO!");
        GameManager.instance.PlayerReportWin();
    }

    /// <summary>
    /// True when a row, a column or a diagonal is fully daubed.
    /// </summary>
    public static bool HasBingo(bool[] daubed)
    {
        bool diagonal = true, antiDiagonal = true;
        for (int i = 0; i < 5; i++)
        {
            bool row = true, column = true;
            for (int j = 0; j < 5; j++)
            {
                row &= daubed[i * 5 + j];
                column &= daubed[j * 5 + i];
            }
            if (row || column)
                return true;
            diagonal &= daubed[i * 5 + i];
            antiDiagonal &= daubed[i * 5 + 4 - i];
        }
        return diagonal || antiDiagonal;
    }
}
