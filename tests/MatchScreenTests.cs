/*
 * Exercises an offline match's screen in three tests. The first follows a bot's turn from scanning
 * to its shot. The second covers the player info, rules, help and quit dialogs along with the turn
 * timer. The third walks the tutorial's steps back to the menu.
 */
using UnityEngine;
using Xunit;

public class MatchScreenTests
{
	[Fact]
	public void BotScansItsLineAimsAndShootsThenPassesTheTurn()
	{
		Play.Menu();
		MatchController mc = Play.Offline(0, 1);
		Assert.True(mc.players[1].isBot);
		BotStrikerController bot = (BotStrikerController)mc.players[1].striker;

		Play.Shoot(mc, 0, -3.4f);
		Assert.True(Play.Shows("B's turn has started.", 10));
		// The bot's striker moving past x 2, then its guide oval growing past 0.3, mark the scan
		// and then the aim before the shot.
		Assert.True(Play.Until(() => bot.transform.position.x > 2f, 20));
		Assert.True(Play.Until(() => bot.guideOval.transform.localScale.x > 0.3f, 20));
		Assert.True(Play.Until(() => mc.shotTaken, 10));
		Assert.True(Play.Shows("A's turn has started.", 20));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ScreenActionsAndTheTurnTimer()
	{
		Play.Menu();
		Play.Offline(1, 0);

		Play.Do("call Canvas/Mobile/PlayersInfo/0/Dp PlayerInfoAction");
		Assert.True(Play.Shows("Canvas/Mobile/PlayersInfo/0/Nameplate/Name: A"));

		Play.Do("call Canvas RulesAction");
		Assert.True(Play.Shows("Canvas/RulesDialog/Config/Title: FREESTYLE"));
		Assert.Contains("Pocket any coin to score", Play.Show());
		Play.Do("call Canvas RulesAction");
		Assert.True(Play.Until(() => !Play.Show().Contains("RulesDialog"), 2));

		Play.Do("call Canvas HowToPlayAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: How to Play?"));
		Play.Do("tap Canvas/Popup/PopupBox/Buttons/NeutralButton");
		Assert.True(Play.Until(() => !Play.Show().Contains("How to Play?"), 2));

		// A does not shoot, so only the turn timer can pass the turn to B.
		Assert.True(Play.Shows("B's turn has started.", 35));

		Play.Wait(3);
		Play.Do("call Canvas BackAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Quit the Game?"));
		Play.Do("tap Canvas/Popup/PopupBox/Buttons/NegativeButton");
		Assert.True(Play.Until(() => !Play.Show().Contains("Quit the Game?"), 2));
		Play.Wait(3);
		Play.Do("call Canvas BackAction");
		Play.Wait(1);
		Play.Do("tap Canvas/Popup/PopupBox/Buttons/PositiveButton");
		// No one logged in at the start, so quitting leads back to the login screen.
		Assert.True(Play.Shows("Canvas/LoginScreen/Title: Login"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TutorialFollowsPositioningAimAndShotThenReturnsToMenu()
	{
		Play.Menu();
		Play.Do("call Canvas/HomeScreen TutorialAction");
		Assert.True(Play.Shows("Canvas/TutorialBg/TutorialText: Touch and Drag below the Striker to position."));
		Play.Do("mouse down 0 -4.5");
		Play.Wait(0.2f);
		Play.Do("mouse move 1 -4.5");
		Play.Wait(0.5f);
		Play.Do("mouse up 1 -4.5");
		Assert.True(Play.Shows("Great! Now let's shoot!"));
		Assert.True(GameObject.Find("Hand") != null);

		// The press lands at x 1, where the drag just moved the striker, and pulling down to y -5
		// before release makes the shot.
		Play.Do("mouse down 1 -3.4");
		Assert.True(Play.Shows("Aim and Lift your finger to Shoot!"));
		Play.Do("mouse move 1 -5");
		Play.Wait(0.5f);
		Play.Do("mouse up 1 -5");
		Assert.True(Play.Shows("Awesome! | Let's get into the Game!"));
		Assert.True(Play.Shows("Canvas/HomeScreen/Title: Home", 5));
		Assert.Null(GameObject.Find("MC"));
		Assert.Empty(Engine.Errors);
	}
}
