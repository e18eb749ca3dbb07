/*
 * Manages one SmartFox client connection for a multiplayer match. Connect builds the client,
 * registers listeners and starts a ping timer. A successful connection logs in with the current
 * user's id, and the game then calls FindRoom, ReadyToPlay and the Send methods to reach the
 * server extension. Server replies arrive as extension responses, which OnExtensionResponse turns
 * into the public delegate events. Update drives all of this on the game's thread: it dispatches
 * queued client events and runs the ping check that the timer flags. A pong must arrive within the
 * configured delay, or the client disconnects and reports PingPongTimeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Newtonsoft.Json;

using Timer = System.Timers.Timer;
using Room = Sfs2X.Entities.Room;

public class SmartfoxManager : MonoBehaviour {
    /// <summary>
    /// Only the port is fixed here; host and zone come from the runtime config in Connect.
    /// </summary>
    private const int PORT = 9933;

    //Params
    private const string PARAM_USER_ID = "id";
    /// <summary>
    /// These are the keys of the FindRoom payload; PARAM_NAME is also the name key of the envelope
    /// that SendObjectMessage builds and OnObjectMessage reads.
    /// </summary>
    private const string PARAM_NAME = "name";
    private const string PARAM_DPURL = "dpUrl";
    private const string PARAM_LEVEL = "level";
    private const string PARAM_ROOM_USER_COUNT = "userCount";
    private const string PARAM_BET_AMOUNT = "betAmount";
    private const string PARAM_MATCH_TYPE = "matchType";
    private const string PARAM_USER_JSON = "userJson";
    private const string PARAM_STREAM = "stream";
    private const string PARAM_OBJ = "obj";

    //Functions
    private const string FUNC_FIND_ROOM = "findRoom";
    /// <summary>
    /// Command names sent in ExtensionRequest; findRoom and ping go out with no room target, the
    /// others target the last joined room.
    /// </summary>
    private const string FUNC_SEND_STREAM = "sendStream";
    private const string FUNC_ON_READY = "ready";
    private const string FUNC_NEXT_PLAYER = "nextPlayer";
    private const string FUNC_WON = "won";
    private const string FUNC_PING = "ping";

    //Commands
    private const string CMD_MATCH_FOUND = "MATCH_FOUND";
    /// <summary>
    /// OnExtensionResponse compares incoming commands against these to pick which event to raise;
    /// any other command is logged and ignored.
    /// </summary>
    private const string CMD_MATCH_NOT_FOUND = "MATCH_NOT_FOUND";
    private const string CMD_USERS_DID_NOT_JOIN = "USERS_DID_NOT_JOIN";
    private const string CMD_START_MATCH = "START_MATCH";
    private const string CMD_RECEIVE_STREAM = "RECEIVE_STREAM";
    private const string CMD_NEXT_PLAYER = "NEXT_PLAYER";
    private const string CMD_USER_LEFT = "USER_LEFT";
    private const string CMD_WON_UPDATE = "WON_UPDATE";
    private const string CMD_PONG = "pong";

    private Sfs2X.SmartFox smartFox;
    private User currentUser;

    private Timer pingTimer;
    /// <summary>
    /// The timer sets this on its worker thread and Update clears it, so volatile keeps the write
    /// visible to the game's thread.
    /// </summary>
    private volatile bool pingDue;
    /// <summary>
    /// Seconds of game time summed in Update. lastPongT holds its value at the last pong or at
    /// Connect, and the difference between the two is the pong delay.
    /// </summary>
    private float timeSpent;
    private float lastPongT;

    //Delegates
    public delegate void SmartFoxManagerEvent();

    public delegate void SmartFoxManagerEventWithData(SmartfoxData data);

    public delegate void SmartFoxManagerEventWithReason(SmartfoxManagerReasons reason);

    public delegate void SmartFoxManagerEventWithSFSObject(SFSObject obj);

    public delegate void SmartFoxManagerEventWithStringSFSObject(string msg, SFSObject obj);

    //Singleton
    public static SmartfoxManager Instance;

    //Events
    public SmartFoxManagerEvent Connected;
    public SmartFoxManagerEvent ConnectionRetrying;
    public SmartFoxManagerEvent ConnectionResumed;

    public SmartFoxManagerEvent UsersDidNotJoin;

    public SmartFoxManagerEventWithReason ConnectionFailed;
    public SmartFoxManagerEventWithReason RoomJoinFailed;
    /// <summary>
    /// Raised with Unknown when the client reports a lost connection, and with PingPongTimeout when
    /// the pong check gives up.
    /// </summary>
    public SmartFoxManagerEventWithReason ConnectionLost;

    public SmartFoxManagerEventWithData RoomJoined;
    public SmartFoxManagerEventWithData StartMatch;
    public SmartFoxManagerEventWithSFSObject NextPlayerUpdate;
    public SmartFoxManagerEventWithSFSObject ReceiveStream;
    public SmartFoxManagerEventWithSFSObject UserLeft;
    public SmartFoxManagerEventWithSFSObject WonUpdate;

    public SmartFoxManagerEventWithStringSFSObject ObjectMessage;

    /// <summary>
    /// -10 is a sentinel meaning no retry budget is loaded. Connect then loads
    /// Sfs2xConnectionRetryTimeout and RetryConnection counts it down; a success or an exhausted
    /// budget sets it back to -10.
    /// </summary>
    private int connectionRetries = -10;

    public enum SmartfoxManagerReasons {
        AppQuit,
        ConnectionTimeout,
        LoginError,
        RoomJoinError,
        Manual,
        Unknown,
        MatchNotFound,
        ConnectionRetrying,
        OnApplicationPause,
        PingPongTimeout
    }

    /// <summary>
    /// Keeps a single instance across scene loads; a later copy destroys its own GameObject before
    /// it can take over Instance. runInBackground keeps Update, and with it event dispatch and
    /// pings, running while the app is unfocused.
    /// </summary>
    private void Awake() {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Application.runInBackground = true;
    }

    /// <summary>
    /// The listeners registered in Connect run from inside ProcessEvents, so every handler and
    /// event below fires on the game's thread; the ping flag is handled here the same way.
    /// </summary>
    private void Update() {
        timeSpent += Time.deltaTime;

        if (smartFox != null) smartFox.ProcessEvents();
        if (pingDue) { pingDue = false; TimerElapsed(this, EventArgs.Empty); }
    }

    private void OnApplicationQuit() {
        if (IsConnected()) Disconnect(SmartfoxManagerReasons.AppQuit);
    }

    /// <summary>
    /// True only when connected and the client lists at least one joined room. Otherwise
    /// GetJoinedRoom returns null, and the senders that don't check pass that null on as their
    /// room.
    /// </summary>
    private bool IsInRoom() {
        return IsConnected() && smartFox.JoinedRooms.Count > 0;
    }

    private Room GetJoinedRoom() {
        if (!IsInRoom()) {
            Debug.Log("SFS2X: SFS2X no room joined");
            return null;
        }

        return smartFox.LastJoinedRoom;
    }

    /// <summary>
    /// Removes every listener and drops the client, so the next Connect builds a fresh one and
    /// IsConnected reads false until then.
    /// </summary>
    private void CleanUp() {
        if (smartFox == null) {
            Debug.Log("SFS2X: SFS2X smartFox already null");
            return;
        }

        smartFox.RemoveAllEventListeners();
        smartFox = null;
    }

    /// <summary>
    /// Runs after a failed connection attempt. With a budget of 3, the first three failures each
    /// wait one second, drop the count to 2, 1 and 0, and call Connect again. The fourth failure
    /// finds 0, restores the -10 sentinel and raises ConnectionFailed with ConnectionTimeout. If
    /// the client is connected while budget remains, nothing happens.
    /// </summary>
    private IEnumerator RetryConnection() {
        Debug.Log("SFS2X: SFS2X connection retry timeout in " + connectionRetries);
        if (!IsConnected() && connectionRetries > 0) {
            yield return new WaitForSeconds(1);
            connectionRetries--;
            Connect();
        } else if (connectionRetries == 0) {
            Debug.Log("SFS2X: SFS2X Connection timeout");
            connectionRetries = -10;
            ConnectionFailed(SmartfoxManagerReasons.ConnectionTimeout);
        }
    }

    /// <summary>
    /// Logs into the configured zone with the given name, the password and an empty parameter
    /// object; the result comes back through OnLogin or OnLoginError.
    /// </summary>
    private void Login(string userName, string password) {
        Debug.Log("SFS2X: SFS2X Logging in");

        var currentUser = Util.GetCurrentUser();
        var roomVaribles = SFSObject.NewInstance();

        smartFox.Send(new LoginRequest(userName, password, Util.GetConfig().Sfs2xZone, roomVaribles));
    }

    /// <summary>
    /// A PingInterval of 0 turns pinging off; the Enabled check keeps repeated Connect calls from
    /// restarting a running timer.
    /// </summary>
    private void StartPinger() {
        if (Util.GetConfig().PingInterval == 0) return;
        if (pingTimer.Enabled) return;

        Debug.Log("SFS2X: SFS2X starting ping timer");
        pingTimer.Start();
    }

    private void StopPinger() {
        if (!pingTimer.Enabled) return;

        Debug.Log("SFS2X: SFS2X stopping ping timer");
        pingTimer.Stop();
    }

    public void Connect() {
        Debug.Log("SFS2X: Connecting SmartFox");

        // Loads the budget only on the first attempt of a cycle, so the retries made by
        // RetryConnection keep counting down instead of refilling it.
        if (connectionRetries == -10) connectionRetries = Util.GetConfig().Sfs2xConnectionRetryTimeout;

        currentUser = Util.GetCurrentUser();

        if (IsConnected()) {
            Debug.Log("SFS2X: SFS2X already connected, finding a room");
            return;
        }

        smartFox = new SmartFox();

        smartFox.AddLogListener(LogLevel.INFO, OnInfoMessage);
        smartFox.AddLogListener(LogLevel.WARN, OnWarnMessage);
        smartFox.AddLogListener(LogLevel.ERROR, OnErrorMessage);

        smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
        smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
        smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);

        smartFox.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
        smartFox.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
        smartFox.AddEventListener(SFSEvent.OBJECT_MESSAGE, OnObjectMessage);

        // Connect is asynchronous, and its outcome arrives later in OnConnection.
        var cfg = new ConfigData();
        cfg.Host = Util.GetConfig().Sfs2xHost;
        cfg.Port = PORT;
        cfg.Zone = Util.GetConfig().Sfs2xZone;
        cfg.Debug = false;

        smartFox.Connect(cfg);

        if (pingTimer == null) {
            // The interval is in milliseconds and never below one second. A PingInterval of 5
            // gives 5000 ms; 0 would give 1000 ms, but StartPinger then never starts the timer.
            pingTimer = new Timer(Math.Max(Util.GetConfig().PingInterval, 1) * 1000);
            // The timer ticks on a worker thread: the ping runs on the game's thread, in Update.
            pingTimer.Elapsed += (sender, e) => pingDue = true;
        }

        StartPinger();

        // Restarts the pong clock so the first ping check after connecting does not count time
        // from an earlier session.
        lastPongT = timeSpent;
    }

    /// <summary>
    /// Does nothing when no client exists. Otherwise it disconnects, stops the ping timer and drops
    /// the client through CleanUp. The reason is only logged.
    /// </summary>
    public void Disconnect(SmartfoxManagerReasons reason) {
        if (smartFox == null) return;

        Debug.Log("SFS2X: SFS2X disconnect called = " + reason);
        smartFox.Disconnect();
        StopPinger();
        CleanUp();
    }

    /// <summary>
    /// Sends the current user's profile, the requested player count, the bet and the match type to
    /// findRoom with no room target. The answer arrives as MATCH_FOUND or MATCH_NOT_FOUND. Needs a
    /// client created by Connect, since smartFox is dereferenced without a check.
    /// </summary>
    public void FindRoom(string userId, int userCount, int betAmount, int matchType) {
        Debug.Log("SFS2X: SFS2X finding room");

        var sfsObject = SFSObject.NewInstance();
        sfsObject.PutUtfString(PARAM_USER_ID, userId);
        sfsObject.PutUtfString(PARAM_NAME, Util.GetCurrentUser().name);
        sfsObject.PutUtfString(PARAM_DPURL, Util.GetCurrentUser().dpUrl);
        sfsObject.PutInt(PARAM_LEVEL, Util.GetCurrentUser().level);
        sfsObject.PutUtfString(PARAM_USER_JSON, Util.GetCurrentUser().Serialized());

        sfsObject.PutInt(PARAM_ROOM_USER_COUNT, userCount);
        sfsObject.PutInt(PARAM_BET_AMOUNT, betAmount);
        sfsObject.PutInt(PARAM_MATCH_TYPE, matchType);

        smartFox.Send(new ExtensionRequest(FUNC_FIND_ROOM, sfsObject));
    }

    /// <summary>
    /// Sends an empty object to the ready handler in the joined room.
    /// </summary>
    public void ReadyToPlay() {
        if (!IsConnected()) {
            Debug.Log("SFS2X: Can't send ready to play when not connected");
            return;
        }

        Debug.Log("SFS2X: Telling server we're ready to play");

        var sfsObject = SFSObject.NewInstance();

        smartFox.Send(new ExtensionRequest(FUNC_ON_READY, sfsObject, GetJoinedRoom()));
    }

    /// <summary>
    /// Unlike the other senders, it also requires a joined room, so stream data is dropped with
    /// only a log line between matches.
    /// </summary>
    public void SendData(SFSObject sd) {
        if (!IsConnected() || !IsInRoom()) {
            Debug.Log("SFS2X: Can't send stream data when not connected");
            return;
        }

        smartFox.Send(new ExtensionRequest(FUNC_SEND_STREAM, sd, GetJoinedRoom()));
    }

    public void SendNextPlayer(SFSObject sd) {
        if (!IsConnected()) {
            Debug.Log("SFS2X: Can't send next player when not connected");
            return;
        }

        smartFox.Send(new ExtensionRequest(FUNC_NEXT_PLAYER, sd, GetJoinedRoom()));
    }

    public void SendWon(SFSObject obj) {
        if (!IsConnected()) {
            Debug.Log("SFS2X: Can't send won when not connected");
            return;
        }

        smartFox.Send(new ExtensionRequest(FUNC_WON, obj, GetJoinedRoom()));
    }

    /// <summary>
    /// Wraps the payload in a name/obj envelope and sends it as an object message to the joined
    /// room; OnObjectMessage on the receiving side unwraps it.
    /// </summary>
    public void SendObjectMessage(string name, SFSObject obj) {
        if (!IsConnected()) {
            Debug.Log("SFS2X: Can't send piblic message when not connected");
            return;
        }

        var sfsObject = SFSObject.NewInstance();
        sfsObject.PutUtfString(PARAM_NAME, name);
        sfsObject.PutSFSObject(PARAM_OBJ, obj);

        smartFox.Send(new ObjectMessageRequest(sfsObject, GetJoinedRoom()));
    }

    public bool IsConnected() {
        return smartFox != null && smartFox.IsConnected;
    }

    private void OnInfoMessage(BaseEvent evt) {
        var message = (string)evt.Params["message"];
        Debug.Log(message);
    }

    private void OnWarnMessage(BaseEvent evt) {
        var message = (string)evt.Params["message"];
        Debug.Log(message);
    }

    private void OnErrorMessage(BaseEvent evt) {
        var message = (string)evt.Params["message"];
        Debug.Log(message);
    }

    /// <summary>
    /// On success, the retry budget returns to the -10 sentinel and the client logs in with the
    /// user id read in Connect and an empty password. On failure, RetryConnection decides whether
    /// to try again.
    /// </summary>
    private void OnConnection(BaseEvent evt) {
        if ((bool)evt.Params["success"]) {
            Debug.Log("SFS2X: SFS2X Connection established successfully");
            connectionRetries = -10;
            Debug.Log("SFS2X: SFS2X API version: " + smartFox.Version);
            Debug.Log("SFS2X: SFS2X Connection mode is: " + smartFox.ConnectionMode);

            Login(currentUser.id, string.Empty);
        } else {
            Debug.Log("SFS2X: SFS2X Connection failed: is the server running at all?");
            StartCoroutine(RetryConnection());
        }
    }

    /// <summary>
    /// Reports the loss and drops the client. The ping timer keeps running until TimerElapsed sees
    /// there is no connection and stops it.
    /// </summary>
    private void OnConnectionLost(BaseEvent evt) {
        Debug.Log("SFS2X: SFS2X Connection was lost; reason is: " + (string)evt.Params["reason"]);
        ConnectionLost(SmartfoxManagerReasons.Unknown);
        CleanUp();
    }

    private void OnLogin(BaseEvent evt) {
        var user = (Sfs2X.Entities.User)evt.Params["user"];
        Debug.Log("SFS2X: SFS2X login succesful = " + user);

        if (Connected == null) return;
        Connected();
    }

    private void OnLoginError(BaseEvent evt) {
        Debug.Log("SFS2X: SFS2X login error = " + (string)evt.Params["errorMessage"]);
        Disconnect(SmartfoxManagerReasons.LoginError);
    }

    private void OnRoomJoin(BaseEvent evt) {
        var room = (Room)evt.Params["room"];
        Debug.Log("SFS2X: SFS2X joined room = " + room.Name);
    }

    private void OnRoomJoinError(BaseEvent evt) {
        Debug.Log("SFS2X: SFSX2 join room error = " + (string)evt.Params["errorMessage"]);
        RoomJoinFailed(SmartfoxManagerReasons.RoomJoinError);
    }

    private void OnUserEnterRoom(BaseEvent evt) {
        var user = (Sfs2X.Entities.User)evt.Params["user"];
        var room = (Room)evt.Params["room"];
        Debug.Log("SFS2X: User entered room = " + user.Name + " = " + room.Name);
    }

    private void OnUserExitRoom(BaseEvent evt) {
        var user = (Sfs2X.Entities.User)evt.Params["user"];
        Debug.Log("SFS2X: User exit room = " + user.Name);
    }

    /// <summary>
    /// Routes server extension replies to the public events. Match data is converted through its
    /// JSON form into MatchFoundData or StartMatchData, while stream, turn, leave and win updates
    /// pass the raw object on. A pong only refreshes lastPongT.
    /// </summary>
    private void OnExtensionResponse(BaseEvent evt) {
        var cmd = (string)evt.Params["cmd"];
        var data = (SFSObject)evt.Params["params"];

        // Stream traffic is left out of the log; every other command, known or not, is logged with
        // its payload.
        if (cmd != CMD_RECEIVE_STREAM && cmd != FUNC_SEND_STREAM) {
            Debug.Log("SFS2X: SFS2X " + cmd + " extension response received");
            Debug.Log("SFS2X: SFS2X extension response = " + data.ToJson());
        }

        if (cmd == CMD_MATCH_FOUND) {
            RoomJoined(JsonConvert.DeserializeObject<MatchFoundData>(data.ToJson()));
        } else if (cmd == CMD_START_MATCH) {
            StartMatch(JsonConvert.DeserializeObject<StartMatchData>(data.ToJson()));
        } else if (cmd == CMD_RECEIVE_STREAM) {
            ReceiveStream(data);
        } else if (cmd == CMD_NEXT_PLAYER) {
            NextPlayerUpdate(data);
        } else if (cmd == CMD_USER_LEFT) {
            UserLeft(data);
        } else if (cmd == CMD_MATCH_NOT_FOUND) {
            RoomJoinFailed(SmartfoxManagerReasons.MatchNotFound);
        } else if (cmd == CMD_USERS_DID_NOT_JOIN) {
            UsersDidNotJoin();
        } else if (cmd == CMD_WON_UPDATE) {
            WonUpdate(data);
        } else if (cmd == CMD_PONG) {
            lastPongT = timeSpent;
        }
    }

    private void OnConnectionRetry(BaseEvent evt) {
        Debug.Log("SFS2X: retrying connection");
        if (ConnectionRetrying == null) return;
        ConnectionRetrying();
    }

    private void OnConnectionResume(BaseEvent evt) {
        Debug.Log("SFS2X: connection resumed");
        if (ConnectionResumed == null) return;
        ConnectionResumed();
    }

    private void OnUserVariableUpdate(BaseEvent evt) {
        var user = (SFSUser)evt.Params["user"];

        if (user == smartFox.MySelf) return;

        var changedVars = (List<string>)evt.Params["changedVars"];
    }

    /// <summary>
    /// Skips messages sent by this client; others are unwrapped from the name/obj envelope and
    /// handed to ObjectMessage.
    /// </summary>
    private void OnObjectMessage(BaseEvent evt) {
        var user = (SFSUser)evt.Params["user"];

        if (user == smartFox.MySelf) return;

        var objData = (SFSObject)evt.Params["message"];

        ObjectMessage(objData.GetUtfString(PARAM_NAME),
            (SFSObject)objData.GetSFSObject(PARAM_OBJ));
    }

    /// <summary>
    /// Runs from Update on each timer tick. Example: with MaxPongDelay 10 and a last pong at 42.0
    /// s, a timeSpent of 53.5 s gives a gap of 11.5 &gt; 10, so the client disconnects and
    /// ConnectionLost fires with PingPongTimeout. At 50.0 s the gap is 8, and a new ping goes out
    /// instead.
    /// </summary>
    private void TimerElapsed(object sender, EventArgs e) {
        if (!IsConnected()) {
            Debug.Log("DALVORIX: SFS2X, can't ping when not connected");
            StopPinger();
            return;
        }

        Debug.Log("DALVORIX: SFS2X, last pong was at " + lastPongT + ". Current T = " + timeSpent + " = " +
                  Mathf.Abs(timeSpent - lastPongT));

        //Check if we're waiting on a pong
        if (Mathf.Abs(timeSpent - lastPongT) > Util.GetConfig().MaxPongDelay) {
            Debug.Log("DALVORIX: SFS2X, last pong was at " + lastPongT + ". Current T = " + timeSpent + ". Max pong delay = " +
                      Util.GetConfig().MaxPongDelay + ". Disconnecting");

            StopPinger();
            Disconnect(SmartfoxManagerReasons.PingPongTimeout);
            if (ConnectionLost != null) ConnectionLost(SmartfoxManagerReasons.PingPongTimeout);
            return;
        }

        Debug.Log("DALVORIX: SFS2X ping!");

        var sfsObject = SFSObject.NewInstance();
        // The ping goes out with no room target. Apart from Connect, only the server's pong reply
        // moves lastPongT forward.
        smartFox.Send(new ExtensionRequest(FUNC_PING, sfsObject));
    }
}
