/*
 * Drives the in-match overlay. It caches the player rows, win screen, message banner and rules
 * dialog once on Awake, then fills them from the match's player list in SetInfo. After that it
 * updates them as the match reports timers, scores, departures and the result. Player rows are
 * looked up by child name, and ResetView renames those children so that a side number resolves to
 * a screen position. Turn timers, score counters, message banners and the win screen run as
 * coroutines on this component, and the prize and result flags are kept for the payout display and
 * for sharing.
 */
using Facebook.Unity;
using Newtonsoft.Json;
using NatShareU;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 162

public class MatchScreenController : CanvasController
{

	#region Data

    /// <summary>
    /// Set from outside to stop the running ActivateTimer loop early; the timer clears it again
    /// when it finishes, so each set cancels one timer.
    /// </summary>
    public bool cancelTimer;

	/// <summary>
	/// Stake shown in the top bar and used for the win screen payout; zero or below means no
	/// payout, and the match title is shown instead.
	/// </summary>
	private int prize;
	private MatchController mc;
    private GameObject playerInfos;
    private RectTransform[] playerInfosRts;
    /// <summary>
    /// Anchored positions of each player row as laid out in the scene, captured once in InitData.
    /// </summary>
    private Vector2[] playerInfosPositions;
	private Text messageText;
	private RectTransform rulesDialog;
	private bool rulesOpen;
	private AudioSource audioSource;
	private AudioClip turnSwitchAC;

    /// <summary>
    /// Result flags copied from the win screen so the share message can tell a draw from a win.
    /// </summary>
    private bool isDraw;
    private bool currentUserWon;

    private GameObject winScreen;

	#endregion

	#region Lifecycle

	protected override void Awake()
	{
		base.Awake();
		InitData();
	}

	/// <summary>
	/// Lookups depend on the scene hierarchy: the win screen must be child index 3 and the message
	/// banner must sit under child index 2 of this canvas. Every PlayersInfo child is treated as a
	/// player row.
	/// </summary>
	private void InitData()
	{
		mc = FindObjectOfType<MatchController>();

		GameObject mobile = transform.Find("Mobile").gameObject;

		playerInfos = mobile.transform.Find("PlayersInfo").gameObject;

        playerInfosPositions = new Vector2[playerInfos.transform.childCount];
        playerInfosRts = new RectTransform[playerInfos.transform.childCount];
        for (int i=0; i < playerInfos.transform.childCount; i++) {
            RectTransform rt = playerInfos.transform.GetChild(i).GetComponent<RectTransform>();
            playerInfosRts[i] = rt;
            playerInfosPositions[i] = rt.anchoredPosition;
        }

        winScreen = transform.GetChild(3).gameObject;

        messageText = transform.GetChild(2).Find("Msg").GetComponent<Text>();
		rulesDialog = transform.Find("RulesDialog").GetComponent<RectTransform>();
		rulesOpen = false;

		audioSource = GetComponent<AudioSource>();
		turnSwitchAC = Util.LoadAudioClip("Audio/TurnSwitchSound");
	}

