// Stand-in for PlayFab's PlayFabClientAPI (client SDK, not rebuilt): the calls PlayfabManager makes,
// each (request, resultCallback, errorCallback). The in-process server (PlayFabHost) does the work at
// once on the signed-in account; the result or error reaches its callback on the next engine frame.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Internal;
using PlayFab.Json;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        static void Run<T>(Func<PlayFabAccount> a_account, Func<PlayFabAccount, T> a_work, Action<T> a_ok, Action<PlayFabError> a_fail)
        {
            T result = default(T);
            PlayFabError error = null;
            try { result = a_work(a_account()); }
            catch (PlayFabException e) { error = e.error; }
            PlayFabHttp.Deliver(() =>
            {
                if (error == null) { if (a_ok != null) a_ok(result); }
                else if (a_fail != null) a_fail(error);
            });
        }

        /// <summary>
        /// Without a signed-in ticket, this stub reports NotAuthenticated through the error
        /// callback on a later frame. PlayFab's SDK throws a PlayFabException from the call itself
        /// instead.
        /// </summary>
        static void Call<T>(Func<PlayFabAccount, T> a_work, Action<T> a_ok, Action<PlayFabError> a_fail)
        {
            Run(PlayFabHost.Session, a_work, a_ok, a_fail);
        }

        static PlayFabAccount NoAccount() { return null; }

        static LoginResult SignIn(PlayFabAccount a_account)
        {
            a_account.LastLogin = DateTime.UtcNow;
            a_account.SessionTicket = PlayFabHost.NewTicket(a_account);
            return new LoginResult { PlayFabId = a_account.PlayFabId, SessionTicket = a_account.SessionTicket };
        }

        static Action<T> Signed<T>(Func<T, string> a_ticket, Action<T> a_ok)
        {
            return r => { PlayFabHttp._internalHttp.AuthKey = a_ticket(r); if (a_ok != null) a_ok(r); };
        }

        // ---- sign-in ----

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The result never sets NewlyCreated, and InfoRequestParameters is ignored. PlayFab
            // flags a newly made account and returns the requested InfoResultPayload.
            Run(NoAccount, _ =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, "CustomId is required");
                PlayFabAccount account = PlayFabHost.AccountByCustomId(request.CustomId, request.CreateAccount == true);
                if (account == null) throw PlayFabHost.Error(PlayFabErrorCode.AccountNotFound, "User not found");
                return SignIn(account);
            }, Signed<LoginResult>(r => r.SessionTicket, resultCallback), errorCallback);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Run(NoAccount, _ =>
            {
                PlayFabAccount account = PlayFabHost.accounts.Values.FirstOrDefault(a => a.Username != null && string.Equals(a.Username, request.Username, StringComparison.OrdinalIgnoreCase));
                if (account == null) throw PlayFabHost.Error(PlayFabErrorCode.AccountNotFound, "User not found");
                if (account.Password != request.Password) throw PlayFabHost.Error(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
                return SignIn(account);
            }, Signed<LoginResult>(r => r.SessionTicket, resultCallback), errorCallback);
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // DisplayName and Email in the request are ignored here, while PlayFab uses both.
            Run(NoAccount, _ =>
            {
                string name = request.Username ?? string.Empty;
                if (name.Length < 3 || name.Length > 20 || !name.All(char.IsLetterOrDigit)) throw PlayFabHost.Error(PlayFabErrorCode.InvalidUsername, "Username must be 3 to 20 letters or digits");
                if (request.Password == null || request.Password.Length < 6 || request.Password.Length > 100) throw PlayFabHost.Error(PlayFabErrorCode.InvalidPassword, "Password must be 6 to 100 characters");
                if (PlayFabHost.accounts.Values.Any(a => string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase))) throw PlayFabHost.Error(PlayFabErrorCode.UsernameNotAvailable, "Username not available");
                PlayFabAccount account = PlayFabHost.NewAccount();
                account.Username = name;
                account.Password = request.Password;
                return new RegisterPlayFabUserResult { PlayFabId = account.PlayFabId, SessionTicket = SignIn(account).SessionTicket };
            }, Signed<RegisterPlayFabUserResult>(r => r.SessionTicket, resultCallback), errorCallback);
        }

        // ---- player and title data ----

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The request is ignored, so this stub always returns the signed-in player's profile.
            // PlayFab returns the profile of request.PlayFabId.
            Call(a => new GetPlayerProfileResult { PlayerProfile = PlayFabHost.Profile(a) }, resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Keys in the request are ignored and every title-data key comes back. PlayFab returns
            // only the listed keys when Keys is given.
            Call(a => new GetTitleDataResult { Data = new Dictionary<string, string>(PlayFabHost.TitleData) }, resultCallback, errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a => new GetCatalogItemsResult { Catalog = PlayFabHost.Clone(PlayFabHost.Catalog) }, resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Keys and PlayFabId are ignored, so the stub always returns all of the caller's data.
            // PlayFab can filter by key and read another player's data.
            Call(a => new GetUserDataResult { Data = PlayFabHost.Clone(a.Data) }, resultCallback, errorCallback);
        }

        /// <summary>A null value removes the key.</summary>
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                // KeysToRemove and Permission are ignored here. PlayFab removes the listed keys
                // and stores the permission.
                foreach (KeyValuePair<string, string> d in request.Data)
                {
                    if (d.Value == null) a.Data.Remove(d.Key);
                    else a.Data[d.Key] = new UserDataRecord { Value = d.Value };
                }
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // StatisticNames is ignored and every statistic comes back. PlayFab can limit the list
            // to the named statistics.
            Call(a => new GetPlayerStatisticsResult
            {
                Statistics = a.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                // Each value overwrites the stored one, whereas PlayFab applies the statistic's
                // configured aggregation method, such as Max or Sum.
                foreach (StatisticUpdate s in request.Statistics) a.Statistics[s.StatisticName] = s.Value;
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        /// <summary>3 to 25 characters, and not the display name of another player (any case).</summary>
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                string name = request.DisplayName ?? string.Empty;
                if (name.Length < 3 || name.Length > 25) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, "DisplayName must be 3 to 25 characters");
                if (PlayFabHost.accounts.Values.Any(o => o != a && string.Equals(o.DisplayName, name, StringComparison.OrdinalIgnoreCase))) throw PlayFabHost.Error(PlayFabErrorCode.NameNotAvailable, "Name not available");
                a.DisplayName = name;
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            }, resultCallback, errorCallback);
        }

        // ---- inventory and currencies ----

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a => new GetUserInventoryResult
            {
                Inventory = PlayFabHost.Clone(a.Inventory),
                VirtualCurrency = new Dictionary<string, int>(a.Currencies),
                VirtualCurrencyRechargeTimes = PlayFabHost.RechargeTimes(a),
            }, resultCallback, errorCallback);
        }

        /// <summary>The price must be the catalog's price in that currency, and the balance must cover it.</summary>
        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                CatalogItem item = PlayFabHost.Item(request.ItemId);
                uint price;
                if (item.VirtualCurrencyPrices == null || request.VirtualCurrency == null || !item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out price))
                    throw PlayFabHost.Error(PlayFabErrorCode.WrongVirtualCurrency, request.ItemId + " is not sold for " + request.VirtualCurrency);
                if (request.Price != price) throw PlayFabHost.Error(PlayFabErrorCode.WrongPrice, "Price of " + request.ItemId + " is " + price);
                PlayFabHost.Currency(request.VirtualCurrency);
                if (a.Currencies[request.VirtualCurrency] < price) throw PlayFabHost.Error(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
                PlayFabHost.AddCurrency(a, request.VirtualCurrency, -(int)price);
                List<ItemInstance> granted = new List<ItemInstance>();
                PlayFabHost.Grant(a, item.ItemId, granted);
                return new PurchaseItemResult { Items = PlayFabHost.Clone(granted) };
            }, resultCallback, errorCallback);
        }

        /// <summary>Opens one owned container: grants its table draws and removes it.</summary>
        public static void UnlockContainerItem(UnlockContainerItemRequest request, Action<UnlockContainerItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                ItemInstance container = a.Inventory.FirstOrDefault(i => i.ItemId == request.ContainerItemId);
                if (container == null) throw PlayFabHost.Error(PlayFabErrorCode.ItemNotFound, "No " + request.ContainerItemId + " in inventory");
                // Only ResultTableContents is granted here. KeyItemId, ItemContents and
                // VirtualCurrencyContents are ignored, whereas PlayFab requires the key item and
                // grants those contents too.
                CatalogItemContainerInfo contents = PlayFabHost.Item(container.ItemId).Container;
                if (contents == null) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, request.ContainerItemId + " is not a container");
                a.Inventory.Remove(container);
                List<ItemInstance> granted = new List<ItemInstance>();
                if (contents.ResultTableContents != null) foreach (string table in contents.ResultTableContents) PlayFabHost.Grant(a, PlayFabHost.Draw(table), granted);
                return new UnlockContainerItemResult { GrantedItems = PlayFabHost.Clone(granted) };
            }, resultCallback, errorCallback);
        }

        /// <summary>Uses up a consumable item; it leaves the inventory when no uses remain.</summary>
        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                ItemInstance item = a.Inventory.FirstOrDefault(i => i.ItemInstanceId == request.ItemInstanceId);
                if (item == null) throw PlayFabHost.Error(PlayFabErrorCode.ItemNotFound, "No item instance " + request.ItemInstanceId);
                if (item.RemainingUses == null || item.RemainingUses < request.ConsumeCount || request.ConsumeCount < 1) throw PlayFabHost.Error(PlayFabErrorCode.NoRemainingUses, "Not enough uses left");
                item.RemainingUses -= request.ConsumeCount;
                if (item.RemainingUses == 0) a.Inventory.Remove(item);
                return new ConsumeItemResult();
            }, resultCallback, errorCallback);
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                PlayFabHost.Currency(request.VirtualCurrency);
                if (request.Amount < 0) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, "Amount must not be negative");
                PlayFabHost.AddCurrency(a, request.VirtualCurrency, request.Amount);
                // The result stays empty in this stub. PlayFab fills Balance, BalanceChange and
                // VirtualCurrency.
                return new ModifyUserVirtualCurrencyResult();
            }, resultCallback, errorCallback);
        }

        // ---- friends, cloud script, events, Photon ----

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a => new GetFriendsListResult
            {
                Friends = a.Friends.Select(id => PlayFabHost.accounts[id])
                                   .Select(f => new ClientModels.FriendInfo { FriendPlayFabId = f.PlayFabId, Profile = PlayFabHost.Profile(f) }).ToList()
            }, resultCallback, errorCallback);
        }

        /// <summary>
        /// The title's cloud-script functions: SendFriendRequest {FriendPlayFabId, Message},
        /// GetFriendRequests → {messages: [Message, ...]}, AcceptFriendRequest, RejectFriendRequest and
        /// RemoveFriend {FriendPlayFabId}. A failing function reports in result.Error, as PlayFab does.
        /// </summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                ExecuteCloudScriptResult result = new ExecuteCloudScriptResult();
                object parsed = null;
                if (request.FunctionParameter != null) PlayFabSimpleJson.TryDeserializeObject(PlayFabSimpleJson.SerializeObject(request.FunctionParameter), out parsed);
                JsonObject args = parsed as JsonObject ?? new JsonObject();
                try { result.FunctionResult = CloudScript(a, request.FunctionName, args); }
                catch (PlayFabException e) { result.Error = new ScriptExecutionError { Error = e.error.Error.ToString(), Message = e.error.ErrorMessage }; }
                return result;
            }, resultCallback, errorCallback);
        }

        static object CloudScript(PlayFabAccount a_caller, string a_function, JsonObject a_args)
        {
            object id;
            a_args.TryGetValue("FriendPlayFabId", out id);
            switch (a_function)
            {
                case "GetFriendRequests":
                    JsonArray messages = new JsonArray();
                    messages.AddRange(a_caller.FriendRequests.Values);
                    return new JsonObject { { "messages", messages } };
                case "SendFriendRequest":
                    PlayFabAccount target = PlayFabHost.Find(id as string);
                    if (target == a_caller) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, "Cannot befriend yourself");
                    if (a_caller.Friends.Contains(target.PlayFabId)) throw PlayFabHost.Error(PlayFabErrorCode.UsersAlreadyFriends, "Already friends");
                    object message;
                    a_args.TryGetValue("Message", out message);
                    target.FriendRequests[a_caller.PlayFabId] = message as JsonObject ?? new JsonObject();
                    return new JsonObject();
                case "AcceptFriendRequest":
                    PlayFabAccount sender = PlayFabHost.Find(id as string);
                    if (!a_caller.FriendRequests.Remove(sender.PlayFabId)) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, "No friend request from " + sender.PlayFabId);
                    if (!a_caller.Friends.Contains(sender.PlayFabId)) a_caller.Friends.Add(sender.PlayFabId);
                    if (!sender.Friends.Contains(a_caller.PlayFabId)) sender.Friends.Add(a_caller.PlayFabId);
                    sender.FriendRequests.Remove(a_caller.PlayFabId);
                    return new JsonObject();
                case "RejectFriendRequest":
                    a_caller.FriendRequests.Remove(id as string ?? string.Empty);
                    return new JsonObject();
                case "RemoveFriend":
                    PlayFabAccount friend = PlayFabHost.Find(id as string);
                    a_caller.Friends.Remove(friend.PlayFabId);
                    friend.Friends.Remove(a_caller.PlayFabId);
                    return new JsonObject();
                default:
                    throw PlayFabHost.Error(PlayFabErrorCode.CloudScriptNotFound, "No cloud script function " + a_function);
            }
        }

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                if (string.IsNullOrEmpty(request.EventName)) throw PlayFabHost.Error(PlayFabErrorCode.InvalidParams, "EventName is required");
                PlayFabHost.events.Add(new PlayFabEventRecord
                {
                    PlayFabId = a.PlayFabId,
                    EventName = request.EventName,
                    Body = request.Body == null ? new Dictionary<string, object>() : new Dictionary<string, object>(request.Body),
                });
                // EventId is left unset here, while PlayFab returns the id of the written event.
                return new WriteEventResponse();
            }, resultCallback, errorCallback);
        }

        /// <summary>One token per account, the same on every call.</summary>
        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(a =>
            {
                if (a.PhotonToken == null) a.PhotonToken = Guid.NewGuid().ToString("N");
                return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = a.PhotonToken };
            }, resultCallback, errorCallback);
        }
    }
}
