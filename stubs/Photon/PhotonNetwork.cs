// Stand-in for Photon PUN (the game's multiplayer server and its client): a plain stand-in with one
// client only. Connecting succeeds, a random join finds no room, creating one makes this client the
// master, and RPCs reach this client when their target includes it. Callbacks arrive on a later frame,
// sent as messages to the behaviours, as PUN does.
using System;
using UnityEngine;

public enum PhotonTargets { All, Others }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class RoomOptions
{
    public byte MaxPlayers;
}

public class Room
{
    public string Name;
    public bool IsOpen = true;
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    /// <summary>The next player in the room; none, with this client alone.</summary>
    public PhotonPlayer GetNext() { return null; }
}

public class NetworkingPeer
{
    public bool SendOutgoingCommands() { return true; }
}

public static class PhotonNetwork
{
    public static bool offlineMode;
    public static bool connected { get; private set; }
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer { ID = 1 };
    public static PhotonPlayer masterClient { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static bool isMasterClient { get { return inRoom && masterClient == player; } }
    public static NetworkingPeer networkingPeer = new NetworkingPeer();

    public static void Reset()
    {
        offlineMode = connected = false;
        room = null;
        masterClient = null;
    }

    static void Send(string callback)
    {
        Later.Run(() =>
        {
            Debug.Log("Photon: " + callback);
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                go.SendMessage(callback);
        });
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        Send("OnConnectedToMaster");
        return true;
    }

    public static bool JoinLobby()
    {
        Send(connected ? "OnJoinedLobby" : "OnDisconnectedFromPhoton");
        return connected;
    }

    /// <summary>Online there is no other room to find; offline mode makes a room of its own.</summary>
    public static bool JoinRandomRoom()
    {
        if (offlineMode)
            return CreateRoom(null, new RoomOptions());
        Send("OnPhotonRandomJoinFailed");
        return connected;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions)
    {
        if (!connected && !offlineMode)
            return false;
        room = new Room { Name = roomName ?? Guid.NewGuid().ToString("N") };
        masterClient = player;
        Send("OnJoinedRoom");
        return true;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!isMasterClient || masterClientPlayer != player)
            return false;
        masterClient = masterClientPlayer;
        return true;
    }

    public static void Disconnect()
    {
        offlineMode = connected = false;
        room = null;
        masterClient = null;
        Send("OnDisconnectedFromPhoton");
    }
}

public class PhotonView : MonoBehaviour
{
    /// <summary>Runs the [PunRPC] method on this object's behaviours when the target includes this client.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogError("RPC " + methodName + " outside a room");
            return;
        }
        if (target == PhotonTargets.Others)
            return;
        foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
        {
            System.Reflection.MethodInfo m = b.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (m != null && m.IsDefined(typeof(PunRPC), false))
                m.Invoke(b, parameters);
        }
    }
}
