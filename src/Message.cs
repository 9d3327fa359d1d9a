/*
 * Defines the message players exchange for friend and game actions, and converts it to and from a
 * flat string map with one-letter keys. Static factories build each kind of message, taking sender
 * details from the player profile, prefs and singletons, and each passes the new instance through
 * AddBaseData, which stamps Elo and user status. ToDictionary writes numbers and booleans as text
 * and the two constructors parse them back. Both ends must therefore agree on the enum order, the
 * MessageKey letters and these text formats.
 */
using System;
using System.Collections.Generic;

public class Message
{
    /// <summary>
    /// Actions travel as their int position, so reordering or inserting members changes what peers
    /// decode; counting from zero, REQUEST_GAME is 6 and LOADING_GAME is 16. Decoding uses a plain
    /// cast, so an unknown number yields an unnamed value rather than an error.
    /// </summary>
    public enum ActionType
    {    
        // Friend Relationship
        REQUEST_FRIEND,
        ACCEPT_FRIEND,
        REJECT_FRIEND,

        REMOVE_FRIEND,
        OFFLINE,
        ONLINE,

        // PvP
        REQUEST_GAME,
        ACCEPT_GAME,
        ACCEPT_GAME_SUCCESS,
        ACCEPT_GAME_FAIL,

        REJECT_GAME,
        PLAYERINFO_GAME,

        READY_GAME,
        UNREADY_GAME,
        LEAVE_GAME,

        START_GAME,
        LOADING_GAME
    }
    public ActionType action;

    public string userID;
    public string targetID;
    public string userName;
    public string avatar;
    public string equip;

    public bool isHost;
    /// <summary>
    /// -1 marks the level as unset: ToDictionary leaves the key out, and both constructors keep -1
    /// when the key is absent, so a real level of -1 cannot be sent.
    /// </summary>
    public int level = -1;
    public int eloRating;

    public string playersInfo_JsonArray;
    public string roomName;
    public ChatManager.UserStatus userStatus;
    /// <summary>
    /// Neither constructor nor ToDictionary touches Index, so it never travels and a decoded
    /// message holds -1.
    /// </summary>
    public int Index = -1;

    private static int expiredTimeDuration = 5;

    public Message() {}
    
    // JSON => MSG
    public Message(PlayFab.Json.JsonObject obj) {
        // Every value is expected as a string: a JSON number or boolean makes the as-cast return
        // null, and int.Parse or bool.Parse then throws, as they also do on malformed text. Absent
        // keys leave the field defaults, such as level -1 and action REQUEST_FRIEND.
        if (obj.ContainsKey(MessageKey.type)) {
            action = (ActionType)(int.Parse(obj[MessageKey.type] as string));
        }
        if (obj.ContainsKey(MessageKey.userID)) {
            userID = obj[MessageKey.userID] as string;
        }
        if (obj.ContainsKey(MessageKey.targetID)) {
            targetID = obj[MessageKey.targetID] as string;
        }
        if (obj.ContainsKey(MessageKey.userName)) {
            userName = obj[MessageKey.userName] as string;
        }
        if (obj.ContainsKey(MessageKey.avatar)) {
            avatar = obj[MessageKey.avatar] as string;
        }
        if (obj.ContainsKey(MessageKey.equip)) {
            equip = obj[MessageKey.equip] as string;
        }
        if (obj.ContainsKey(MessageKey.isHost)) {
            // bool.Parse ignores case, so the "True" or "False" text that ToDictionary writes
            // parses back.
            isHost = bool.Parse(obj[MessageKey.isHost] as string);
        }
        if (obj.ContainsKey(MessageKey.level)) {
            level = int.Parse(obj[MessageKey.level] as string);
        }
        if (obj.ContainsKey(MessageKey.eloRating)) {
            eloRating = int.Parse(obj[MessageKey.eloRating] as string);
        }
        if (obj.ContainsKey(MessageKey.playersInfo)) {
            playersInfo_JsonArray = obj[MessageKey.playersInfo] as string;
        }
        if (obj.ContainsKey(MessageKey.roomName)) {
            roomName = obj[MessageKey.roomName] as string;
        }
        if (obj.ContainsKey(MessageKey.userStatus)) {
            userStatus = (ChatManager.UserStatus)int.Parse(obj[MessageKey.userStatus] as string);
        }
    }

