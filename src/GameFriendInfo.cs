/*
 * Holds one friend's profile, presence and match data for the friends and chat code.
 */
using UnityEngine;
using System;

public class GameFriendInfo
{
    public string name;
    public ChatManager.UserStatus status;
    public System.DateTime lastLoginTime;
    public string playfabID;
    public string avatar;
    public Equipment equip;
    public bool isHost;
    public int eloRating;

    /// <summary>
    /// level and Index stay at -1 until they are assigned.
    /// </summary>
    public int level = -1;
    public int Index = -1;

    public GameFriendInfo()
    {
    }

    public override string ToString()
    {
        // The text leaves out isHost, eloRating, level and Index.
        return string.Format("[GameFriendInfo] name:{0} status:{1} lastLogin:{2} playfabID:{3} avatar:{4} equip:{5}",
                             name, status, lastLoginTime, playfabID, avatar, equip);
    }
}
