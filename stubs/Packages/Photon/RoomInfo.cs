// Stand-in for Photon PUN: a room as the lobby lists it.
using System.Collections;

public class RoomInfo
{
    public string Name { get; internal set; }
    public int PlayerCount { get; internal set; }
    public int MaxPlayers { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();
}
