// Stand-in for Photon PUN classic (v1): one process, no server, one room at most. Connecting, joining
// and leaving answer through the PunBehaviour callbacks on a later frame; a test plays the other side
// through PhotonStandIn (the remote player's room, joins, leaves and RPCs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets
{
	All,
	Others,
	OthersBuffered
}

public enum DisconnectCause
{
	ExceptionOnConnect
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public sealed class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}

public sealed class RoomOptions
{
	/// <summary>0 means no limit.</summary>
	public byte MaxPlayers { get; set; }
}

public sealed class PhotonPlayer
{
	public PhotonPlayer(bool isLocal, int id, string nickName)
	{
		IsLocal = isLocal;
		ID = id;
		NickName = nickName;
	}

	public int ID { get; }
	public string NickName { get; set; }
	public bool IsLocal { get; }

	public override string ToString()
	{
		return "#" + ID + " '" + NickName + "'";
	}
}

public class RoomInfo
{
	internal readonly List<PhotonPlayer> m_players = new List<PhotonPlayer>();
	internal PhotonPlayer m_master;

	internal RoomInfo(string name, byte maxPlayers)
	{
		Name = name;
		MaxPlayers = maxPlayers;
	}

	public string Name { get; }
	public int PlayerCount { get { return m_players.Count; } }
	public byte MaxPlayers { get; }

	internal bool HasSpace { get { return MaxPlayers == 0 || m_players.Count < MaxPlayers; } }
}

public sealed class Room : RoomInfo
{
	internal Room(string name, byte maxPlayers, string[] expectedUsers) : base(name, maxPlayers)
	{
		ExpectedUsers = expectedUsers ?? new string[0];
	}

	public string[] ExpectedUsers { get; }

	internal PhotonPlayer Remote { get { return m_players.FirstOrDefault(p => !p.IsLocal); } }
}

public sealed class PhotonView : UnityEngine.MonoBehaviour
{
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.SendRpc(this, methodName, target, parameters ?? new object[0]);
	}

	/// <summary>Calls every [PunRPC] method of that name that fits the arguments, on this object's components; false when none.</summary>
	internal bool InvokeRpc(string methodName, object[] args)
	{
		bool found = false;
		var called = new HashSet<MethodInfo>();
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), false) || !Fits(method, args) || !called.Add(method.GetBaseDefinition()))
					{
						continue;
					}
					found = true;
					try
					{
						method.Invoke(mb, args);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
				}
			}
		}
		return found;
	}

	static bool Fits(MethodInfo method, object[] args)
	{
		ParameterInfo[] parameters = method.GetParameters();
		if (parameters.Length != args.Length)
		{
			return false;
		}
		for (int i = 0; i < args.Length; i++)
		{
			Type type = parameters[i].ParameterType;
			if (args[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(args[i]))
			{
				return false;
			}
		}
		return true;
	}
}

public static class PhotonNetwork
{
	static bool s_offlineMode;
	static bool s_autoJoinLobby;
	static bool s_connecting;
	static bool s_connected;
	static bool s_inLobby;
	static bool s_joining;
	static int s_nextPlayerId;
	internal static int s_session;
	internal static Room s_room;
	internal static PhotonPlayer s_localPlayer;
	internal static DisconnectCause? s_failNextConnection;
	internal static readonly List<Room> s_openRooms = new List<Room>();
	internal static readonly List<PhotonStandIn.SentRpc> s_sentRpcs = new List<PhotonStandIn.SentRpc>();

	const short k_noMatchFound = 32760;
	const short k_gameDoesNotExist = 32758;
	const short k_gameIdAlreadyExists = 32766;

	static PhotonNetwork()
	{
		ResetState();
		EngineLoop.AddResetHandler(ResetState);
	}

	static void ResetState()
	{
		s_offlineMode = false;
		s_autoJoinLobby = true;
		s_connecting = false;
		s_connected = false;
		s_inLobby = false;
		s_joining = false;
		s_session++;
		s_room = null;
		s_nextPlayerId = 1;
		s_localPlayer = new PhotonPlayer(true, NextPlayerId(), "");
		s_failNextConnection = null;
		s_openRooms.Clear();
		s_sentRpcs.Clear();
	}

	/// <summary>Offline mode is only a stored flag here; with it set, isMasterClient is true and RPCs stay local.</summary>
	public static bool offlineMode
	{
		get { return s_offlineMode; }
		set { s_offlineMode = value; }
	}

