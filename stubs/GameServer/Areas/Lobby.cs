// Stand-in for the game's server: the calls the lobby makes while it loads (base data, the account, items, profile icon,
// axie lists, dojo earnings collected on entry, and the event campaign's progression quests).
using System;
using System.Collections.Generic;

public sealed partial class GameServer
{
    [Service("GET", "GET_ALL_SERVICE_NAME")]
    object GetAll(Request request)
    {
        GetAllResponse response = Result<GetAllResponse>(Codes.Success, "Success");
        response.data = World.Base;
        return response;
    }

    // GetAccountWalletResponse has no result code, so a refused call answers with an HTTP error the game counts as failed.
    [Service("GET", "GET_ACCOUNT_FULL_SERVICE_NAME")]
    object GetAccountFull(Request request)
    {
        return AccountWallet(request, true);
    }

    [Service("GET", "GET_ACCOUNT_SERVICE_NAME")]
    object GetAccount(Request request)
    {
        return AccountWallet(request, false);
    }

    object AccountWallet(Request request, bool full)
    {
        if (LiveSession(request) == null)
        {
            return Reply.Json(Result<GenericResponse>(Codes.SessionExpired, "Session expired"), 401);
        }
        AccountWalletObj account = World.Account(request["id"]);
        if (account == null)
        {
            return Reply.Json(Result<GenericResponse>(Codes.Rejected, "Account not found"), 404);
        }

        GetAccountWalletResponse response = new GetAccountWalletResponse();
        response.data = new GetAccountWalletResponseData();
        response.data.getAccountWallet = full ? account : World.Summary(account);
        return response;
    }

    [Service("GET", "GET_ACCOUNT_ITEMS_SERVICE_NAME")]
    object GetAccountItems(Request request)
    {
        AccountWalletObj account;
        GetAccountItemsResponse refused = Refuse<GetAccountItemsResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        GetAccountItemsResponse response = Result<GetAccountItemsResponse>(Codes.Success, "Success");
        response.data = new GetAccountItemsResponseData();
        response.data.listAccountItems = new AccountItemObjList { items = account.accountItems };
        return response;
    }

    // The lobby picks a random global icon for a player who has none and saves it here; any global or owned icon is accepted.
    [Service("GET", "UPDATE_PROFILE_ICON_ID_SERVICE_NAME")]
    object UpdateProfileIconId(Request request)
    {
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        string iconId = request["iconId"];
        ProfileIconBaseObj icon = World.ProfileIcon(iconId);
        if (icon == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Unknown profile icon");
        }
        if (icon.global != 1 && !OwnsProfileIcon(account, iconId))
        {
            return Result<GenericResponse>(Codes.Rejected, "Profile icon not owned");
        }
        account.profileIconId = iconId;
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Enlisted axies (onlyEnlisted=true) or every axie of the account, without the starter axies when starter=false.
    [Service("GET", "GET_AXIE_LIST_SERVICE_NAME")]
    object GetAxieList(Request request)
    {
        AccountWalletObj account = World.Account(request["accountWalletId"]);
        if (account == null)
        {
            return Result<GetAxieListResponse>(Codes.Rejected, "Account not found");
        }
        bool withStarters = request["starter"] != "false";
        List<Axie> axies = new List<Axie>();
        foreach (Axie axie in account.accountAxies)
        {
            if (withStarters || !IsStarterAxie(axie.id))
            {
                axies.Add(axie);
            }
        }
        if (request["onlyEnlisted"] != "true")
        {
            axies.AddRange(World.WalletAxiesOf(account.id));
        }
        return AxieList(axies, 0, axies.Count);
    }

    // The axies in the account's Ronin wallet (enlisted or not, no starters), paged, filtered by class and part;
    // delegated=true lists the axies delegated to the account, of which there are none here.
    [Service("GET", "GET_AXIE_BRIEF_LIST_SERVICE_NAME")]
    object GetAxieBriefList(Request request)
    {
        AccountWalletObj account = World.Account(request["accountWalletId"]);
        if (account == null)
        {
            return Result<GetAxieListResponse>(Codes.Rejected, "Account not found");
        }
        int from;
        int size;
        int.TryParse(request["from"], out from);
        if (!int.TryParse(request["size"], out size) || size <= 0)
        {
            size = 20;
        }
        string axieClass = request["axieClass"];
        string axiePart = request["axiePart"];

        List<Axie> owned = new List<Axie>();
        if (request["delegated"] != "true")
        {
            foreach (Axie axie in account.accountAxies)
            {
                if (!IsStarterAxie(axie.id))
                {
                    owned.Add(axie);
                }
            }
            owned.AddRange(World.WalletAxiesOf(account.id));
        }

