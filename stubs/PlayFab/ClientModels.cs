// Stand-in for PlayFab's PlayFab.ClientModels (the client SDK's request/result models, not rebuilt):
// plain data holders with PlayFab's field names, only those the game and PlayFabClientAPI use.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class CatalogItem
    {
        public string ItemId, ItemClass, DisplayName, Description, CustomData;
        public List<string> Tags;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public CatalogItemBundleInfo Bundle;
        public CatalogItemContainerInfo Container;
        public CatalogItemConsumableInfo Consumable;
    }
    public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }
    public class CatalogItemContainerInfo { public List<string> ResultTableContents; }
    public class CatalogItemConsumableInfo { public uint? UsageCount; }

    public class ItemInstance
    {
        public string ItemId, ItemInstanceId, ItemClass, DisplayName;
        public Dictionary<string, string> CustomData;
        public int? RemainingUses;
    }

    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class StatisticValue { public string StatisticName; public int Value; }
    public class StatisticModel { public string Name; public int Value; }
    public class PlayerProfileModel
    {
        public string DisplayName, AvatarUrl;
        public DateTime? LastLogin;
        public List<StatisticModel> Statistics;
    }
    public class FriendInfo { public string FriendPlayFabId; public PlayerProfileModel Profile; }
    public class UserDataRecord { public string Value; }
    public class VirtualCurrencyRechargeTime { public DateTime RechargeTime; }
    public class ScriptExecutionError { public string Error, Message; }

    /// <summary>
    /// Request and result classes here derive from nothing, unlike PlayFab's models, where requests
    /// extend PlayFabRequestCommon and results extend PlayFabResultCommon.
    /// </summary>
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; }
    public class LoginWithPlayFabRequest { public string Username, Password; }
    public class RegisterPlayFabUserRequest { public string Username, Password; }
    public class LoginResult { public string PlayFabId, SessionTicket; }
    public class RegisterPlayFabUserResult { public string PlayFabId, SessionTicket; }

    public class GetPlayerProfileRequest { }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }
    public class GetTitleDataRequest { }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }
    public class GetCatalogItemsRequest { }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> VirtualCurrencyRechargeTimes;
    }
    public class GetUserDataRequest { }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { }
    public class GetPlayerStatisticsRequest { }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

    public class PurchaseItemRequest { public string ItemId, VirtualCurrency; public int Price; }
    public class PurchaseItemResult { public List<ItemInstance> Items; }
    public class UnlockContainerItemRequest { public string ContainerItemId; }
    public class UnlockContainerItemResult { public List<ItemInstance> GrantedItems; }
    public class ConsumeItemRequest { public string ItemInstanceId; public int ConsumeCount; }
    /// <summary>
    /// Empty here; PlayFab's ConsumeItemResult carries the item instance id and its remaining uses.
    /// </summary>
    public class ConsumeItemResult { }
    public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
    /// <summary>
    /// Empty here; PlayFab's result carries the new balance, the change, the currency code and the
    /// player id.
    /// </summary>
    public class ModifyUserVirtualCurrencyResult { }

    public class GetFriendsListRequest { }
    public class GetFriendsListResult { public List<FriendInfo> Friends; }
    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
    public class ExecuteCloudScriptResult { public object FunctionResult; public ScriptExecutionError Error; }
    public class WriteClientPlayerEventRequest { public string EventName; public Dictionary<string, object> Body; }
    public class WriteEventResponse { }
    public class GetPhotonAuthenticationTokenRequest { }
    public class GetPhotonAuthenticationTokenResult { public string PhotonCustomAuthenticationToken; }
}