	/// <summary>When set, connecting joins the lobby (OnJoinedLobby) instead of stopping on the master (OnConnectedToMaster).</summary>
	public static bool autoJoinLobby
	{
		get { return s_autoJoinLobby; }
		set { s_autoJoinLobby = value; }
	}

	public static string playerName
	{
		get { return s_localPlayer.NickName; }
		set { s_localPlayer.NickName = value; }
	}

	public static bool isMasterClient
	{
		get { return s_offlineMode || (s_room != null && s_room.m_master == s_localPlayer); }
	}

	/// <summary>The room the client is in; null outside a room.</summary>
	public static Room room
	{
		get { return s_room; }
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (s_connecting || s_connected)
		{
			Debug.LogWarning("PhotonNetwork.ConnectUsingSettings ignored: the client is already connected or connecting.");
			return false;
		}
		s_connecting = true;
		s_session++;
		Answer(() =>
		{
			s_connecting = false;
			if (s_failNextConnection.HasValue)
			{
				DisconnectCause cause = s_failNextConnection.Value;
				s_failNextConnection = null;
				Raise(b => b.OnFailedToConnectToPhoton(cause));
				return;
			}
			s_connected = true;
			OnMaster();
		});
		return true;
	}

	public static void Disconnect()
	{
		if (!s_connecting && !s_connected)
		{
			return;
		}
		bool wasInRoom = s_room != null;
		s_connecting = false;
		s_connected = false;
		s_inLobby = false;
		s_joining = false;
		s_room = null;
		s_session++;
		Answer(() =>
		{
			if (wasInRoom)
			{
				Raise(b => b.OnLeftRoom());
			}
			Raise(b => b.OnDisconnectedFromPhoton());
		});
	}

	public static bool JoinLobby()
	{
		if (!s_connected || s_inLobby || s_room != null || s_joining)
		{
			Debug.LogError("PhotonNetwork.JoinLobby needs a client on the master server, outside the lobby and any room.");
			return false;
		}
		Answer(() =>
		{
			if (s_room == null && !s_joining)
			{
				EnterLobby();
			}
		});
		return true;
	}

	public static bool LeaveLobby()
	{
		if (!s_inLobby)
		{
			return false;
		}
		s_inLobby = false;
		Answer(() => Raise(b => b.OnLeftLobby()));
		return true;
	}

	/// <summary>The open rooms, as the lobby lists them; empty outside the lobby.</summary>
	public static RoomInfo[] GetRoomList()
	{
		return s_inLobby ? s_openRooms.Cast<RoomInfo>().ToArray() : new RoomInfo[0];
	}

