/*
 * The engine's part of the start (stand-in, not Unity): it starts the web API and game server
 * stand-ins unless another host runs them, runs the frame loop paced to the clock, and turns typed
 * lines into what the engine would deliver: button presses, the mouse, contacts, the app's pause.
 */
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Backend;
using Facebook.Unity;
using Sfs2X.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class Host
{
	public const int GameServerPort = 9933;

	public const string Usage = "wait S | call PATH METHOD [ARGS] | tap PATH | select PATH | mouse down|move|up X Y | "
		+ "touch A B | untouch A B | hit A B | pause | resume | show [PATH] | "
		+ "set network|backend|server|pong on|off | set fb ok|cancelled|error|noemail | quit";

	readonly TextWriter output;
	readonly Stopwatch clock = Stopwatch.StartNew();
	double frameDue;

	public WebApi Backend { get; private set; }
	public GameServer Server { get; private set; }

	/// <summary>Whether frames keep to the clock; off, frames run as fast as they can.</summary>
	public bool Paced = true;

	public Host(TextWriter output)
	{
		this.output = output;
		Scenes.Register();
	}

	public void StartServers()
	{
		Backend = new WebApi(Globals.BASE_URL);
		try {
			Backend.Start();
		} catch (HttpListenerException) {
			Backend = null;
			output.WriteLine("Web API stand-in: " + Globals.BASE_URL + " is taken, using the one that runs there.");
		}
		Server = new GameServer(GameServerPort);
		try {
			Server.Start();
		} catch (SocketException) {
			Server = null;
			output.WriteLine("Game server stand-in: port " + GameServerPort + " is taken, using the one that runs there.");
		}
	}

	public void Run(float seconds)
	{
		// Frames always count sixty per second of the given time, and Application.targetFrameRate
		// is never read, unlike Unity, which paces frames by it.
		int frames = (int)Math.Round(seconds * 60f);
		for (int i = 0; i < frames; i++) {
			if (Paced) {
				frameDue = Math.Max(frameDue, clock.Elapsed.TotalSeconds - 0.1) + 1.0 / 60.0;
				double ahead = frameDue - clock.Elapsed.TotalSeconds;
				if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			Engine.Step();
		}
	}

	/// <summary>A '/'-path from a root object, or a name that GameObject.Find finds.</summary>
	public static GameObject Resolve(string path)
	{
		if (!path.Contains('/')) return GameObject.Find(path);
		string[] parts = path.Trim('/').Split('/');
		foreach (GameObject root in Engine.Roots) {
			if (root.name != parts[0]) continue;
			Transform t = root.transform;
			for (int i = 1; i < parts.Length && t != null; i++) t = Children(t).FirstOrDefault(c => c.name == parts[i]);
			if (t != null) return t.gameObject;
		}
		return null;
	}

	static IEnumerable<Transform> Children(Transform t)
	{
		for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
	}

	/// <summary>Runs one typed line; false when it asks to quit.</summary>
	public bool Exec(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return true;
		try {
			switch (words[0]) {
				case "quit":
					Engine.Broadcast("OnApplicationQuit");
					return false;
				case "wait":
					Run(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "call":
					Call(Find(words[1]), words[2], line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries).Skip(3).FirstOrDefault());
					break;
				case "tap":
					GameObject button = Find(words[1]);
					EventSystem.current.currentSelectedGameObject = button;
					// The click goes through even when the button is inactive or not interactable,
					// unlike Unity, which ignores clicks on such a button.
					Script(button.GetComponent<Button>().onClick.Invoke);
					break;
				case "select":
					EventSystem.current.currentSelectedGameObject = Find(words[1]);
					break;
				case "mouse":
					Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(Number(words[2]), Number(words[3]), 0f));
					Input.SetMouse(words[1] == "down" ? true : words[1] == "up" ? false : (bool?)null, screen);
					break;
				case "touch":
				case "untouch":
					Physics2D.Touch(Find(words[1]), Find(words[2]), words[0] == "touch");
					break;
				case "hit":
					Physics2D.Hit(Find(words[1]), Find(words[2]));
					break;
				case "pause":
				case "resume":
					Engine.Broadcast("OnApplicationPause", words[0] == "pause");
					break;
				case "show":
					Show(words.Length > 1 ? Find(words[1]) : null);
					break;
				case "set":
					Set(words[1], words[2]);
					break;
				default:
					output.WriteLine("Commands: " + Usage);
					break;
			}
		} catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is KeyNotFoundException || e is System.ComponentModel.Win32Exception) {
			output.WriteLine(e.Message + " (commands: " + Usage + ")");
		}
		return true;
	}

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	static GameObject Find(string path) => Resolve(path) ?? throw new KeyNotFoundException("No object " + path);

	// What a button wired in the scene does: the public method on a component of the object, or
	// of one of its parents; the object is selected first, as a click selects it.
	void Call(GameObject go, string method, string args)
	{
		EventSystem.current.currentSelectedGameObject = go;
		string[] values = args == null ? new string[0] : args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		for (Transform t = go.transform; t != null; t = t.parent)
			foreach (Component c in t.gameObject.GetComponents<Component>()) {
				MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && (x.GetParameters().Length == values.Length || x.GetParameters().Length == 1 && args != null));
				if (m == null) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] converted = ps.Length == 1 && ps[0].ParameterType == typeof(string) ? new object[] { args } :
					ps.Select((p, i) => Convert.ChangeType(values[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
				Script(() => m.Invoke(c, converted));
				return;
			}
		throw new ArgumentException("No method " + method + " on " + go.name + " or its parents");
	}

	// A script's exception is logged and kept, as the engine does with those thrown in a frame.
	static void Script(Action action)
	{
		try {
			action();
		} catch (Exception e) {
			Exception thrown = e is TargetInvocationException t ? t.InnerException : e;
			Engine.Errors.Add(thrown);
			Debug.Log("Exception: " + thrown);
		}
	}

	void Set(string what, string value)
	{
		bool on = value == "on";
		switch (what) {
			case "network":
				Application.internetReachability = on ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
				break;
			case "fb":
				FB.StandInAnswer = Enum.Parse<FB.Answer>(value, true);
				break;
			case "backend":
				if (Backend == null) throw new ArgumentException("The web API stand-in runs in another host");
				if (on) Backend.Start(); else Backend.Stop();
				break;
			case "server":
				if (Server == null) throw new ArgumentException("The game server stand-in runs in another host");
				if (on) Server.Start(); else Server.Stop();
				break;
			case "pong":
				if (Server == null) throw new ArgumentException("The game server stand-in runs in another host");
				Server.AnswerPings = on;
				break;
			default:
				throw new ArgumentException("Nothing to set called " + what);
		}
	}

	/// <summary>Prints the object's place, then the texts under it that are on the screen.</summary>
	public void Show(GameObject top)
	{
		if (top != null) output.WriteLine(PathOf(top.transform) + " at " + top.transform.position);
		foreach (GameObject go in top == null ? Engine.Roots : new[] { top }) ShowTexts(go.transform);
	}

	void ShowTexts(Transform t)
	{
		if (!t.gameObject.activeSelf || t.localScale.x == 0f || t.localScale.y == 0f) return;
		foreach (Component c in t.gameObject.GetComponents<Component>())
			if (c is Text text && text.text.Length > 0) output.WriteLine(PathOf(t) + ": " + text.text.Replace("\n", " | "));
		foreach (Transform child in Children(t).ToArray()) ShowTexts(child);
	}

	static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
