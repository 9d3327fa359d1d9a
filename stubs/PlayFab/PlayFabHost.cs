// Stand-in for the PlayFab title's server (a game's back end, not rebuilt; plain, in process): the
// accounts and their inventories, currencies, data, statistics and friends, the catalog, drop tables,
// currencies and title data read from the data folder, and the events written. Host-only API (not
// PlayFab's): where the data is read from, a second account for a test, acting as it, reading
// accounts and the recorded events. State is cleared on EngineHost.Resetting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Internal;
using PlayFab.Json;
using UnityEngine;

namespace PlayFab
{
    public class PlayFabAccount
    {
        public string PlayFabId, CustomId, Username, Password, DisplayName, AvatarUrl, SessionTicket, PhotonToken;
        public DateTime? LastLogin;
        public List<ItemInstance> Inventory = new List<ItemInstance>();
        public Dictionary<string, int> Currencies = new Dictionary<string, int>();
        /// <summary>When the current recharge step of a recharging currency began.</summary>
        public Dictionary<string, DateTime> RechargeFrom = new Dictionary<string, DateTime>();
        public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public List<string> Friends = new List<string>();
        /// <summary>Pending friend requests to this player, keyed by the sender's PlayFabId.</summary>
        public Dictionary<string, JsonObject> FriendRequests = new Dictionary<string, JsonObject>();
    }

    public class PlayFabEventRecord
    {
        public string PlayFabId, EventName;
        public Dictionary<string, object> Body;
    }

    public static class PlayFabHost
    {
        /// <summary>Folder holding catalog.json, droptables.json, currencies.json and titledata/; kept over resets.</summary>
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>Drop-table draws; a test may replace it with a seeded one.</summary>
        public static System.Random random = new System.Random();
        public static readonly List<PlayFabEventRecord> events = new List<PlayFabEventRecord>();
        public static readonly Dictionary<string, PlayFabAccount> accounts = new Dictionary<string, PlayFabAccount>();

#pragma warning disable 0649 // filled from the data files
        internal class CurrencyData { public string CurrencyCode, DisplayName; public int InitialDeposit, RechargeRate, RechargeMax; }
        internal class DropNode { public string ResultItemType, ResultItem; public int Weight; }
        internal class DropTable { public string TableId; public List<DropNode> Nodes; }
#pragma warning restore 0649

        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true };
        static List<CatalogItem> s_catalog;
        static Dictionary<string, CatalogItem> s_catalogById;
        static Dictionary<string, DropTable> s_dropTables;
        static List<CurrencyData> s_currencies;
        static Dictionary<string, string> s_titleData;

        static PlayFabHost()
        {
            EngineHost.Resetting += Reset;
        }

        static void Reset()
        {
            accounts.Clear();
            events.Clear();
            s_catalog = null;
            PlayFabHttp.Clear();
        }

        /// <summary>Makes (or finds) the account with this custom id without signing the game in; returns its PlayFabId.</summary>
        public static string CreateAccount(string a_customId)
        {
            PlayFabAccount account = AccountByCustomId(a_customId, true);
            GiveTicket(account);
            return account.PlayFabId;
        }

        /// <summary>Runs PlayFabClientAPI calls as another account; their results still arrive on a later frame.</summary>
        public static void As(string a_playFabId, Action a_calls)
        {
            PlayFabAccount account = accounts[a_playFabId];
            GiveTicket(account);
            string own = PlayFabHttp._internalHttp.AuthKey;
            PlayFabHttp._internalHttp.AuthKey = account.SessionTicket;
            try { a_calls(); }
            finally { PlayFabHttp._internalHttp.AuthKey = own; }
        }

        // ---- server side, used by PlayFabClientAPI ----

        internal static PlayFabException Error(PlayFabErrorCode a_code, string a_message)
        {
            return new PlayFabException(a_code, a_message);
        }