	public static bool JoinRandomRoom()
	{
		if (!CanEnterRoom("JoinRandomRoom"))
		{
			return false;
		}
		s_joining = true;
		Answer(() =>
		{
			s_joining = false;
			Room open = s_openRooms.FirstOrDefault(r => r.HasSpace);
			if (open == null)
			{
				SendMessageToAll("OnPhotonRandomJoinFailed", new object[] { k_noMatchFound, "No match found" });
			}
			else
			{
				EnterRoom(open);
			}
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!CanEnterRoom("JoinRoom"))
		{
			return false;
		}
		s_joining = true;
		Answer(() =>
		{
			s_joining = false;
			Room open = s_openRooms.FirstOrDefault(r => r.Name == roomName && r.HasSpace);
			if (open == null)
			{
				SendMessageToAll("OnPhotonJoinRoomFailed", new object[] { k_gameDoesNotExist, "Game does not exist" });
			}
			else
			{
				EnterRoom(open);
			}
		});
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return CreateRoom(roomName, roomOptions, typedLobby, null);
	}

	/// <summary>The client is the room's master and alone in it; expectedUsers is kept on the room.</summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
	{
		if (!CanEnterRoom("CreateRoom"))
		{
			return false;
		}
		s_joining = true;
		string name = roomName ?? Guid.NewGuid().ToString();
		byte maxPlayers = roomOptions != null ? roomOptions.MaxPlayers : (byte)0;
		Answer(() =>
		{
			s_joining = false;
			if (s_openRooms.Any(r => r.Name == name))
			{
				SendMessageToAll("OnPhotonCreateRoomFailed", new object[] { k_gameIdAlreadyExists, "A game with this name exists already" });
				return;
			}
			var created = new Room(name, maxPlayers, expectedUsers);
			created.m_players.Add(s_localPlayer);
			created.m_master = s_localPlayer;
			s_room = created;
			s_inLobby = false;
			Raise(b => b.OnCreatedRoom());
			if (s_room == created)
			{
				Raise(b => b.OnJoinedRoom());
			}
		});
		return true;
	}

	/// <summary>Leaves the room (the room goes with it); the client is then back on the master server, as after connecting.</summary>
	public static bool LeaveRoom(bool becomeInactive)
	{
		if (s_room == null)
		{
			return false;
		}
		s_room = null;
		Answer(() =>
		{
			Raise(b => b.OnLeftRoom());
			if (s_connected && s_room == null && !s_joining && !s_inLobby)
			{
				OnMaster();
			}
		});
		return true;
	}

	static bool CanEnterRoom(string call)
	{
		if (!s_connected || s_room != null || s_joining)
		{
			Debug.LogError("PhotonNetwork." + call + " needs a client on the master server or in the lobby, outside any room.");
			return false;
		}
		return true;
	}

	static void OnMaster()
	{
		if (s_autoJoinLobby)
		{
			EnterLobby();
		}
		else
		{
			Raise(b => b.OnConnectedToMaster());
		}
	}

	static void EnterLobby()
	{
		s_inLobby = true;
		Raise(b => b.OnJoinedLobby());
		if (s_inLobby)
		{
			Raise(b => b.OnReceivedRoomListUpdate());
		}
	}

	static void EnterRoom(Room open)
	{
		s_openRooms.Remove(open);
		open.m_players.Add(s_localPlayer);
		s_room = open;
		s_inLobby = false;
		Raise(b => b.OnJoinedRoom());
	}

	internal static int NextPlayerId()
	{
		return s_nextPlayerId++;
	}

	internal static bool InLobby { get { return s_inLobby; } }

	/// <summary>Runs the action at the start of the next frame, unless the client connected or disconnected since.</summary>
	internal static void Answer(Action action)
	{
		int session = s_session;
		EngineLoop.Post(() =>
		{
			if (session == s_session)
			{
				action();
			}
		});
	}

	/// <summary>Calls the callback on every active PunBehaviour.</summary>
	internal static void Raise(Action<Photon.PunBehaviour> callback)
	{
		foreach (Photon.PunBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>())
		{
			if (behaviour == null)
			{
				continue;
			}
			try
			{
				callback(behaviour);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	/// <summary>
	/// A callback that PunBehaviour does not declare, called by name on every active MonoBehaviour
	/// that has it: the most derived method of that name, without parameters or with the given ones.
	/// </summary>
	static void SendMessageToAll(string message, object[] args)
	{
		foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
		{
			if (mb == null)
			{
				continue;
			}
			for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				object[] callArgs = null;
				if (method == null)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(object[]) }, null);
					callArgs = new object[] { args };
				}
				if (method != null)
				{
					try
					{
						method.Invoke(mb, callArgs);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
					break;
				}
			}
		}
	}

	internal static void SendRpc(PhotonView view, string methodName, PhotonTargets target, object[] args)
	{
		if (!s_offlineMode)
		{
			if (s_room == null)
			{
				Debug.LogError("PhotonView.RPC " + methodName + " was not sent: the client is not in a room.");
				return;
			}
			s_sentRpcs.Add(new PhotonStandIn.SentRpc(methodName, target, (object[])args.Clone()));
		}
		if (target == PhotonTargets.All && !view.InvokeRpc(methodName, args))
		{
			Debug.LogError("PhotonView on " + view.name + " has no method " + methodName + " marked [PunRPC] that takes these arguments.");
		}
	}
}

/// <summary>Stand-in only: what a test does in the remote player's place.</summary>
public static class PhotonStandIn
{
	public sealed class SentRpc
	{
		internal SentRpc(string methodName, PhotonTargets target, object[] args)
		{
			MethodName = methodName;
			Target = target;
			Args = args;
		}

		public string MethodName { get; }
		public PhotonTargets Target { get; }
		public object[] Args { get; }

		public override string ToString()
		{
			return MethodName + "(" + string.Join(", ", Args.Select(a => a == null ? "null" : a.ToString())) + ") to " + Target;
		}
	}

