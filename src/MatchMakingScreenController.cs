/*
 * Runs a matchmaking screen in which the player picks a bet and a match type, then waits for an
 * opponent. StartMatchConfig must run first, because InitData fills the UI references and the bet
 * table that every other method reads. Pressing start animates from the bet chooser to the
 * matchmaker view and calls Connect. Connect subscribes to SmartfoxManager events and asks for a
 * room. A joined room starts a sequential picture-fetch chain that ends by setting matchMade,
 * while a failed join sets matchMade and fakeMatchMade for a bot match. AnimateMatchMaking polls
 * matchMade each frame, then AnimateMatchMade runs the coin animation and calls StartMatch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using Facebook.Unity;

public class MatchMakingScreenController : CanvasController {
    /// <summary>
    /// Seeded in StartMatchConfig with only the current user; SetMatchMakerInfo reads its first
    /// entry.
    /// </summary>
    List<User> users;
    /// <summary>
    /// Multiplies the bet into winPrize; GenerateFakePlayers builds players only when this is 2.
    /// </summary>
    int totalPlayers;

    /// <summary>
    /// Index into bets, not a coin amount.
    /// </summary>
    int currentBet;
    int winPrize;
    /// <summary>
    /// Bet amount shown before the latest change; SetBet starts its prize count-up from twice this
    /// value.
    /// </summary>
    int lastBet;
    /// <summary>
    /// Set when the fetch chain in FetchUserInfos finishes or a room join fails. AnimateMatchMaking
    /// waits for it, AnimateMatchMade loops while it holds, and CrossAction refuses to cancel once
    /// it is set.
    /// </summary>
    bool matchMade;
    bool cancelled;
    bool fetchingUserInfos;
    bool fetchedUserInfos;
    bool connectedToPN;
    /// <summary>
    /// Routes StartMatch to the bot path instead of creating the online match controller.
    /// </summary>
    bool fakeMatchMade;

    Dictionary<string, object>      matchRoom;
    GameObject      config, matchMaker, betChooser;
    RectTransform[] usersInfo;
    RectTransform[] usersInfoGoldCoins;
    RectTransform   prize, vs, prizeGold;
    RectTransform   startButton;
    Text            status;
    Text            prizeAmount, betAmount, betWinPrizeAmount;
    /// <summary>
    /// Design-time anchored positions of the two user panels, captured in InitData before
    /// ResetConfig pushes the panels outward; AnimateMatchMaking lerps the panels back to these.
    /// </summary>
    Vector2[]       usersInfoPositions;
    Text[]          usersInfoGolds;
    WWW findingWWW;

    MatchController.MatchType mt;

    bool rulesOpen, animatingBet;
    RectTransform rulesDialog;
    List<User> matchedUsers;

    MatchInfo[] bets;
    OnlineMatchController omc;
    static System.Action<bool> fk;

    protected override void Awake() {
        base.Awake();
    }

    protected override void Start() {
        base.Start();
    }

    void Update() {
    }

    /// <summary>
    /// C# events keep references to their handlers, so unsubscribing here stops the SmartfoxManager
    /// singleton from calling into a destroyed screen.
    /// </summary>
    void OnDestroy() {
        CleanUpSmartFox();
    }

    public override void Opened() {
        base.Opened();
    }

    public override void Closed() {
        SmartfoxManager.Instance.Disconnect(SmartfoxManager.SmartfoxManagerReasons.Manual);

        CleanUpSmartFox();
    }

    /// <summary>
    /// Entry point for the screen; InitData must come before ResetConfig and ChooseBet, which use
    /// the references and bets it loads.
    /// </summary>
    public void StartMatchConfig(int totalPlayers) {
        InitData();

        this.users = new List<User>() { Util.GetCurrentUser() };
        this.totalPlayers = totalPlayers;

        fakeMatchMade       = false;
        matchMade           = false;
        matchRoom           = null;
        findingWWW          = null;
        cancelled           = false;
        fetchedUserInfos    = false;
        fetchedUserInfos    = false;

        ResetConfig();
        ChooseBet();
    }

    /// <summary>
    /// When a connection already exists, the room search starts at once. Otherwise it starts later
    /// from the Connected event subscribed below. All four subscriptions are removed again in
    /// CleanUpSmartFox.
    /// </summary>
    void Connect() {
        if (SmartfoxManager.Instance.IsConnected()) {
            Connected();
        } else {
            SmartfoxManager.Instance.Connect();
        }

        SmartfoxManager.Instance.Connected += Connected;
        SmartfoxManager.Instance.ConnectionFailed += ConnectionFailed;
        SmartfoxManager.Instance.RoomJoined += RoomJoined;
        SmartfoxManager.Instance.RoomJoinFailed += RoomJoinFailed;
    }

    void Connected() {
        var curUser = Util.GetCurrentUser();
        // Requests a room keyed on the selected bet amount and the match type cast to its integer
        // value.
        SmartfoxManager.Instance.FindRoom(curUser.id, 2, bets[currentBet].Bet, (int)mt);
    }

    /// <summary>
    /// Copies the server's matched users and starts the picture-fetch chain at index 0; matchMade
    /// only becomes true when that chain reaches the end of the list.
    /// </summary>
    void RoomJoined(SmartfoxData data) {
        var matchRoom = (MatchFoundData)data;

        Debug.Log("Room joined = " + matchRoom);

        this.matchedUsers = new List<User>();
        for (var i = 0; i < matchRoom.matchedUsers.Length; i ++) {
            this.matchedUsers.Add(matchRoom.matchedUsers[i]);
        }

        FetchUserInfos(0);
    }

    /// <summary>
    /// A failed join is treated as a match against a bot: matchMade lets the waiting animation
    /// finish, and fakeMatchMade makes StartMatch generate players locally.
    /// </summary>
    void RoomJoinFailed(SmartfoxManager.SmartfoxManagerReasons reason) {
        matchMade = true;
        fakeMatchMade = true;
    }

    /// <summary>
    /// After the player dismisses the alert, CrossAction runs one second later; it sets cancelled,
    /// which ends the matchmaking loop, unless a match was already made.
    /// </summary>
    void ConnectionFailed(SmartfoxManager.SmartfoxManagerReasons reason) {
        ShowAlert("Connection Failed", "Unable to connect to servers. Please try again in a minute.", "Okay", () => {
            NeutralPopupAction();
            StartCoroutine(Util.WaitAndExecute(1, (done) => {
                CrossAction();
            }));
        });
    }

    void CleanUpSmartFox() {
        SmartfoxManager.Instance.Connected -= Connected;
        SmartfoxManager.Instance.RoomJoined -= RoomJoined;
        SmartfoxManager.Instance.RoomJoinFailed -= RoomJoinFailed;
        SmartfoxManager.Instance.ConnectionFailed -= ConnectionFailed;
    }

    /// <summary>
    /// Looks up children by fixed names; if a name is missing, Find returns null and the chained
    /// GetComponent call throws a NullReferenceException.
    /// </summary>
    void InitData() {
        bets    = Util.GetConfig().MatchInfos;
        rulesDialog = transform.Find("RulesDialog").GetComponent<RectTransform>();
        startButton = transform.Find("StartButton").GetComponent<RectTransform>();
        config      = transform.Find("Config").gameObject;
        matchMaker  = config.transform.Find("MatchMaker").gameObject;
        betChooser  = config.transform.Find("BetChooser").gameObject;

        prize   = matchMaker.transform.Find("Prize").GetComponent<RectTransform>();
        vs      = matchMaker.transform.Find("vs").GetComponent<RectTransform>();

        prizeGold = prize.transform.Find("PrizeGold").GetComponent<RectTransform>();

        status  = matchMaker.transform.Find("Status").GetComponent<Text>();
        
        prizeAmount         = prize.transform.Find("PrizeAmount").GetComponent<Text>();
        betAmount           = betChooser.transform.Find("BetBg").Find("BetAmount").GetComponent<Text>();
        betWinPrizeAmount   = betChooser.transform.Find("Prize").Find("WinPrizeAmount").GetComponent<Text>();

        // The screen supports exactly two user panels, and the parallel position, gold-text and
        // coin arrays below are sized from this array.
        usersInfo = new RectTransform[] { matchMaker.transform.Find("User0").GetComponent<RectTransform>(), matchMaker.transform.Find("User1").GetComponent<RectTransform>() };
        usersInfoPositions  = new Vector2[usersInfo.Length];
        usersInfoGolds      = new Text[usersInfo.Length];
        usersInfoGoldCoins  = new RectTransform[usersInfo.Length];
        for (int i = 0; i < usersInfo.Length; i ++) {
            usersInfoPositions[i]   = usersInfo[i].anchoredPosition;
            usersInfoGolds[i]       = usersInfo[i].Find("CoinsBg").Find("Gold").GetComponent<Text>();
            usersInfoGoldCoins[i]   = usersInfo[i].Find("CoinsBg").Find("GoldCoins").GetComponent<RectTransform>();
        }

        startButton.anchoredPosition *= 6;

        this.matchedUsers = new List<User>();
    }

    /// <summary>
    /// Puts every element into the start state for the intro animation. Each user panel's anchored
    /// position is multiplied by 6, so a panel at (-200, 50) moves to (-1200, 300). Status goes
    /// below, prize and vs go above (vs at (0, 2000)), coins are hidden, and the containers are
    /// scaled to zero.
    /// </summary>
    void ResetConfig() {
        for (int i = 0; i < usersInfo.Length; i ++) {
            usersInfo[i].anchoredPosition *= 6;

            usersInfoGoldCoins[i].transform.localScale = Vector3.zero;
        }

        status.rectTransform.anchoredPosition   = new Vector2(0, -500);
        prize.anchoredPosition                  = new Vector2(0, 400);
        vs.anchoredPosition                     = new Vector2(0, 400) * 5;
        prizeGold.anchoredPosition              = Vector2.zero;
        prizeAmount.transform.localScale        = Vector3.zero;

        config.transform.localScale         = Vector3.zero;
        betChooser.transform.localScale     = Vector3.zero;
        matchMaker.transform.localScale     = Vector3.zero;

        startButton.anchoredPosition        = new Vector2(0, 20);

        // Reapplies professional as the default type and resets both button scales;
        // AnimateBetChosen shrinks the unselected button to zero, and the next lines spread the
        // buttons back out from the centre.
        SetMatchType(1);
        var freestyleButtonRt       = transform.Find("MatchTypeSelector").Find("FreestyleButton").GetComponent<RectTransform>();
        var professionalButtonRt    = transform.Find("MatchTypeSelector").Find("ProfessionalButton").GetComponent<RectTransform>();
        freestyleButtonRt.anchoredPosition 		= new Vector2(+100, 0);
        professionalButtonRt.anchoredPosition 	= new Vector2(-100, 0);

        rulesOpen               = false;

        matchedUsers = new List<User>();

        animatingBet = false;
    }

    /// <summary>
    /// Shows the lowest bet, index 0, without a count-up and makes the bet chooser visible.
    /// </summary>
    void ChooseBet() {
        currentBet = 0;
        StartCoroutine(SetBet(currentBet, false));

        config.transform.localScale     = Vector3.one;
        betChooser.transform.localScale = Vector3.one;
        matchMaker.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Sets animatingBet so ChangeBet ignores input until the count-up ends. The displayed prize is
    /// twice the bet, while winPrize is the bet times totalPlayers.
    /// </summary>
    IEnumerator SetBet(int index, bool animated) {
        animatingBet = true; 

        // Enlarges the prize text relative to its current scale as a pop while it updates; the
        // scale is restored to one after the count.
        betWinPrizeAmount.transform.localScale *= 1.1f;

        currentBet          = index;
        winPrize            = bets[currentBet].Bet * totalPlayers;
        betAmount.text      = Util.FormatNumber(bets[currentBet].Bet);

        var prizeAmt    = bets[currentBet].Bet * 2;
        var prizeAmtAnim = this.lastBet * 2;
        var dir         = prizeAmtAnim > prizeAmt ? -1 : 1;
        // The count step grows with the square of the index. For example, moving from a last bet
        // of 100 to a bet of 500 at index 2 gives a target of 1000, a start of 200 and a step of
        // 200. The count shows 400, 600 and 800, then stops because the gap of 200 is not greater
        // than the step, and the final text shows 1000.
        var step        = 50 * Mathf.Max(currentBet * currentBet, 1);

        while (animated && Mathf.Abs(prizeAmtAnim - prizeAmt) > step) { 
            prizeAmtAnim += step * dir;
            betWinPrizeAmount.text = prizeAmtAnim.ToString();
            yield return null; 
        }

        betWinPrizeAmount.text = Util.FormatNumber(prizeAmt);
        betWinPrizeAmount.transform.localScale = Vector3.one;

        var currentUser = Util.GetCurrentUser();
        var c = betAmount.color;
        // Dims the bet text to half alpha when the bet exceeds the user's gold; StartAction blocks
        // that same case.
        if (bets[currentBet].Bet > currentUser.gold) {
            c.a = 0.5f;
        } else {
            c.a = 1;
        }
        betAmount.color = c;

        this.lastBet = bets[currentBet].Bet;
        animatingBet = false;
    }

    /// <summary>
    /// Steps through bets by dir. With four bets at index 3, ChangeBet(1) computes 4, which is past
    /// the last index, so it returns without changes.
    /// </summary>
    public void ChangeBet(int dir) {
        if (animatingBet) return;

        var index = currentBet + dir;
        if (index < 0 || index > bets.Length - 1) return;

        currentBet += dir;
        StartCoroutine(SetBet(currentBet, true));
    }

    public void StartAction() {
        FB.LogAppEvent("MatchMakingStarted");

        var currentUser = Util.GetCurrentUser();
        // Stops here when the user's gold is below the bet, so no connection is made.
        if (bets[currentBet].Bet > currentUser.gold) {
            ShowAlert("Out of Coins", "Decrease the Bet and try again.", "OKAY", NeutralPopupAction);
            return;
        }

        // Cleared so the matchmaking loops can run after an earlier cancel.
        cancelled = false;
        StartCoroutine(AnimateBetChosen());
    }

    /// <summary>
    /// Collapses the config vertically, flings the start button to -10 times its position, and
    /// slides the chosen match-type button to the centre while shrinking the other. Each lerp uses
    /// deltaTime times speed, so at 100 fps the config covers 0.2 of the remaining distance per
    /// frame, and the buttons (speed times 5) reach their target in one frame. The loop ends when
    /// the config scale is within 0.05 of (1, 0, 1).
    /// </summary>
    IEnumerator AnimateBetChosen() {
        float speed         = 20;
        Vector3 configScl   = new Vector3(1, 0, 1);
        Vector3 startButtonPos = startButton.anchoredPosition * -10;

        var freestyleButton = transform.Find("MatchTypeSelector").Find("FreestyleButton").gameObject;
        var professionalButton = transform.Find("MatchTypeSelector").Find("ProfessionalButton").gameObject;
        RectTransform freestyleButtonRt     = freestyleButton.GetComponent<RectTransform>();
        RectTransform professionalButtonRt  = professionalButton.GetComponent<RectTransform>();

        while (Vector3.Distance(config.transform.localScale, configScl) > .05f) {
            switch (mt) {
                case MatchController.MatchType.FREESTYLE: 
                    professionalButtonRt.localScale = Vector3.Lerp(professionalButtonRt.localScale, Vector3.zero, Time.deltaTime * speed * 5);
                    freestyleButtonRt.anchoredPosition = Vector2.Lerp(freestyleButtonRt.anchoredPosition, Vector2.zero, Time.deltaTime * speed * 5);
                    break;
                
                case MatchController.MatchType.PROFESSIONAL: 
                    freestyleButtonRt.localScale = Vector3.Lerp(freestyleButtonRt.localScale, Vector3.zero, Time.deltaTime * speed * 5);
                    professionalButtonRt.anchoredPosition = Vector2.Lerp(professionalButtonRt.anchoredPosition, Vector2.zero, Time.deltaTime * speed * 5);
                    break;
            }

            config.transform.localScale = Vector3.Lerp(config.transform.localScale, configScl, Time.deltaTime * speed);

            startButton.anchoredPosition = Vector3.Lerp(startButton.anchoredPosition, startButtonPos, Time.deltaTime * speed);
            yield return null;
        }

        // The bet chooser is swapped out for the matchmaker before connecting, so the matchmaking
        // animation plays in the matchmaker view.
        betChooser.transform.localScale     = Vector3.zero;
        matchMaker.transform.localScale     = Vector3.one;

        Connect();

        StartCoroutine(AnimateMatchMaking());
    }

    /// <summary>
    /// Runs staged animations until the configured timeout, a cancel, or a match. The config scales
    /// back to one, then prize and vs slide in. Once vs is within 0.2 of the centre, the user
    /// panels return, and once the first panel is within 0.1, the status slides up. If the timeout
    /// passes with no match, the coroutine ends without starting AnimateMatchMade.
    /// </summary>
    IEnumerator AnimateMatchMaking() {
        yield return new WaitForSeconds(.5f);

        // Both panels show the bet amount as the gold each player puts in.
        usersInfo[0].Find("CoinsBg").Find("Gold").GetComponent<Text>().text = string.Empty + bets[currentBet].Bet;
        usersInfo[1].Find("CoinsBg").Find("Gold").GetComponent<Text>().text = string.Empty + bets[currentBet].Bet;

        var user0Image = usersInfo[0].Find("DpWrap").Find("DpMask").Find("Dp").GetComponent<Image>();
        user0Image.sprite = Util.GetCurrentUser().GetDp();

        var user1Image = usersInfo[1].Find("DpWrap").Find("DpMask").Find("Dp").GetComponent<Image>();
        // Pictures loaded from the Resources folder are shuffled into the opponent slot while
        // searching.
        Sprite[] dps = Resources.LoadAll<Sprite>("2D/Photos/");

        float speed                 = 10;
        float lastStatusDotUpdate   = 0;
        float lastDpUpdate          = 0;
        float t = 0;
        bool animDone = false;
        while (t <= Util.GetConfig().MatchmakingTimeout && !cancelled && !animDone) {
            t += Time.deltaTime;

            config.transform.localScale = Vector3.Lerp(config.transform.localScale, Vector3.one, Time.deltaTime * speed);

            // Unity's Vector3 equality allows a tiny tolerance, so the asymptotic lerp above
            // eventually satisfies this check.
            if (config.transform.localScale == Vector3.one) {
                prize.anchoredPosition  = Vector2.Lerp(prize.anchoredPosition, Vector2.zero, Time.deltaTime * speed);
                vs.anchoredPosition     = Vector2.Lerp(vs.anchoredPosition, Vector2.zero, Time.deltaTime * speed);

                if (Vector3.Distance(vs.anchoredPosition, Vector2.zero) < .2f) {
                    for (int i = 0; i < usersInfo.Length; i ++) {
                        usersInfo[i].anchoredPosition = Vector2.Lerp(usersInfo[i].anchoredPosition, usersInfoPositions[i], Time.deltaTime * speed);
                    }

                    if (Vector3.Distance(usersInfo[0].anchoredPosition, usersInfoPositions[0]) < .1f) {
                        status.rectTransform.anchoredPosition = Vector2.Lerp(status.rectTransform.anchoredPosition, Vector2.zero, Time.deltaTime * speed);

                        if (status.rectTransform.anchoredPosition == Vector2.zero && matchMade) {
                            Sprite foundOpponentDp = null;
                            var curUser = Util.GetCurrentUser();
                            // Uses the first matched user other than the current one as the
                            // opponent; if none has a picture, the last shuffled picture stays.
                            for (int i = 0; i < matchedUsers.Count; i++) {
                                if (matchedUsers[i].id == curUser.id) continue;

                                foundOpponentDp = matchedUsers[i].GetDp();
                                break;
                            }

                            if (foundOpponentDp != null) {
                                user1Image.sprite = foundOpponentDp;
                            }

                            StartCoroutine(AnimateMatchMade());
                            // Leaving the loop here also stops the shuffle below from overwriting
                            // the opponent's picture.
                            break;
                        }
                    }
                }
            }

            // Every half second the text cycles "Searching..." → "Searching" → "Searching." and so
            // on.
            if (Mathf.Abs(lastStatusDotUpdate - t) > .5f) {
                if (status.text == "Searching...") {
                    status.text = "Searching";
                } else {
                    status.text += ".";
                }

                lastStatusDotUpdate = t;
            }

            if (Mathf.Abs(lastDpUpdate - t) > .2f) {
                int r = UnityEngine.Random.Range(0, dps.Length);
                user1Image.sprite = dps[r];

                lastDpUpdate = t;
            }

            yield return null;
        }
    }

    /// <summary>
    /// The bot path logs an event, builds players locally and starts the match after one second.
    /// The online path creates or refreshes the online controller before starting.
    /// </summary>
    void StartMatch() {
        if (fakeMatchMade) {
            FB.LogAppEvent("FakeMatchMade");

            var ps = GenerateFakePlayers();
            StartCoroutine(Util.WaitAndExecute(1, (done) => {
                StartMatch(mt, ps, winPrize);
            }));
        } else {
            FB.LogAppEvent("MatchMade");

            CreateOMC();
            StartOnlineMatch();
        }
    }

    /// <summary>
    /// Runs in stages: the prize gold slides to (0, 20), then the prize amount grows to full scale,
    /// then the amounts count and coins fly to the prize. The loop ends when any coin comes within
    /// 60 units of the prize, and StartMatch follows.
    /// </summary>
    IEnumerator AnimateMatchMade() {
        status.text = "Matched!";
        yield return new WaitForSeconds(.5f);

        Vector2 prizeGoldPos = new Vector2(0, 20);
        int bet = bets[currentBet].Bet;
        float prizeAmountT  = 0;
        float userAmountT   = bet;
        float amountStep    = 5;
        float speed = 10;
        float t     = 0;
        while (matchMade && !cancelled) {
            t += Time.deltaTime;

            prizeGold.anchoredPosition = Vector2.Lerp(prizeGold.anchoredPosition, prizeGoldPos, Time.deltaTime * speed);
            if (Vector3.Distance(prizeGold.anchoredPosition, prizeGoldPos) < .2f) {

                prizeAmount.transform.localScale = Vector3.Lerp(prizeAmount.transform.localScale, Vector3.one, Time.deltaTime * speed);
                if (Vector3.Distance(prizeAmount.transform.localScale, Vector3.one) < .2f) {
                    
                    // Counts 5 per frame. With a bet of 100, the prize shows 100 after 20 frames
                    // and stops at 200 after 40, while each player's gold falls from 100 to 0 in
                    // 20 frames.
                    if (prizeAmountT < bet * 2) {
                        prizeAmountT += amountStep;
                    } else {
                        prizeAmountT = bet * 2;
                    }
                    if (userAmountT > 0) {
                        userAmountT -= amountStep;
                    } else {
                        userAmountT = 0;
                    }

                    // The "#" custom format prints zero as an empty string, so the prize text is
                    // blank on the first frame.
                    prizeAmount.text = prizeAmountT.ToString("#");
                    for (int i = 0; i < usersInfoGolds.Length; i ++) {
                        usersInfoGolds[i].text = userAmountT.ToString();
                    }

                    bool areCoinsInPlace = false;
                    for (int i = 0; i < usersInfoGoldCoins.Length; i ++) {
                        usersInfoGoldCoins[i].transform.localScale = Vector3.one;
                        for (int j = 0; j < usersInfoGoldCoins[i].childCount; j ++) {
                            // Each coin gets a fresh random speed and horizontal offset every
                            // frame, which makes the coins jitter as they converge on the prize.
                            var coinSpeed   = UnityEngine.Random.Range(.1f, 2f);
                            var deltaX      = UnityEngine.Random.Range(-60f, +60f);
                            var targetPos   = prize.position;
                            targetPos.x += deltaX;

                            var coinRt  = usersInfoGoldCoins[i].GetChild(j).GetComponent<RectTransform>();
                            var dist    = Vector3.Distance(coinRt.position, prize.position);
                            // A coin is visible only above its panel origin and more than 60 units
                            // from the prize; otherwise it is hidden.
                            if (coinRt.anchoredPosition.y > 0 && dist > 60) {
                                coinRt.localScale = Vector3.Lerp(coinRt.localScale, Vector3.one, Time.deltaTime * speed);

                            } else {
                                coinRt.localScale = Vector3.zero;
                            }

                            if (dist < 60) areCoinsInPlace = true;

                            coinRt.position = Vector3.Lerp(coinRt.position, targetPos, Time.deltaTime * coinSpeed);
                        }
                    }
                    if (areCoinsInPlace) break;
                }
            }

            yield return null;
        }

        StartMatch();
    }

    /// <summary>
    /// Slides the shine 7.5 units right per frame and wraps it to x = 0 at 800; the loop never ends
    /// on its own.
    /// </summary>
    IEnumerator AnimateStuff() {
        yield return new WaitForSeconds(1);

        RectTransform shineRT = config.transform.Find("BetChooser").Find("Prize").Find("Shine").GetComponent<RectTransform>();
        float shineStep = 7.5f;
        while (true) {
            Vector2 shinePos = new Vector2(shineRT.anchoredPosition.x + shineStep, shineRT.anchoredPosition.y);
            if (shinePos.x >= 800) {
                shinePos.x = 0;
            }
            shineRT.anchoredPosition = shinePos;

            yield return null;
        }
    }

    /// <summary>
    /// Resets the status and prize text and shows the first user's picture in the left panel.
    /// </summary>
    void SetMatchMakerInfo() {
        status.text = "Searching...";
        prizeAmount.text = "0";
        
        usersInfo[0].Find("DpWrap").Find("DpMask").Find("Dp").GetComponent<Image>().sprite = users[0].GetDp();
        for (int i = 0; i < usersInfo.Length; i ++) {
            usersInfo[i].Find("CoinsBg").Find("Gold").GetComponent<Text>().text = bets[currentBet].ToString();
        }
    }

    /// <summary>
    /// Handles one matched user per call and continues from the download callback, so the picture
    /// requests run one after another. The current user and users without a picture URL are
    /// skipped. A failed download is logged and skipped, so it never blocks the match. For example,
    /// with [self, opponent], index 0 is skipped, index 1 downloads, and the callback calls index
    /// 2, which sets matchMade.
    /// </summary>
    void FetchUserInfos(int pIndex) {
        Debug.Log("Fetch User Info = " + pIndex);

        if (pIndex >= matchedUsers.Count) {
            fetchedUserInfos    = true;
            matchMade           = true; 

            return;
        }

        User curUser    = Util.GetCurrentUser();
        User u          = matchedUsers[pIndex];
        if (u.id == curUser.id) {
            FetchUserInfos(pIndex + 1);

            return;
        }

        if (string.IsNullOrEmpty(u.dpUrl)) {
            FetchUserInfos(pIndex + 1);

            return;
        }

        // fetch dp
        StartCoroutine(NetworkController.Get(u.dpUrl, (err1, dpResult) => {
            if (string.IsNullOrEmpty(err1)) {
                if (dpResult.texture != null) {
                    u.SetDp(dpResult.texture);
                }
            } else {
                Debug.Log("Fetch DP error = " + err1);
            }

            FetchUserInfos(pIndex + 1);
        }));
    }

    /// <summary>
    /// Reuses an existing online controller by refreshing its type, users, mode and prize instead
    /// of spawning a new one.
    /// </summary>
    void CreateOMC() {
        if (omc == null) {
            omc = SpawnOMC(mt, winPrize, matchedUsers);
        } else {
            omc.matchType       = mt;
            omc.matchedUsers    = matchedUsers;
            omc.matchMode       = MatchController.MatchMode.ONLINE;
            omc.fakeMatchPrize  = winPrize;
        }
    }

    void DestroyOMC() {
        Destroy(omc.gameObject);
    }

    public List<Player> GenerateFakePlayers() {
        // Removing each picked id guarantees two different team colours out of the four.
        List<int> availColorIds = new List<int>() { 0, 1, 2, 3 };
        var randIndex = UnityEngine.Random.Range(0, availColorIds.Count);
        var p1colorId = availColorIds[randIndex];
        availColorIds.RemoveAt(randIndex);

        randIndex = UnityEngine.Random.Range(0, availColorIds.Count);
        var p2colorId = availColorIds[randIndex];
        availColorIds.RemoveAt(randIndex);

        var sides = new List<Player>();
        // Only two-player matches are built; any other totalPlayers value returns an empty list.
        switch (totalPlayers) {
            case 2:
                Player p = new Player(false);
                p.user = Util.GetCurrentUser();

                Player pOpp = new Player(true);
                // Bot names run from Bot1000 to Bot9999, and the bot level falls in [0, user level
                // + 10) because integer Random.Range excludes its maximum; a level-5 user meets a
                // bot of level 0 to 14.
                pOpp.user.name      = "Bot" + UnityEngine.Random.Range(1000, 10000);
                pOpp.user.level     = UnityEngine.Random.Range(0, p.user.level + 10);

                p.side              = Player.Side.BOTTOM;
                pOpp.side           = Player.Side.TOP;

                if (mt == MatchController.MatchType.PROFESSIONAL) {
                    p.coinType      = CoinController.CoinType.LIGHT;
                    pOpp.coinType   = CoinController.CoinType.DARK;
                }

                p.color     = Globals.TEAM_COLORS[p1colorId];
                pOpp.color  = Globals.TEAM_COLORS[p2colorId];

                sides.Add(p);
                sides.Add(pOpp);
                break;
        }

        return sides;
    }

    /// <summary>
    /// Cancelling is ignored once a match is made. Otherwise cancelled stops the matchmaking and
    /// match-made loops.
    /// </summary>
    public override void CrossAction() {
        if (matchMade) return;
        cancelled = true;

        base.CrossAction();
    }

    /// <summary>
    /// Type 0 selects freestyle and 1 selects professional. The selected button gets the selected
    /// sprite at full size, the other gets the unselected sprite at 0.9 scale, and any other value
    /// changes nothing.
    /// </summary>
    public void SetMatchType(int type) {
        var normalScale = 0.9f;

        var freestyleBtnIm      = transform.Find("MatchTypeSelector").Find("FreestyleButton").GetComponent<Image>();
        var professionalBtnIm   = transform.Find("MatchTypeSelector").Find("ProfessionalButton").GetComponent<Image>();

        switch (type) {
            case 0:
                freestyleBtnIm.sprite = Util.LoadSprite(Globals.SILVER_GREEN_BUTTON);
                freestyleBtnIm.transform.localScale = Vector3.one;

                professionalBtnIm.sprite = Util.LoadSprite(Globals.SILVER_GREEN_BUTTON_UNSELECTED);
                professionalBtnIm.transform.localScale = Vector3.one * normalScale;
                mt = MatchController.MatchType.FREESTYLE;
                break;

            case 1:
                professionalBtnIm.sprite = Util.LoadSprite(Globals.SILVER_GREEN_BUTTON);
                professionalBtnIm.transform.localScale = Vector3.one;

                freestyleBtnIm.sprite = Util.LoadSprite(Globals.SILVER_GREEN_BUTTON_UNSELECTED);
                freestyleBtnIm.transform.localScale = Vector3.one * normalScale;
                mt = MatchController.MatchType.PROFESSIONAL;
                break;
        }
    }

    /// <summary>
    /// Fills the dialog from the current match type before toggling it; the title is the enum name,
    /// and the dialog scales open or closed at speed 10.
    /// </summary>
    public void RulesAction() {
        var config      = rulesDialog.Find("Config");
        config.Find("Title").GetComponent<Text>().text  = mt.ToString();
        config.Find("Text").GetComponent<Text>().text   = (mt == MatchController.MatchType.FREESTYLE ? Globals.FREESTYLE_RULES : Globals.PROFESSIONAL_RULES);

        rulesOpen       = !rulesOpen;
        var finalScale  = rulesOpen ? Vector3.one : Vector3.zero;

        StartCoroutine(Util.AnimateScale(rulesDialog.transform, finalScale, 10, (done) => {
        }));
    }
}
