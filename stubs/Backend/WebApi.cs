/*
 * Stand-in of the game's web API, of the IP-location service and of the flag and picture image
 * service, on this machine (HttpListener). Users are kept in memory while it runs: a login gives
 * the same user again for the same guest device or Facebook user, and gold and xp additions are
 * kept per user. Every JSON answer carries a status: 1 for done, 0 with a message for a bad or
 * refused request. Images are a blank placeholder PNG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
	public sealed class WebApi
	{
		// Where the IP-location stand-in places this machine.
		const double Latitude = 52.52, Longitude = 13.405;
		const string Country = "Germany", CountryCode = "DE";

		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

		readonly string baseUrl;
		readonly object gate = new object();
		readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();
		readonly Dictionary<string, string> logins = new Dictionary<string, string>();
		HttpListener listener;

		public WebApi(string baseUrl) { this.baseUrl = baseUrl; }

		/// <summary>Starts listening; throws HttpListenerException when the port is taken.</summary>
		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add(baseUrl);
			listener.Start();
			HttpListener current = listener;
			new Thread(() => {
				while (current.IsListening) {
					try {
						HttpListenerContext ctx = current.GetContext();
						ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
					} catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) {
						return;
					}
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop() => listener?.Close();

		void Handle(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath.Trim('/');
			byte[] answer;
			string type = "application/json";
			try {
				// Every flag and picture request gets this same image whatever file name it asks
				// for, unlike a real image service, which serves a different image for each name.
				if (path.StartsWith("flags/") || path.StartsWith("pictures/")) {
					answer = BlankPng;
					type = "image/png";
				} else {
					answer = Encoding.UTF8.GetBytes(Answer(path, ctx.Request).ToString(Formatting.None));
				}
			} catch (Exception e) when (e is JsonException || e is InvalidCastException || e is ArgumentException || e is NullReferenceException) {
				answer = Encoding.UTF8.GetBytes(Refuse("Bad request").ToString(Formatting.None));
			}
			ctx.Response.ContentType = type;
			ctx.Response.OutputStream.Write(answer, 0, answer.Length);
			ctx.Response.Close();
		}

		JObject Answer(string path, HttpListenerRequest request)
		{
			// The answer places every caller at the fixed country and point above, and only query
			// echoes the caller's address; a real IP-location service looks up the location of the
			// requesting address.
			if (path == "ip") {
				return new JObject { ["status"] = "success", ["country"] = Country, ["countryCode"] = CountryCode, ["lat"] = Latitude, ["lon"] = Longitude, ["query"] = request.RemoteEndPoint.Address.ToString() };
			}
			if (path == "config") return Done(ConfigJson());
			if (request.HttpMethod != "POST") return Refuse("Not found: " + path);

			JObject body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
			lock (gate) {
				switch (path) {
					case "login": return Login(body);
					case "user/gold/add": return Add(body, "gold", "goldAddition");
					case "user/xp/add": return Add(body, "xp", "xpAddition");
					case "user/shared": return string.IsNullOrEmpty((string)body["userId"]) ? Refuse("No user") : Done("Shared");
					default: return Refuse("Not found: " + path);
				}
			}
		}

		static JObject Done(JToken data) => new JObject { ["status"] = 1, ["message"] = "OK", ["data"] = data };
		static JObject Refuse(string message) => new JObject { ["status"] = 0, ["message"] = message };

		JObject Login(JObject doc)
		{
			string gateway = (string)doc["auth"]?["gateway"];
			JObject metadata = doc["metadata"] as JObject;
			string key = null;
			if (gateway == "guest") key = (string)metadata?["device"]?["deviceId"];
			if (gateway == "facebook" && !string.IsNullOrEmpty((string)doc["auth"]["accessToken"])) key = (string)doc["auth"]["userId"];
			if (string.IsNullOrEmpty(key) || metadata == null) return Refuse("Bad login request");

			key = gateway + ":" + key;
			if (logins.TryGetValue(key, out string known)) return Done(users[known]);

			string id = Guid.NewGuid().ToString("N").Substring(0, 24);
			double latitude = (double?)metadata["location"]?["latitude"] ?? 0, longitude = (double?)metadata["location"]?["longitude"] ?? 0;
			JObject location = new JObject { ["latitude"] = latitude, ["longitude"] = longitude };
			if (Math.Abs(latitude - Latitude) < 1 && Math.Abs(longitude - Longitude) < 1) {
				location["country"] = Country;
				location["countryCode"] = CountryCode;
			}
			string name = (string)metadata["name"];
			JObject user = new JObject {
				["_id"] = id,
				["metadata"] = new JObject {
					["name"] = string.IsNullOrEmpty(name) ? "Guest" + (1000 + users.Count) : name,
					["email"] = (string)metadata["email"] ?? string.Empty,
					["gold"] = 1000,
					["level"] = 1,
					["dpUrl"] = baseUrl + "pictures/" + id + ".png",
					["xp"] = 0,
					["xpForNextLevel"] = 100,
					["location"] = location
				}
			};
			users[id] = user;
			logins[key] = id;
			return Done(user);
		}

		JObject Add(JObject body, string field, string addition)
		{
			string id = (string)body["userId"];
			if (id == null || !users.TryGetValue(id, out JObject user)) return Refuse("User not found");
			JObject metadata = (JObject)user["metadata"];
			if (field == "gold") metadata[field] = (int)metadata[field] + (int)body[addition];
			else metadata[field] = (double)metadata[field] + (double)body[addition];
			return Done(new JObject { [field] = metadata[field] });
		}

		string ConfigJson() => new JObject {
			["MinVersion"] = 1,
			["AvailableUpdateVersion"] = 1,
			["VideoAdReward"] = 50,
			["ShareReward"] = 100,
			["GenericShareReward"] = 50,
			["MaxShareRewardsPerDay"] = 3,
			["ShareTitle"] = "Play with me!",
			["ShareMessage"] = "Come and play a board game with me.",
			["WinScreenShareTitle"] = "I played a match",
			["WinScreenShareMessage"] = "Can you beat me?",
			["ShareLink"] = baseUrl + "share",
			["MatchmakingTimeout"] = 20,
			["MatchInfos"] = new JArray(Bet("Bronze", 100), Bet("Silver", 500), Bet("Gold", 1000), Bet("Diamond", 5000)),
			["PlayStoreUrl"] = baseUrl + "store",
			["Sfs2xHost"] = "localhost",
			["Sfs2xZone"] = "Game",
			["Sfs2xConnectionRetryTimeout"] = 3,
			["PingInterval"] = 5,
			["MaxPongDelay"] = 12
		}.ToString(Formatting.None);

		static JObject Bet(string name, int bet) => new JObject { ["Name"] = name, ["Bet"] = bet };
	}
}
