// The second user of an online match, played by a second client of the SmartFox stand-in.
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;

public sealed class SecondUser
{
	/// <summary>
	/// The same value serves as login name, as id in findRoom and as _id in Json, so the server and
	/// the game see one user; OnlineTests compares player ids with it.
	/// </summary>
	public const string Id = "5ec0d0000000000000000001";
	public const string Json = "{\"_id\":\"" + Id + "\",\"metadata\":{\"name\":\"Rival\",\"email\":\"\",\"gold\":1000,\"level\":3,\"dpUrl\":\"\",\"xp\":0,\"xpForNextLevel\":100,\"location\":{\"latitude\":0,\"longitude\":0}}}";

	readonly SmartFox sfs = new SmartFox();
	readonly List<string> received = new List<string>();
	public readonly List<SFSObject> Streams = new List<SFSObject>();

	public SecondUser()
	{
		// Login is chained to the connection event and uses zone Game; LoggedIn becomes true once
		// the login reply has been processed.
		sfs.AddEventListener(SFSEvent.CONNECTION, e => sfs.Send(new LoginRequest(Id, string.Empty, "Game", new SFSObject())));
		sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => {
			// Every extension command name is recorded for Got, and RECEIVE_STREAM payloads are
			// also kept in arrival order in Streams.
			received.Add((string)e.Params["cmd"]);
			if ((string)e.Params["cmd"] == "RECEIVE_STREAM") Streams.Add((SFSObject)e.Params["params"]);
		});
		sfs.AddEventListener(SFSEvent.OBJECT_MESSAGE, e => received.Add(((SFSObject)e.Params["message"]).GetUtfString("name")));
		sfs.Connect(new ConfigData { Host = "localhost", Port = Host.GameServerPort, Zone = "Game" });
	}

	public bool Got(string what)
	{
		// Got and LoggedIn call ProcessEvents before reading, so polling them through Play.Until
		// dispatches the queued events.
		sfs.ProcessEvents();
		return received.Contains(what);
	}

	public bool LoggedIn
	{
		get { sfs.ProcessEvents(); return sfs.MySelf != null; }
	}

	public void FindRoom(int bet, int matchType)
	{
		SFSObject o = new SFSObject();
		o.PutUtfString("id", Id);
		o.PutUtfString("name", "Rival");
		o.PutUtfString("dpUrl", string.Empty);
		o.PutInt("level", 3);
		o.PutUtfString("userJson", Json);
		o.PutInt("userCount", 2);
		o.PutInt("betAmount", bet);
		o.PutInt("matchType", matchType);
		sfs.Send(new ExtensionRequest("findRoom", o));
	}

	/// <summary>
	/// Room commands go to the last joined room, so they need FindRoom to have placed this client
	/// in a room first.
	/// </summary>
	public void Send(string cmd, SFSObject data) => sfs.Send(new ExtensionRequest(cmd, data, sfs.LastJoinedRoom));

	public void ObjectMessage(string name)
	{
		SFSObject o = new SFSObject();
		o.PutUtfString("name", name);
		o.PutSFSObject("obj", new SFSObject());
		sfs.Send(new ObjectMessageRequest(o, sfs.LastJoinedRoom));
	}

	public void Leave() => sfs.Disconnect();
}