    // Dictionary => MSG
    public Message(Dictionary<string, string> dic) {
        // As with the JSON form, eloRating is read back when present, since ToDictionary writes it.
        if (dic.ContainsKey(MessageKey.type)) {
            // Absent keys leave defaults here too; a map without the type key decodes as
            // REQUEST_FRIEND, the zero value.
            action = (ActionType)int.Parse(dic[MessageKey.type]);
        }
        if (dic.ContainsKey(MessageKey.userID)) {
            userID = dic[MessageKey.userID];
        }
        if (dic.ContainsKey(MessageKey.targetID)) {
            targetID = dic[MessageKey.targetID];
        }
        if (dic.ContainsKey(MessageKey.userName)) {
            userName = dic[MessageKey.userName];
        }
        if (dic.ContainsKey(MessageKey.avatar)) {
            avatar = dic[MessageKey.avatar];
        }
        if (dic.ContainsKey(MessageKey.equip)) {
            equip = dic[MessageKey.equip];
        }
        if (dic.ContainsKey(MessageKey.isHost)) {
            isHost = bool.Parse(dic[MessageKey.isHost]);
        }
        if (dic.ContainsKey(MessageKey.level)) {
            level = int.Parse(dic[MessageKey.level]);
        }
        if (dic.ContainsKey(MessageKey.eloRating)) {
            eloRating = int.Parse(dic[MessageKey.eloRating]);
        }
        if (dic.ContainsKey(MessageKey.playersInfo)) {
            playersInfo_JsonArray = dic[MessageKey.playersInfo];
        }
        if (dic.ContainsKey(MessageKey.roomName)) {
            roomName = dic[MessageKey.roomName];
        }
        if (dic.ContainsKey(MessageKey.userStatus)) {
            userStatus = (ChatManager.UserStatus)int.Parse(dic[MessageKey.userStatus]);
        }
    }

    // MSG => Dictionary
    public Dictionary<string, string> ToDictionary() {
        // Action, isHost, eloRating and userStatus are always written; strings go in only when
        // non-empty and level only when not -1, so an empty string comes back as null after a
        // round trip. For example, ReadyGameMessage for a player with Elo 1000 gives p="12",
        // h="False", o="1000" and c holding the status number.
        Dictionary<string, string> dic = new Dictionary<string, string>();
        
        // Add throws on a key that is already present, so the MessageKey letters must stay
        // distinct.
        dic.Add(MessageKey.type,((int)action).ToString());
        if (!String.IsNullOrEmpty(userID)) {
            dic.Add(MessageKey.userID, userID);
        }
        if (!String.IsNullOrEmpty(targetID)) {
            dic.Add(MessageKey.targetID, targetID);
        }
        if (!String.IsNullOrEmpty(userName)) {
            dic.Add(MessageKey.userName, userName);
        }
        if (!String.IsNullOrEmpty(avatar)) {
            dic.Add(MessageKey.avatar, avatar);
        }
        if (!String.IsNullOrEmpty(equip)) {
            dic.Add(MessageKey.equip,equip);
        }
        dic.Add(MessageKey.isHost, isHost.ToString());
        if (level != -1) {
            dic.Add(MessageKey.level, level.ToString());
        }
        dic.Add(MessageKey.eloRating, eloRating.ToString());
        if (!String.IsNullOrEmpty(playersInfo_JsonArray)) {
            dic.Add(MessageKey.playersInfo, playersInfo_JsonArray);
        }
        if (!String.IsNullOrEmpty(roomName)) {
            dic.Add(MessageKey.roomName, roomName);
        }
        dic.Add(MessageKey.userStatus, ((int)userStatus).ToString());
        
        return dic;
    }

    // Override
    public override string ToString() {
        // Only the IDs, action and name are printed; equipment, Elo and room data are left out.
        return String.Format("[Message] userID:{0} targetID:{1} type:{2} userName:{3}", userID, targetID, action, userName);
    }

    // ============================================================================================ //
    // CREATE MESSAGE =============================================================================//
    // ============================================================================================ //

    // Request Friend
    public static Message FriendRequestMessage(string userID, string targetID) {
        // Sender name and avatar come from the PlayfabManager singleton, which must be set before
        // any friend request, accept or reject message is built.
        return AddBaseData(new Message{
            action = ActionType.REQUEST_FRIEND,
            userID = userID,
            targetID = targetID,
            userName = PlayfabManager.instance.UserDisplayName,
            avatar = PlayfabManager.instance.UserAvatar
        });
    }

    // Accept Friend
    public static Message AcceptFriendMessage(string userID, string targetID) {
        return AddBaseData(new Message{
            action = ActionType.ACCEPT_FRIEND,
            userID = userID, 
            targetID = targetID,
            userName = PlayfabManager.instance.UserDisplayName,
            avatar = PlayfabManager.instance.UserAvatar
        });
    }

