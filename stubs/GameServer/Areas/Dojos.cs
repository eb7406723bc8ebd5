// Stand-in for the game's server: the dojos (the gym list, the owner's dojo sessions, collecting one dojo's earnings,
// abandoning a dojo) and axie part training (at a dojo's trainer, or the shard and gem skill training upgrade).
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class GameServer
{
    // The status the game counts as a dojo still held (DojoChallengeController.IsOwningMaxDojo).
    public const string HeldGymStatus = "Pending";

    [Service("GET", "GET_GYM_LIST_SERVICE_NAME")]
    object GetGymList(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<GetGymListResponse>(Codes.SessionExpired, "Session expired");
        }
        GetGymListResponse response = Result<GetGymListResponse>(Codes.Success, "Success");
        response.data = World.Gyms;
        return response;
    }

    // The account's dojo sessions with their earnings brought up to now (shown, not paid): the dojos it holds, and the
    // ones taken from it until their earnings are collected.
    [Service("GET", "GET_GYM_OWNER_SESSIONS_SERVICE_NAME")]
    object GetGymOwnerSessions(Request request)
    {
        AccountWalletObj account;
        GetGymOwnerSessionsResponse refused = Refuse<GetGymOwnerSessionsResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }

        List<GymOwnerSessionObj> shown = new List<GymOwnerSessionObj>();
        List<GymOwnerSessionObj> sessions = World.GymOwnerSessionsOf(account.id);
        foreach (GymOwnerSessionObj session in sessions.ToArray())
        {
            GymOwnerSessionObj copy = JsonUtility.FromJson<GymOwnerSessionObj>(JsonUtility.ToJson(session));
            CollectGymEarningResponseData pending = new CollectGymEarningResponseData();
            CollectGymEarning(copy, pending);
            copy.pendingEarning = pending.shardEarned;
            copy.pendingDojoPoint = pending.dojoPointEarned;
            copy.pendingHonorCore = pending.honorCoreEarned;
            copy.lastCollectionDate = session.lastCollectionDate;
            if (session.endDate > 0 && copy.pendingEarning == 0 && copy.pendingDojoPoint == 0 && copy.pendingHonorCore == 0)
            {
                sessions.Remove(session);
                continue;
            }
            shown.Add(copy);
        }

        GetGymOwnerSessionsResponse response = Result<GetGymOwnerSessionsResponse>(Codes.Success, "Success");
        response.data = shown;
        return response;
    }

    // Pays out one dojo's earnings; a dojo taken from the account leaves its list once collected.
    [Service("GET", "COLLECT_GYM_EARNING_SERVICE_NAME")]
    object CollectOneGymEarning(Request request)
    {
        AccountWalletObj account;
        GymOwnerSessionObj session;
        CollectGymEarningResponse refused = RefuseGymOwnerSession(request, out account, out session);
        if (refused != null)
        {
            return refused;
        }

        CollectGymEarningResponseData earned = new CollectGymEarningResponseData();
        CollectGymEarning(session, earned);
        PayGymEarning(account, earned);
        if (session.endDate > 0)
        {
            World.GymOwnerSessionsOf(account.id).Remove(session);
        }

        CollectGymEarningResponse response = Result<CollectGymEarningResponse>(Codes.Success, "Success");
        response.data = earned;
        return response;
    }

    // Gives up a held dojo: its earnings are paid out, the session ends and the dojo goes back to its keeper.
    [Service("GET", "ABANDON_GYM_SERVICE_NAME")]
    object AbandonGym(Request request)
    {
        AccountWalletObj account;
        GymOwnerSessionObj session;
        CollectGymEarningResponse refused = RefuseGymOwnerSession(request, out account, out session);
        if (refused != null)
        {
            return refused;
        }
        if (session.endDate > 0)
        {
            return Result<CollectGymEarningResponse>(Codes.Rejected, "This dojo has already been taken");
        }

        CollectGymEarningResponseData earned = new CollectGymEarningResponseData();
        CollectGymEarning(session, earned);
        PayGymEarning(account, earned);
        GymObj gym = World.Gym(session.Gym.id);
        World.EndGymOwnerSession(session, "Abandoned");
        World.GymOwnerSessionsOf(account.id).Remove(session);
        if (gym != null && gym.gymOwnerSessionId == session.id)
        {
            World.KeepGym(gym);
        }

        CollectGymEarningResponse response = Result<CollectGymEarningResponse>(Codes.Success, "Success");
        response.data = earned;
        return response;
    }

    // Null when the request names a dojo session of its own account (id, accountWalletId), else the refusal to answer.
    CollectGymEarningResponse RefuseGymOwnerSession(Request request, out AccountWalletObj account, out GymOwnerSessionObj session)
    {
        session = null;
        CollectGymEarningResponse refused = Refuse<CollectGymEarningResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        foreach (GymOwnerSessionObj owned in World.GymOwnerSessionsOf(account.id))
        {
            if (owned.id == request["id"])
            {
                session = owned;
                return null;
            }
        }
        return Result<CollectGymEarningResponse>(Codes.Rejected, "Dojo not found");
    }

    // Trains one part of an enlisted axie. The request names no dojo: gemAmount 0 and shardAmount equal to a dojo level's
    // shard cost is training at a dojo of that level (under the trainer of the most stars that is not the axie itself), for
    // the dojo's exp reward, unless those shards are exactly what some higher level of the part costs in the upgrade;
    // anything else is the skill training upgrade, whose shards become skill exp at 2 a shard, spent on as many whole levels
    // as they reach; a gem top-up (1000 shards a gem) is exactly what the chosen level lacks, so it buys up to the first level
    // whose price passes the owned shards plus all the gems but one (what the game's quote names), the rest of the top-up
    // staying in the balance.
    [Service("POST", "INITIATE_TRAINING_SERVICE_NAME")]
    object InitiateTraining(Request request)
    {
        InitiateTrainingRequest body = request.Read<InitiateTrainingRequest>();
        if (body == null || body.data == null)
        {
            return Result<InitiateTrainingResponse>(Codes.Rejected, "Bad request");
        }
        InitiateTrainingRequestData data = body.data;
        AccountWalletObj account;
        InitiateTrainingResponse refused = Refuse<InitiateTrainingResponse>(request, data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }

        Axie axie = null;
        foreach (Axie owned in account.accountAxies)
        {
            if (owned.id == data.axieId)
            {
                axie = owned;
            }
        }
        if (axie == null)
        {
            return Result<InitiateTrainingResponse>(Codes.Rejected, "Axie not found");
        }
        Part part = null;
        string basePartId = SkillDescHelper.GetPartId(data.partId, 1);
        foreach (Part axiePart in axie.parts)
        {
            if (basePartId != null && basePartId == SkillDescHelper.GetPartId(axiePart.id, 1))
            {
                part = axiePart;
            }
        }
        if (part == null)
        {
            return Result<InitiateTrainingResponse>(Codes.Rejected, "Part not found");
        }
        if (data.shardAmount < 0 || data.gemAmount < 0)
        {
            return Result<InitiateTrainingResponse>(Codes.Rejected, "Bad request");
        }

        int maxLevel = World.MaxSkillLevel();
        int maxAxieLevel = Math.Min(maxLevel, AxieFormulaHelper.GetMaxSkillLevelForSpiritGrade(axie.spiritGrade));
        if (part.level >= maxLevel)
        {
            return Result<InitiateTrainingResponse>(Codes.Rejected, "This training target is fully trained.");
        }
        int requiredSpiritGrade = AxieFormulaHelper.GetRequiredSpiritGradeForSkillLevel(part.level + 1);
        if (part.level >= maxAxieLevel || axie.spiritGrade < requiredSpiritGrade)
        {
            return Result<InitiateTrainingResponse>(Codes.Rejected, "Require Spirit Grade " + requiredSpiritGrade);
        }

        TrainingSessionObj training = new TrainingSessionObj();
        training.id = World.NewId("training");
        training.axieId = axie.id;
        training.partId = part.id;
        training.trainingSessionAccountWalletId = account.id;
        AxiePartExtDataObj oldPart = PartExtData(account, axie, part);
        int gemCost = 0;

        // The upgrade's price of each higher level: its skill exp from here at 2 a shard, rounded up (PartTrainingUpgradeHelper).
        bool upgradePrice = false;
        int expToLevel = -part.exp;
        for (int level = part.level; level < maxLevel; level++)
        {
            expToLevel += World.PartExpRequired(level);
            upgradePrice |= (Math.Max(0, expToLevel) + PartTrainingUpgradePreview.ShardToSkillExpRate - 1) / PartTrainingUpgradePreview.ShardToSkillExpRate == data.shardAmount;
        }

        GymObj gym = null;
        bool atDojo = false;
        if (data.gemAmount == 0 && !upgradePrice)
        {
            int bestGrade = -1;
            foreach (GymObj candidate in World.Gyms)
            {
                GymBaseObj gymBase = GymBase(candidate.level);
                if (gymBase == null || gymBase.shardCost != data.shardAmount)
                {
                    continue;
                }
                atDojo = true;
                int grade = TrainingHelper.GetTrainingGrade(axie, part, candidate.trainer);
                if (candidate.trainer.id != axie.id && grade > bestGrade)
                {
                    gym = candidate;
                    bestGrade = grade;
                }
            }
        }

        if (atDojo)
        {
            if (gym == null)
            {
                return Result<InitiateTrainingResponse>(Codes.Rejected, "An axie cannot train under itself");
            }
            GymBaseObj gymBase = GymBase(gym.level);
            if (account.shardAmount < gymBase.shardCost)
            {
                return Result<InitiateTrainingResponse>(Codes.Rejected, "Not Enough Shards");
            }
            training.trainerAxieId = gym.trainer.id;
            training.trainingSessionGymId = gym.id;
            training.shardCost = gymBase.shardCost;
            training.expReward = gymBase.expReward;
            part.exp += gymBase.expReward;
            while (part.level < maxAxieLevel && part.exp >= World.PartExpRequired(part.level))
            {
                part.exp -= World.PartExpRequired(part.level);
                part.level++;
            }
        }
        else
        {
            if (data.gemAmount > account.gemAmount)
            {
                return Result<InitiateTrainingResponse>(Codes.Rejected, "Not Enough Rainbow Gems");
            }
            if (data.shardAmount > account.shardAmount)
            {
                return Result<InitiateTrainingResponse>(Codes.Rejected, "Not Enough Shards");
            }
            int expLeft = (data.shardAmount + data.gemAmount * PartTrainingUpgradePreview.GemToShardRate) * PartTrainingUpgradePreview.ShardToSkillExpRate;
            int level = part.level;
            int levelExp = part.exp;
            int expUsed = 0;
            while (level < maxAxieLevel && World.PartExpRequired(level) - levelExp <= expLeft)
            {
                int needed = Math.Max(0, World.PartExpRequired(level) - levelExp);
                expLeft -= needed;
                expUsed += needed;
                level++;
                levelExp = 0;
                if (expUsed > (data.shardAmount + Math.Max(0, data.gemAmount - 1) * PartTrainingUpgradePreview.GemToShardRate) * PartTrainingUpgradePreview.ShardToSkillExpRate)
                {
                    break;
                }
            }
            if (level == part.level)
            {
                return Result<InitiateTrainingResponse>(Codes.Rejected, "Not Enough Shards");
            }
            part.level = level;
            part.exp = 0;
            gemCost = data.gemAmount;
            training.expReward = expUsed;
            training.shardCost = (expUsed + PartTrainingUpgradePreview.ShardToSkillExpRate - 1) / PartTrainingUpgradePreview.ShardToSkillExpRate;
        }
        if (part.level >= maxAxieLevel)
        {
            part.exp = 0;
        }

        AccountStatObj stat = account.AccountStat;
        account.gemAmount -= gemCost;
        account.shardAmount += gemCost * PartTrainingUpgradePreview.GemToShardRate - training.shardCost;
        stat.dailySpendGem += gemCost;
        stat.weeklySpendGem += gemCost;
        stat.seasonSpendGem += gemCost;
        stat.dailySpendShard += training.shardCost;
        stat.weeklySpendShard += training.shardCost;
        stat.seasonSpendShard += training.shardCost;
        stat.highestPartLevel = Math.Max(stat.highestPartLevel, part.level);

        InitiateTrainingResponse response = Result<InitiateTrainingResponse>(Codes.Success, "Success");
        response.data = new InitiateTrainingResponseData();
        response.data.trainingSession = training;
        response.data.oldAxiePartExtData = oldPart;
        response.data.newAxiePartExtData = PartExtData(account, axie, part);
        return response;
    }

    static AxiePartExtDataObj PartExtData(AccountWalletObj account, Axie axie, Part part)
    {
        AxiePartExtDataObj partData = new AxiePartExtDataObj();
        partData.id = "partext-" + axie.id + "-" + part.id;
        partData.axieId = axie.id;
        partData.partId = part.id;
        partData.morphPartId = part.morphPartId;
        partData.level = part.level;
        partData.exp = part.exp;
        partData.axiePartExtDataAccountWalletId = account.id;
        partData.axieextdataID = "axieext-" + axie.id;
        return partData;
    }
}

