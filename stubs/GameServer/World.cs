// Stand-in for the game's server: the one in-memory world (settings, base data, accounts, sessions), loaded from the seed file.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Everything the server knows. Requests are answered under a lock on the world, so handlers change it freely.
// Areas keep their own state and seed fields in partial parts of World and World.Seed in their own files.
public sealed partial class World
{
    // What seed.json holds: plain JSON in JsonUtility's format, read into the game's own types.
    [Serializable]
    public sealed partial class Seed
    {
        public List<Setting> clientSettings;
        public List<Setting> formulaFactors;
        public GetAllResponseData baseData;
        public string playerId;
        public List<AccountWalletObj> accounts;
        // Account tokens issued before the server started (e.g. for the launcher's "-token" argument).
        public List<SeedToken> accountTokens;
        // Axies held in an account's Ronin wallet that are not enlisted in the game (the enlisted ones are accountAxies).
        public List<SeedWalletAxies> walletAxies;
        public List<SeedGymOwnerSession> gymOwnerSessions;
    }

    [Serializable]
    public sealed class SeedToken
    {
        public string token;
        public string accountWalletId;
    }

    [Serializable]
    public sealed class SeedWalletAxies
    {
        public string accountWalletId;
        public List<Axie> axies;
    }

    [Serializable]
    public sealed class SeedGymOwnerSession
    {
        public string accountWalletId;
        public GymOwnerSessionObj session;
    }

    // A session lasts this long from sign-in; a later sign-in of the same account ends it earlier.
    public const long SessionLifetimeMs = 24L * 60 * 60 * 1000;

    long idCounter = 1000;

    public Seed SeedData;
    public SettingList ClientSettings;
    public SettingList FormulaFactors;
    public GetAllResponseData Base;
    // The game's AxieDatabase asset (AxieDatabase.json beside the game's assembly): its level tables, forge costs and defaults.
    public AxieDatabase Database;
    public List<AccountWalletObj> Accounts;
    public string PlayerId;
    public readonly Dictionary<string, List<Axie>> WalletAxies = new Dictionary<string, List<Axie>>();
    public readonly Dictionary<string, List<GymOwnerSessionObj>> GymOwnerSessions = new Dictionary<string, List<GymOwnerSessionObj>>();
    // Account token id -> account id: the tokens GET_ACCOUNT_BY_TOKEN accepts.
    public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
    public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();

    // The server's own address (AUTH_URL and the sign-in pages point here); set by GameServer.
    public string BaseUrl;

    // Milliseconds since the epoch, as the game's DateUtil counts; tests may replace it.
    public Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public long Now
    {
        get { return Clock(); }
    }

    public AccountWalletObj Player
    {
        get { return Account(PlayerId); }
    }

    public static World Load(string seedPath)
    {
        Seed seed = JsonUtility.FromJson<Seed>(File.ReadAllText(seedPath));
        World world = new World();
        world.SeedData = seed;
        world.ClientSettings = new SettingList { items = seed.clientSettings };
        world.FormulaFactors = new SettingList { items = seed.formulaFactors };
        world.Base = seed.baseData;
        world.Database = LoadDatabase();
        world.Accounts = seed.accounts;
        world.PlayerId = seed.playerId;
        foreach (SeedToken token in seed.accountTokens)
        {
            world.Tokens[token.token] = token.accountWalletId;
        }
        foreach (SeedWalletAxies wallet in seed.walletAxies)
        {
            world.WalletAxies[wallet.accountWalletId] = wallet.axies;
        }
        foreach (SeedGymOwnerSession owned in seed.gymOwnerSessions)
        {
            // A dojo without a collection date has been collected when the server started.
            if (owned.session.lastCollectionDate == 0)
            {
                owned.session.lastCollectionDate = world.Now;
            }
            world.GymOwnerSessionsOf(owned.accountWalletId).Add(owned.session);
        }
        foreach (AccountWalletObj account in world.Accounts)
        {
            account.accountItems = account.accountItems ?? new List<AccountItemObj>();
            account.accountAxies = account.accountAxies ?? new List<Axie>();
            account.accountTeams = account.accountTeams ?? new List<TeamSetupObj>();
            account.accountMails = account.accountMails ?? new List<AccountMailObj>();
            account.accountProfileIcons = account.accountProfileIcons ?? new List<AccountProfileIconObj>();
            foreach (AccountItemObj item in account.accountItems)
            {
                world.Resolve(account, item);
            }
        }
        return world;
    }

