// Stand-in for the game's server: the seven leaderboards, built from the accounts in rank order with the asking account's
// own row when it ranks below the board, and the arena history.
using System;
using System.Collections.Generic;

public sealed partial class GameServer
{
    const int DefaultBoardSize = 50;

    // The game forces resultCode "0" on every leaderboard answer that parses, so a board is answered to anyone.
    [Service("GET", "GET_LEADERBOARD_SERVICE_NAME")]
    object GetLeaderboard(Request request)
    {
        List<LeaderboardNodeObj> board = Board(request, request["accountWalletId"], account => account.AccountStat.latestStageCleared, account => account.AccountStat.latestStageClearDate, (account, rank) => new LeaderboardNodeObj
        {
            id = account.id,
            rank = rank,
            nickname = account.nickname,
            latestStageCleared = account.AccountStat.latestStageCleared,
            profileIconId = account.profileIconId,
            profileAxieId = account.profileAxieId,
            profileCachedAxie = ProfileAxie(account)
        });
        GetLeaderboardResponse response = Result<GetLeaderboardResponse>(Codes.Success, "Success");
        response.data = new LeaderboardNodeObjListWrapper { listAccountWallets = new LeaderboardNodeObjList { items = board.ToArray() } };
        return response;
    }

    // force asks for a fresh board; every board here is built fresh.
    [Service("GET", "GET_HUNTER_LEADERBOARD_SERVICE_NAME")]
    object GetHunterLeaderboard(Request request)
    {
        List<HunterLeaderboardNodeObj> board = Board(request, request["id"], account => account.AccountStat.hunterPoints, account => account.AccountStat.lastHunterPointDate, (account, rank) => new HunterLeaderboardNodeObj
        {
            id = account.id,
            rank = rank,
            nickname = account.nickname,
            hunterPoints = account.AccountStat.hunterPoints,
            lastHunterPointGainDate = account.AccountStat.lastHunterPointDate,
            profileIconId = account.profileIconId,
            profileAxieId = account.profileAxieId,
            profileCachedAxie = ProfileAxie(account)
        });
        GetHunterLeaderboardResponse response = Result<GetHunterLeaderboardResponse>(Codes.Success, "Success");
        response.data = new HunterLeaderboardNodeObjListWrapper { listAccountWallets = new HunterLeaderboardNodeObjList { items = board.ToArray() } };
        return response;
    }

    [Service("GET", "GET_ARENA_LEADERBOARD_SERVICE_NAME")]
    object GetArenaLeaderboard(Request request)
    {
        List<ArenaLeaderboardNodeObj> board = Board(request, request["accountWalletId"], account => account.ArenaProfile.arenaPoints, null, (account, rank) => new ArenaLeaderboardNodeObj
        {
            id = account.id,
            rank = rank,
            nickname = account.nickname,
            arenaPoints = account.ArenaProfile.arenaPoints,
            tier = account.ArenaProfile.tier,
            profileIconId = account.profileIconId,
            profileAxieId = account.profileAxieId,
            profileCachedAxie = ProfileAxie(account)
        });
        GetArenaLeaderboardResponse response = Result<GetArenaLeaderboardResponse>(Codes.Success, "Success");
        response.data = new ArenaLeaderboardNodeObjListWrapper { listAccountWallets = new ArenaLeaderboardNodeObjList { items = board.ToArray() } };
        return response;
    }

    [Service("GET", "GET_DOJO_LEADERBOARD_SERVICE_NAME")]
    object GetDojoLeaderboard(Request request)
    {
        List<DojoLeaderboardNodeObj> board = Board(request, request["id"], account => account.AccountStat.dojoPoints, null, (account, rank) => new DojoLeaderboardNodeObj
        {
            id = account.id,
            rank = rank,
            nickname = account.nickname,
            dojoPoints = account.AccountStat.dojoPoints,
            profileIconId = account.profileIconId,
            profileAxieId = account.profileAxieId,
            profileCachedAxie = ProfileAxie(account)
        });
        GetDojoLeaderboardResponse response = Result<GetDojoLeaderboardResponse>(Codes.Success, "Success");
        response.data = new DojoLeaderboardNodeObjListWrapper { listAccountWallets = new DojoLeaderboardNodeObjList { items = board.ToArray() } };
        return response;
    }

    [Service("GET", "GET_EXPLORE_LEADERBOARD_SERVICE_NAME")]
    object GetExploreLeaderboard(Request request)
    {
        List<WildExploreLeaderboardNodeObj> board = Board(request, request["id"], account => account.AccountStat.explorePoints, null, (account, rank) => new WildExploreLeaderboardNodeObj
        {
            id = account.id,
            rank = rank,
            nickname = account.nickname,
            explorePoints = account.AccountStat.explorePoints,
            profileIconId = account.profileIconId,
            profileAxieId = account.profileAxieId,
            profileCachedAxie = ProfileAxie(account)
        });
        GetExploreLeaderboardResponse response = Result<GetExploreLeaderboardResponse>(Codes.Success, "Success");
        response.data = new WildExploreLeaderboardNodeObjListWrapper { listAccountWallets = new WildExploreLeaderboardNodeObjList { items = board.ToArray() } };
        return response;
    }

    // The season's valor, with each ranked account's share of the season's reward pool and its rank's gem and item reward.
    [Service("GET", "GET_VALOR_LEADERBOARD_SERVICE_NAME")]
    object GetValorLeaderboard(Request request)
    {
        GetValorLeaderboardResponse response = Result<GetValorLeaderboardResponse>(Codes.Success, "Success");
        response.data = RewardBoard(request, account => account.AccountStat.seasonValor, World.SeedData.valorRewards);
        return response;
    }

