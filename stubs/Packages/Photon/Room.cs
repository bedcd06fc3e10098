// Stand-in for Photon PUN: the room the local client is in.
using System.Collections;

public class Room : RoomInfo
{
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (DictionaryEntry e in new Hashtable(propertiesToSet)) CustomProperties[e.Key] = e.Value;
    }
}