        List<Axie> matching = new List<Axie>();
        foreach (Axie axie in owned)
        {
            if (!string.IsNullOrEmpty(axieClass) && !string.Equals(axie.type, axieClass, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (!string.IsNullOrEmpty(axiePart) && !HasPart(axie, axiePart))
            {
                continue;
            }
            matching.Add(axie);
        }

        from = Math.Min(Math.Max(from, 0), matching.Count);
        GetAxieListResponse response = AxieList(matching.GetRange(from, Math.Min(size, matching.Count - from)), from, size);
        response.total = matching.Count;
        return response;
    }

    [Service("GET", "GET_AXIE_DETAIL_SERVICE_NAME")]
    object GetAxieDetail(Request request)
    {
        Axie axie = FindAxie(request["axieId"]);
        if (axie == null)
        {
            return Result<GetAxieDetailResponse>(Codes.Rejected, "Axie not found");
        }
        GetAxieDetailResponse response = Result<GetAxieDetailResponse>(Codes.Success, "Success");
        response.data = axie;
        return response;
    }

    // Pays out what the account's dojos earned since their last collection: each rate of the gym's base per minute
    // (DOJO_EARNING_RATE "Min"), up to the session's end; shards and dojo points to the account, honor cores as items.
    [Service("GET", "COLLECT_ALL_GYM_EARNING_SERVICE_NAME")]
    object CollectAllGymEarning(Request request)
    {
        AccountWalletObj account;
        CollectGymEarningResponse refused = Refuse<CollectGymEarningResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }

        CollectGymEarningResponseData earned = new CollectGymEarningResponseData();
        foreach (GymOwnerSessionObj session in World.GymOwnerSessionsOf(account.id))
        {
            CollectGymEarning(session, earned);
        }
        PayGymEarning(account, earned);

        CollectGymEarningResponse response = Result<CollectGymEarningResponse>(Codes.Success, "Success");
        response.data = earned;
        return response;
    }

    // Adds one dojo's earnings since its last collection to the total and marks them collected.
    void CollectGymEarning(GymOwnerSessionObj session, CollectGymEarningResponseData total)
    {
        long until = session.endDate > 0 ? Math.Min(session.endDate, World.Now) : World.Now;
        long minutes = Math.Max(0, until - session.lastCollectionDate) / 60000;
        GymBaseObj gymBase = GymBase(session.Gym.level);
        if (gymBase != null)
        {
            session.pendingEarning += (int)(minutes * gymBase.shardEarnRate);
            session.pendingDojoPoint += (int)(minutes * gymBase.dojoPointRate);
            session.pendingHonorCore += (int)(minutes * gymBase.honorCoreRate);
        }
        session.lastCollectionDate = session.lastCollectionDate + minutes * 60000;

        total.shardEarned += session.pendingEarning;
        total.dojoPointEarned += session.pendingDojoPoint;
        total.honorCoreEarned += session.pendingHonorCore;
        total.gymOwnerSession = session;
        session.pendingEarning = 0;
        session.pendingDojoPoint = 0;
        session.pendingHonorCore = 0;
    }

    void PayGymEarning(AccountWalletObj account, CollectGymEarningResponseData earned)
    {
        account.shardAmount += earned.shardEarned;
        account.AccountStat.dojoPoints += earned.dojoPointEarned;
        account.AccountStat.seasonDojoPoints += earned.dojoPointEarned;
        account.ArenaProfile.dojoPoints += earned.dojoPointEarned;
        ItemBaseObj honorCore = World.ItemBaseByType("HonorCore");
        if (earned.honorCoreEarned > 0 && honorCore != null)
        {
            World.AddItem(account, honorCore, earned.honorCoreEarned);
        }
    }

    // The event campaign's quests (an empty campaignId asks for the running campaign).
    [Service("GET", "GET_PROGRESSION_QUESTS_SERVICE_NAME")]
    object GetProgressionQuests(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<ProgressionQuestsResponse>(Codes.SessionExpired, "Session expired");
        }
        World.ProgressionCampaign campaign = World.SeedData.progressionCampaign;
        string campaignId = request["campaignId"];
        if (!string.IsNullOrEmpty(campaignId) && campaignId != campaign.campaignId)
        {
            return Result<ProgressionQuestsResponse>(Codes.Rejected, "Unknown campaign");
        }
        ProgressionQuestsResponse response = Result<ProgressionQuestsResponse>(Codes.Success, "Success");
        response.serverTime = World.Now;
        response.campaignId = campaign.campaignId;
        response.quests = campaign.quests;
        return response;
    }