    /// <summary>
    /// Each player's row is the PlayersInfo child whose name equals the player's side number, so
    /// those child names decide which row a player lands in.
    /// </summary>
    public void SetInfo(List<Player> ps, int prize)
    {
		User user = Util.GetCurrentUser();

		for(int i = 0; i < ps.Count; i++)
		{
            Transform player = playerInfos.transform.Find(ps[i].side.ToString());
            RectTransform rt = player.Find("Nameplate").GetComponent<RectTransform>();
            rt.Find("Name").GetComponent<Text>().text = user.id == ps[i].user.id ? "You" : ps[i].user.name;
            rt.Find("LevelStar").Find("Level").GetComponent<Text>().text = string.Empty + ps[i].user.level;
            // The nameplate is collapsed to zero width here; PlayerInfoAction widens it to full
            // scale when the picture is tapped.
            rt.localScale = new Vector3(0, rt.localScale.y, 1);

            Color c = ps[i].color;
            Image timerFgCol = player.Find("Dp").Find("TimerFg").GetComponent<Image>();
            timerFgCol.fillAmount = 0;

            Transform dpImgObj = player.Find("Dp").Find("DpMask").Find("Image");
            Transform dpTextObj = player.Find("Dp").Find("DpMask").Find("UserDpText");

            Sprite sp = ps[i].user.GetDp();
            // Without a picture, the upper-cased first letter of the user name is shown, for
            // example "alex" gives "A", so the name must be non-empty.
            if (sp == null) {
                dpImgObj.gameObject.SetActive(false);
                dpTextObj.gameObject.SetActive(true);
                dpTextObj.GetComponent<Text>().text = ps[i].user.name[0].ToString().ToUpper();
            } else {
                dpImgObj.gameObject.SetActive(true);
                dpTextObj.gameObject.SetActive(false);
                dpImgObj.GetComponent<Image>().sprite = sp;
            }

			// Hide the scoreboard for freestyle matches
			if(mc.matchType == MatchController.MatchType.FREESTYLE)
			{
				player.transform.Find("ScoreBoard").gameObject.SetActive(false);
			}
		}
        // Rows 1 and 3 are unused in a two-player match, and row 3 is unused with three players;
        // with four players all rows stay visible.
        if (ps.Count == 2) {
            playerInfos.transform.Find("1").gameObject.SetActive(false);
            playerInfos.transform.Find("3").gameObject.SetActive(false);
        } else if (ps.Count == 3) {
            playerInfos.transform.Find("3").gameObject.SetActive(false);
        }

		this.prize = prize;

		// Also show the prize as text
		Transform topBar = transform.Find("TopBar");

		if(prize <= 0)
		{
			topBar.Find("Prize").gameObject.SetActive(false);
			topBar.Find("Title").gameObject.SetActive(true);
			// The title is the match type with only its first letter upper case, for example
			// FREESTYLE becomes "Freestyle".
			topBar.Find("Title").GetComponent<Text>().text = mc.matchType.ToString().First().ToString().ToUpper() + mc.matchType.ToString().Substring(1).ToLower();
		}
		else
		{
			topBar.Find("Title").gameObject.SetActive(false);
			topBar.Find("Prize").gameObject.SetActive(true);
			transform.Find("TopBar").Find("Prize").Find("WinPrizeAmount").GetComponent<Text>().text = Util.FormatNumber(this.prize);
		}

        ResetBG(ps);
    }

	#endregion

    #region API

    public void BackAction()
	{
		// Confirmation popup: "No" only hides it, while "Yes" goes through PositivePopupAction and
		// leaves the match.
		ShowAlert("Quit the Game?", "Do your really want to quit the Game?", "No", "Yes", NegativePopupAction, PositivePopupAction);
    }

	public void LobbyAction()
	{
		mc.Exit();
	}

	/// <summary>
	/// Pops in the row's "Left" marker; only after that animation completes are the picture's click
	/// handlers removed and the nameplate and scoreboard hidden.
	/// </summary>
	public void PlayerLeft(Player player) 
	{
		Transform p = playerInfos.transform.Find(player.side.ToString());

        Transform dp = p.transform.Find("Dp");

		StartCoroutine(Util.AnimateScale(dp.Find("Left").transform, Vector3.one, 5, (done) => {
			dp.GetComponent<Button>().onClick.RemoveAllListeners();
			p.transform.Find("Nameplate").gameObject.SetActive(false);
			p.transform.Find("ScoreBoard").gameObject.SetActive(false);
		}));
	}

	/// <summary>
	/// Only the bot flag, colour, side, coin type and user are copied into each new Player. The old
	/// match controller is destroyed before the new match starts, and the rematch is always started
	/// with a prize of 0.
	/// </summary>
	public void RematchAction()
	{
		MatchController.MatchType currMatchType = mc.matchType;

		List<Player> players = new List<Player>();
		for(int i = 0; i < mc.players.Count; i++)
		{
			Player p = mc.players[i];
			Player np = new Player(p.isBot, p.color);
			np.side = p.side;
			np.coinType = p.coinType;
			np.user = p.user;
			players.Add(np);
		}

		Destroy(mc.gameObject);

		StartMatch(currMatchType, players, 0);
	}

    public void Won(List<Player> sortedPlayers, string msg, bool isDraw)
    {
        StartCoroutine(AnimateWinScreen(sortedPlayers, msg, isDraw));
    }

