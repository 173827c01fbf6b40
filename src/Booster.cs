/*
 * A serializable count of one wild card type that prints as, for example, "InstantWin x3".
 */
using System;

[Serializable]
public class Booster
{
    public WildCardType type;
    public int count;

    public Booster(WildCardType type, int count)
    {
        this.type = type;
        this.count = count;
    }

    public override string ToString()
    {
        return type + " x" + count;
    }
}
