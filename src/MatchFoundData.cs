/*
 * Payload classes for a found match and a match start. Each derives from SmartfoxData, whose
 * ToString serializes the object to JSON with Newtonsoft.Json, so printing one shows all its
 * fields.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class SmartfoxData
{
    public SmartfoxData() {}

    public override string ToString() {
        return JsonConvert.SerializeObject(this);
    }
}

[Serializable]
public class MatchFoundData : SmartfoxData{
	public User[] matchedUsers;
	public MatchFoundData() : base(){}
}

[Serializable]
public class StartMatchData : SmartfoxData{
	public CSPlayer[] matchPlayers;
	public int activePlayer;
	public StartMatchData() : base(){}
}

[Serializable]
public class CSPlayer : SmartfoxData{
	public string id;
	public int side;
	public int color;
	public int coinType;
	public string userJson;
	public CSPlayer() : base(){}
}
