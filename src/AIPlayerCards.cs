using System;

/// <summary>
/// An AI seat's cards, as the master client shares them with the room.
/// </summary>
[Serializable]
public class AIPlayerCards
{
    public string aiPlayerPlayfabID;
    public AICardData[] cards;
}
