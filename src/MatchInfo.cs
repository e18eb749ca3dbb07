/*
 * A serializable pair of a match name and its integer bet, listed in Config.MatchInfos.
 */
using System;

[Serializable]
public class MatchInfo
{
    public string Name;
    public int Bet;
}
