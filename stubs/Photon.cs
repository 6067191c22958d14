// Stand-in for Photon PUN (classic) and its game server: the client calls that the game's scripts
// make, answered by a server that lives in this process, and the remote players that the host plays.
// Not Photon's code: a plain replacement written from what the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
	/// <summary>A missing key reads as null.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key] { get => TryGetValue(key, out object v) ? v : null; set => base[key] = value; }
	}
}

namespace Photon
{
	/// <summary>The callbacks that the client calls on every active one.</summary>
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public virtual void OnConnectedToMaster() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnLeftLobby() { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnDisconnectedFromPhoton() { }
	}
}

public enum PhotonTargets { All }

public enum DisconnectCause { ExceptionOnConnect }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class TypedLobby
{
}

public class RoomOptions
{
	public Hashtable CustomRoomProperties;
	public byte MaxPlayers;
	public bool IsOpen = true;
}

public class PhotonPlayer
{
	internal object[] state;

	public string NickName;
	public int ID { get; internal set; }
	public Hashtable CustomProperties { get; } = new Hashtable();

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		foreach (KeyValuePair<object, object> p in propertiesToSet)
		{
			CustomProperties[p.Key] = p.Value;
		}
	}
}

public class Room
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int lastActor;

	public string Name { get; }
	public bool IsOpen { get; }
	public byte MaxPlayers { get; }
	public Hashtable CustomProperties { get; }
	public int PlayerCount => players.Count;

	internal Room(string name, RoomOptions options)
	{
		Name = name;
		IsOpen = options?.IsOpen ?? true;
		MaxPlayers = options?.MaxPlayers ?? 0;
		CustomProperties = options?.CustomRoomProperties ?? new Hashtable();
	}

	internal bool IsFull => MaxPlayers > 0 && PlayerCount >= MaxPlayers;

	internal void Add(PhotonPlayer p)
	{
		p.ID = ++lastActor;
		players.Add(p);
	}
}

public class PhotonView : Component
{
	public PhotonPlayer owner { get; internal set; }
	public int ownerId => owner?.ID ?? 0;
	public object[] instantiationData { get; internal set; }
	/// <summary>A player's object is its owner's; a scene object is the master client's.</summary>
	public bool isMine => owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player;

	/// <summary>Runs the [PunRPC] method on this object's scripts at once, on this client, the only one here.</summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
		{
			if (Engine.Method(script.GetType(), methodName)?.IsDefined(typeof(PunRPC), false) == true)
			{
				Engine.Send(script, methodName, parameters);
			}
		}
	}
}

public class PhotonStream
{
	readonly Queue<object> values;

	public bool isWriting { get; }

	internal PhotonStream(bool write, IEnumerable<object> received)
	{
		isWriting = write;
		values = new Queue<object>(received);
	}

	public void SendNext(object obj) { values.Enqueue(obj); }
	public object ReceiveNext() => values.Dequeue();
}

public struct PhotonMessageInfo
{
}

public static class PhotonNetwork
{
	static bool offline, connecting;
	static float sendTimer;

	public static PhotonPlayer player { get; internal set; } = new PhotonPlayer();
	public static bool connected { get; internal set; }
	public static Room room { get; internal set; }
	public static bool isMasterClient => offline || room != null && room.players[0] == player;

	/// <summary>Setting it connects at once as master, with OnConnectedToMaster; clearing it leaves.</summary>
	public static bool offlineMode
	{
		get => offline;
		set
		{
			if (value == offline)
			{
				return;
			}
			offline = connected = value;
			room = null;
			if (value)
			{
				Callback(b => b.OnConnectedToMaster());
			}
		}
	}

	/// <summary>The server answers on the next frame.</summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		connecting = true;
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		Room found = offline ? new Room("offline room", null) : PhotonServer.rooms.FirstOrDefault(r => r.IsOpen && !r.IsFull
			&& (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
			&& (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(p => Equals(r.CustomProperties[p.Key], p.Value))));
		if (found == null)
		{
			Callback(b => b.OnPhotonRandomJoinFailed(new object[] { (short)32760, "No match found" }));
			return false;
		}
		return Enter(found);
	}