public sealed partial class World
{
    // A dojo and its keeper: the account (and its axie as trainer) that holds the dojo while no player does.
    [Serializable]
    public sealed class SeedGym
    {
        public string keeperAccountWalletId;
        public string keeperAxieId;
        public GymObj gym;
    }

    public sealed partial class Seed
    {
        public List<SeedGym> gyms;
    }

    List<GymObj> gyms;
    readonly Dictionary<string, SeedGym> gymKeepers = new Dictionary<string, SeedGym>();

    // Every dojo, built from the seed on first use: held by its keeper, or by the account whose seeded owner session names it.
    public List<GymObj> Gyms
    {
        get
        {
            if (gyms == null)
            {
                gyms = new List<GymObj>();
                LoadGyms();
            }
            return gyms;
        }
    }

    void LoadGyms()
    {
        foreach (SeedGym seeded in SeedData.gyms)
        {
            gymKeepers[seeded.gym.id] = seeded;
            gyms.Add(seeded.gym);
            KeepGym(seeded.gym);
        }
        foreach (KeyValuePair<string, List<GymOwnerSessionObj>> owned in GymOwnerSessions)
        {
            foreach (GymOwnerSessionObj session in owned.Value)
            {
                GymObj gym = Gym(session.Gym.id);
                if (gym == null || session.endDate > 0)
                {
                    continue;
                }
                HandGym(gym, Account(owned.Key), session.Gym.trainer, session.id);
                gym.trainerConfig = session.Gym.trainerConfig;
                gym.trainerSkill = session.Gym.trainerSkill;
                gym.lastOccupiedDate = session.Gym.lastOccupiedDate;
                gym.nextChallengeDate = session.Gym.nextChallengeDate;
                session.Gym = gym;
            }
        }
    }

