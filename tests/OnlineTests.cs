/*
 * Tests online play end to end through the Play helpers: the game's guest account goes from the
 * home screen to matchmaking, and a SecondUser client on the same server plays the opponent.
 * Matched and BotMatch are the shared ways into a match; they change timings on Play.Host.Server
 * and put them back in finally blocks, so later tests get the usual waits. The gold checks follow
 * the guest's balance through bet and reward. A 100 bet leaves 900, so the guest starts with 1000;
 * an online win then gives 1100, a bot win 1200 and a bot draw 1100. OnlineErrorTests covers a
 * missing server, the ping settings, and an opponent who leaves, never gets ready or faces a
 * paused game.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	/// <summary>
	/// Starts a new paced device, logs in as guest and opens the matchmaking screen, then runs a
	/// second of frames before callers use the screen's actions.
	/// </summary>
	static void ToMatchMaking()
	{
		Play.Menu(paced: true);
		Play.GuestLogin();
		Play.Do("call Canvas/HomeScreen/Account/PlayOnlineButton PlayOnlineAction");
		Play.Wait(1);
	}

	// The game's user and a second user find each other with the first bet, professional; the
	// game's user queues first, so it plays side 0 and breaks.
	internal static SecondUser Matched(bool ready = true)
	{
		ToMatchMaking();
		Play.Do("call Canvas/MatchMakingScreen/StartButton StartAction");
		// Waiting for this log line before the rival is created is what puts the game's user first
		// in the queue.
		Assert.True(Play.Logged("SFS2X: SFS2X finding room", 5));
		SecondUser rival = new SecondUser();
		Assert.True(Play.Until(() => rival.LoggedIn, 5));
		// 100 is the screen's starting bet, as the bet chooser test shows, so both users ask for
		// the same bet.
		rival.FindRoom(100, (int)MatchController.MatchType.PROFESSIONAL);
		Assert.True(Play.Until(() => rival.Got("MATCH_FOUND"), 5));
		// With ready false the rival never sends ready, which the did-not-join case uses.
		if (ready) rival.Send("ready", new SFSObject());
		return rival;
	}

	[Fact]
	public void MatchMakingScreenChoosesBetAndTypeAndNeedsTheGold()
	{
		ToMatchMaking();
		// ChangeBet -1 at the first bet keeps it at 100, because the next +1 gives 500 and not the
		// first bet again; the prize shown is twice the bet.
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/Config/BetChooser/BetBg/BetAmount: 100"));
		Assert.Contains("Canvas/MatchMakingScreen/Config/BetChooser/Prize/WinPrizeAmount: 200", Play.Show());
		Play.Do("call Canvas/MatchMakingScreen ChangeBet -1");
		Play.Wait(0.5f);
		Play.Do("call Canvas/MatchMakingScreen ChangeBet 1");
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/Config/BetChooser/Prize/WinPrizeAmount: 1,000"));
		Assert.Contains("Canvas/MatchMakingScreen/Config/BetChooser/BetBg/BetAmount: 500", Play.Show());
		Play.Do("call Canvas/MatchMakingScreen ChangeBet -1");
		// Shows polls for up to 2 seconds, so the new prize is checked once it has been drawn.
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/Config/BetChooser/Prize/WinPrizeAmount: 200", 2));
		Play.Do("call Canvas/MatchMakingScreen ChangeBet 1");
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/Config/BetChooser/Prize/WinPrizeAmount: 1,000", 2));

		// SetMatchType 0 picks freestyle, as the dialog title confirms; RulesAction toggles the
		// dialog, and the second call closes it.
		Play.Do("call Canvas/MatchMakingScreen SetMatchType 0", "call Canvas/MatchMakingScreen RulesAction");
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/RulesDialog/Config/Title: FREESTYLE"));
		Play.Do("call Canvas/MatchMakingScreen RulesAction");
		Assert.True(Play.Until(() => !Play.Show().Contains("RulesDialog"), 2));

		Play.Do("call Canvas/MatchMakingScreen ChangeBet 1");
		Play.Wait(0.5f);
		Play.Do("call Canvas/MatchMakingScreen ChangeBet 1");
		// 5,000 is more than the guest's gold, so StartAction opens Out of Coins instead of
		// searching.
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/Config/BetChooser/BetBg/BetAmount: 5,000"));
		Play.Do("call Canvas/MatchMakingScreen StartAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Out of Coins"));
		// The neutral button closes the popup and CrossAction leaves the screen, which is checked
		// through its active flag.
		Play.Do("tap Canvas/Popup/PopupBox/Buttons/NeutralButton", "call Canvas/MatchMakingScreen CrossAction");
		Assert.True(Play.Until(() => !Host.Resolve("Canvas/MatchMakingScreen").activeSelf, 2));
	}

	[Fact]
	public void MatchFoundStartsTheSameMatchOnBothSidesAndTakesTheBet()
	{
		SecondUser rival = Matched();
		Assert.True(Play.Shows("Canvas/MessageBox/Msg: You will break, good luck!", 15));
		Assert.True(Play.Until(() => rival.Got("START_MATCH"), 2));
		OnlineMatchController omc = Play.Get<OnlineMatchController>("OMC");
		// Players are in queue order with the game's user first, and the rival takes side 2, not
		// 1.
		Assert.Equal(new[] { Util.GetCurrentUser().id, SecondUser.Id }, omc.players.Select(p => p.user.id));
		Assert.Equal(new[] { 0, 2 }, omc.players.Select(p => p.side));
		// The entry under 2, the rival's side, shows R, the first letter of the name Rival sent by
		// FindRoom.
		Assert.Contains("Canvas/Mobile/PlayersInfo/2/Dp/DpMask/UserDpText: R", Play.Show());
		Assert.True(Play.Logged("Deducting gold res - 1 = OK"));
		// The 100 bet comes out of the starting 1000: 1000 - 100 = 900.
		Assert.Equal(900, Util.GetCurrentUser().gold);
		rival.Leave();
	}

	[Fact]
	public void OnlinePlayStreamsShotsPassesTurnsAndRewardsTheWinner()
	{
		SecondUser rival = Matched();
		Assert.True(Play.Shows("You will break, good luck!", 15));
		OnlineMatchController omc = Play.Get<OnlineMatchController>("OMC");

		// Shoot pulls back from y = -3.4 to -5.4 and releases, so this is a straight shot.
		Play.Shoot(omc, 0, -3.4f);
		Assert.True(Play.Until(() => rival.Got("shotTaken"), 3));
		// Each received stream holds coin states under the coin's name, here Light0, together with
		// a key 0.
		Assert.True(rival.Streams.Any(s => s.ContainsKey("0") && s.ContainsKey("Light0")));
		Assert.True(Play.Shows("Rival's turn has started.", 10));
		Assert.True(Play.Until(() => rival.Got("NEXT_PLAYER"), 2));

		// The rival's stream moves the game's coin, and its next player call gives the turn back.
		StreamData light = new StreamData { position = new Vector2(1.5f, 1.5f), transformPosition = new Vector2(1.5f, 1.5f) };
		// Twelve identical stream messages move Light0 on the game's board to (1.5, 1.5); it must
		// get within 0.05 before the turn comes back.
		for (int i = 0; i < 12; i++) {
			SFSObject stream = new SFSObject();
			stream.PutSFSObject("Light0", light.GetCoinSFSObject());
			rival.Send("sendStream", stream);
		}
		rival.ObjectMessage("shotTaken");
		Transform coin = GameObject.Find("Light0").transform;
		Assert.True(Play.Until(() => Vector3.Distance(coin.position, new Vector3(1.5f, 1.5f, 0f)) < 0.05f, 5));
		Assert.True(omc.shotTaken);
		Play.Wait(2);
		SFSObject next = new SFSObject();
		// nextPlayer carries an int under key 0 and a string under key 1; after it, the game's own
		// turn starts.
		next.PutInt("0", 0);
		next.PutUtfString("1", string.Empty);
		rival.Send("nextPlayer", next);
		Assert.True(Play.Shows("Your turn has started.", 10));

		// Touching all nine Light coins to Hole3 during the shot wins the match for the game's
		// user.
		Play.Shoot(omc, 0, -3.4f, Enumerable.Range(0, 9).Select(i => $"touch Board/Hole3 Board/Coins/Light{i}").ToArray());
		Assert.True(Play.Shows("Canvas/WinScreen/Config/TopShowOff/Won: You Won!", 10));
		Assert.True(Play.Until(() => rival.Got("WON_UPDATE"), 2));
		Assert.True(Play.Logged("Gold reward = 200"));
		// 900 after the bet plus the 200 prize gives 1100.
		Assert.Equal(1100, Util.GetCurrentUser().gold);
		Assert.Empty(Engine.Errors);
	}

	// Nobody else looks for a match: the server answers MATCH_NOT_FOUND and a bot match for the
	// first bet's prize starts. The type is the selector's: 0 freestyle, 1 professional.
	static MatchController BotMatch(int matchType)
	{
		// MatchWait 1 makes the server give up on matching quickly; the finally puts back 10 even
		// when an assertion fails.
		Play.Host.Server.MatchWait = 1;
		try {
			ToMatchMaking();
			Play.Do("call Canvas/MatchMakingScreen SetMatchType " + matchType, "call Canvas/MatchMakingScreen StartAction");
			Assert.True(Play.Logged("SFS2X: SFS2X MATCH_NOT_FOUND extension response received", 10));
		} finally {
			Play.Host.Server.MatchWait = 10;
		}
		Assert.True(Play.Shows("Canvas/MatchMakingScreen/Config/MatchMaker/Status: Matched!", 15));
		Assert.True(Play.Shows("Canvas/TopBar/Prize/WinPrizeAmount: 200", 15));
		return Play.Get<MatchController>("MC");
	}

	[Fact]
	public void NoOpponentGivesABotMatchForThePrizeAndTheApiKeepsTheReward()
	{
		MatchController mc = BotMatch(1);
		Assert.True(mc.players[1].isBot);
		Assert.Equal(Util.GetCurrentUser().id, mc.players[0].user.id);

		Play.Shoot(mc, 0, -3.4f, Enumerable.Range(0, 9).Select(i => $"touch Board/Hole3 Board/Coins/Light{i}").ToArray());
		Assert.True(Play.Shows("Canvas/WinScreen/Config/TopShowOff/Won: You Won!", 10));
		Assert.True(Play.Logged("Other reward = 0", 5));
		// No bet is taken in this match: the starting 1000 plus the 200 prize gives 1200.
		Assert.Equal(1200, Util.GetCurrentUser().gold);

		// The same device logs in again: the API answers with the rewarded gold and xp.
		string device = File.ReadAllText(Path.Combine(Application.persistentDataPath, "device-id"));
		string data = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "device-id"), device);
		Play.Menu(paced: true, data: data);
		Play.GuestLogin();
		Assert.Contains("Canvas/HomeScreen/Account/UserGold: 1,200", Play.Show());
		Assert.Equal(180f, Util.GetCurrentUser().xp);
	}

	[Fact]
	public void BotMatchDrawSplitsThePrize()
	{
		MatchController mc = BotMatch(0);
		// The first shot's contacts send Light0 to Light7 to Hole3; the second shot has none, and
		// then the bot takes the turn.
		Play.Shoot(mc, 0, -3.4f, MatchEndTests.Touches("Board/Hole3", Enumerable.Range(0, 8).Select(i => "Light" + i).ToArray()));
		Play.Wait(3);
		Play.Shoot(mc, 0, -3.4f);
		Assert.True(Play.Until(() => mc.GetActivePlayer().isBot && mc.shotTaken, 60));
		// While the bot's shot runs, all nine Dark coins, Light8 and the Queen touch Hole0; the
		// logs then show 100 for each side.
		Play.Do(MatchEndTests.Touches("Board/Hole0", Enumerable.Range(0, 9).Select(i => "Dark" + i).Append("Light8").Append("Queen").ToArray()));

		Assert.True(Play.Logged("Gold reward = 100", 15));
		Assert.True(Play.Logged("Other reward = 100", 5));
		// The starting 1000 plus half of the 200 prize gives 1100.
		Assert.Equal(1100, Util.GetCurrentUser().gold);
	}
}

public class OnlineErrorTests
{
	[Fact]
	public void WithoutServerItRetriesThenFailsAndWithoutPongsItDisconnects()
	{
		Play.Menu(paced: true);
		Play.GuestLogin();
		// Turning the server off is undone in the finally, so a failed assertion does not leave
		// later tests offline.
		Play.Do("set server off");
		try {
			// Each try gets all its retries, then fails once.
			for (int i = 0; i < 2; i++) {
				Play.Do("call Canvas/HomeScreen PlayOnlineAction");
				Play.Wait(1);
				Play.Do("call Canvas/MatchMakingScreen StartAction");
				// No failure within 2 seconds, then one popup within 10, then one title after 2
				// more seconds: the failure comes late and is shown only once per try.
				Assert.False(Play.Shows("Connection Failed", 2));
				Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Connection Failed", 10));
				Play.Wait(2);
				Assert.Single(Regex.Matches(Play.Show(), "Title: Connection Failed"));
				Play.Do("tap Canvas/Popup/PopupBox/Buttons/NeutralButton");
				Assert.True(Play.Until(() => !Host.Resolve("Canvas/MatchMakingScreen").activeSelf, 3));
			}
			Assert.True(Play.Logged("SFS2X: SFS2X Connection failed: is the server running at all?"));
		} finally {
			Play.Do("set server on");
		}

		// A ping interval of 0 leaves the pinger off, and the connection goes on.
		Play.Menu(paced: true);
		Play.GuestLogin();
		Config config = Util.GetConfig();
		// The changed config is saved to PlayerPrefs under CONFIG_KEY before the online screen
		// opens, so the connection starts with ping interval 0.
		config.PingInterval = 0;
		PlayerPrefs.SetString(Util.CONFIG_KEY, JsonConvert.SerializeObject(config));
		Play.Do("call Canvas/HomeScreen PlayOnlineAction");
		Play.Wait(1);
		Play.Do("call Canvas/MatchMakingScreen StartAction");
		Assert.True(Play.Logged("SFS2X: SFS2X finding room", 5));
		Play.Do("call Canvas/MatchMakingScreen CrossAction");
		Assert.True(Play.Until(() => !Host.Resolve("Canvas/MatchMakingScreen").activeSelf, 3));

		// Without pongs in a match, the pinger disconnects and the match tells the player.
		SecondUser rival = Started();
		Play.Do("set pong off");
		try {
			// The 25-second limit leaves room for missed pongs to time out; the finally turns
			// pongs back on and disconnects the rival.
			Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Disconnected", 25));
			Assert.Contains("Canvas/Popup/PopupBox/SubTitle: Connection Lost", Play.Show());
			Assert.True(Play.Logged("SFS2X: SFS2X disconnect called = PingPongTimeout"));
		} finally {
			Play.Do("set pong on");
			rival.Leave();
		}
	}

	/// <summary>
	/// Matched, followed by the break message, so the match has begun on the game's side.
	/// </summary>
	static SecondUser Started()
	{
		SecondUser rival = OnlineTests.Matched();
		Assert.True(Play.Shows("You will break, good luck!", 15));
		return rival;
	}

	[Fact]
	public void OpponentLeavingNotJoiningOrPausingEndsTheOnlineMatch()
	{
		// The rival disconnecting during the match makes the game's user the winner.
		Started().Leave();
		Assert.True(Play.Shows("Canvas/WinScreen/Config/TopShowOff/Won: You Won!", 10));

		// ReadyWait 10 shortens the server's wait for ready; 15 is put back in the finally.
		Play.Host.Server.ReadyWait = 10;
		try {
			SecondUser idle = OnlineTests.Matched(ready: false);
			Assert.True(Play.Shows("Canvas/Popup/PopupBox/SubTitle: Opponent(s) did not join the match.", 20));
			idle.Leave();
		} finally {
			Play.Host.Server.ReadyWait = 15;
		}

		SecondUser rival = Started();
		// The paused game shows Connection Lost, and the rival gets USER_LEFT.
		Play.Do("pause");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Connection Lost"));
		Assert.True(Play.Until(() => rival.Got("USER_LEFT"), 3));
		Play.Do("tap Canvas/Popup/PopupBox/Buttons/NeutralButton");
		Assert.True(Play.Shows("Canvas/HomeScreen/Title: Home"));
		rival.Leave();
	}
}
