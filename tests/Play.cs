// Drives the game as a user of the host would: a fresh data folder, the Menu, typed commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	static readonly StringWriter output = new StringWriter();
	static readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
	public static readonly Host Host = Start();

	static Host Start()
	{
		Application.logMessageReceived += (text, stack, type) => log.Enqueue(text);
		Host host = new Host(output);
		host.StartServers();
		return host;
	}

	/// <summary>A new device (data folder) at the Menu; offline games may run unpaced.</summary>
	public static void Menu(bool paced = false, string data = null)
	{
		Engine.Reset();
		Application.persistentDataPath = data ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		FB.StandInAnswer = FB.Answer.Ok;
		log.Clear();
		Host.Paced = paced;
		SceneManager.LoadScene(Globals.MENU);
		Host.Run(1f);
	}

	public static void Do(params string[] lines)
	{
		foreach (string line in lines) Host.Exec(line);
	}

	public static void Wait(float seconds) => Host.Run(seconds);

	/// <summary>Runs frames until the condition holds; false when it did not within the time.</summary>
	public static bool Until(Func<bool> condition, float seconds)
	{
		for (int i = 0; i < seconds * 60; i++) {
			if (condition()) return true;
			Host.Run(1f / 60f);
		}
		return condition();
	}

	public static string Show(string path = "")
	{
		output.GetStringBuilder().Clear();
		Host.Exec("show " + path);
		return output.ToString();
	}

	public static bool Shows(string text, float seconds = 5f) => Until(() => Show().Contains(text), seconds);
	public static bool Logged(string text, float seconds = 5f) => Until(() => log.Any(l => l.Contains(text)), seconds);
	public static T Get<T>(string path) => Host.Resolve(path).GetComponent<T>();

	public static void GuestLogin()
	{
		Do("call Canvas/LoginScreen GuestLoginAction");
		Assert.True(Shows("Canvas/HomeScreen/Account/UserName: Guest"));
		Assert.True(Until(() => Util.GetConfig().MatchInfos != null, 5));
	}

	/// <summary>Offline setup on the OfflineScreen, from the login screen, up to the first turn.</summary>
	public static MatchController Offline(int mode, int type, int players = 0)
	{
		Do("call Canvas/LoginScreen PlayOfflineAction");
		Wait(0.5f);
		Do("call Canvas/OfflineScreen SetMode " + mode);
		Wait(0.5f);
		Do("call Canvas/OfflineScreen SetMatchType " + type);
		Wait(0.5f);
		Do("call Canvas/OfflineScreen SetPlayers " + players, "call Canvas/OfflineScreen PlayAction");
		Wait(4f);
		return Get<MatchController>("MC");
	}

	/// <summary>The active human player's shot from (x, y) on its line toward the centre, with the given contacts during it.</summary>
	public static void Shoot(MatchController mc, float x, float y, params string[] contacts)
	{
		Until(() => mc.GetActivePlayer().striker.activated, 5);
		float back = y + 2 * Math.Sign(y);
		Do($"mouse down {x} {y}");
		Wait(0.1f);
		Do($"mouse move {x} {back}");
		Wait(0.5f);
		Do($"mouse up {x} {back}");
		Wait(0.1f);
		Do(contacts);
	}
}