    // The airdrop: ranked by how many items of the airdrop item type (formula factor AIRDROP_ITEM_TYPE) each account holds.
    [Service("GET", "GET_AIRDROP_LEADERBOARD_SERVICE_NAME")]
    object GetAirdropLeaderboard(Request request)
    {
        string airdropItemType = World.FormulaFactors.GetStringValue(FormulaFactorConstants.AIRDROP_ITEM_TYPE);
        GetValorLeaderboardResponse response = Result<GetValorLeaderboardResponse>(Codes.Success, "Success");
        response.data = RewardBoard(request, account => ItemTypeQuantity(account, airdropItemType), World.SeedData.airdropRewards);
        return response;
    }

    // The account's arena battles, newest first.
    [Service("GET", "GET_ARENA_HISTORY_SERVICE_NAME")]
    object GetArenaHistory(Request request)
    {
        AccountWalletObj account;
        GetArenaHistoryResponse refused = Refuse<GetArenaHistoryResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        int size;
        if (!int.TryParse(request["size"], out size) || size <= 0)
        {
            size = DefaultBoardSize;
        }

        List<ArenaPointAuditObj> history = new List<ArenaPointAuditObj>();
        for (int i = World.ArenaHistory.Count - 1; i >= 0 && history.Count < size; i--)
        {
            if (World.ArenaHistory[i].arenaPointAuditAccountWalletId == account.id)
            {
                history.Add(World.ArenaHistory[i]);
            }
        }
        GetArenaHistoryResponse response = Result<GetArenaHistoryResponse>(Codes.Success, "Success");
        response.data = history;
        return response;
    }

    // The accounts with a figure above 0 in rank order (best first; ties to the earlier date, then the account id), the
    // first "size" of them, and the asking account's row after them when it ranks below them. An account with no figure is
    // not on the board: the game shows its own row then ("?").
    List<T> Board<T>(Request request, string accountWalletId, Func<AccountWalletObj, int> figure, Func<AccountWalletObj, long> date, Func<AccountWalletObj, int, T> node)
    {
        int size;
        if (!int.TryParse(request["size"], out size) || size <= 0)
        {
            size = DefaultBoardSize;
        }

        List<AccountWalletObj> ranked = new List<AccountWalletObj>();
        foreach (AccountWalletObj account in World.Accounts)
        {
            if (figure(account) > 0)
            {
                ranked.Add(account);
            }
        }
        ranked.Sort((a, b) =>
        {
            int order = figure(b).CompareTo(figure(a));
            if (order == 0 && date != null)
            {
                order = date(a).CompareTo(date(b));
            }
            return order != 0 ? order : string.CompareOrdinal(a.id, b.id);
        });

        List<T> board = new List<T>();
        for (int i = 0; i < ranked.Count && i < size; i++)
        {
            board.Add(node(ranked[i], i + 1));
        }
        AccountWalletObj own = World.Account(accountWalletId);
        if (own != null)
        {
            int rank = ranked.IndexOf(own) + 1;
            if (rank > size)
            {
                board.Add(node(own, rank));
            }
        }
        return board;
    }

    ValorLeaderboardNodeObjListWrapper RewardBoard(Request request, Func<AccountWalletObj, int> figure, World.SeedBoardRewards rewards)
    {
        int total = 0;
        foreach (AccountWalletObj account in World.Accounts)
        {
            total += Math.Max(0, figure(account));
        }
        List<ValorLeaderboardNodeObj> board = Board(request, request["accountWalletId"], figure, null, (account, rank) =>
        {
            ValorLeaderboardNodeObj node = new ValorLeaderboardNodeObj();
            node.id = account.id;
            node.rank = rank;
            node.nickname = account.nickname;
            node.valorPoints = figure(account);
            node.profileIconId = account.profileIconId;
            node.totalReward = rewards.totalReward;
            if (rank > 0)
            {
                node.rate = (float)node.valorPoints / total;
                node.reward = (float)Math.Round(rewards.totalReward * node.rate, 2);
            }
            if (rank > 0 && rank <= rewards.rankRewards.Count)
            {
                World.SeedRankReward rankReward = rewards.rankRewards[rank - 1];
                node.gemReward = rankReward.gemReward;
                node.itemKey = rankReward.itemKey;
                node.itemQuantity = rankReward.itemQuantity;
            }
            return node;
        });
        return new ValorLeaderboardNodeObjListWrapper { listAccountWallets = new ValorLeaderboardNodeObjList { items = board.ToArray() } };
    }

    Axie ProfileAxie(AccountWalletObj account)
    {
        if (account.profileCachedAxie != null && !string.IsNullOrEmpty(account.profileCachedAxie.id))
        {
            return account.profileCachedAxie;
        }
        return FindAxie(account.profileAxieId);
    }

    int ItemTypeQuantity(AccountWalletObj account, string itemBaseType)
    {
        int quantity = 0;
        foreach (AccountItemObj item in account.accountItems)
        {
            ItemBaseObj itemBase = World.ItemBase(item.GetItemBaseId());
            if (itemBase != null && itemBase.type == itemBaseType)
            {
                quantity += item.quantity;
            }
        }
        return quantity;
    }
}

public sealed partial class World
{
    // A board's reward pool, shared by the ranked accounts in proportion to their figure, and the gem and item reward of
    // the first ranks (itemKey is an item base name).
    [Serializable]
    public sealed class SeedBoardRewards
    {
        public float totalReward;
        public List<SeedRankReward> rankRewards;
    }

    [Serializable]
    public sealed class SeedRankReward
    {
        public int gemReward;
        public string itemKey;
        public int itemQuantity;
    }

    public sealed partial class Seed
    {
        public SeedBoardRewards valorRewards;
        public SeedBoardRewards airdropRewards;
    }
}