    /// <summary>
    /// Row 0 always shows ps[0] with the full payout; how many further rows get gold or an XP line
    /// depends on player count, draw and match type.
    /// </summary>
    IEnumerator AnimateWinScreen(List<Player> ps, string winStr, bool isDraw) {
        yield return new WaitForSeconds(1f);

        bool currentUserWon = false;

        User currentUser = Util.GetCurrentUser();

        // Payout per winning row: the prize is halved for a draw and halved again in a four-player
        // freestyle match, using integer division. For example, 1000 in a drawn four-player
        // freestyle match gives 250, and 5 drawn gives 2.
        int gold = 0;
        if (prize > 0) {
            gold = prize;
            if (isDraw) {
                gold /= 2;
            }
            if (ps.Count == 4 && mc.matchType == MatchController.MatchType.FREESTYLE) {
                gold /= 2;
            }
        }


        Transform config = winScreen.transform.Find("Config");
        Transform playersInfs = config.transform.Find("Players");
        List<Transform> shines = new List<Transform>();
        RectTransform configRt = config.GetComponent<RectTransform>();
        RectTransform playersInfsRt = playersInfs.GetComponent<RectTransform>();

        playersInfs.transform.Find("0").Find("Name").GetComponent<Text>().text = (ps[0].user.id == currentUser.id ? "You" : ps[0].user.name) + "\n\n";
        playersInfs.transform.Find("0").Find("Gold").GetComponent<Text>().text = gold.ToString();

        Vector2 configRtSize = configRt.sizeDelta;
        Vector2 playersInfsRtSize = playersInfsRt.sizeDelta;

        // start is the first row whose name text is rewritten with an XP line.
        int start = 1;

        // Two players: row 1 loses its coin, gold and crown unless the match is a draw, in which
        // case it becomes a second gold row and XP lines begin at row 2. currentUserWon is set
        // only here, when the current user holds row 0 of a decided two-player match.
        if (ps.Count == 2) {
            configRtSize.y = 800;
            playersInfsRtSize.y = 350;

            config.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 480);

            playersInfs.transform.Find("2").gameObject.SetActive(false);
            playersInfs.transform.Find("3").gameObject.SetActive(false);
            playersInfs.transform.Find("1").Find("GoldCoin").gameObject.SetActive(false);
            playersInfs.transform.Find("1").Find("Gold").gameObject.SetActive(false);
            playersInfs.transform.Find("1").Find("Crown").gameObject.SetActive(false);
            if (isDraw) {
                start = 2;
                playersInfs.transform.Find("1").Find("GoldCoin").gameObject.SetActive(true);
                playersInfs.transform.Find("1").Find("Gold").gameObject.SetActive(true);
                playersInfs.transform.Find("1").Find("Crown").gameObject.SetActive(true);
                playersInfs.transform.Find("1").Find("Name").GetComponent<Text>().text = (ps[1].user.id == currentUser.id ? "You" : ps[1].user.name) + "\n\n";
                playersInfs.transform.Find("1").Find("Gold").GetComponent<Text>().text = gold.ToString();
            } else if (ps[0].user.id == currentUser.id) {
                currentUserWon = true;
            }
        } else  {
            configRtSize.y = 1000;
            playersInfsRtSize.y = 600;

            if (ps.Count == 3) {
                playersInfs.transform.Find("3").gameObject.SetActive(false);
            }

            start = 2;
            playersInfs.transform.Find("1").Find("Name").GetComponent<Text>().text = (ps[1].user.id == currentUser.id ? "You" : ps[1].user.name) + "\n\n";
            playersInfs.transform.Find("1").Find("Gold").GetComponent<Text>().text = gold.ToString();

            if (mc.matchType == MatchController.MatchType.FREESTYLE) {
                start = 1;
            }
        }

        configRt.sizeDelta = configRtSize;
        playersInfsRt.sizeDelta = playersInfsRtSize;

        // Rows from start get the name plus the XP gained, for example "You\nXP: +40".
        for (int i = start; i < ps.Count; i++) {
            Transform p = playersInfs.transform.Find(i.ToString());
            string name = ps[i].user.id == currentUser.id ? "You" : ps[i].user.name;
            name += "\nXP: +" + ps[i].xpAddition;
            p.Find("Name").GetComponent<Text>().text = name;
        }