    public GymObj Gym(string gymId)
    {
        foreach (GymObj gym in Gyms)
        {
            if (gym.id == gymId)
            {
                return gym;
            }
        }
        return null;
    }

    // The dojo goes back to its keeper, with no owner session.
    public void KeepGym(GymObj gym)
    {
        SeedGym keeper = gymKeepers[gym.id];
        AccountWalletObj account = Account(keeper.keeperAccountWalletId);
        Axie trainer = null;
        foreach (Axie axie in account.accountAxies)
        {
            if (axie.id == keeper.keeperAxieId)
            {
                trainer = axie;
            }
        }
        HandGym(gym, account, trainer, null);
    }

    // A new dojo master (SET_DOJO_MASTER): the dojo passes to the account with its axie as trainer under a new owner
    // session, and the session of the one who held it ends (its earnings stay to be collected).
    public GymOwnerSessionObj OccupyGym(AccountWalletObj account, GymObj gym, Axie trainer)
    {
        foreach (List<GymOwnerSessionObj> sessions in GymOwnerSessions.Values)
        {
            foreach (GymOwnerSessionObj held in sessions)
            {
                if (held.id == gym.gymOwnerSessionId)
                {
                    EndGymOwnerSession(held, "Ended");
                }
            }
        }

        GymOwnerSessionObj session = new GymOwnerSessionObj();
        session.id = NewId("gos");
        session.status = GameServer.HeldGymStatus;
        session.startDate = Now;
        session.lastCollectionDate = Now;
        session.Gym = gym;
        HandGym(gym, account, trainer, session.id);
        GymOwnerSessionsOf(account.id).Add(session);
        return session;
    }

