/*
 * Stand-in for the Unity engine (not the engine itself): the platform. The player is a desktop
 * one; persistentDataPath is a folder the host or a test may point elsewhere, and PlayerPrefs are
 * a JSON file in it, as is the device id SystemInfo reports. Input holds the mouse state the host
 * sets. WWW makes real HTTP requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class Application
	{
		static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnityHost");

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			set => dataPath = value;
		}

		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool runInBackground;
		public static int targetFrameRate;

		internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, string.Empty, type);
	}

	/// <summary>The device's location service; the game only declares a field of it.</summary>
	public sealed class LocationService { }

	public static class PlayerPrefs
	{
		static string loadedFrom;
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get {
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (loadedFrom != file) {
					loadedFrom = file;
					values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void Save() => File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
	}

	public static class SystemInfo
	{
		/// <summary>Made once per data folder, so each folder stands for one device.</summary>
		public static string deviceUniqueIdentifier
		{
			get {
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file);
			}
		}

		public static string deviceName => Environment.MachineName;
		public static string deviceModel => "Desktop";
		public static DeviceType deviceType => DeviceType.Desktop;
	}

	public static class Input
	{
		static bool held;
		static bool down, up;

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButton(int button) => held;
		public static bool GetMouseButtonDown(int button) => down;
		public static bool GetMouseButtonUp(int button) => up;

		/// <summary>Sets the mouse for the frames to come: pressed (true), released (false) or only moved (null).</summary>
		public static void SetMouse(bool? pressed, Vector3 screenPosition)
		{
			mousePosition = screenPosition;
			if (pressed == true && !held) { held = true; down = true; }
			if (pressed == false && held) { held = false; up = true; }
		}

		internal static void EndFrame() { down = false; up = false; }
	}

	/// <summary>A real HTTP request; a coroutine that yields it resumes when it is done.</summary>
	public sealed class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		byte[] body = new byte[0];

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			System.Threading.Tasks.Task.Run(async () => {
				try {
					HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (postData != null) request.Content = new ByteArrayContent(postData);
					if (headers != null)
						foreach (var h in headers)
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
					HttpResponseMessage response = await client.SendAsync(request);
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				} catch (Exception e) {
					error = e.Message;
				}
				done = true;
			});
		}

		public bool isDone => done;
		public string error { get; private set; }
		public string text => Encoding.UTF8.GetString(body);

		public Texture2D texture
		{
			get {
				Texture2D tex = new Texture2D(8, 8);
				tex.LoadImage(body);
				return tex;
			}
		}

		public override bool keepWaiting => !done;
	}
}