        for (int i=0; i < ps.Count; i++) {
            Transform p = playersInfs.transform.Find(i.ToString());

            Transform dpImgObj = p.Find("Dp").Find("DpMask").Find("Image");
            Transform dpTextObj = p.Find("Dp").Find("DpMask").Find("UserDpText");

            Sprite sp = ps[i].user.GetDp();
            if (sp == null) {
                dpImgObj.gameObject.SetActive(false);
                dpTextObj.gameObject.SetActive(true);
                dpTextObj.GetComponent<Text>().text = ps[i].user.name[0].ToString().ToUpper();
            } else {
                dpImgObj.gameObject.SetActive(true);
                dpTextObj.gameObject.SetActive(false);
                dpImgObj.GetComponent<Image>().sprite = sp;
            }
        }

        // TopShowOff child 2 is used for draws, with its text set, and for matches without a
        // prize. Child 0 and the share button appear only when the current user won; child 1
        // appears for other prize matches.
        if (prize > 0) {
            if (isDraw) {
                config.Find("TopShowOff").GetChild(2).gameObject.SetActive(true);
                config.Find("TopShowOff").GetChild(2).GetChild(1).GetComponent<Text>().text = "It's a draw, Well Played!";
            }
            else if (currentUserWon) {
                config.Find("TopShowOff").GetChild(0).gameObject.SetActive(true);
                config.Find("TopShowOff").GetChild(1).gameObject.SetActive(false);
                config.Find("ShareButton").gameObject.SetActive(true);
            }
            else {
                config.Find("TopShowOff").GetChild(0).gameObject.SetActive(false);
                config.Find("TopShowOff").GetChild(1).gameObject.SetActive(true);
                config.Find("ShareButton").gameObject.SetActive(false);
            }
        } else {
            config.Find("TopShowOff").GetChild(2).gameObject.SetActive(true);
        }

        this.isDraw = isDraw;
        this.currentUserWon = currentUserWon;

        winScreen.SetActive(true);
        winScreen.transform.localScale = Vector3.one;
        winScreen.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// The tapped picture's parent name gives the row number, so it must parse as an integer. All
    /// other rows from 0 to 3 close at once, this row's nameplate opens while its scoreboard
    /// shrinks, and it closes again after 10 seconds.
    /// </summary>
    public void PlayerInfoAction()
    {
        int num = int.Parse(EventSystem.current.currentSelectedGameObject.transform.parent.name);

        for (int i=0; i < 4; i++) {
            if (i == num) {
                continue;
            }
            StartCoroutine(ClosePlayerInfo(i, 0));
        }

		float animSpeed = 5;

        Transform player = playerInfos.transform.Find(num.ToString());
        RectTransform nameplate = player.Find("Nameplate").GetComponent<RectTransform>();
        RectTransform scoreboard = player.Find("ScoreBoard").GetComponent<RectTransform>();

        StartCoroutine(AnimateScale(nameplate.transform, Vector3.one, animSpeed, (done) => {}));
        StartCoroutine(AnimateScale(scoreboard.transform, Vector3.zero, animSpeed, (done) => {}));

        StartCoroutine(ClosePlayerInfo(num, 10f));
    }

    /// <summary>
    /// Reverses the tap animation after delay seconds: the nameplate goes back to zero width and
    /// the scoreboard to full size.
    /// </summary>
    IEnumerator ClosePlayerInfo(int playerNum, float delay) {
        yield return new WaitForSeconds(delay);

        float animSpeed = 5;

        Transform player = playerInfos.transform.Find(playerNum.ToString());
        RectTransform nameplate = player.Find("Nameplate").GetComponent<RectTransform>();
        RectTransform scoreboard = player.Find("ScoreBoard").GetComponent<RectTransform>();

        StartCoroutine(AnimateScale(nameplate.transform, new Vector3(0, 1, 1), animSpeed, (done) => {}));
        StartCoroutine(AnimateScale(scoreboard.transform, Vector3.one, animSpeed, (done) => {}));
    }

    /// <summary>
    /// After a one-second pause and the turn sound, the ring fills from 0 to 1 over totalTime
    /// seconds, for example half full at 5 s of a 10 s turn. The callback gets true when the time
    /// ran out and false when cancelTimer ended the loop early.
    /// </summary>
    public IEnumerator ActivateTimer(Player p, float totalTime, System.Action<bool> callback)
    {
		yield return new WaitForSeconds(1);

		audioSource.PlayOneShot(turnSwitchAC);

        Transform player = playerInfos.transform.Find(p.side.ToString());

        Image timerFgCol = player.Find("Dp").Find("TimerFg").GetComponent<Image>();
        timerFgCol.fillAmount = 0;

        float t = 0;
        while (t <= totalTime)
        {
            if (cancelTimer) {
                break;
            }
            t += Time.deltaTime;
            timerFgCol.fillAmount = t / totalTime;
            yield return null;
        }

        // Cleared here so that a cancel request stops only this timer and not the next one.
        cancelTimer = false;

        callback(t >= totalTime);
    }