    // The account's place in the campaign: one day unlocks per day since the campaign started, claims as recorded.
    [Service("GET", "GET_PROGRESSION_STATUS_SERVICE_NAME")]
    object GetProgressionStatus(Request request)
    {
        AccountWalletObj account;
        ProgressionQuestStatusResponse refused = Refuse<ProgressionQuestStatusResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        World.ProgressionCampaign campaign = World.SeedData.progressionCampaign;
        if (request["campaignId"] != campaign.campaignId)
        {
            return Result<ProgressionQuestStatusResponse>(Codes.Rejected, "Unknown campaign");
        }

        bool running = World.Now >= campaign.startDate && World.Now < campaign.endDate;
        ProgressionQuestStatusData data = new ProgressionQuestStatusData();
        data.serverTime = World.Now;
        data.campaignId = campaign.campaignId;
        data.campaignState = running ? "ACTIVE" : "ENDED";
        data.enrollDate = campaign.startDate;
        data.currentDay = (int)(Math.Max(0, World.Now - campaign.startDate) / 86400000L) + 1;
        data.unlockedDay = data.currentDay;
        data.enabled = running;
        data.isEnabled = running;
        data.quests = new ProgressionQuestClaimStateObj[campaign.quests.Length];
        for (int i = 0; i < campaign.quests.Length; i++)
        {
            data.quests[i] = new ProgressionQuestClaimStateObj { campaignQuestId = campaign.quests[i].id, isClaimed = World.ClaimedProgressionQuests.Contains(account.id + "/" + campaign.quests[i].id) };
        }

        ProgressionQuestStatusResponse response = Result<ProgressionQuestStatusResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // Null when the request may act on the account (a live session of that same account), else the refusal to answer:
    // "4" when the session is missing, ended or expired, "6" for another or an unknown account.
    T Refuse<T>(Request request, string accountWalletId, out AccountWalletObj account) where T : new()
    {
        account = null;
        Session session = LiveSession(request);
        if (session == null)
        {
            return Result<T>(Codes.SessionExpired, "Session expired");
        }
        if (session.accountWalletID != accountWalletId)
        {
            return Result<T>(Codes.Rejected, "Not your account");
        }
        account = World.Account(accountWalletId);
        if (account == null)
        {
            return Result<T>(Codes.Rejected, "Account not found");
        }
        return default(T);
    }

    GetAxieListResponse AxieList(List<Axie> axies, int from, int size)
    {
        GetAxieListResponse response = Result<GetAxieListResponse>(Codes.Success, "Success");
        response.data = axies;
        response.total = axies.Count;
        response.from = from;
        response.size = size;
        return response;
    }

    bool IsStarterAxie(string axieId)
    {
        foreach (StarterAxieObj starter in World.Base.listStarterAxies.items)
        {
            if (starter.axie.id == axieId || starter.starterAxieAxieCacheId == axieId)
            {
                return true;
            }
        }
        return false;
    }

    static bool HasPart(Axie axie, string part)
    {
        foreach (Part axiePart in axie.parts)
        {
            if (string.Equals(axiePart.id, part, StringComparison.OrdinalIgnoreCase) || string.Equals(axiePart.name, part, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    Axie FindAxie(string axieId)
    {
        if (string.IsNullOrEmpty(axieId))
        {
            return null;
        }
        foreach (AccountWalletObj account in World.Accounts)
        {
            foreach (Axie axie in account.accountAxies)
            {
                if (axie.id == axieId)
                {
                    return axie;
                }
            }
            foreach (Axie axie in World.WalletAxiesOf(account.id))
            {
                if (axie.id == axieId)
                {
                    return axie;
                }
            }
        }
        foreach (StarterAxieObj starter in World.Base.listStarterAxies.items)
        {
            if (starter.axie.id == axieId)
            {
                return starter.axie;
            }
        }
        return null;
    }

    static bool OwnsProfileIcon(AccountWalletObj account, string profileIconId)
    {
        foreach (AccountProfileIconObj owned in account.accountProfileIcons)
        {
            if (owned.profileIconId == profileIconId)
            {
                return true;
            }
        }
        return false;
    }

    GymBaseObj GymBase(int level)
    {
        foreach (GymBaseObj gymBase in World.Base.listGymBases.items)
        {
            if (gymBase.level == level)
            {
                return gymBase;
            }
        }
        return null;
    }
}

public sealed partial class World
{
    [Serializable]
    public sealed class ProgressionCampaign
    {
        public string campaignId;
        public long startDate;
        public long endDate;
        public ProgressionCampaignQuestObj[] quests;
    }

    public sealed partial class Seed
    {
        public ProgressionCampaign progressionCampaign;
    }

    // "accountId/campaignQuestId" of every claimed progression quest.
    public readonly HashSet<string> ClaimedProgressionQuests = new HashSet<string>();
}
