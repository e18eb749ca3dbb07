/*
 * Drives the Menu's login, home, profile and share-and-earn screens through the host's text
 * commands. Along the way it switches the network, backend and Facebook answers off or to
 * failures, then checks popup titles, screen text and the user saved through Util. Each test
 * begins with Play.Menu and runs its failure cases first, each followed by Dismiss, before the
 * successful path.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
	/// <summary>
	/// Taps the popup's neutral button and requires the object named Popup to be gone, so a popup
	/// left from one failure cannot satisfy the check for the next.
	/// </summary>
	static void Dismiss()
	{
		Play.Do("tap Canvas/Popup/PopupBox/Buttons/NeutralButton");
		Assert.True(Play.Until(() => GameObject.Find("Popup") == null, 3));
	}

	[Fact]
	public void GuestLoginSavesTheUserAndOpensHomeUnlessTheNetworkOrApiFails()
	{
		Play.Menu(paced: true);
		Play.Do("set network off", "call Canvas/LoginScreen GuestLoginAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: No Internet Connection"));
		Play.Do("set network on");
		Dismiss();

		// A body holding only the guest gateway is sent straight to Login, and the API refuses it
		// as a bad login request.
		Play.Do("call Canvas/LoginScreen Login {\"auth\":{\"gateway\":\"guest\"}}");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/SubTitle: Bad login request"));
		Assert.Contains("Canvas/Popup/PopupBox/Title: Login Error", Play.Show());
		Dismiss();

		Play.Do("set backend off", "call Canvas/LoginScreen GuestLoginAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Connection Error"));
		Play.Do("set backend on");
		Dismiss();

		Play.GuestLogin();
		string screen = Play.Show();
		// Home shows gold with a thousands separator, 1,000, while the profile screen in a later
		// test shows 1000.
		Assert.Contains("Canvas/HomeScreen/Account/UserGold: 1,000", screen);
		Assert.Contains("Canvas/HomeScreen/Account/UserLevel: 1", screen);
		Assert.True(Play.Until(() => !Play.Show().Contains("Canvas/LoginScreen"), 2));
		Assert.StartsWith("Guest", Util.GetCurrentUser().name);
		Assert.Equal("Germany", Util.GetCurrentUser().country);
	}

	[Fact]
	public void FacebookLoginUsesTheSignInAnswerUnlessCancelledOrFailed()
	{
		Play.Menu(paced: true);
		Play.Do("set fb cancelled", "call Canvas/LoginScreen FBLoginAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: FB Login Cancelled"));
		Dismiss();
		Play.Do("set fb error", "call Canvas/LoginScreen FBLoginAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: FB Login Error"));
		Dismiss();

		Play.Do("set fb ok", "call Canvas/LoginScreen FBLoginAction");
		Assert.True(Play.Shows("Canvas/HomeScreen/Account/UserName: Stand-in Facebook User"));
		Assert.Equal("fb.user@localhost", Util.GetCurrentUser().email);

		// A user who declined the email still signs in.
		Play.Menu(paced: true);
		Play.Do("set fb noemail", "call Canvas/LoginScreen FBLoginAction");
		Assert.True(Play.Shows("Canvas/HomeScreen/Account/UserName: Stand-in Facebook User"));
		// The Facebook answer is set back to ok before the test ends.
		Play.Do("set fb ok");
	}

	[Fact]
	public void LaterStartWithSavedUserOpensHomeLoggedIn()
	{
		// A fresh folder named by a new Guid is passed to both starts, so the second start finds
		// only the user that the first one saved.
		string data = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		Play.Menu(paced: true, data: data);
		Play.GuestLogin();
		string name = Util.GetCurrentUser().name;

		Play.Menu(paced: true, data: data);
		Assert.Contains("Canvas/HomeScreen/Account/UserName: " + name, Play.Show());
		Assert.False(Host.Resolve("Canvas/LoginScreen").activeSelf);
	}

	[Fact]
	public void ProfileShowsTheUserAndTheFlagFetchedOnceThenSaved()
	{
		Play.Menu(paced: true);
		Play.GuestLogin();
		Play.Do("call Canvas/HomeScreen/Account/ProfileButton ProfileAction");
		Assert.True(Play.Shows("Canvas/ProfileScreen/Dialog/BasicInfo/Country/UserCountry: Germany"));
		string screen = Play.Show();
		Assert.Contains("Canvas/ProfileScreen/Dialog/BasicInfo/UserName: " + Util.GetCurrentUser().name, screen);
		Assert.Contains("Canvas/ProfileScreen/Dialog/BasicInfo/Info0/UserLevel: 1", screen);
		Assert.Contains("Canvas/ProfileScreen/Dialog/BasicInfo/Info1/UserGold: 1000", screen);
		Image flag = Play.Get<Image>("Canvas/ProfileScreen/Dialog/BasicInfo/Country/UserCountryFlag");
		Assert.True(Play.Until(() => flag.sprite != null, 5));
		// IMAGES_URL is checked as a file path here: the flag fetched on the first visit must now
		// exist as DE.png.
		Assert.True(File.Exists(Globals.IMAGES_URL + "DE.png"));

		Play.Do("call Canvas/ProfileScreen CrossAction");
		Play.Wait(1);
		// Clearing the sprite and stopping the backend before reopening proves the flag is set
		// again without a fetch.
		flag.sprite = null;
		Play.Do("set backend off", "call Canvas/HomeScreen ProfileAction");
		Assert.NotNull(flag.sprite);
		Play.Do("set backend on");
	}

	[Fact]
	public void ShareAndEarnRewardsGoldUnlessTheApiRefuses()
	{
		Play.Menu(paced: true);
		Play.GuestLogin();
		Play.Do("call Canvas/HomeScreen/Account/ShareAndEarnButton ShareAndEarnAction");
		Assert.True(Play.Shows("Canvas/HomeScreen/ShareAndEarnPopup/Title: Share and Earn"));

		Play.Do("call Canvas/HomeScreen/ShareAndEarnPopup GenericShareAction");
		// The 512x512 size is the Texture2D that Scenes gives the popup as shareImage.
		Assert.True(Play.Logged("NatShare: 512x512 image, message: Come and play a board game with me."));

		// A user the API does not know, as after the API lost its data: the reward is refused.
		User known = Util.GetCurrentUser();
		// The saved user's id is swapped for 24 zeros in its serialized form, so FbAction asks for
		// a reward for an id the API does not know; the real user is saved back afterwards.
		Util.SaveCurrentUser(new User(known.Serialized().Replace(known.id, "000000000000000000000000")));
		Play.Do("call Canvas/HomeScreen/ShareAndEarnPopup FbAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/SubTitle: Couldn't reward - User not found"));
		Assert.Contains("Canvas/Popup/PopupBox/Title: Couldn't Reward", Play.Show());
		Dismiss();
		Util.SaveCurrentUser(known);

		Play.Do("call Canvas/HomeScreen/ShareAndEarnPopup BackAction");
		Assert.True(Play.Until(() => GameObject.Find("ShareAndEarnPopup") == null, 3));

		Play.Do("call Canvas/HomeScreen ShareAndEarnAction");
		Play.Wait(0.5f);
		Play.Do("call Canvas/HomeScreen/ShareAndEarnPopup FbAction");
		Assert.True(Play.Shows("Canvas/Popup/PopupBox/Title: Rewarded!"));
		// A new guest's 1,000 gold plus a reward of 100 gives 1,100 on screen and 1100 in the
		// saved user.
		Assert.Contains("Canvas/HomeScreen/Account/UserGold: 1,100", Play.Show());
		Assert.Equal(1100, Util.GetCurrentUser().gold);
		Assert.True(Play.Until(() => GameObject.Find("ShareAndEarnPopup") == null, 3));
		// After a reward the popup closes without BackAction, and the home screen can still open
		// it again.
		Play.Do("call Canvas/HomeScreen ShareAndEarnAction");
		Assert.True(Play.Shows("Canvas/HomeScreen/ShareAndEarnPopup/Title: Share and Earn"));
	}
}