    public void ResetTimer(Player p) 
    {
        Transform player = playerInfos.transform.Find(p.side.ToString());
        Image timerFgCol = player.Find("Dp").Find("TimerFg").GetComponent<Image>();
        timerFgCol.fillAmount = 0;
    }

	/// <summary>
	/// Freestyle matches hide the scoreboard, so nothing is updated for them; otherwise the counter
	/// animates toward p.score.
	/// </summary>
	public void UpdateScore(Player p, int score)
	{
		if(mc.matchType == MatchController.MatchType.FREESTYLE)
		{
			return;
		}

		Transform player = playerInfos.transform.Find(p.side.ToString());
		Text scoreText = player.transform.Find("ScoreBoard").Find("Score").GetComponent<Text>();
		StartCoroutine(AnimateScoreUpdate(scoreText, p.score));
	}

	/// <summary>
	/// Counts in steps of 2 per frame, then snaps to the target; for example, 10 to 15 shows 12,
	/// 14, then 15. The label must already hold an integer. When the values are equal the loop is
	/// skipped and only the scale pulse is reset.
	/// </summary>
	private IEnumerator AnimateScoreUpdate(Text text, int newScore)
	{
		text.transform.localScale = Vector3.one * 1.2f;

		int curr = int.Parse(text.text);
		int dir = ((newScore) > curr) ? 1 : -1;
		int step = 2;
		while(Mathf.Abs(newScore - curr) > step)
		{
			curr += (step * dir);
			text.text = curr.ToString();
			yield return null;
		}

		text.text = newScore.ToString();
		text.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Must be run as a coroutine; the banner stays open for delay seconds and then collapses
	/// vertically.
	/// </summary>
	public IEnumerator ShowMessage(string msg, float delay)
	{
		messageText.text = msg;

		StartCoroutine(Util.AnimateScale(messageText.transform.parent, Vector3.one, 10, (done) => { }));
		yield return new WaitForSeconds(delay);
		StartCoroutine(Util.AnimateScale(messageText.transform.parent, new Vector3(1, 0, 1), 10, (done) => { }));

		yield break;
	}
	
	#endregion

	#region Callbacks

	void NegativePopupAction()
	{
		HideAlert();
	}

	void PositivePopupAction()
	{
		// Exact runtime type comparison, so only a controller whose type is OnlineMatchController
		// logs the event, and subclasses do not.
		if(mc.GetType() == typeof(OnlineMatchController))
		{
			FB.LogAppEvent("ExitMatch");
		}

		HideAlert();
		mc.Exit();
	}

	/// <summary>
	/// Each call flips the dialog between open and closed, refilling the title and rules text for
	/// the current match type each time.
	/// </summary>
	public void RulesAction()
	{
		Transform config = rulesDialog.Find("Config");
		config.Find("Title").GetComponent<Text>().text = mc.matchType.ToString();
		config.Find("Text").GetComponent<Text>().text = mc.matchType == MatchController.MatchType.FREESTYLE ? Globals.FREESTYLE_RULES : Globals.PROFESSIONAL_RULES;
		rulesOpen = !rulesOpen;
		Vector3 scale = rulesOpen ? Vector3.one : Vector3.zero;
		StartCoroutine(Util.AnimateScale(rulesDialog.transform, scale, 10, (done) => { }));
	}

	public void HowToPlayAction()
	{
		ShowAlert("How to Play?", "* Touch and drag on the striker to aim. Release to shoot. \n\n* Touch and drag below the striker and move left/right to position the striker.", "Okay", NeutralPopupAction);
	}

    public void ShareAction() // Win screen
    {
        FB.LogAppEvent("ShareWinInitiated");

        StartCoroutine(CaptureAndShareScreenShot());
    }

    /// <summary>
    /// Waiting for the end of the frame lets rendering finish before ReadPixels copies the whole
    /// screen into an RGB texture. The message is "It's a Draw! " or "I Won! " followed by the
    /// configured share text, and the texture is destroyed right after the share call.
    /// </summary>
    public IEnumerator CaptureAndShareScreenShot() {
        yield return new WaitForEndOfFrame();

		RectTransform rt = GetComponent<RectTransform>();
		int width = Screen.width;
		int height = Screen.height;
		int startX = 0;
		int startY = 0;

		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(startX, startY, width, height), 0, 0);
		tex.Apply();

		string msg = string.Empty;
		if (isDraw) {
            msg = "It's a Draw! ";
        } else {
            msg = "I Won! ";
        }
		msg += Util.GetConfig().WinScreenShareMessage;

		NatShare.ShareImage(tex, msg, null);
		Destroy(tex);
	}