    // The asset's configured values over the code's defaults, as the game reads them, and the essence of each axie class.
    public static AxieDatabase LoadDatabase()
    {
        AxieDatabase database = new AxieDatabase();
        string file = Path.Combine(Path.GetDirectoryName(typeof(AxieDatabase).Assembly.Location), "AxieDatabase.json");
        JsonUtility.FromJsonOverwrite(File.ReadAllText(file), database);
        database.ResyncEssenceItemBaseTypeByAxieClassMap();
        return database;
    }

    // A fresh unguessable token (account tokens, session ids, handoff and sign-in codes).
    public string NewToken()
    {
        return Guid.NewGuid().ToString("N");
    }

    // A new id for something the server creates (items, mails, sessions of play), unique within this world.
    public string NewId(string prefix)
    {
        idCounter++;
        return prefix + "-" + idCounter;
    }

    public AccountWalletObj Account(string accountWalletId)
    {
        if (string.IsNullOrEmpty(accountWalletId))
        {
            return null;
        }
        foreach (AccountWalletObj account in Accounts)
        {
            if (account.id == accountWalletId)
            {
                return account;
            }
        }
        return null;
    }

    public AccountWalletObj AccountByToken(string token)
    {
        string accountWalletId;
        if (string.IsNullOrEmpty(token) || !Tokens.TryGetValue(token, out accountWalletId))
        {
            return null;
        }
        return Account(accountWalletId);
    }

    public AccountWalletObj AccountByRoninAddress(string roninAddress)
    {
        if (string.IsNullOrEmpty(roninAddress))
        {
            return null;
        }
        foreach (AccountWalletObj account in Accounts)
        {
            if (string.Equals(account.roninAddress, roninAddress, StringComparison.OrdinalIgnoreCase))
            {
                return account;
            }
        }
        return null;
    }

    // Issues a new account token for the account.
    public string IssueToken(AccountWalletObj account)
    {
        string token = NewToken();
        Tokens[token] = account.id;
        return token;
    }

    // Signs the account in: a new live session, and every earlier session of the account ended.
    public Session OpenSession(AccountWalletObj account, string clientType, string deviceModel, string platformOS)
    {
        foreach (Session other in Sessions.Values)
        {
            if (other.accountWalletID == account.id && other.status == 1)
            {
                other.status = 0;
            }
        }

        Session session = new Session();
        session.id = NewToken();
        session.status = 1;
        session.startDate = Now;
        session.expiryDate = Now + SessionLifetimeMs;
        session.accountWalletID = account.id;
        session.clientType = clientType;
        session.deviceModel = deviceModel;
        session.platformOS = platformOS;
        Sessions[session.id] = session;

        RecordLogin(account);
        return session;
    }

    public Session FindSession(string sessionId)
    {
        Session session;
        if (string.IsNullOrEmpty(sessionId) || !Sessions.TryGetValue(sessionId, out session))
        {
            return null;
        }
        return session;
    }

    // The session when it is live (not ended by a later sign-in, not past its expiry), else null.
    public Session LiveSession(string sessionId)
    {
        Session session = FindSession(sessionId);
        if (session == null || session.status != 1 || session.expiryDate <= Now)
        {
            return null;
        }
        return session;
    }

    // A sign-in: login count and date, the daily login streak, and the daily counters reset on a new UTC day.
    void RecordLogin(AccountWalletObj account)
    {
        AccountStatObj stat = account.AccountStat;
        long today = Now / 86400000L;
        long lastDay = stat.lastLoginDate / 86400000L;
        if (stat.lastLoginDate == 0 || lastDay < today)
        {
            stat.dailyLoginStreak = lastDay == today - 1 ? stat.dailyLoginStreak + 1 : 1;
            stat.dailyWildHuntCount = 0;
            stat.dailyDojoChallengeCount = 0;
            stat.dailyArenaCount = 0;
            stat.dailyEnergyCount = 0;
            stat.dailyExploreCount = 0;
        }
        stat.loginCount++;
        stat.lastLoginDate = Now;
        RefreshQuestClaims(account);
    }