	/// <summary>The RPCs that the local client sent to the other players while in a room, oldest first.</summary>
	public static IReadOnlyList<SentRpc> SentRpcs
	{
		get { return PhotonNetwork.s_sentRpcs; }
	}

	/// <summary>
	/// A remote player opens a room and waits in it as its master: JoinRandomRoom, JoinRoom(name) and
	/// GetRoomList (in the lobby) find it, and the local client joining it is not master.
	/// </summary>
	public static RoomInfo OpenRemoteRoom(string roomName, byte maxPlayers = 2, string remoteNickName = "Opponent")
	{
		string name = roomName ?? Guid.NewGuid().ToString();
		var remote = new PhotonPlayer(false, PhotonNetwork.NextPlayerId(), remoteNickName);
		var open = new Room(name, maxPlayers, null);
		open.m_players.Add(remote);
		open.m_master = remote;
		PhotonNetwork.s_openRooms.Add(open);
		RoomListChanged();
		return open;
	}

	/// <summary>A remote player joins the local client's room now (PlayerCount 2); OnPhotonPlayerConnected follows on the next frame.</summary>
	public static PhotonPlayer AddRemotePlayer(string nickName = "Opponent")
	{
		Room current = PhotonNetwork.s_room;
		var remote = new PhotonPlayer(false, PhotonNetwork.NextPlayerId(), nickName);
		current.m_players.Add(remote);
		PhotonNetwork.Answer(() =>
		{
			if (PhotonNetwork.s_room == current)
			{
				PhotonNetwork.Raise(b => b.OnPhotonPlayerConnected(remote));
			}
		});
		return remote;
	}

	/// <summary>The remote player leaves the room now; if they were master the local client becomes it. OnPhotonPlayerDisconnected follows on the next frame.</summary>
	public static void RemoveRemotePlayer()
	{
		Room current = PhotonNetwork.s_room;
		PhotonPlayer remote = current.Remote;
		current.m_players.Remove(remote);
		if (current.m_master == remote)
		{
			current.m_master = PhotonNetwork.s_localPlayer;
		}
		PhotonNetwork.Answer(() =>
		{
			if (PhotonNetwork.s_room == current)
			{
				PhotonNetwork.Raise(b => b.OnPhotonPlayerDisconnected(remote));
			}
		});
	}

	/// <summary>
	/// The remote player sends an RPC: the [PunRPC] methods of that name are called now on every
	/// PhotonView in the scene (a Photon.MonoBehaviour's object gets its PhotonView first).
	/// </summary>
	public static void SendRpcFromRemote(string methodName, params object[] args)
	{
		args = args ?? new object[] { null };
		var views = new List<PhotonView>(UnityEngine.Object.FindObjectsOfType<PhotonView>());
		foreach (Photon.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<Photon.MonoBehaviour>())
		{
			if (behaviour != null && !views.Contains(behaviour.photonView))
			{
				views.Add(behaviour.photonView);
			}
		}
		bool found = false;
		foreach (PhotonView view in views)
		{
			if (view != null && view.InvokeRpc(methodName, args))
			{
				found = true;
			}
		}
		if (!found)
		{
			Debug.LogError("No PhotonView in the scene has a method " + methodName + " marked [PunRPC] that takes these arguments.");
		}
	}

	/// <summary>The next ConnectUsingSettings fails: OnFailedToConnectToPhoton(cause) instead of the connection.</summary>
	public static void FailNextConnection(DisconnectCause cause)
	{
		PhotonNetwork.s_failNextConnection = cause;
	}

	static void RoomListChanged()
	{
		if (PhotonNetwork.InLobby)
		{
			PhotonNetwork.Answer(() =>
			{
				if (PhotonNetwork.InLobby)
				{
					PhotonNetwork.Raise(b => b.OnReceivedRoomListUpdate());
				}
			});
		}
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView m_photonView;

		/// <summary>The PhotonView on this object, added if missing (the scene would hold one).</summary>
		public PhotonView photonView
		{
			get
			{
				if (m_photonView == null)
				{
					m_photonView = GetComponent<PhotonView>();
					if (m_photonView == null)
					{
						m_photonView = gameObject.AddComponent<PhotonView>();
					}
				}
				return m_photonView;
			}
		}
	}

	public class PunBehaviour : Photon.MonoBehaviour
	{
		public virtual void OnConnectedToMaster() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnLeftLobby() { }
		public virtual void OnReceivedRoomListUpdate() { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
	}
}
