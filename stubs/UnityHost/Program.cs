/*
 * The start (stand-in for the Unity player): dotnet run --project stubs/UnityHost [-- --data DIR] [SCRIPT]
 * It starts the stand-in servers, loads the Menu and reads the host's commands from standard
 * input or from SCRIPT. DIR is the app's data folder (its PlayerPrefs and device id): a second
 * host with its own folder plays as another device.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static void Main(string[] args)
	{
		string script = null;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data") Application.persistentDataPath = Path.GetFullPath(args[++i]);
			else script = args[i];
		}

		Host host = new Host(Console.Out);
		host.StartServers();
		SceneManager.LoadScene(Globals.MENU);
		host.Run(1f);

		TextReader input = script == null ? Console.In : File.OpenText(script);
		bool echo = script != null || Console.IsInputRedirected;
		string line;
		while ((line = input.ReadLine()) != null) {
			if (echo) Console.WriteLine("> " + line);
			if (!host.Exec(line)) break;
		}
	}
}
