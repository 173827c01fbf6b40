using System;
using System.Collections.Generic;

/// <summary>
/// The player's boosters by type, kept in the player's PlayFab data as JSON.
/// </summary>
[Serializable]
public class BoostersData
{
    public List<Booster> boosters = new List<Booster>();
}