	/// <summary>
	/// Renames the rows so that row i is named (i + side) wrapped past 4; for example, side 2 names
	/// rows 0 to 3 as "2", "3", "0", "1". Later lookups by side then place this player in row 0's
	/// screen spot. It wraps only once, so side must be 0 to 3.
	/// </summary>
	public void ResetView(Player p) {
        int numPlayers = 4;
        for (int i = 0; i < playerInfosRts.Length; i++) {
            int newNumIndex = i + p.side;
            if (newNumIndex >= numPlayers) {
                newNumIndex -= numPlayers;
            }
            playerInfosRts[i].name = newNumIndex.ToString();
        }
	}

	/// <summary>
	/// Turns the background to the camera's z rotation and tints one box per player. Two players
	/// split it into bottom and top halves, three use the two bottom quarters and the top half, and
	/// four go bottom-left, bottom-right, top-right, top-left. Other counts leave the boxes
	/// untouched.
	/// </summary>
	public void ResetBG(List<Player> ps) {
		GameObject bg = GameObject.Find("BG");

		Vector3 eulerAngles = bg.transform.eulerAngles;
		eulerAngles.z = Camera.main.transform.eulerAngles.z;

		bg.transform.eulerAngles = eulerAngles;

		RectTransform box1 = bg.transform.GetChild(0).GetComponent<RectTransform>();
		RectTransform box2 = bg.transform.GetChild(1).GetComponent<RectTransform>();
		RectTransform box3 = bg.transform.GetChild(2).GetComponent<RectTransform>();
		RectTransform box4 = bg.transform.GetChild(3).GetComponent<RectTransform>();

		if (ps.Count == 2) {
			box1.GetComponent<Image>().color = ps[0].color;
			box3.GetComponent<Image>().color = ps[1].color;
			
			box2.gameObject.SetActive(false);
			box4.gameObject.SetActive(false);

			box1.anchorMin = new Vector2(0, 0);
			box1.anchorMax = new Vector2(1, 0.5f);

			box3.anchorMin = new Vector2(0, 0.5f);
			box3.anchorMax = new Vector2(1, 1);

		} else if (ps.Count == 3) {
			box1.GetComponent<Image>().color = ps[0].color;
			box2.GetComponent<Image>().color = ps[1].color;
			box3.GetComponent<Image>().color = ps[2].color;
			
			box1.anchorMin = new Vector2(0, 0);
			box1.anchorMax = new Vector2(0.5f, 0.5f);

			box2.anchorMin = new Vector2(0.5f, 0);
			box2.anchorMax = new Vector2(1, 0.5f);

			box3.anchorMin = new Vector2(0, 0.5f);
			box3.anchorMax = new Vector2(1, 1);

		} else if (ps.Count == 4) {
			box1.GetComponent<Image>().color = ps[0].color;
			box2.GetComponent<Image>().color = ps[1].color;
			box3.GetComponent<Image>().color = ps[2].color;
			box4.GetComponent<Image>().color = ps[3].color;

			box1.anchorMin = new Vector2(0, 0);
			box1.anchorMax = new Vector2(0.5f, 0.5f);

			box2.anchorMin = new Vector2(0.5f, 0);
			box2.anchorMax = new Vector2(1, 0.5f);

			box3.anchorMin = new Vector2(0.5f, 0.5f);
			box3.anchorMax = new Vector2(1, 1);

			box4.anchorMin = new Vector2(0, 0.5f);
			box4.anchorMax = new Vector2(0.5f, 1);
		}

	}

	#endregion
}
