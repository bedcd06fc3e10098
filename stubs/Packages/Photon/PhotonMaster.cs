// Stand-in for Photon PUN: the in-process master server; the host opens rooms as other players' clients would.
using System.Collections;
using System.Collections.Generic;

public static class PhotonMaster
{
    internal static List<RoomInfo> rooms = new List<RoomInfo>();

    public static RoomInfo OpenRoom(string name, int playerCount, int maxPlayers, Hashtable props)
    {
        RoomInfo room = new RoomInfo { Name = name, PlayerCount = playerCount, MaxPlayers = maxPlayers, CustomProperties = props ?? new Hashtable() };
        rooms.Add(room);
        return room;
    }

    public static void Clear()
    {
        rooms.Clear();
    }
}