    // The account without its lists (GET_ACCOUNT, and the account in sign-in answers).
    public AccountWalletObj Summary(AccountWalletObj account)
    {
        AccountWalletObj summary = JsonUtility.FromJson<AccountWalletObj>(JsonUtility.ToJson(account));
        summary.accountItems = null;
        summary.accountAxies = null;
        summary.accountTeams = null;
        summary.accountMails = null;
        summary.accountProfileIcons = null;
        return summary;
    }

    public List<Axie> WalletAxiesOf(string accountWalletId)
    {
        List<Axie> axies;
        if (!WalletAxies.TryGetValue(accountWalletId, out axies))
        {
            axies = new List<Axie>();
            WalletAxies[accountWalletId] = axies;
        }
        return axies;
    }

    public List<GymOwnerSessionObj> GymOwnerSessionsOf(string accountWalletId)
    {
        List<GymOwnerSessionObj> sessions;
        if (!GymOwnerSessions.TryGetValue(accountWalletId, out sessions))
        {
            sessions = new List<GymOwnerSessionObj>();
            GymOwnerSessions[accountWalletId] = sessions;
        }
        return sessions;
    }

    public ItemBaseObj ItemBase(string itemBaseId)
    {
        foreach (ItemBaseObj itemBase in Base.listItemBases.items)
        {
            if (itemBase.id == itemBaseId)
            {
                return itemBase;
            }
        }
        return null;
    }

    public ItemBaseObj ItemBaseByName(string name)
    {
        foreach (ItemBaseObj itemBase in Base.listItemBases.items)
        {
            if (itemBase.name == name)
            {
                return itemBase;
            }
        }
        return null;
    }

    // The first item base of the type (ItemBaseType names, and "HonorCore").
    public ItemBaseObj ItemBaseByType(string type)
    {
        foreach (ItemBaseObj itemBase in Base.listItemBases.items)
        {
            if (itemBase.type == type)
            {
                return itemBase;
            }
        }
        return null;
    }

    public ProfileIconBaseObj ProfileIcon(string profileIconId)
    {
        foreach (ProfileIconBaseObj icon in Base.listProfileIconBases.items)
        {
            if (icon.profileIconId == profileIconId)
            {
                return icon;
            }
        }
        return null;
    }

    // The account's stack of a stackable item base, or null.
    public AccountItemObj ItemStack(AccountWalletObj account, string itemBaseId)
    {
        foreach (AccountItemObj item in account.accountItems)
        {
            if (item.GetItemBaseId() == itemBaseId && (item.ItemMetadatas == null || item.ItemMetadatas.items == null || item.ItemMetadatas.items.Count == 0))
            {
                return item;
            }
        }
        return null;
    }

    // Adds a quantity of an item base to the account (onto its stack when it has one) and returns the changed item.
    public AccountItemObj AddItem(AccountWalletObj account, ItemBaseObj itemBase, int quantity)
    {
        AccountItemObj item = ItemStack(account, itemBase.id);
        if (item == null)
        {
            item = new AccountItemObj();
            item.id = NewId("item");
            item.itemBaseID = itemBase.id;
            Resolve(account, item);
            account.accountItems.Add(item);
        }
        item.quantity += quantity;
        return item;
    }

    // Fills the links the game reads on an account item: both item base id fields, the owner and the embedded item base.
    public void Resolve(AccountWalletObj account, AccountItemObj item)
    {
        item.NormalizeItemBaseId();
        item.accountItemAccountWalletId = account.id;
        ItemBaseObj itemBase = ItemBase(item.GetItemBaseId());
        if (itemBase != null)
        {
            item.ItemBase = itemBase;
        }
    }
}
