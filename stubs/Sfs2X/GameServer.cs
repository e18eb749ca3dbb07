/*
 * Stand-in of the game's SmartFoxServer 2X server and its room extension (a game server, not
 * rebuilt), speaking JSON lines over TCP on this machine. findRoom queues users by user count, bet
 * and match type; when enough wait, they join a room and get MATCH_FOUND, and whoever waits longer
 * than MatchWait gets MATCH_NOT_FOUND. When all in a room are ready it sends START_MATCH, else
 * USERS_DID_NOT_JOIN after ReadyWait. It relays streams and object messages to the others,
 * NEXT_PLAYER and WON_UPDATE to all, answers pings, and tells the others USER_LEFT when one goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sfs2X.Server
{
	public sealed class GameServer
	{
		public readonly int Port;
		public double MatchWait = 10, ReadyWait = 15;
		public bool AnswerPings = true;

		readonly object gate = new object();
		readonly List<Client> clients = new List<Client>();
		readonly Dictionary<string, List<Client>> queues = new Dictionary<string, List<Client>>();
		readonly System.Random random = new System.Random();
		TcpListener listener;
		int lastUserId, lastRoomId;

		sealed class Client
		{
			public TcpClient tcp;
			public StreamWriter writer;
			public int id;
			public string name;
			public JObject info;
			public string queue;
			public Timer wait;
			public Room room;

			public void Send(JObject message)
			{
				try {
					lock (writer) writer.WriteLine(message.ToString(Formatting.None));
				} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
				}
			}

			public void Extension(string cmd, JObject data) => Send(new JObject { ["a"] = "ext", ["cmd"] = cmd, ["params"] = data });
		}

		sealed class Room
		{
			public int id;
			public List<Client> users;
			public int size;
			public HashSet<Client> ready = new HashSet<Client>();
			public bool started;
			public Timer wait;
		}

		public GameServer(int port) { Port = port; }

		/// <summary>Starts listening; throws SocketException when the port is taken.</summary>
		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			TcpListener current = listener;
			new Thread(() => {
				while (true) {
					TcpClient tcp;
					try { tcp = current.AcceptTcpClient(); } catch (Exception) { return; }
					Client c = new Client { tcp = tcp, writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true } };
					lock (gate) clients.Add(c);
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener?.Stop();
			lock (gate) foreach (Client c in clients.ToArray()) c.tcp.Close();
		}

		void Serve(Client c)
		{
			try {
				StreamReader reader = new StreamReader(c.tcp.GetStream());
				string line;
				while ((line = reader.ReadLine()) != null) {
					try {
						lock (gate) Handle(c, JObject.Parse(line));
					} catch (Exception e) when (!(e is IOException)) {
						Console.WriteLine("Game server: bad message from " + c.name + ": " + e.Message);
					}
				}
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
			}
			lock (gate) Leave(c);
			c.tcp.Close();
		}

		void Handle(Client c, JObject m)
		{
			JObject data = m["params"] as JObject ?? new JObject();
			switch ((string)m["a"]) {
				case "login":
					c.name = (string)m["user"];
					if (string.IsNullOrEmpty(c.name)) {
						c.Send(new JObject { ["a"] = "loginError", ["error"] = "No user name" });
						return;
					}
					c.id = ++lastUserId;
					c.Send(new JObject { ["a"] = "login", ["user"] = User(c) });
					return;
				case "obj":
					foreach (Client o in Others(c)) o.Send(new JObject { ["a"] = "obj", ["user"] = User(c), ["params"] = data });
					return;
			}
			switch ((string)m["cmd"]) {
				case "findRoom": FindRoom(c, data); break;
				case "ready": Ready(c); break;
				case "sendStream": foreach (Client o in Others(c)) o.Extension("RECEIVE_STREAM", data); break;
				case "nextPlayer": foreach (Client o in c.room?.users ?? new List<Client>()) o.Extension("NEXT_PLAYER", data); break;
				case "won": foreach (Client o in c.room?.users ?? new List<Client>()) o.Extension("WON_UPDATE", data); break;
				case "ping": if (AnswerPings) c.Extension("pong", new JObject()); break;
			}
		}

		static JObject User(Client c) => new JObject { ["id"] = c.id, ["name"] = c.name };

		IEnumerable<Client> Others(Client c) => c.room == null ? Enumerable.Empty<Client>() : c.room.users.Where(o => o != c).ToList();

		void FindRoom(Client c, JObject data)
		{
			Dequeue(c);
			c.info = data;
			c.queue = (int)data["userCount"] + "|" + (int)data["betAmount"] + "|" + (int)data["matchType"];
			if (!queues.TryGetValue(c.queue, out List<Client> queue)) queues[c.queue] = queue = new List<Client>();
			queue.Add(c);
			c.wait = new Timer(_ => {
				lock (gate) {
					if (c.queue == null) return;
					Dequeue(c);
					c.Extension("MATCH_NOT_FOUND", new JObject());
				}
			}, null, TimeSpan.FromSeconds(MatchWait), Timeout.InfiniteTimeSpan);

			int count = (int)data["userCount"];
			if (queue.Count < count) return;
			List<Client> matched = queue.Take(count).ToList();
			matched.ForEach(Dequeue);
			Room room = new Room { id = ++lastRoomId, users = matched, size = count };
			JArray users = new JArray(matched.Select(u => new JObject { ["id"] = u.info["id"], ["name"] = u.info["name"], ["dpUrl"] = u.info["dpUrl"], ["level"] = u.info["level"] }));
			foreach (Client u in matched) {
				u.room = room;
				u.Send(new JObject { ["a"] = "roomJoin", ["room"] = new JObject { ["id"] = room.id, ["name"] = "Room" + room.id } });
				u.Extension("MATCH_FOUND", new JObject { ["matchedUsers"] = users });
			}
			room.wait = new Timer(_ => {
				lock (gate) {
					if (room.started) return;
					foreach (Client u in room.users) {
						u.room = null;
						u.Extension("USERS_DID_NOT_JOIN", new JObject());
					}
				}
			}, null, TimeSpan.FromSeconds(ReadyWait), Timeout.InfiniteTimeSpan);
		}

		void Dequeue(Client c)
		{
			if (c.queue != null) queues[c.queue].Remove(c);
			c.queue = null;
			c.wait?.Dispose();
		}

		void Ready(Client c)
		{
			Room room = c.room;
			if (room == null || room.started) return;
			room.ready.Add(c);
			// All the users matched in the room must be ready; one who left never will be.
			if (room.ready.Count < room.size) return;

			room.started = true;
			List<int> colors = new List<int> { 0, 1, 2, 3 }.OrderBy(_ => random.Next()).ToList();
			JArray players = new JArray();
			for (int i = 0; i < room.users.Count; i++) {
				JObject info = room.users[i].info;
				players.Add(new JObject {
					["id"] = info["id"],
					["side"] = room.users.Count == 2 ? i * 2 : i,
					["color"] = colors[i],
					["coinType"] = i % 2,
					["userJson"] = info["userJson"]
				});
			}
			foreach (Client u in room.users) u.Extension("START_MATCH", new JObject { ["matchPlayers"] = players, ["activePlayer"] = 0 });
		}

		void Leave(Client c)
		{
			Dequeue(c);
			clients.Remove(c);
			Room room = c.room;
			if (room == null) return;
			room.users.Remove(c);
			foreach (Client o in room.users) o.Extension("USER_LEFT", new JObject { ["id"] = c.info["id"] });
		}
	}
}
