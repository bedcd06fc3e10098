// Stand-in for Photon PUN: the client's network state; connecting takes a few simulated frames.
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public enum ClientState { PeerCreated, ConnectingToMasterserver, JoinedLobby, Joined }

public static class PhotonNetwork
{
    static ConnectionState state = ConnectionState.Disconnected;
    static int connectFrame;

    public static string playerName { get; set; } = "";
    public static Room room { get; private set; }
    public static bool inRoom { get { return room != null; } }
    /// <summary>
    /// Here any client in a room counts as master client, whereas in PUN only one player of the
    /// room is master client at a time.
    /// </summary>
    public static bool isMasterClient { get { return inRoom; } }
    public static bool connected { get { return connectionState == ConnectionState.Connected; } }

    public static ConnectionState connectionState
    {
        get
        {
            // No server is contacted: Connecting turns Connected on the first read made three or
            // more frames after ConnectUsingSettings.
            if (state == ConnectionState.Connecting && Time.frameCount >= connectFrame + 3) state = ConnectionState.Connected;
            return state;
        }
    }

    public static ClientState connectionStateDetailed
    {
        get
        {
            switch (connectionState)
            {
                case ConnectionState.Connecting: return ClientState.ConnectingToMasterserver;
                case ConnectionState.Connected: return inRoom ? ClientState.Joined : ClientState.JoinedLobby;
                default: return ClientState.PeerCreated;
            }
        }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != ConnectionState.Disconnected) return false;
        state = ConnectionState.Connecting;
        connectFrame = Time.frameCount;
        return true;
    }

    public static void Disconnect()
    {
        state = ConnectionState.Disconnected;
        room = null;
    }

    public static RoomInfo[] GetRoomList()
    {
        return PhotonMaster.rooms.ToArray();
    }
}
