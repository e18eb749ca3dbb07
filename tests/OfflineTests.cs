/*
 * Plays offline matches set up through Play.Offline, whose first argument picks the mode (0 bot, 1
 * local) and second the match type (0 freestyle, 1 professional). After each Play.Shoot it checks
 * turns, scores and fouls. In two-player matches A shoots from y -3.4 and B from y 3.4 as seat 2.
 * This is why B's striker is Striker2 and B's score shows under PlayersInfo/2.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OfflineTests
{
	static CoinController Coin(MatchController mc, string name) => mc.bc.FindCoinByName(name);

	[Fact]
	public void SetupStartsTheGameWithNamedPlayersAndTheFirstTurn()
	{
		Play.Menu();
		Play.Do("call Canvas/LoginScreen PlayOfflineAction");
		Play.Wait(0.5f);
		Play.Do("call Canvas/OfflineScreen SetMode 1");
		Play.Wait(0.5f);
		Play.Do("call Canvas/OfflineScreen SetMatchType 0");
		Play.Wait(0.5f);
		Assert.False(Host.Resolve("Canvas/OfflineScreen/Config/PlayersConfig/3p").activeSelf);
		// After ConfigBack 2 the match type can be chosen again: freestyle left the 3p option
		// inactive, while professional makes it active.
		Play.Do("call Canvas/OfflineScreen ConfigBack 2");
		Play.Wait(0.5f);
		Play.Do("call Canvas/OfflineScreen SetMatchType 1");
		Play.Wait(0.5f);
		Assert.True(Host.Resolve("Canvas/OfflineScreen/Config/PlayersConfig/3p").activeSelf);
		// SetPlayers 1 gives the four players A to D checked below.
		Play.Do("call Canvas/OfflineScreen SetPlayers 1", "call Canvas/OfflineScreen PlayAction");

		Assert.True(Play.Shows("Canvas/MessageBox/Msg: A will break!"));
		MatchController mc = Play.Get<MatchController>("MC");
		Assert.Equal(new[] { "A", "B", "C", "D" }, mc.players.Select(p => p.user.name));
		Assert.All(mc.players, p => Assert.False(p.isBot));
		Assert.Contains("Canvas/TopBar/Title: Professional", Play.Show());
		Assert.True(Play.Until(() => mc.players[0].striker.activated, 3));
		Assert.False(mc.players[1].striker.activated);
		Play.Wait(2);
		Assert.True(Play.Get<Image>("Canvas/Mobile/PlayersInfo/0/Dp/TimerFg").fillAmount > 0);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HumanTurnSlidesTheStrikerShootsAndPassesTheTurn()
	{
		Play.Menu();
		MatchController mc = Play.Offline(1, 0);
		Transform striker = mc.players[0].striker.transform;

		Play.Do("mouse down 0 -4.5");
		Play.Wait(0.1f);
		Play.Do("mouse move 1.5 -4.5");
		Play.Wait(1);
		Play.Do("mouse up 1.5 -4.5");
		Play.Wait(0.2f);
		// Only x follows the drag: the striker ends at x 1.5 on its own line, y -3.4, though the
		// finger moved along y -4.5.
		Assert.True(Vector3.Distance(new Vector3(1.5f, -3.4f, 0f), striker.position) < 0.01f);

		Play.Shoot(mc, 1.5f, -3.4f);
		Assert.True(mc.shotTaken);
		Assert.True(striker.position.y > -3.4f);
		Assert.True(Play.Shows("Canvas/MessageBox/Msg: B's turn has started.", 10));
		Assert.True(Play.Until(() => mc.players[1].striker.activated, 3));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void FreestyleScoresAnyCoinAndPunishesFouls()
	{
		Play.Menu();
		MatchController mc = Play.Offline(1, 0);

		// Pocketing a dark coin in freestyle scores its 10 and keeps the turn with A.
		Play.Shoot(mc, 0, -3.4f, "touch Board/Hole3 Board/Coins/Dark0");
		Assert.True(Play.Shows("A's turn has started.", 10));
		Assert.True(Coin(mc, "Dark0").isOut);
		Assert.Equal(10, mc.players[0].score);

		// The striker in a pocket: a foul that puts A's coin back and passes the turn. A coin lies
		// behind B's line when B's turn starts, so it is on foul, and B hitting it first is a foul.
		Coin(mc, "Light3").transform.position = new Vector3(1f, 3.8f, 0f);
		Play.Shoot(mc, 0, -3.4f, "touch Board/Hole3 Striker0");
		Assert.True(Play.Shows("Foul! Striker was pocketed. | B's turn has started.", 10));
		Assert.True(Play.Until(() => !Coin(mc, "Dark0").isOut, 5));
		// Putting Dark0 back takes its 10 off A's score.
		Assert.Equal(0, mc.players[0].score);
		Assert.True(Coin(mc, "Light3").onFoul);

		Play.Shoot(mc, 0, 3.4f, "hit Striker2 Board/Coins/Light3");
		Assert.True(Play.Shows("Foul! A coin on foul line was hit first. | A's turn has started.", 10));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void FreestyleQueenNeedsACover()
	{
		Play.Menu();
		MatchController mc = Play.Offline(1, 0);

		Play.Shoot(mc, 0, -3.4f, "touch Board/Hole3 Board/Coins/Queen");
		Assert.True(Play.Shows("A's turn has started.", 10));
		Assert.True(Coin(mc, "Queen").isPocketed);
		Assert.False(Coin(mc, "Queen").isOut);

		Play.Shoot(mc, 0, -3.4f);
		Assert.True(Play.Shows("B's turn has started.", 10));
		// The queen comes back because A's next shot pocketed no cover.
		Assert.True(Play.Until(() => !Coin(mc, "Queen").isPocketed, 5));
		Assert.Equal(0, mc.players[0].score);

		// With one cover left besides the queen, hitting the cover first is a foul.
		string[] all = Enumerable.Range(0, 9).Select(i => "Dark" + i).Concat(Enumerable.Range(0, 8).Select(i => "Light" + i)).ToArray();
		// B pockets all 9 dark and 8 light coins in one shot, leaving Light8 and the queen, and
		// keeps the turn.
		Play.Shoot(mc, 0, 3.4f, all.Select(c => "touch Board/Hole0 Board/Coins/" + c).ToArray());
		Assert.True(Play.Shows("B's turn has started.", 10));
		Play.Shoot(mc, 0, 3.4f, "hit Striker2 Board/Coins/Light8");
		Assert.True(Play.Shows("Foul! The last cover was hit first. | A's turn has started.", 10));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ProfessionalTakesOwnColourAndCoveredQueenGivesOtherColourAndReturnsCoinOnFoul()
	{
		Play.Menu();
		MatchController mc = Play.Offline(1, 1);

		// The queen with its cover in the same shot goes to A, with the cover.
		Play.Shoot(mc, 0, -3.4f, "touch Board/Hole3 Board/Coins/Light0", "touch Board/Hole2 Board/Coins/Dark0", "touch Board/Hole1 Board/Coins/Queen");
		Assert.True(Play.Shows("A's turn has started.", 10));
		// A takes the queen and its cover Light0, 50 + 20 = 70, while Dark0 goes to B, so A plays
		// light.
		Assert.Equal(new[] { "Queen", "Light0" }, mc.players[0].coins.Select(c => c.name));
		Assert.Equal(70, mc.players[0].score);
		Assert.Equal(new[] { "Dark0" }, mc.players[1].coins.Select(c => c.name));
		Assert.Contains("Canvas/Mobile/PlayersInfo/2/ScoreBoard/Score: 10", Play.Show());

		Play.Shoot(mc, 0, -3.4f, "touch Board/Hole3 Board/Coins/Dark1");
		Assert.True(Play.Shows("B's turn has started.", 10));
		Assert.Equal(2, mc.players[1].coins.Count);

		Play.Shoot(mc, 0, 3.4f, "touch Board/Hole0 Striker2");
		Assert.True(Play.Shows("Foul! Striker was pocketed. | A's turn has started.", 10));
		// B's pocketed striker puts Dark1, the coin B gained last, back on the board, leaving B
		// only Dark0.
		Assert.Equal(new[] { "Dark0" }, mc.players[1].coins.Select(c => c.name));
		Assert.True(Play.Until(() => !Coin(mc, "Dark1").isOut, 5));
		Assert.Empty(Engine.Errors);
	}
}