    // Ends a dojo session: it keeps a copy of the dojo as it was, since the dojo itself moves on.
    public void EndGymOwnerSession(GymOwnerSessionObj session, string status)
    {
        session.status = status;
        session.endDate = Now;
        session.Gym = JsonUtility.FromJson<GymObj>(JsonUtility.ToJson(session.Gym));
    }

    void HandGym(GymObj gym, AccountWalletObj holder, Axie trainer, string gymOwnerSessionId)
    {
        gym.gymOwnerSessionId = gymOwnerSessionId;
        gym.ownerAccount = new AccountWalletMiniObj { id = holder.id, userId = holder.userId, nickname = holder.nickname, username = holder.username, roninAddress = holder.roninAddress, profileIconId = holder.profileIconId, profileAxieId = holder.profileAxieId };
        gym.trainer = JsonUtility.FromJson<Axie>(JsonUtility.ToJson(trainer));
        gym.trainerConfig = trainer.config;
        gym.trainerSkill = null;
        gym.lastOccupiedDate = Now;
        foreach (GymBaseObj gymBase in Base.listGymBases.items)
        {
            if (gymBase.level == gym.level)
            {
                gym.gymBaseObj = gymBase;
                gym.nextChallengeDate = gymOwnerSessionId != null ? Now + gymBase.occupyLock * 60000L : 0;
            }
        }
    }

    // The highest skill level (formula factor MAX_SKILL_LEVEL, else the game's default).
    public int MaxSkillLevel()
    {
        int maxSkillLevel = FormulaFactors.GetIntValue(FormulaFactorConstants.MAX_SKILL_LEVEL);
        if (maxSkillLevel == -999)
        {
            return AxieFormulaHelper.DEFAULT_MAX_SKILL_LEVEL;
        }
        return Math.Max(1, Math.Min(maxSkillLevel, AxieFormulaHelper.SUPPORTED_MAX_SKILL_LEVEL));
    }

    // Skill exp a part of the level needs for the next one: the database's partLevelExpRequiredMap, at index level - 1.
    public int PartExpRequired(int level)
    {
        int[] table = Database.partLevelExpRequiredMap;
        return table[Math.Max(0, Math.Min(level - 1, table.Length - 1))];
    }
}
