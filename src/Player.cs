/*
 * Holds one participant in a match: the user, board side, coin type, color, score, pocketed coins
 * and the striker spawned for them. It can be rebuilt from JSON and written back to JSON, with the
 * color stored as its index in Globals.TEAM_COLORS. SpawnStriker links the player, its
 * MatchController and the striker, and later coin settling uses that MatchController's board to
 * place the pocketed coins.
 */
using Facebook.MiniJSON;
using System.Collections.Generic;
using UnityEngine;

public class Player
{
    public User user;
    public int index;
    public bool isBot;
    public bool quit;
    public bool winner;

    public int side;

    public int score;
    public List<CoinController> coins;

    public StrikerController striker;
    public CoinController.CoinType coinType;
    public Color color;

    public int xpAddition = 0;

    public MatchController mc;

    public string socketId;

    public bool isTutorial;

    public bool localStriker;

    /// <summary>
    /// Board sides as ints; these values are what side holds and what the board uses to pick
    /// positions.
    /// </summary>
    public static class Side
    {
        public const int BOTTOM = 0;
        public const int RIGHT = 1;
        public const int TOP = 2;
        public const int LEFT = 3;
    }

    public Player(string json)
    {
        Init(false);

        Dictionary<string, object> dic = Json.Deserialize(json) as Dictionary<string, object>;
        side = int.Parse(dic["side"].ToString());
        coinType = (CoinController.CoinType)int.Parse(dic["coinType"].ToString());
        color = Globals.TEAM_COLORS[int.Parse(dic["color"].ToString())];
        user = new User(dic["user"].ToString());
    }

    public Player(bool isBot)
    {
        Init(isBot);
    }

    public Player(bool isBot, Color color)
    {
        Init(isBot);
        this.color = color;
    }

    private void Init(bool isBot)
    {
        this.isBot = isBot;

        // Gives every player a default User so user is never null before the real one is assigned.
        user = new User();
        coins = new List<CoinController>();
    }

    public void SpawnStriker(MatchController mc)
    {
        this.mc = mc;

        Vector3 pos = mc.bc.GetPositionForSide(side);
        Quaternion rot = mc.bc.GetCameraRotationForSide(side);
        GameObject striker = null;
        string prefabPath = isBot ? "Prefabs/BotStriker" : "Prefabs/Striker";
        // A tutorial striker replaces both the bot and the normal prefab.
        if (isTutorial)
        {
            prefabPath = "Prefabs/TutorialStriker";
        }
        // Named "Striker" plus the side number, so each side gets its own striker name.
        striker = mc.Spawn(prefabPath, pos, rot, "Striker" + side);
        this.striker = striker.GetComponent<StrikerController>();
        this.striker.player = this;
        this.striker.defaultPosition = pos;
        this.striker.defaultRotation = rot;
        this.striker.SetDesign(color);
        this.striker.coinType = CoinController.CoinType.STRIKER;
    }

    public void Activate(bool animated)
    {
        striker.Activate(animated);
    }

    public void Deactivate(bool animated)
    {
        striker.Deactivate(animated);
    }

    public void DisableControl()
    {
        striker.Disable();
    }

    public void EnableControl()
    {
        striker.Enable();
    }

    public void AddCoin(CoinController coin)
    {
        coins.Add(coin);
        score += coin.scoreValue;
        // Each pocketed coin is worth 20 XP; the RemoveCoin methods lower score but leave
        // xpAddition as it is.
        xpAddition += 20;
    }

    public CoinController RemoveCoin()
    {
        if (coins.Count == 0) { return null; }
        int i = coins.Count - 1;
        CoinController coin = coins[i];
        RemoveCoin(coin);
        return coin;
    }

    public void RemoveCoin(CoinController coin)
    {
        coins.Remove(coin);
        score -= coin.scoreValue;
        // The coins left are placed again so they fill the board slots with no gaps.
        SettleCoins();
    }

    public CoinController RemoveSmallestCoin()
    {
        if (coins.Count == 0) { return null; }
        int i = -1;
        for (int j = 0; j < coins.Count; j++)
        {
            // Prefers the first DARK coin; if there is none, the most recently added coin is
            // taken.
            if (coins[j].coinType == CoinController.CoinType.DARK)
            {
                i = j;
                break;
            }
        }

        if (i == -1)
        {
            i = coins.Count - 1;
        }

        CoinController coin = coins[i];
        RemoveCoin(coin);
        return coin;
    }

    public CoinController LastCoin()
    {
        if (coins.Count == 0) { return null; }
        return coins[coins.Count - 1];
    }

    public void SettleCoins()
    {
        if (mc == null)
        {
            // When the striker was never spawned, the controller is found on the scene object
            // named "OMC".
            mc = GameObject.Find("OMC").GetComponent<MatchController>();
        }
        for (int i = 0; i < coins.Count; i++)
        {
            // Slot i on this player's side, so after a removal each coin moves down to fill the
            // gap.
            Vector3 v = mc.bc.GetBoardPositionForCoin(side, i);
            coins[i].Collect(v, this);
        }
    }

    public string Serialized()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("side", side);
        dic.Add("color", System.Array.IndexOf(Globals.TEAM_COLORS, color));
        dic.Add("coinType", (int)coinType);
        dic.Add("user", user.Serialized());
        return Json.Serialize(dic);
    }
}
