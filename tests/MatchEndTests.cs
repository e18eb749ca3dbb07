/*
 * Plays offline matches to their end. One test checks the win screen, share, rematch and lobby;
 * the other checks a draw on equal scores. Touches turns coin names into commands that each put
 * the named coin into one pocket.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchEndTests
{
	/// <summary>
	/// For example, Touches("Board/Hole3", "Light0") gives the single command "touch Board/Hole3
	/// Board/Coins/Light0".
	/// </summary>
	internal static string[] Touches(string hole, params string[] coins) => coins.Select(c => $"touch {hole} Board/Coins/{c}").ToArray();

	[Fact]
	public void ProfessionalLastOwnCoinWinsThenShareRematchAndLobby()
	{
		Play.Menu(paced: true);
		Play.Do("call Canvas/LoginScreen GuestLoginAction");
		Assert.True(Play.Shows("Canvas/HomeScreen/Account/UserName: Guest"));
		Assert.True(Play.Until(() => Util.GetConfig().WinScreenShareMessage != null, 5));
		Play.Host.Paced = false;
		Play.Do("call Canvas/HomeScreen PlayOfflineAction");
		Play.Wait(0.5f);
		Play.Do("call Canvas/OfflineScreen SetMode 1");
		Play.Wait(0.5f);
		Play.Do("call Canvas/OfflineScreen SetMatchType 1");
		Play.Wait(0.5f);
		Play.Do("call Canvas/OfflineScreen PlayAction");
		Play.Wait(4);
		MatchController mc = Play.Get<MatchController>("MC");

		// Light0 to Light8 are all nine light coins that Scenes racks, so pocketing them in A's
		// first shot leaves A with none of its own coins on the board.
		Play.Shoot(mc, 0, -3.4f, Touches("Board/Hole3", Enumerable.Range(0, 9).Select(i => "Light" + i).ToArray()));
		Assert.True(Play.Shows("Canvas/WinScreen/Config/Players/0/Name: A", 10));
		string screen = Play.Show();
		Assert.Contains("Canvas/WinScreen/Config/Players/1/Name: B | XP: +0", screen);
		Assert.Contains("Canvas/WinScreen/Config/Players/0/Gold: 0", screen);
		Assert.True(mc.finished);

		Play.Do("call Canvas ShareAction");
		Assert.True(Play.Logged("NatShare: 1080x1920 image, message: I Won! Can you beat me?"));

		// A rematch builds a new MatchController with the same players and every score back at 0.
		Play.Do("call Canvas/WinScreen/Config/RematchButton RematchAction");
		Assert.True(Play.Shows("Canvas/MessageBox/Msg: A will break!"));
		MatchController rematch = Play.Get<MatchController>("MC");
		Assert.NotSame(mc, rematch);
		Assert.Equal(new[] { "A", "B" }, rematch.players.Select(p => p.user.name));
		Assert.All(rematch.players, p => Assert.Equal(0, p.score));

		Play.Do("call Canvas LobbyAction");
		Assert.True(Play.Shows("Canvas/HomeScreen/Account/UserName: Guest"));
		Assert.Null(GameObject.Find("MC"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// A's 8 light coins at 20 each make 160. B's 9 dark coins at 10, Light8 at 20 and the queen at
	/// 50 also make 160, so the equal scores end in a draw.
	/// </summary>
	[Fact]
	public void FreestyleLastCoinEndsInADrawOnEqualScores()
	{
		Play.Menu();
		MatchController mc = Play.Offline(1, 0);

		Play.Shoot(mc, 0, -3.4f, Touches("Board/Hole3", Enumerable.Range(0, 8).Select(i => "Light" + i).ToArray()));
		Assert.True(Play.Shows("A's turn has started.", 10));
		Play.Shoot(mc, 0, -3.4f);
		Assert.True(Play.Shows("B's turn has started.", 10));
		Play.Shoot(mc, 0, 3.4f, Touches("Board/Hole0", Enumerable.Range(0, 9).Select(i => "Dark" + i).Append("Light8").Append("Queen").ToArray()));

		Assert.True(Play.Shows("Canvas/WinScreen/Config/Players/1/Gold: 0", 10));
		Assert.Equal(160, mc.players[0].score);
		Assert.Equal(160, mc.players[1].score);
		Assert.Contains("Canvas/WinScreen/Config/TopShowOff/Draw/Text: Well Played!", Play.Show());
		Assert.Contains("Canvas/WinScreen/Config/Players/1/Name: B", Play.Show());
		Assert.Empty(Engine.Errors);
	}
}