	/// <summary>A room with no name gets one from the server.</summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!offline && PhotonServer.rooms.Any(r => r.Name == roomName))
		{
			return false;
		}
		return Enter(new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions));
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		Room found = PhotonServer.rooms.FirstOrDefault(r => r.Name == roomName);
		if (offline || found == null)
		{
			return CreateRoom(roomName, roomOptions, typedLobby);
		}
		return found.IsOpen && !found.IsFull && Enter(found);
	}

	static bool Enter(Room r)
	{
		if (!offline && !PhotonServer.rooms.Contains(r))
		{
			PhotonServer.rooms.Add(r);
		}
		r.Add(player);
		room = r;
		Callback(b => b.OnJoinedRoom());
		return true;
	}

	public static void Disconnect()
	{
		PhotonServer.Leave(player);
		offline = connected = connecting = false;
		room = null;
		Callback(b => b.OnDisconnectedFromPhoton());
	}

	public static void LoadLevel(string levelName)
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) =>
		Spawn(player, prefabName, position, rotation, data);

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) =>
		Spawn(null, prefabName, position, rotation, data);

	/// <summary>The view's owner and instantiation data are in place before Awake.</summary>
	internal static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data) =>
		Engine.Clone(Resources.Load<GameObject>(prefabName), position, rotation, go =>
		{
			foreach (PhotonView view in go.GetComponents<PhotonView>())
			{
				view.owner = owner;
				view.instantiationData = data;
			}
		});

	static void Callback(Action<Photon.PunBehaviour> call)
	{
		foreach (Photon.PunBehaviour b in Engine.Live<Photon.PunBehaviour>())
		{
			Engine.Guard(() => call(b));
		}
	}

	/// <summary>Each frame: the server's answer to a connect; ten times a second, in an online room, the
	/// views' state: local views write theirs, remote views read what their owner last sent.</summary>
	internal static void Service()
	{
		if (connecting)
		{
			connecting = false;
			connected = !PhotonServer.refuse;
			Callback(b => { if (connected) b.OnConnectedToMaster(); else b.OnFailedToConnectToPhoton(DisconnectCause.ExceptionOnConnect); });
		}
		sendTimer += Time.deltaTime;
		if (room == null || offline || sendTimer < 0.1f)
		{
			return;
		}
		sendTimer = 0f;
		foreach (PhotonView view in Engine.Live<PhotonView>())
		{
			object[] received = view.isMine ? new object[0] : view.owner?.state;
			if (received == null)
			{
				continue;
			}
			PhotonStream stream = new PhotonStream(view.isMine, received);
			foreach (MonoBehaviour script in view.gameObject.GetComponents<MonoBehaviour>())
			{
				Engine.Send(script, "OnPhotonSerializeView", stream, new PhotonMessageInfo());
			}
		}
	}
}

/// <summary>Stand-in only: the game server's rooms, and the remote players that the host's peer
/// command plays. Rooms live while someone is in them.</summary>
public static class PhotonServer
{
	internal static readonly List<Room> rooms = new List<Room>();

	/// <summary>When set, connecting fails.</summary>
	internal static bool refuse;

	/// <summary>Starts the server afresh, and the client with it: no rooms, not connected.</summary>
	public static void Start(bool refuseConnections)
	{
		rooms.Clear();
		refuse = refuseConnections;
		PhotonNetwork.offlineMode = false;
		PhotonNetwork.connected = false;
		PhotonNetwork.room = null;
		PhotonNetwork.player = new PhotonPlayer();
	}

	/// <summary>A remote player joins this client's online room, or is already in it; null when there is none.</summary>
	public static PhotonPlayer Join(string nickName, Hashtable properties)
	{
		Room room = PhotonNetwork.room;
		if (room == null || PhotonNetwork.offlineMode)
		{
			return null;
		}
		PhotonPlayer p = room.players.FirstOrDefault(x => x.NickName == nickName && x != PhotonNetwork.player);
		if (p == null)
		{
			p = new PhotonPlayer { NickName = nickName };
			p.SetCustomProperties(properties);
			room.Add(p);
		}
		return p;
	}

	/// <summary>The remote player instantiates a prefab as its own.</summary>
	public static GameObject Instantiate(PhotonPlayer owner, string prefabName, Vector3 position, object[] data) =>
		PhotonNetwork.Spawn(owner, prefabName, position, Quaternion.identity, data);

	/// <summary>What the remote player's views write; this client's copies read it from then on.</summary>
	public static void Send(PhotonPlayer owner, params object[] state) { owner.state = state; }

	/// <summary>The player leaves its room, and its objects go.</summary>
	public static void Leave(PhotonPlayer p)
	{
		foreach (PhotonView view in Engine.Live<PhotonView>().Where(v => v.owner == p && p != PhotonNetwork.player))
		{
			UnityEngine.Object.Destroy(view.gameObject);
		}
		foreach (Room r in rooms.Where(r => r.players.Remove(p)).ToList())
		{
			if (r.PlayerCount == 0)
			{
				rooms.Remove(r);
			}
		}
	}
}