        internal static PlayFabAccount Session()
        {
            string key = PlayFabHttp._internalHttp.AuthKey;
            PlayFabAccount account = key == null ? null : accounts.Values.FirstOrDefault(a => a.SessionTicket == key);
            if (account == null) throw Error(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            Recharge(account);
            return account;
        }

        internal static PlayFabAccount Find(string a_playFabId)
        {
            PlayFabAccount account;
            if (a_playFabId == null || !accounts.TryGetValue(a_playFabId, out account)) throw Error(PlayFabErrorCode.AccountNotFound, "User not found");
            return account;
        }

        internal static PlayFabAccount NewAccount()
        {
            LoadData();
            PlayFabAccount account = new PlayFabAccount { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
            foreach (CurrencyData c in s_currencies) account.Currencies[c.CurrencyCode] = c.InitialDeposit;
            accounts.Add(account.PlayFabId, account);
            return account;
        }

        /// <summary>The account with this custom id; when there is none, a new one if a_create, else null.</summary>
        internal static PlayFabAccount AccountByCustomId(string a_customId, bool a_create)
        {
            PlayFabAccount account = accounts.Values.FirstOrDefault(a => a.CustomId == a_customId);
            if (account == null && a_create)
            {
                account = NewAccount();
                account.CustomId = a_customId;
            }
            return account;
        }

        internal static string NewTicket(PlayFabAccount a_account)
        {
            return a_account.PlayFabId + "-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>Gives the account a session ticket if it has none, without signing it in.</summary>
        static void GiveTicket(PlayFabAccount a_account)
        {
            if (a_account.SessionTicket == null) a_account.SessionTicket = NewTicket(a_account);
        }

        internal static T Clone<T>(T a_value)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(a_value, s_json), s_json);
        }

        internal static void LoadData()
        {
            if (s_catalog != null) return;
            s_catalog = Read<List<CatalogItem>>("catalog.json");
            s_catalogById = new Dictionary<string, CatalogItem>();
            foreach (CatalogItem item in s_catalog)
            {
                if (item.Tags == null) item.Tags = new List<string>();
                s_catalogById[item.ItemId] = item;
            }
            s_dropTables = Read<List<DropTable>>("droptables.json").ToDictionary(t => t.TableId);
            s_currencies = Read<List<CurrencyData>>("currencies.json");
            s_titleData = new Dictionary<string, string>();
            string dir = Path.Combine(dataPath, "titledata");
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.tsv")) s_titleData[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
            }
        }

