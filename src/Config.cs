/*
 * Holds settings as public fields on a serializable class so a serializer can fill it, with the
 * match options as an array of MatchInfo name and bet pairs.
 */
using System;

[Serializable]
public class Config
{
    public int MinVersion;
    public int AvailableUpdateVersion;
    public int VideoAdReward;
    public int ShareReward;
    public int GenericShareReward;
    public int MaxShareRewardsPerDay;
    public string ShareTitle;
    public string ShareMessage;
    public string WinScreenShareTitle;
    public string WinScreenShareMessage;
    public string ShareLink;
    public int MatchmakingTimeout;
    public MatchInfo[] MatchInfos;
    public string PlayStoreUrl;
    public string Sfs2xHost;
    public string Sfs2xZone;
    public int Sfs2xConnectionRetryTimeout;
    public int PingInterval;
    public int MaxPongDelay;
}
