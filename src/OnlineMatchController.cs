/*
 * Runs the online side of a match: it hooks the SmartfoxManager server events in Awake, sends a
 * ready signal once the game scene loads, and builds users and players when the server's
 * start-match data arrives. Each frame it alternates sending its striker state (plus all coin
 * states when it is the active player) and plays back received states through a short queue. Turn
 * changes and wins are computed on the active client, sent to the server, and applied on every
 * client only when the server echoes them back. matchStarted gates all streaming, and finished
 * keeps leave and exit paths from running twice.
 */
using Facebook.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OnlineMatchController : MatchController
{
    private const string GAME_VERSION = "1";

    /// <summary>
    /// Declared but not read in the code below; the turn timer uses its own 30-second value.
    /// </summary>
    private const float NO_CALL_TIMEOUT = 60f;

    /// <summary>
    /// Filled only in StartMatch, so its size stays below PLAYERS_COUNT until the match starts, and
    /// AmIActivePlayer returns false until then.
    /// </summary>
    List<User> users;
    User currentUser;
    Player currentPlayer;
    float t;
    bool inTheMatch = false;

    /// <summary>
    /// Stays false until BUFFER_COUNT messages have been queued, then stays true.
    /// </summary>
    bool startUsingReceivedStream = false;
    /// <summary>
    /// Holds received snapshots so remote motion is replayed about BUFFER_COUNT messages behind the
    /// sender.
    /// </summary>
    Queue<SFSObject> bufferedReceivedStream;
    private const string OBJ_MSG_SHOT_TAKEN = "shotTaken";

    private const int BUFFER_COUNT = 10;

    private const string JOINED_USERS = "JOINED_USERS";
    private const string PLAYERS = "PLAYERS";
    private const string ACTIVE_PLAYER = "ACTIVE_PLAYER";

    /// <summary>
    /// Minimum number of users before any local player can count as the active one.
    /// </summary>
    private int PLAYERS_COUNT = 2;

    /// <summary>
    /// Flipped every frame so the stream goes out on every other frame.
    /// </summary>
    private bool shouldSend = false;

    protected override void Awake()
    {
        base.Awake();
        
        Debug.Log("OMC Awake");

        // These subscriptions are removed one by one in OnDestroy; any handler added here must
        // also be removed there, or the singleton manager keeps calling into a destroyed
        // controller.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
        SmartfoxManager.Instance.StartMatch += new SmartfoxManager.SmartFoxManagerEventWithData(StartMatch);
        SmartfoxManager.Instance.NextPlayerUpdate += new SmartfoxManager.SmartFoxManagerEventWithSFSObject(NextPlayerUpdate);
        SmartfoxManager.Instance.ReceiveStream += new SmartfoxManager.SmartFoxManagerEventWithSFSObject(ReceiveStream);
        SmartfoxManager.Instance.UserLeft += new SmartfoxManager.SmartFoxManagerEventWithSFSObject(UserLeft);
        SmartfoxManager.Instance.ConnectionLost += new SmartfoxManager.SmartFoxManagerEventWithReason(ConnectionLost);
        SmartfoxManager.Instance.UsersDidNotJoin += UsersDidNotJoin;
        SmartfoxManager.Instance.ObjectMessage += new SmartfoxManager.SmartFoxManagerEventWithStringSFSObject(ObjectMessage);
        SmartfoxManager.Instance.WonUpdate += new SmartfoxManager.SmartFoxManagerEventWithSFSObject(WonUpdate);

        SmartfoxManager.Instance.ConnectionRetrying += ConnectionRetrying;
        SmartfoxManager.Instance.ConnectionResumed += ConnectionResumed;
    }

    protected override void Start()
    {
        base.Start();

        Debug.Log("OMC started");

        users = new List<User>();
        // Start sets these to empty so code that runs before the match can count them safely;
        // StartMatch replaces them with the real lists.
        players = new List<Player>();

        collectedCoinsInTurn = new List<CoinController>();
        coinsPutBackInTurn = new List<CoinController>();

        bufferedReceivedStream = new Queue<SFSObject>();
    }

    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("OMC ::  OnLevelFinishedLoading");
        // The ready signal is sent only after the game scene has loaded, so the server does not
        // start the match before this controller has its data and loading popup.
        if (scene.name == Globals.GAME)
        {
            InitData();
            SendReady();
        }
    }

    private void OnDestroy()
    {
        Debug.Log("OMC ::  OnDestroy");
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        SmartfoxManager.Instance.StartMatch -= StartMatch;
        SmartfoxManager.Instance.NextPlayerUpdate -= NextPlayerUpdate;
        SmartfoxManager.Instance.ReceiveStream -= ReceiveStream;
        SmartfoxManager.Instance.UserLeft -= UserLeft;
        SmartfoxManager.Instance.ConnectionLost -= ConnectionLost;
        SmartfoxManager.Instance.UsersDidNotJoin -= UsersDidNotJoin;
        SmartfoxManager.Instance.ObjectMessage -= ObjectMessage;
        SmartfoxManager.Instance.WonUpdate -= WonUpdate;
        SmartfoxManager.Instance.ConnectionRetrying -= ConnectionRetrying;
        SmartfoxManager.Instance.ConnectionResumed -= ConnectionResumed;

        // Leaving the scene also ends the server session.
        SmartfoxManager.Instance.Disconnect(SmartfoxManager.SmartfoxManagerReasons.Manual);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // At 60 frames per second this sends about 30 snapshots per second.
        shouldSend = !shouldSend;
        if (shouldSend)
        {
            SendStream();
        }
    }

    #region App Events

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            FB.LogAppEvent("OnApplicationPause");
            // The session cannot survive backgrounding, so it is dropped at once, and the alert's
            // only button runs Exit.
            SmartfoxManager.Instance.Disconnect(SmartfoxManager.SmartfoxManagerReasons.OnApplicationPause);
            if (msc != null) {
                msc.ShowAlert("Connection Lost", "The game cannot be put in background while playing.", "Go to Lobby", PositivePopupAction);
            }
        }
    }

    #endregion

    #region Startup Sequence

    private void SendReady()
    {
        SmartfoxManager.Instance.ReadyToPlay();
    }

    #endregion

    IEnumerator StartMyTurn()
    {
        currentPlayer.Activate(true);
        yield return null;
    }

    CoinController GetStrikerByName(string nm)
    {
        for (int i = 0; i < players.Count; i++)
        {
            // Skips the local player, so only remote strikers can match; it returns null when no
            // remote striker has that name.
            if (AmICurrentPlayer(players[i].user.id)) { continue; }
            if (players[i].striker.gameObject.name == nm)
            {
                return players[i].striker;
            }
        }
        return null;
    }

    #region Stream Operations

    void SendStream()
    {
        if (!matchStarted) { return; }

        SFSObject obj = new SFSObject();
        // The striker is keyed by the player's index as a string, which is the key
        // UseReceivedStreamData looks for on the other side.
        obj.PutSFSObject(string.Empty + currentPlayer.index, currentPlayer.striker.GetDataToSend());
        // Only the active player owns coin physics, so only that client sends coin positions.
        if (AmIActivePlayer())
        {
            for (int i = 0; i < bc.coins.Count; i++)
            {
                CoinController coin = bc.coins[i];
                obj.PutSFSObject(coin.name, coin.GetDataToSend());
            }
        }

        SmartfoxManager.Instance.SendData(obj);
    }

    void ReceiveStream(SFSObject sfsObject)
    {
        if (!matchStarted) { return; }

        bufferedReceivedStream.Enqueue(sfsObject);
        // Once 10 messages have arrived, one is consumed for each new one, so the queue stays at
        // about nine: after the 10th message one is dequeued, leaving 9, and each later message
        // adds one and removes one.
        if (bufferedReceivedStream.Count >= BUFFER_COUNT)
        {
            startUsingReceivedStream = true;
        }
        if (startUsingReceivedStream)
        {
            UseReceivedStreamData();
        }
    }

    void UseReceivedStreamData()
    {
        if (bufferedReceivedStream.Count == 0) { return; }

        SFSObject obj = bufferedReceivedStream.Dequeue();
        for (int i = 0; i < players.Count; i++)
        {
            // Only the first player index found in the snapshot is applied, which suits a sender
            // that puts in only its own striker.
            if (obj.ContainsKey(string.Empty + players[i].index))
            {
                players[i].striker.UseReceivedData(obj.GetSFSObject(players[i].index + string.Empty));
                break;
            }
        }
        // The active player simulates the coins locally, so it ignores coin data from others.
        if (AmIActivePlayer()) { return; }
        for (int i = 0; i < bc.coins.Count; i++)
        {
            CoinController coin = bc.coins[i];
            // Every coin is looked up by its GameObject name, the same name SendStream used as the
            // key.
            coin.UseReceivedData(obj.GetSFSObject(coin.gameObject.name));
        }
    }

    #endregion

    private void PositivePopupAction()
    {
        msc.HideAlert();
        Exit();
    }

    #region Manage Room

    void LeaveRoom()
    {
        SmartfoxManager.Instance.Disconnect(SmartfoxManager.SmartfoxManagerReasons.Manual);
    }

    #endregion

    private void DeductGold()
    {
        User u = Util.GetCurrentUser();
        // The stake is split evenly by integer division: with a prize of 100 and 2 users each
        // client deducts 50, and with 3 users it deducts 33.
        u.gold -= fakeMatchPrize / users.Count;

        Debug.Log("Deducting gold = (" + fakeMatchPrize + "/" + users.Count + ") = " + -(fakeMatchPrize / users.Count));

        // The local balance is saved before the server call, and a failed post is only logged.
        Util.SaveCurrentUser(u);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("userId", u.id);
        param.Add("goldAddition", -(fakeMatchPrize / users.Count));

        string paramStr = Json.Serialize(param);

        StartCoroutine(NetworkController.Post(Globals.USER_GOLD_ADD_URL, paramStr, (err, res) =>
        {
            if (!string.IsNullOrEmpty(err))
            {
                Debug.Log("Error deducting gold - " + err);
            }
            else
            {
                FB.LogAppEvent("GoldDeducted");
                Dictionary<string, object> json = Json.Deserialize(res.text) as Dictionary<string, object>;
                Debug.Log("Deducting gold res - " + int.Parse(json["status"].ToString()) + " = " + json["message"].ToString());
            }
        }));
    }

    #region Game

    protected override void InitData()
    {
        base.InitData();
        currentUser = Util.GetCurrentUser();
        msc.ShowLoading("Waiting for Player(s)");
    }

    public override void ShotTaken(Vector3 pos, Vector3 force)
    {
        base.ShotTaken(pos, force);
        // Tells the other clients a shot was taken so their ObjectMessage handler stops the timer.
        SmartfoxManager.Instance.SendObjectMessage(OBJ_MSG_SHOT_TAKEN, new SFSObject());
    }

    protected override void StartTimer()
    {
        Player activeP = GetActivePlayer();
        // Captured when the timer starts, so only the client that was active at that moment
        // advances the turn when time runs out.
        bool callNextPlayer = AmIActivePlayer();
        // Each turn gets 30 seconds; the callback acts only when the timer ran to the end.
        StartCoroutine(msc.ActivateTimer(activeP, 30f, (completed)=> {
            if (completed)
            {
                StopTimer(false, activeP);
                if (callNextPlayer)
                {
                    activeP.Deactivate(true);
                    UnhiglightCoins();
                    NextPlayer();
                }
            }
        }));
    }

    protected override void ResetForTurn()
    {
        base.ResetForTurn();
    }

    public override bool AmIActivePlayer()
    {
        // Before the match has its full user list there is no active player, so this returns
        // false.
        if (users.Count < PLAYERS_COUNT) { return false; }
        return currentUser.id == GetActivePlayer().user.id;
    }

    public override bool ShouldSend()
    {
        if (AmIActivePlayer() && matchStarted)
        {
            return true;
        }
        return false;
    }

    public override bool ShouldReceive()
    {
        if (!AmIActivePlayer() && matchStarted)
        {
            return true;
        }
        return false;
    }

    public override bool AmICurrentPlayer(string userId)
    {
        if (currentUser.id == userId) { return true; }

        return false;
    }

    public override void NextPlayer()
    {
        // Coins are collected and the win checked right away, but the result is sent only after
        // all coins have settled.
        int collectedCoins = CollectCoins();
        Player winnerP = DetectWin();

        StartCoroutine(AreAllCoinsStable((allStable) =>
        {
            // Win and Loss
            if (winnerP != null)
            {
                List<Player> sPs = GetWinnersSorted(winnerP);
                List<string> ids = new List<string>();
                for (int i = 0; i < sPs.Count; i++)
                {
                    ids.Add(sPs[i].user.id);
                }
                Debug.Log("Won = " + ids);

                SFSObject obj = new SFSObject();
                obj.PutUtfStringArray("0", ids.ToArray());

                // Finish at Backend
                SmartfoxManager.Instance.SendWon(obj);
            }
            else
            {
                // A turn that pockets at least one coin keeps the same player; otherwise the turn
                // passes on, wrapping to 0: with 2 players and activePlayer 1, no coins gives 2,
                // which becomes 0.
                if (collectedCoins <= 0)
                {
                    activePlayer++;
                }
                if (activePlayer >= players.Count)
                {
                    activePlayer = 0;
                }

                // Change at Backend
                SFSObject obj = new SFSObject();
                // The local activePlayer here is only a proposal; every client, this one included,
                // applies the turn when NextPlayerUpdate gets the server's reply.
                obj.PutInt("0", activePlayer);
                obj.PutUtfString("1", foulReason);
                SmartfoxManager.Instance.SendNextPlayer(obj);
            }
        }));
    }

    public override void Exit()
    {
        // finished is set on the first Exit or on Won, so LeaveRoom is not called a second time
        // from here.
        if (finished)
        {
            base.Exit();
            return;
        }
        finished = true;
        LeaveRoom();
        base.Exit();
    }

    public override void Won(List<Player> sortedPs)
    {
        base.Won(sortedPs);
        finished = true;
        // The room is left one second after the win is shown rather than at once.
        StartCoroutine(Util.WaitAndExecute(1f, (done) =>
        {
            LeaveRoom();
        }));
    }

    void StartMatch(SmartfoxData data)
    {
        FB.LogAppEvent("MatchStarted");
        StartMatchData d = (StartMatchData)data;

        // Fresh lists are built here because this is the only place users and players get filled
        // for the match.
        inTheMatch = true;
        users = new List<User>();
        players = new List<Player>();
        activePlayer = d.activePlayer;
        for (int i = 0; i < d.matchPlayers.Length; i++)
        {
            User otherUser = new User(d.matchPlayers[i].userJson);
            users.Add(otherUser);
            Player p = new Player(false, Globals.TEAM_COLORS[d.matchPlayers[i].color]);
            // index is taken before the Add, so each player's index equals its position in players
            // and in the server's player order.
            p.index = players.Count;
            p.side = d.matchPlayers[i].side;
            p.coinType = (CoinController.CoinType)d.matchPlayers[i].coinType;
            p.user = otherUser;
            // The entry whose user id matches the logged-in user becomes the local player and
            // drives a local striker.
            if (otherUser.id == currentUser.id)
            {
                currentPlayer = p;
                p.localStriker = true;
            }

            p.SpawnStriker(this);
            players.Add(p);
        }
        string activationMsg = string.Empty;
        bc.ResetView(currentPlayer);
        if (currentPlayer.user.id == GetActivePlayer().user.id)
        {
            currentPlayer.Activate(true);
            activationMsg = "You will break, good luck!";
        }
        else
        {
            currentPlayer.Deactivate(true);
            activationMsg = GetActivePlayer().user.name + " will break.";
        }
        msc.SetInfo(players, fakeMatchPrize);

        msc.HideLoading();
        StartTimer();
        ShowMessage(activationMsg, 3f);
        // Set last, so no stream is sent or applied while the players and strikers are still being
        // set up.
        matchStarted = true;

        DeductGold();
    }

    void NextPlayerUpdate(SFSObject obj)
    {
        int player = obj.GetInt("0");
        string foul = obj.GetUtfString("1");

        // The server's turn is applied only after the coins have stopped, so the new turn does not
        // start while pieces are still moving.
        StartCoroutine(AreAllCoinsPhysicallyStable((allStable) =>
        {
            int oldActivePlayer = activePlayer;
            activePlayer = player;
            string msg = string.Empty;
            // Another player's turn: the local striker is put away only if it was still active,
            // and the message names that player.
            if (currentPlayer.user.id != players[player].user.id && currentPlayer.striker.activated)
            {
                currentPlayer.Deactivate(true);
                msg = players[activePlayer].user.name + "'s";
            }

            if (currentPlayer.user.id == players[player].user.id)
            {
                StartCoroutine(StartMyTurn());
                // "Your turn" is shown only when the turn actually changed hands; a repeat turn
                // after pocketing a coin shows no message.
                if (oldActivePlayer != activePlayer)
                {
                    msg = "Your";
                }
            }
            bc.ResetHoles(true);
            ResetForTurn();
            StartTimer();
            // After a foul, the foul text shows for 2 seconds and the turn message follows when it
            // ends.
            if (!string.IsNullOrEmpty(foul))
            {
                ShowMessage("Foul! " + foul, 2f);
                StartCoroutine(Util.WaitAndExecute(2f, (done) =>
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        msg = msg + " turn has started.";
                        ShowMessage(msg, 2f);
                    }
                }));
            }
            else
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    msg = msg + " turn has started.";
                    ShowMessage(msg, 3f);
                }
            }
        }));
    }

    public void WonUpdate(SFSObject obj)
    {
        FB.LogAppEvent("MatchFinished");
        string[] arr = obj.GetUtfStringArray("0");
        Debug.Log("Win Update = " + arr);
        List<Player> playersSorted = new List<Player>();
        // Rebuilds the winners in the order the server sent the ids; an id with no matching player
        // is skipped.
        for (int i = 0; i < arr.Length; i++)
        {
            for (int j = 0; j < players.Count; j++)
            {
                if (arr[i] == players[j].user.id)
                {
                    playersSorted.Add(players[j]);
                    break;
                }
            }
        }
        Won(playersSorted);
    }

    public void UserLeft(SFSObject obj)
    {
        // Once the match is finished, departures are ignored, so a leaving opponent does not
        // trigger a second Won.
        if (finished) { return; }
        FB.LogAppEvent("UserLeft");
        string id = obj.GetUtfString("id");
        Debug.Log("Player Disconnected = " + id);
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].user.id == id)
            {
                players[i].quit = true;
                msc.PlayerLeft(players[i]);
                break;
            }
        }
        // If the match had begun, an opponent leaving ends it right away, with players ranked by
        // the current win state.
        if (inTheMatch)
        {
            Won(GetWinnersSorted(DetectWin()));
        }
    }

    void ConnectionLost(SmartfoxManager.SmartfoxManagerReasons reason)
    {
        if (finished) { return; }
        FB.LogAppEvent("ConnectionLost: " + reason.ToString());
        if (msc != null) {
            msc.ShowAlert("Disconnected", "Connection Lost", "Go to Lobby", PositivePopupAction);
        }
    }

    void UsersDidNotJoin()
    {
        FB.LogAppEvent("UsersDidNotJoin");
        if (msc != null) {
            msc.ShowAlert("Disconnected", "Opponent(s) did not join the match.", "Go to Lobby", PositivePopupAction);
        }
    }

    void ObjectMessage(string msg, SFSObject obj)
    {
        if (msg == OBJ_MSG_SHOT_TAKEN)
        {
            // Stops the local timer for the shot the active client announced in ShotTaken.
            StopTimer(true);
            shotTaken = true;
        }
    }

    void ConnectionRetrying()
    {
        FB.LogAppEvent("ConnectionRetrying");
        // A retry is not waited out; the session is dropped and the player is sent back to the
        // lobby.
        SmartfoxManager.Instance.Disconnect(SmartfoxManager.SmartfoxManagerReasons.ConnectionRetrying);
        if (msc != null) {
            msc.ShowAlert("Connection Lost", "The game cannot be put in background while playing.", "Go to Lobby", PositivePopupAction);
        }
    }

    void ConnectionResumed()
    {

    }

    #endregion

}