    // Reject Friend
    public static Message RejectFriendMessage(string userID, string targetID) {
        return AddBaseData(new Message{
            action = ActionType.REJECT_FRIEND,
            userID = userID,
            targetID = targetID,
            userName = PlayfabManager.instance.UserDisplayName,
            avatar = PlayfabManager.instance.UserAvatar
        });
    }

    // Remove Friend
    public static Message RemoveFriendMessage() {
        // Carries no IDs or name, only the action and the data added by AddBaseData.
        return AddBaseData(new Message{
            action = ActionType.REMOVE_FRIEND
        });
    }

    // Invite Match
    public static Message InviteGameMessage(string userID, string targetID, bool isHost) {
        // Each cosmetic choice falls back to an empty string when no pref is stored, and the
        // Equipment travels as its ToString text in the equip field.
        Equipment equip = new Equipment( PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty) );
        // Level defaults to 0 when no stat exists, and 0 differs from -1, so ToDictionary includes
        // the level key even for a player with no stored level.
        return AddBaseData(new Message{
            action = ActionType.REQUEST_GAME,
            userID = userID, 
            userName = PlayfabManager.instance.UserDisplayName,
            equip = equip.ToString(),
            isHost = isHost,
            level = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0)
        });
    }

    // Accept Match
    public static Message AcceptGameMessage(string userID, string targetID) {
        Equipment equip = new Equipment( PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty), 
                                         PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty) );
        return AddBaseData(new Message{
            action = ActionType.ACCEPT_GAME,
            userID = userID,
            userName = PlayfabManager.instance.UserDisplayName,
            equip = equip.ToString(),
            level = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0)
        });
    }

    /// <summary>
    /// true maps to ACCEPT_GAME_SUCCESS (8) and false to ACCEPT_GAME_FAIL (9).
    /// </summary>
    public static Message AcceptGameResultMessage(string userID, bool result) {
        return AddBaseData(new Message{
            action = (result) ? ActionType.ACCEPT_GAME_SUCCESS : ActionType.ACCEPT_GAME_FAIL,
            userID = userID
        });
    }

    // Reject Match
    public static Message RejectGameMessage(string userID, string targetID) {
        return AddBaseData(new Message{
            action = ActionType.REJECT_GAME,
            userID = userID
        });
    }

    public static Message ReadyGameMessage() {
        return AddBaseData(new Message{
            action = ActionType.READY_GAME
        });
    }

    public static Message UnReadyGameMessage() {
        return AddBaseData(new Message{
            action = ActionType.UNREADY_GAME
        });
    }

    public static Message LeaveReadyRoomMessage() {
        return AddBaseData(new Message{
            action = ActionType.LEAVE_GAME
        });
    }

    /// <summary>
    /// The players list is passed through as an already-built JSON array string; neither this
    /// factory nor the decoders parse it.
    /// </summary>
    public static Message PlayerInfoMessage(string playersInfo) {
        return AddBaseData(new Message{
            action = ActionType.PLAYERINFO_GAME,
            playersInfo_JsonArray = playersInfo
        });
    }

    public static Message StartGameMessage(string userID, string roomName) {
        // roomName is the only game field this message adds, and ToDictionary drops it when empty.
        return AddBaseData(new Message{
            action = ActionType.START_GAME,
            userID = userID,
            roomName = roomName
        });
    }

    public static Message LoadingGameMessage(string userID) {
        return AddBaseData(new Message{
            action = ActionType.LOADING_GAME,
            userID = userID
        });
    }

    // ============================================================================================ //

    public static Message AddBaseData(Message msg) {
        // Mutates and returns the same instance, so each factory's message carries the sender's
        // current Elo, falling back to the configured starting Elo when no stat exists, plus the
        // current user status. ChatManager.Instance must exist before any factory is called.
        msg.eloRating = PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));
        msg.userStatus = ChatManager.Instance.m_UserStatus;
        return msg;
    }
}

/// <summary>
/// Wire keys shared by ToDictionary and both constructors; if a letter changes on one side only,
/// messages using the old letter decode that field as its default.
/// </summary>
public static class MessageKey {
    public static string type = "p";

    public static string userID = "u";
    public static string targetID = "t";
    public static string userName = "n";
    public static string avatar = "a";
    public static string equip = "e";

    public static string isHost = "h";
    public static string playersInfo = "s";
    public static string team = "m";
    public static string level = "l";
    public static string eloRating = "o";

    public static string expiredDate = "d";
    public static string roomName = "b";
    public static string userStatus = "c";
}
