/*
 * Small replacement of the SmartFoxServer 2X client API: the members the game calls. It speaks
 * JSON lines over TCP with the stand-in game server (GameServer.cs, beside it). Network events
 * are queued by a reader thread and raised on the caller's thread by ProcessEvents. SFSObject
 * holds its values as a JSON object, so ToJson gives them as plain JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	public class SFSObject
	{
		internal readonly JObject data;

		public SFSObject() : this(new JObject()) { }
		internal SFSObject(JObject data) { this.data = data; }

		public static SFSObject NewInstance() => new SFSObject();

		public bool ContainsKey(string key) => data.ContainsKey(key);
		public void PutUtfString(string key, string val) => data[key] = val;
		public string GetUtfString(string key) => (string)data[key];
		public void PutInt(string key, int val) => data[key] = val;
		public int GetInt(string key) => data[key]?.Value<int>() ?? 0;
		public void PutBool(string key, bool val) => data[key] = val;
		public bool GetBool(string key) => data[key]?.Value<bool>() ?? false;
		public void PutSFSObject(string key, SFSObject val) => data[key] = val.data;
		public SFSObject GetSFSObject(string key) => data[key] is JObject o ? new SFSObject(o) : null;
		public void PutUtfStringArray(string key, string[] val) => data[key] = new JArray(val);
		public string[] GetUtfStringArray(string key) => data[key]?.ToObject<string[]>();
		public string ToJson() => data.ToString(Formatting.None);
	}
}

namespace Sfs2X.Entities
{
	public interface User
	{
		int Id { get; }
		string Name { get; }
	}

	public sealed class SFSUser : User
	{
		public int Id { get; }
		public string Name { get; }

		internal SFSUser(JObject o) { Id = (int)o["id"]; Name = (string)o["name"]; }
		public override string ToString() => "[User: " + Name + ", Id: " + Id + "]";
	}

	public sealed class Room
	{
		public int Id { get; }
		public string Name { get; }

		internal Room(JObject o) { Id = (int)o["id"]; Name = (string)o["name"]; }
	}
}

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public string Type { get; }
		public Dictionary<string, object> Params { get; }

		internal BaseEvent(string type, Dictionary<string, object> args) { Type = type; Params = args; }
	}

	public static class SFSEvent
	{
		public const string CONNECTION = "connection", CONNECTION_LOST = "connectionLost", LOGIN = "login", LOGIN_ERROR = "loginError",
			ROOM_JOIN = "roomJoin", ROOM_JOIN_ERROR = "roomJoinError", USER_ENTER_ROOM = "userEnterRoom", USER_EXIT_ROOM = "userExitRoom",
			EXTENSION_RESPONSE = "extensionResponse", USER_VARIABLES_UPDATE = "userVariablesUpdate", CONNECTION_RETRY = "connectionRetry",
			CONNECTION_RESUME = "connectionResume", OBJECT_MESSAGE = "objectMessage";
	}
}

namespace Sfs2X.Logging
{
	public enum LogLevel { DEBUG, INFO, WARN, ERROR }
}

namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host;
		public int Port;
		public string Zone;
		/// <summary>
		/// This stub never reads Debug; in the SmartFoxServer 2X client it turns on debug logging.
		/// </summary>
		public bool Debug;
	}
}

namespace Sfs2X.Requests
{
	public abstract class BaseRequest
	{
		internal abstract JObject Message { get; }
	}

	public sealed class LoginRequest : BaseRequest
	{
		readonly string user, zone;

		/// <summary>
		/// The password and parameters are dropped here and never reach the server, unlike the
		/// SmartFoxServer 2X LoginRequest, which sends both with the user name and zone.
		/// </summary>
		public LoginRequest(string userName, string password, string zoneName, SFSObject parameters) { user = userName; zone = zoneName; }
		internal override JObject Message => new JObject { ["a"] = "login", ["user"] = user, ["zone"] = zone };
	}

	public sealed class ExtensionRequest : BaseRequest
	{
		readonly string cmd;
		readonly SFSObject parameters;
		readonly Room room;

		public ExtensionRequest(string extCmd, SFSObject parameters, Room room = null) { cmd = extCmd; this.parameters = parameters; this.room = room; }
		internal override JObject Message => new JObject { ["a"] = "ext", ["cmd"] = cmd, ["params"] = parameters.data, ["room"] = room?.Id };
	}

	public sealed class ObjectMessageRequest : BaseRequest
	{
		readonly SFSObject obj;
		readonly Room room;

		public ObjectMessageRequest(SFSObject obj, Room targetRoom) { this.obj = obj; room = targetRoom; }
		internal override JObject Message => new JObject { ["a"] = "obj", ["params"] = obj.data, ["room"] = room?.Id };
	}
}

namespace Sfs2X
{
	public class SmartFox
	{
		readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		readonly ConcurrentQueue<BaseEvent> events = new ConcurrentQueue<BaseEvent>();
		TcpClient tcp;
		StreamWriter writer;
		volatile bool connected, closing;

		/// <summary>
		/// A fixed string, not the version of an API library.
		/// </summary>
		public string Version => "stand-in 1.0";
		public string ConnectionMode => "socket";
		public bool IsConnected => connected;
		public List<Room> JoinedRooms { get; } = new List<Room>();
		public Room LastJoinedRoom { get; private set; }
		public User MySelf { get; private set; }

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			if (!listeners.ContainsKey(eventType)) listeners[eventType] = new List<EventListenerDelegate>();
			listeners[eventType].Add(listener);
		}

		public void AddLogListener(LogLevel level, EventListenerDelegate listener) => AddEventListener("log" + level, listener);
		public void RemoveAllEventListeners() => listeners.Clear();

		void Raise(string type, params (string key, object value)[] args)
		{
			Dictionary<string, object> p = new Dictionary<string, object>();
			foreach (var a in args) p[a.key] = a.value;
			events.Enqueue(new BaseEvent(type, p));
		}

		public void Connect(ConfigData cfg)
		{
			Task.Run(() => {
				try {
					tcp = new TcpClient();
					tcp.Connect(cfg.Host, cfg.Port);
					writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
					connected = true;
					Raise(SFSEvent.CONNECTION, ("success", true));
				} catch (Exception e) {
					Raise("logWARN", ("message", "SFS2X: " + e.Message));
					Raise(SFSEvent.CONNECTION, ("success", false));
					return;
				}
				Read(new StreamReader(tcp.GetStream()));
			});
		}

		void Read(StreamReader reader)
		{
			try {
				string line;
				while ((line = reader.ReadLine()) != null) {
					JObject m = JObject.Parse(line);
					switch ((string)m["a"]) {
						case "login": Raise(SFSEvent.LOGIN, ("user", new SFSUser((JObject)m["user"]))); break;
						case "loginError": Raise(SFSEvent.LOGIN_ERROR, ("errorMessage", (string)m["error"])); break;
						case "roomJoin": Raise(SFSEvent.ROOM_JOIN, ("room", new Room((JObject)m["room"]))); break;
						case "ext": Raise(SFSEvent.EXTENSION_RESPONSE, ("cmd", (string)m["cmd"]), ("params", new SFSObject((JObject)m["params"]))); break;
						case "obj": Raise(SFSEvent.OBJECT_MESSAGE, ("user", new SFSUser((JObject)m["user"])), ("message", new SFSObject((JObject)m["params"]))); break;
					}
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			}
			connected = false;
			if (!closing) Raise(SFSEvent.CONNECTION_LOST, ("reason", "unknown"));
		}

		public void Disconnect()
		{
			// Setting closing first makes Read skip CONNECTION_LOST, so a call to Disconnect
			// raises no event here. The SmartFoxServer 2X client raises CONNECTION_LOST with the
			// reason "manual" in this case.
			closing = true;
			connected = false;
			tcp?.Close();
		}

		public void Send(BaseRequest request)
		{
			if (!connected) return;
			string line = request.Message.ToString(Formatting.None);
			try {
				lock (writer) writer.WriteLine(line);
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
				Raise("logWARN", ("message", "SFS2X: " + e.Message));
			}
		}

		/// <summary>Raises the queued events, one at a time, on the calling thread.</summary>
		public void ProcessEvents()
		{
			// Connect and Read only queue events on their own threads. Nothing reaches a listener
			// until this method is called, and MySelf and the room list also change only here.
			while (events.TryDequeue(out BaseEvent evt)) {
				if (evt.Type == SFSEvent.LOGIN) MySelf = (User)evt.Params["user"];
				if (evt.Type == SFSEvent.ROOM_JOIN) {
					LastJoinedRoom = (Room)evt.Params["room"];
					JoinedRooms.Add(LastJoinedRoom);
				}
				if (!listeners.TryGetValue(evt.Type, out List<EventListenerDelegate> list)) continue;
				foreach (EventListenerDelegate listener in list.ToArray()) listener(evt);
			}
		}
	}
}
