/*
 * Checks that a device with no saved user opens the login screen, and that a coin's state survives
 * the round trip: GetDataToSend output read back as StreamData and applied to another coin.
 */
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void MenuWithoutSavedUserPushesAndOpensTheLoginScreen()
	{
		Play.Menu();

		Transform login = Host.Resolve("Canvas/LoginScreen").transform;
		Assert.True(login.gameObject.activeInHierarchy);
		Assert.Equal(Vector3.one, login.localScale);
		Assert.Contains("Canvas/LoginScreen/GuestButton/Label: Play as Guest", Play.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CoinStateTravelsThroughStreamDataAndSFSObject()
	{
		Play.Menu();
		MatchController mc = Play.Offline(1, 1);
		CoinController light = mc.bc.FindCoinByName("Light0"), dark = mc.bc.FindCoinByName("Dark0");

		light.transform.Rotate(new Vector3(0, 0, 30));
		Play.Do("touch Board/Hole0 Board/Coins/Light0");
		SFSObject sent = light.GetDataToSend();
		Assert.True(Vector3.Distance(light.transform.position, new StreamData(sent).position) < 0.001f);
		Assert.Equal(light.transform.rotation.eulerAngles.z, new StreamData(sent).rotation.eulerAngles.z, 3);

		// Applying Light0's pocketed data to Dark0 copies the pocketed state and pocket order,
		// while Dark0 is not yet out.
		dark.UseReceivedData(sent);
		Assert.True(dark.isPocketed);
		Assert.Equal(3, dark.pocketOrder);
		Assert.False(dark.isOut);

		mc.players[0].AddCoin(light);
		light.Collect(mc.bc.GetBoardPositionForCoin(0, 0), mc.players[0]);
		// After Light0 is collected for player 0, its data makes Dark0 out, with the collector and
		// collect order copied.
		dark.UseReceivedData(light.GetDataToSend());
		Assert.True(dark.isOut);
		Assert.Equal(0, dark.collectedBy);
		Assert.Equal(0, dark.collectOrder);
	}
}