        static T Read<T>(string a_file)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataPath, a_file)), s_json);
        }

        internal static List<CatalogItem> Catalog { get { LoadData(); return s_catalog; } }
        internal static Dictionary<string, string> TitleData { get { LoadData(); return s_titleData; } }

        internal static CatalogItem Item(string a_itemId)
        {
            LoadData();
            CatalogItem item;
            if (a_itemId == null || !s_catalogById.TryGetValue(a_itemId, out item)) throw Error(PlayFabErrorCode.ItemNotFound, "Item not found: " + a_itemId);
            return item;
        }

        internal static CurrencyData Currency(string a_code)
        {
            LoadData();
            CurrencyData currency = s_currencies.FirstOrDefault(c => c.CurrencyCode == a_code);
            if (currency == null) throw Error(PlayFabErrorCode.InvalidVirtualCurrency, "Unknown virtual currency: " + a_code);
            return currency;
        }

        static TimeSpan RechargeStep(CurrencyData a_currency)
        {
            return TimeSpan.FromSeconds(86400.0 / a_currency.RechargeRate);
        }

        /// <summary>Adds the recharge steps that have passed; RechargeRate is the amount per day, up to RechargeMax.</summary>
        static void Recharge(PlayFabAccount a_account)
        {
            LoadData();
            DateTime now = DateTime.UtcNow;
            foreach (CurrencyData c in s_currencies)
            {
                if (c.RechargeRate <= 0) continue;
                DateTime from;
                if (a_account.Currencies[c.CurrencyCode] >= c.RechargeMax || !a_account.RechargeFrom.TryGetValue(c.CurrencyCode, out from))
                {
                    a_account.RechargeFrom.Remove(c.CurrencyCode);
                    continue;
                }
                TimeSpan step = RechargeStep(c);
                int steps = (int)((now - from).Ticks / step.Ticks);
                if (steps <= 0) continue;
                a_account.Currencies[c.CurrencyCode] = Math.Min(c.RechargeMax, a_account.Currencies[c.CurrencyCode] + steps);
                a_account.RechargeFrom[c.CurrencyCode] = from + TimeSpan.FromTicks(step.Ticks * steps);
                if (a_account.Currencies[c.CurrencyCode] >= c.RechargeMax) a_account.RechargeFrom.Remove(c.CurrencyCode);
            }
        }

        internal static Dictionary<string, VirtualCurrencyRechargeTime> RechargeTimes(PlayFabAccount a_account)
        {
            Dictionary<string, VirtualCurrencyRechargeTime> times = new Dictionary<string, VirtualCurrencyRechargeTime>();
            foreach (KeyValuePair<string, DateTime> from in a_account.RechargeFrom)
            {
                times[from.Key] = new VirtualCurrencyRechargeTime { RechargeTime = from.Value + RechargeStep(Currency(from.Key)) };
            }
            return times;
        }

        internal static void AddCurrency(PlayFabAccount a_account, string a_code, int a_amount)
        {
            CurrencyData c = Currency(a_code);
            int balance = a_account.Currencies[a_code] + a_amount;
            a_account.Currencies[a_code] = balance;
            if (c.RechargeRate > 0 && balance < c.RechargeMax && !a_account.RechargeFrom.ContainsKey(a_code)) a_account.RechargeFrom[a_code] = DateTime.UtcNow;
            if (c.RechargeRate > 0 && balance >= c.RechargeMax) a_account.RechargeFrom.Remove(a_code);
        }

        internal static void AddCurrencies(PlayFabAccount a_account, Dictionary<string, uint> a_amounts)
        {
            if (a_amounts == null) return;
            foreach (KeyValuePair<string, uint> amount in a_amounts) AddCurrency(a_account, amount.Key, (int)amount.Value);
        }

        /// <summary>A weighted draw; a node naming another table draws from it.</summary>
        internal static string Draw(string a_tableId)
        {
            LoadData();
            DropTable table;
            if (!s_dropTables.TryGetValue(a_tableId, out table)) throw Error(PlayFabErrorCode.ItemNotFound, "Drop table not found: " + a_tableId);
            int roll = random.Next(table.Nodes.Sum(n => n.Weight));
            foreach (DropNode node in table.Nodes)
            {
                roll -= node.Weight;
                if (roll < 0) return node.ResultItemType == "TableId" ? Draw(node.ResultItem) : node.ResultItem;
            }
            throw Error(PlayFabErrorCode.InvalidParams, "Empty drop table: " + a_tableId);
        }

        /// <summary>
        /// Grants a catalog item. A bundle hands out its currencies and is itself reported but not
        /// kept; anything else goes into the inventory.
        /// </summary>
        internal static void Grant(PlayFabAccount a_account, string a_itemId, List<ItemInstance> a_granted)
        {
            CatalogItem item = Item(a_itemId);
            ItemInstance instance = new ItemInstance
            {
                ItemId = item.ItemId,
                ItemInstanceId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(),
                ItemClass = item.ItemClass,
                DisplayName = item.DisplayName,
                RemainingUses = item.Consumable == null ? null : (int?)item.Consumable.UsageCount,
            };
            a_granted.Add(instance);
            // A bundle here yields only its BundledVirtualCurrencies. PlayFab also grants its
            // BundledItems and BundledResultTables.
            if (item.Bundle == null)
            {
                a_account.Inventory.Add(instance);
                return;
            }
            AddCurrencies(a_account, item.Bundle.BundledVirtualCurrencies);
        }

        internal static PlayerProfileModel Profile(PlayFabAccount a_account)
        {
            // All four fields are filled whatever the request's ProfileConstraints say. PlayFab
            // returns only the fields those constraints and the title allow.
            return new PlayerProfileModel
            {
                DisplayName = a_account.DisplayName,
                AvatarUrl = a_account.AvatarUrl,
                LastLogin = a_account.LastLogin,
                Statistics = a_account.Statistics.Select(s => new StatisticModel { Name = s.Key, Value = s.Value }).ToList(),
            };
        }
    }
}
