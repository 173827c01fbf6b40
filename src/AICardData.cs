using System;

/// <summary>
/// The 25 numbers of one card, row by row; the free centre holds 0.
/// </summary>
[Serializable]
public class AICardData
{
    public int[] numbers;
}
