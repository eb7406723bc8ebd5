// Stand-in for the game's server: the battles — wild hunt stages, ranked arena, dojo challenges and boss raids: their sessions,
// the encrypted ends (read with the CryptoHelper scheme), what they pay out, the arena history they leave, and the PvP info.
using System;
using System.Collections.Generic;
using UnityEngine;

// The match itself runs on the client, which reports the result; the server opens the session, checks what the player
// may start, and pays out. Rewards are the plainest ones the base data gives: the stage's exp and shards times the
// energy spent, the AXP_PER_BATTLE formula factor, a fixed arena point stake, and the boss raid bases' reward bundles.
public sealed partial class GameServer
{
    // As long as the game's own spar battles last.
    const long BattleLifetimeMs = 20L * 60 * 1000;
    // Arena points put at stake when a ranked battle starts (taken from the attacker, given to the defender), and
    // twice that moved from the defender to the attacker when the attacker wins.
    const int ArenaPointStake = 10;
    // DojoChallengeController.maxDojoCount.
    const int MaxOwnedDojos = 3;
    const int BossRaidWeeklyAttempts = 10;
    const long DayMs = 86400000L;

    // ---- Wild hunt ----

    // A wild hunt stage: the default team against the stage's monsters. The multiplier is the energy to spend (0 plays
    // without rewards); a stage past the next one to clear, an invalid default team, or more energy than is left is refused.
    [Service("POST", "INITIATE_BATTLE_SERVICE_NAME")]
    object InitiateBattle(Request request)
    {
        InitiateBattleRequest body = request.Read<InitiateBattleRequest>();
        AccountWalletObj account;
        InitiateBattleResponse refused = Refuse<InitiateBattleResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        InitiateBattleRequestData data = body.data;
        AxieStageBaseObj stage = WildHuntStage(data.stageId);
        if (stage == null)
        {
            return Result<InitiateBattleResponse>(Codes.Rejected, "Unknown stage");
        }
        if (stage.stageNo > account.AccountStat.latestStageCleared + 1)
        {
            return Result<InitiateBattleResponse>(Codes.Rejected, "Stage " + stage.stageNo + " is locked. Clear stage " + (stage.stageNo - 1) + " first.");
        }
        TeamSetupObj team = BattleTeam(account, account.accountWalletDefaultTeamId);
        if (team == null)
        {
            return Result<InitiateBattleResponse>(Codes.Rejected, "A valid default team is required");
        }
        int energy = Math.Max(0, account.energyLimit - account.AccountStat.dailyEnergyCount);
        if (data.multiplier < 0 || (data.multiplier > 1 && data.multiplier > energy))
        {
            return Result<InitiateBattleResponse>(Codes.Rejected, "Not enough energy for multiplier x" + data.multiplier);
        }

        World.BattleRecord battle = World.OpenBattle(account.id, World.WildHuntBattle, data.transactionId);
        if (battle == null || battle.Session.battleSessionStageId != stage.id)
        {
            battle = NewBattle(account, World.WildHuntBattle, team, World.Now + BattleLifetimeMs);
            battle.Session.battleSessionStageId = stage.id;
            battle.Session.hasEnergy = Math.Min(data.multiplier, energy);
        }

        InitiateBattleResponse response = Result<InitiateBattleResponse>(Codes.Success, "Success");
        response.data = new InitiateBattleResponseData();
        response.data.battleSession = battle.Session;
        response.data.stage = stage;
        response.data.transactionId = battle.TransactionId;
        return response;
    }

    // The end of a wild hunt (result 1: the player won). A win clears the stage, and with energy spent pays the stage's exp
    // to each axie of the team and its shards, times the energy; the energy is taken. A session past its expiry ends lost.
    [Service("POST", "END_BATTLE_SERVICE_NAME")]
    object EndBattle(Request request)
    {
        EndBattleRequest body = request.ReadEncrypted<EndBattleRequest>(Crypto.ClientKey);
        if (body == null || body.data == null)
        {
            return Result<EndBattleResponse>(Codes.Rejected, "Unreadable battle result");
        }
        AccountWalletObj account;
        EndBattleResponse refused = Refuse<EndBattleResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        World.BattleRecord battle = World.Battle(account.id, body.data.battleSessionId, World.WildHuntBattle);
        if (battle == null)
        {
            return Result<EndBattleResponse>(Codes.Rejected, "Unknown battle session");
        }
        if (battle.Ended != null)
        {
            return battle.Ended;
        }

        BattleSessionObj session = battle.Session;
        AccountStatObj stat = account.AccountStat;
        AxieStageBaseObj stage = WildHuntStage(session.battleSessionStageId);
        bool won = EndSession(battle, body.data.result, body.data.battleData);
        if (won && session.hasEnergy > 0)
        {
            session.expReward = Boosted(stage.totalExp * session.hasEnergy, stat.expMultiplier, stat.expBoostEndDate, FormulaFactorConstants.XP_BONUS_ENABLED, FormulaFactorConstants.XP_BONUS_FACTOR);
            session.shardReward = Boosted(stage.shardReward * session.hasEnergy, stat.shardMultiplier, stat.shardBoostEndDate, FormulaFactorConstants.SHARD_BONUS_ENABLED, FormulaFactorConstants.SHARD_BONUS_FACTOR);
            account.shardAmount += session.shardReward;
            stat.dailyEnergyCount += session.hasEnergy;
            stat.weeklyEnergyCount += session.hasEnergy;
            stat.seasonEnergyCount += session.hasEnergy;
            stat.lastEnergyUseDate = World.Now;
        }

        List<AxieExtDataObj> axieExtDataList = new List<AxieExtDataObj>();
        foreach (Axie axie in BattleAxies(account, session.axieIds))
        {
            GainExp(axie, session.expReward);
            stat.highestAxieLevel = Math.Max(stat.highestAxieLevel, axie.level);
            axieExtDataList.Add(BattleAxieExtData(account, axie));
        }

        stat.wildHuntCount++;
        stat.dailyWildHuntCount++;
        stat.weeklyWildHuntCount++;
        stat.seasonWildHuntCount++;
        stat.lastWildHuntDate = World.Now;
        if (won)
        {
            stat.wildHuntWon++;
            stat.dailyWildHuntWon++;
            stat.weeklyWildHuntWon++;
            stat.seasonWildHuntWon++;
            if (stage.stageNo > stat.latestStageCleared)
            {
                stat.latestStageCleared = stage.stageNo;
                stat.latestStageClearDate = World.Now;
                stat.latestStageClearBattleSessionId = session.id;
                account.ArenaProfile.wildHuntStage = stage.stageNo;
                UnlockStarterAxies(account, stage.stageNo);
            }
        }

        EndBattleResponse response = Result<EndBattleResponse>(Codes.Success, "Success");
        response.data = new EndBattleResponseData();
        response.data.battleSession = session;
        response.data.axieExtDataList = axieExtDataList;
        battle.Ended = response;
        return response;
    }

    // ---- Ranked arena ----

    // A ranked arena battle: the default team against the arena defence team of the account nearest in arena points
    // (taking turns among the three nearest). Costs one Honor Badge; no badge, an invalid team or the daily limit is refused.
    // The stake is moved at once (the "Challenged" rows of the history), so a battle left unfinished counts as lost.
    [Service("POST", "INITIATE_ARENA_SERVICE_NAME")]
    object InitiateArena(Request request)
    {
        InitiateArenaRequest body = request.Read<InitiateArenaRequest>();
        AccountWalletObj account;
        InitiateArenaResponse refused = Refuse<InitiateArenaResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        World.BattleRecord battle = World.OpenBattle(account.id, World.ArenaBattle, body.data.transactionId);
        if (battle == null)
        {
            TeamSetupObj team = BattleTeam(account, account.accountWalletDefaultTeamId);
            if (team == null)
            {
                return Result<InitiateArenaResponse>(Codes.Rejected, "A valid default team is required");
            }
            ItemBaseObj badge = World.ItemBaseByType(ItemBaseType.AuthBadge.ToString());
            if (badge == null || BattleItemQuantity(account, badge) < 1)
            {
                return Result<InitiateArenaResponse>(Codes.Rejected, "Not enough Honor Badges");
            }
            int limit = World.FormulaFactors.GetIntValue(FormulaFactorConstants.ARENA_CHALLENGE_LIMIT);
            if (limit > 0 && account.AccountStat.dailyArenaCount >= limit)
            {
                return Result<InitiateArenaResponse>(Codes.Rejected, "Daily arena limit reached (" + limit + ")");
            }
            AccountWalletObj defender = ArenaOpponent(account);
            if (defender == null)
            {
                return Result<InitiateArenaResponse>(Codes.Rejected, "No opponent available");
            }

            TakeBattleItem(account, badge, 1);
            account.AccountStat.dailyArenaCount++;
            account.AccountStat.lastArenaDate = World.Now;
            battle = NewBattle(account, World.ArenaBattle, team, World.Now + BattleLifetimeMs);
            battle.DefenderId = defender.id;
            battle.DefenderTeam = Snapshot(BattleTeam(defender, ArenaDefenceTeamId(defender)));
            BattleSessionObj session = battle.Session;
            session.AccountWallet = World.Summary(account);
            session.DefAccountWallet = World.Summary(defender);
            session.offTeam = battle.Team;
            session.defTeam = battle.DefenderTeam;
            session.offTeamArenaInit = Mini(MoveArenaPoints(account, -ArenaPointStake, "ArenaAttackInit", battle));
            session.defTeamArenaInit = Mini(MoveArenaPoints(defender, ArenaPointStake, "ArenaDefendInit", battle));
            battle.Modes = ArenaModes(account.AccountStat.arenaCount + account.AccountStat.dailyArenaCount);
        }

        AccountWalletObj opponent = World.Account(battle.DefenderId);
        InitiateArenaResponse response = Result<InitiateArenaResponse>(Codes.Success, "Success");
        response.data = new InitiateArenaResponseData();
        response.data.battleSession = battle.Session;
        response.data.offTeamPlayer = ArenaPlayer(account, battle.Team, true);
        response.data.defTeamPlayer = ArenaPlayer(opponent, battle.DefenderTeam, false);
        response.data.modes = battle.Modes;
        response.data.transactionId = battle.TransactionId;
        return response;
    }

    // The end of a ranked arena battle (result 1: the attacker won): a win moves twice the stake from the defender to the
    // attacker and gives the team AXP_PER_BATTLE. Both sides get a history row.
    [Service("POST", "END_ARENA_SERVICE_NAME")]
    object EndArena(Request request)
    {
        EndArenaRequest body = request.ReadEncrypted<EndArenaRequest>(Crypto.ClientKey);
        if (body == null || body.data == null)
        {
            return Result<EndArenaResponse>(Codes.Rejected, "Unreadable battle result");
        }
        AccountWalletObj account;
        EndArenaResponse refused = Refuse<EndArenaResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        World.BattleRecord battle = World.Battle(account.id, body.data.battleSessionId, World.ArenaBattle);
        if (battle == null)
        {
            return Result<EndArenaResponse>(Codes.Rejected, "Unknown battle session");
        }
        if (battle.Ended != null)
        {
            return battle.Ended;
        }

        bool won = EndSession(battle, body.data.result, body.data.battleData);
        AccountWalletObj defender = World.Account(battle.DefenderId);
        ArenaPointAuditObj offResult = MoveArenaPoints(account, won ? 2 * ArenaPointStake : 0, won ? "ArenaAttackVictory" : "ArenaAttackDefeat", battle);
        ArenaPointAuditObj defResult = MoveArenaPoints(defender, won ? -2 * ArenaPointStake : 0, won ? "ArenaDefendDefeat" : "ArenaDefendVictory", battle);

        AccountStatObj stat = account.AccountStat;
        stat.arenaCount++;
        stat.weeklyArenaCount++;
        stat.seasonArenaCount++;
        if (won)
        {
            stat.arenaWon++;
            stat.dailyArenaWon++;
            stat.weeklyArenaWon++;
            stat.seasonArenaWon++;
        }

        EndArenaResponse response = Result<EndArenaResponse>(Codes.Success, "Success");
        response.data = new EndArenaResponseData();
        response.data.battleSession = battle.Session;
        response.data.offTeamArenaResult = offResult;
        response.data.defTeamArenaResult = defResult;
        response.data.axpInfo = GainAxp(account, battle.Session.axieIds, won);
        battle.Ended = response;
        return response;
    }

    // ---- Dojo challenge ----

    // A challenge of another player's dojo, alone with one axie of the default team (axieIds) or with the team. Costs the
    // gym's challengeCost in Honor Badges. Refused: one's own dojo, a dojo still locked (nextChallengeDate), a second try
    // before the repeat lock, owning the maximum of dojos already, the daily limit, too few badges, an invalid default
    // team, or an axie outside it or already guarding a dojo.
    [Service("POST", "CHALLENGE_DOJO_SERVICE_NAME")]
    object ChallengeDojo(Request request)
    {
        ChallengeDojoRequest body = request.Read<ChallengeDojoRequest>();
        AccountWalletObj account;
        ChallengeDojoResponse refused = Refuse<ChallengeDojoResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        ChallengeDojoRequestData data = body.data;
        World.BattleRecord battle = World.OpenBattle(account.id, World.DojoBattle, data.transactionId);
        if (battle == null || battle.Gym.id != data.gymId)
        {
            GymObj gym = World.Gym(data.gymId);
            if (gym == null)
            {
                return Result<ChallengeDojoResponse>(Codes.Rejected, "Unknown dojo");
            }
            string refusal = DojoChallengeRefusal(account, gym, data.axieIds);
            if (refusal != null)
            {
                return Result<ChallengeDojoResponse>(Codes.Rejected, refusal);
            }
            TeamSetupObj team = BattleTeam(account, account.accountWalletDefaultTeamId);
            GymBaseObj gymBase = DojoGymBase(gym);

            TakeBattleItem(account, World.ItemBaseByType(ItemBaseType.AuthBadge.ToString()), gymBase.challengeCost);
            account.AccountStat.dailyDojoChallengeCount++;
            account.AccountStat.lastChallengeDate = World.Now;
            gym.lastChallengedDate = World.Now;
            gym.lastChallengedByAccountId = account.id;
            gym.nextChallengeDate = World.Now + gymBase.challengeLock * 60000L;

            battle = NewBattle(account, World.DojoBattle, team, World.Now + BattleLifetimeMs);
            battle.Gym = gym;
            if (!string.IsNullOrEmpty(data.axieIds))
            {
                battle.Session.axieIds = data.axieIds;
            }
            battle.Session.offTeam = battle.Team;
            battle.Modes = new List<ModeBaseObj>();
            ModeBaseObj mode = BattleMode(gym.defaultModeBase);
            if (mode != null)
            {
                battle.Modes.Add(mode);
            }
        }

        ChallengeDojoResponse response = Result<ChallengeDojoResponse>(Codes.Success, "Success");
        response.data = new ChallengeDojoResponseData();
        response.data.battleSession = battle.Session;
        response.data.gym = battle.Gym;
        response.data.offTeam = battle.Team;
        response.data.modes = battle.Modes;
        response.data.transactionId = battle.TransactionId;
        return response;
    }

    // The end of a dojo challenge (result 1: the challenger won). A win takes the dojo: the owner's session ends (its
    // earnings so far stay to collect), the winner gets a new one, the first challenging axie becomes the trainer, and
    // the dojo is locked for the gym's occupyLock. A loss locks the challenger out for the gym's repeatLock.
    [Service("POST", "END_CHALLENGE_SERVICE_NAME")]
    object EndChallenge(Request request)
    {
        EndChallengeRequest body = request.ReadEncrypted<EndChallengeRequest>(Crypto.ClientKey);
        if (body == null || body.data == null)
        {
            return Result<EndChallengeResponse>(Codes.Rejected, "Unreadable battle result");
        }
        AccountWalletObj account;
        EndChallengeResponse refused = Refuse<EndChallengeResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        World.BattleRecord battle = World.Battle(account.id, body.data.battleSessionId, World.DojoBattle);
        if (battle == null)
        {
            return Result<EndChallengeResponse>(Codes.Rejected, "Unknown battle session");
        }
        if (battle.Ended != null)
        {
            return battle.Ended;
        }

        bool won = EndSession(battle, body.data.result, body.data.battleData);
        GymObj gym = battle.Gym;
        GymBaseObj gymBase = DojoGymBase(gym);
        AccountStatObj stat = account.AccountStat;
        stat.challengeCount++;
        stat.dailyChallengeCount++;
        stat.weeklyChallengeCount++;
        stat.seasonChallengeCount++;
        if (won)
        {
            stat.challengeWon++;
            stat.dailyChallengeWon++;
            stat.weeklyChallengeWon++;
            stat.seasonChallengeWon++;

            string firstAxieId = BattleTeamIds(battle.Session.axieIds)[0];
            battle.OwnerSessionId = World.OccupyGym(account, gym, World.TeamAxie(account, firstAxieId)).id;
            SetDojoTrainer(gym, battle, account, firstAxieId);
        }
        else
        {
            gym.nextRepeatDate = World.Now + gymBase.repeatLock * 60000L;
        }

        EndChallengeResponse response = Result<EndChallengeResponse>(Codes.Success, "Success");
        response.data = new EndChallengeResponseData();
        response.data.battleSession = battle.Session;
        response.data.gym = gym;
        response.data.axpInfo = GainAxp(account, battle.Session.axieIds, won);
        battle.Ended = response;
        return response;
    }

    // After a won challenge, another axie that fought it may guard the dojo instead of the first one.
    [Service("POST", "SET_DOJO_MASTER_SERVICE_NAME")]
    object SetDojoMaster(Request request)
    {
        SetDojoMasterRequest body = request.Read<SetDojoMasterRequest>();
        AccountWalletObj account;
        SetDojoMasterResponse refused = Refuse<SetDojoMasterResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        World.BattleRecord battle = World.Battle(account.id, body.data.battleSessionId, World.DojoBattle);
        if (battle == null || battle.Ended == null || battle.Session.result != 1)
        {
            return Result<SetDojoMasterResponse>(Codes.Rejected, "Only the winner of a dojo challenge can set its master");
        }
        GymObj gym = battle.Gym;
        if (gym.gymOwnerSessionId != battle.OwnerSessionId)
        {
            return Result<SetDojoMasterResponse>(Codes.Rejected, "You no longer own this dojo");
        }
        if (Array.IndexOf(BattleTeamIds(battle.Session.axieIds), body.data.axieId) < 0)
        {
            return Result<SetDojoMasterResponse>(Codes.Rejected, "The master must be an axie that fought the challenge");
        }
        if (DojoGuardedBy(account, body.data.axieId, gym.gymOwnerSessionId))
        {
            return Result<SetDojoMasterResponse>(Codes.Rejected, "This axie already guards another dojo");
        }

        SetDojoTrainer(gym, battle, account, body.data.axieId);
        SetDojoMasterResponse response = Result<SetDojoMasterResponse>(Codes.Success, "Success");
        response.data = new SetDojoMasterResponseData();
        response.data.gymObj = gym;
        return response;
    }

    // ---- Boss raid ----

    // The boss raid lobby: the weekly attempts, the bosses that can be summoned, the player's summon stones, and the
    // player's raids (view ACTIVE: still running, COMPLETED: cleared or expired; none: all).
    [Service("GET", "REFRESH_BOSS_RAID_LOBBY_SERVICE_NAME")]
    object RefreshBossRaidLobby(Request request)
    {
        AccountWalletObj account;
        BossRaidLobbyResponse refused = RefuseBossRaid<BossRaidLobbyResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        BossRaidLobbyResponse response = Result<BossRaidLobbyResponse>(Codes.Success, "Success");
        response.data = BossRaidAnswerData(account);
        response.data.myRaids = MyBossRaidViews(account, request["view"]);
        return response;
    }

    // Every raid still open to attack, from any owner.
    [Service("GET", "REFRESH_BOSS_RAID_BOARD_SERVICE_NAME")]
    object RefreshBossRaidBoard(Request request)
    {
        AccountWalletObj account;
        BossRaidBoardResponse refused = RefuseBossRaid<BossRaidBoardResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        List<BossRaidViewObj> views = new List<BossRaidViewObj>();
        foreach (World.BossRaidRecord raid in World.BossRaids)
        {
            if (UpdateBossRaid(raid) == "OPEN")
            {
                views.Add(BossRaidView(raid, account));
            }
        }
        BossRaidBoardResponse response = Result<BossRaidBoardResponse>(Codes.Success, "Success");
        response.data = BossRaidAnswerData(account);
        response.data.bossRaids = views.ToArray();
        return response;
    }

    [Service("GET", "REFRESH_MY_BOSS_RAIDS_SERVICE_NAME")]
    object RefreshMyBossRaids(Request request)
    {
        AccountWalletObj account;
        BossRaidMyRaidsResponse refused = RefuseBossRaid<BossRaidMyRaidsResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        BossRaidMyRaidsResponse response = Result<BossRaidMyRaidsResponse>(Codes.Success, "Success");
        response.data = BossRaidAnswerData(account);
        response.data.myRaids = MyBossRaidViews(account, request["view"]);
        return response;
    }

    // One raid: HP, the participants ranked by damage (the MVP marked once it is cleared), recent attacks, and what the
    // player may claim.
    [Service("POST", "REFRESH_BOSS_RAID_DETAIL_SERVICE_NAME")]
    object RefreshBossRaidDetail(Request request)
    {
        BossRaidDetailRequest body = request.Read<BossRaidDetailRequest>();
        AccountWalletObj account;
        BossRaidDetailResponse refused = RefuseBossRaid<BossRaidDetailResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        World.BossRaidRecord raid = World.BossRaid(body.data.bossRaidId ?? body.data.raidId);
        if (raid == null)
        {
            return BossRaidRefusal<BossRaidDetailResponse>("RAID_NOT_FOUND", "Boss raid not found");
        }
        BossRaidDetailResponse response = Result<BossRaidDetailResponse>(Codes.Success, "Success");
        response.data = BossRaidDetail(raid, account);
        return response;
    }

    // Summons a boss: one summon stone and the boss's shard cost. Refused when the boss is unknown or disabled, the player
    // still has a raid of their own running, or lacks the stone or the shards.
    [Service("POST", "OPEN_BOSS_RAID_SERVICE_NAME")]
    object OpenBossRaid(Request request)
    {
        BossRaidOpenRequest body = request.Read<BossRaidOpenRequest>();
        AccountWalletObj account;
        BossRaidOpenResponse refused = RefuseBossRaid<BossRaidOpenResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        BossRaidOpenResponse done = BossRaidRepeat<BossRaidOpenResponse>(body.data.requestId);
        if (done != null)
        {
            return done;
        }
        BossRaidBaseObj bossBase = BossRaidBase(body.data.bossKey);
        if (bossBase == null || bossBase.enabled <= 0)
        {
            return BossRaidRefusal<BossRaidOpenResponse>("BOSS_NOT_AVAILABLE", "This boss cannot be summoned");
        }
        foreach (World.BossRaidRecord owned in World.BossRaids)
        {
            if (owned.Raid.GetOwnerAccountWalletId() == account.id && UpdateBossRaid(owned) == "OPEN")
            {
                return BossRaidRefusal<BossRaidOpenResponse>("ACTIVE_RAID_EXISTS", "A summoned raid must expire or be completed first.");
            }
        }
        ItemBaseObj stone = World.ItemBase(bossBase.GetSummonStoneItemBaseId()) ?? World.ItemBaseByType(bossBase.GetSummonStoneItemBaseType());
        if (stone == null || BattleItemQuantity(account, stone) < 1)
        {
            return BossRaidRefusal<BossRaidOpenResponse>("NOT_ENOUGH_SUMMON_STONES", "One Summon Stone is required.");
        }
        if (account.shardAmount < bossBase.shardCost)
        {
            return BossRaidRefusal<BossRaidOpenResponse>("NOT_ENOUGH_SHARDS", "Not enough Shards.");
        }

        TakeBattleItem(account, stone, 1);
        account.shardAmount -= bossBase.shardCost;
        account.AccountStat.seasonBossSummonCount++;
        account.AccountStat.weeklyBossSummonCount++;
        account.AccountStat.dailyBossSummonCount++;

        World.BossRaidRecord raid = new World.BossRaidRecord();
        raid.Base = bossBase;
        raid.Raid = new BossRaidObj();
        raid.Raid.id = World.NewId("raid");
        raid.Raid.bossKey = bossBase.bossKey;
        raid.Raid.ownerAccountWalletID = account.id;
        raid.Raid.ownerAccountWalletId = account.id;
        raid.Raid.status = "OPEN";
        raid.Raid.maxHp = bossBase.maxHp;
        raid.Raid.maxParticipants = bossBase.maxParticipants;
        raid.Raid.mvpRewardBundle = bossBase.mvpRewardBundle;
        raid.Raid.attackTimeoutSeconds = bossBase.attackTimeoutSeconds;
        raid.Raid.createdAt = World.Now;
        raid.Raid.updatedAt = World.Now;
        raid.Raid.expiresAt = World.Now + bossBase.durationHours * 3600000L;
        raid.Participants.Add(NewBossRaidParticipant(raid, account, "Owner"));
        World.BossRaids.Add(raid);

        BossRaidOpenResponse response = Result<BossRaidOpenResponse>(Codes.Success, "Success");
        response.data = BossRaidDetail(raid, account);
        return BossRaidDone(body.data.requestId, response);
    }

    // An attack on a raid with a team: one weekly attempt. Refused when the raid is over, the weekly attempts are spent,
    // the raid is full for a newcomer, or the team is not a valid team of the player.
    [Service("POST", "INITIATE_BOSS_RAID_ATTACK_SERVICE_NAME")]
    object InitiateBossRaidAttack(Request request)
    {
        BossRaidAttackRequest body = request.Read<BossRaidAttackRequest>();
        AccountWalletObj account;
        BossRaidInitiateAttackResponse refused = RefuseBossRaid<BossRaidInitiateAttackResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        BossRaidInitiateAttackResponse done = BossRaidRepeat<BossRaidInitiateAttackResponse>(body.data.requestId);
        if (done != null)
        {
            return done;
        }
        World.BossRaidRecord raid = World.BossRaid(body.data.bossRaidId ?? body.data.raidId);
        if (raid == null)
        {
            return BossRaidRefusal<BossRaidInitiateAttackResponse>("RAID_NOT_FOUND", "Boss raid not found");
        }
        string status = UpdateBossRaid(raid);
        if (status != "OPEN")
        {
            return BossRaidRefusal<BossRaidInitiateAttackResponse>("RAID_" + status, "This raid is " + status.ToLowerInvariant() + ".");
        }
        if (BossRaidAttemptsUsed(account) >= BossRaidWeeklyAttempts)
        {
            return BossRaidRefusal<BossRaidInitiateAttackResponse>("NO_ATTEMPTS_LEFT", "Weekly attempts exhausted.");
        }
        BossRaidParticipantObj participant = raid.Participant(account.id);
        if (participant == null && raid.Participants.Count >= raid.Raid.maxParticipants)
        {
            return BossRaidRefusal<BossRaidInitiateAttackResponse>("RAID_FULL", "Raid is full.");
        }
        TeamSetupObj team = BattleTeam(account, body.data.teamSetupId ?? body.data.teamId);
        if (team == null)
        {
            return BossRaidRefusal<BossRaidInitiateAttackResponse>("INVALID_TEAM", "A valid default team is required.");
        }

        if (participant == null)
        {
            raid.Participants.Add(NewBossRaidParticipant(raid, account, "Contributor"));
        }
        account.AccountStat.weeklyBossRaidAttempts++;
        account.AccountStat.dailyBossRaidAttempts++;
        account.AccountStat.seasonBossRaidAttempts++;
        raid.Raid.updatedAt = World.Now;

        World.BattleRecord battle = NewBattle(account, World.BossRaidBattle, team, World.Now + Math.Max(60, raid.Raid.attackTimeoutSeconds) * 1000L);
        battle.BossRaidId = raid.Raid.id;
        battle.Session.bossRaidID = raid.Raid.id;
        battle.Session.bossRaidId = raid.Raid.id;
        battle.Session.battleSessionStageId = "boss-raid-" + raid.Raid.id;
        battle.Session.manaCoreIds = team.manaCoreIds;

        BossRaidInitiateAttackResponse response = Result<BossRaidInitiateAttackResponse>(Codes.Success, "Success");
        response.data = BossRaidDetail(raid, account);
        response.data.battleSession = battle.Session;
        response.data.stage = new AxieStageBaseObj();
        response.data.stage.id = battle.Session.battleSessionStageId;
        response.data.stage.StageMonsters = new AxieStageMonsterObjList();
        response.data.stage.StageMonsters.items = new[] { new AxieStageMonsterObj { monsterID = raid.Base.GetMonsterId() } };
        return BossRaidDone(body.data.requestId, response);
    }

    // The end of an attack (encrypted): the client's damage, up to the boss's remaining HP, is recorded; the raid is
    // cleared when its HP reaches 0. An attack past its session's expiry counts no damage.
    [Service("POST", "END_BOSS_RAID_ATTACK_SERVICE_NAME")]
    object EndBossRaidAttack(Request request)
    {
        BossRaidEndAttackRequest body = request.ReadEncrypted<BossRaidEndAttackRequest>(Crypto.ClientKey);
        if (body == null || body.data == null)
        {
            return BossRaidRefusal<BossRaidEndAttackResponse>("UNREADABLE_RESULT", "Unreadable battle result");
        }
        AccountWalletObj account;
        BossRaidEndAttackResponse refused = RefuseBossRaid<BossRaidEndAttackResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        BossRaidEndAttackResponse done = BossRaidRepeat<BossRaidEndAttackResponse>(body.data.requestId);
        if (done != null)
        {
            return done;
        }
        World.BattleRecord battle = World.Battle(account.id, body.data.battleSessionId, World.BossRaidBattle);
        World.BossRaidRecord raid = battle != null ? World.BossRaid(battle.BossRaidId) : null;
        if (raid == null || (body.data.bossRaidId != null && body.data.bossRaidId != raid.Raid.id))
        {
            return BossRaidRefusal<BossRaidEndAttackResponse>("SESSION_NOT_FOUND", "Unknown battle session");
        }
        if (battle.Ended != null)
        {
            BossRaidEndAttackResponse repeated = (BossRaidEndAttackResponse)battle.Ended;
            repeated.alreadyProcessed = true;
            return repeated;
        }

        bool inTime = battle.Session.expiryDate > World.Now;
        EndSession(battle, body.data.result, body.data.battleData);
        int remaining = Math.Max(0, raid.Raid.maxHp - raid.TotalDamage());
        int damage = inTime && UpdateBossRaid(raid) == "OPEN" ? Mathf.Clamp(body.data.damageDealt, 0, remaining) : 0;
        battle.Session.damageDealt = damage;

        BossRaidAttackLogObj attack = new BossRaidAttackLogObj();
        attack.id = World.NewId("raid-attack");
        attack.bossRaidID = raid.Raid.id;
        attack.bossRaidId = raid.Raid.id;
        attack.accountWalletID = account.id;
        attack.accountWalletId = account.id;
        attack.damageDealt = damage;
        attack.displayName = account.nickname;
        attack.startDate = battle.Session.startDate;
        attack.endDate = World.Now;
        attack.status = battle.Session.result == 1 ? "WON" : "LOST";
        raid.Attacks.Add(attack);

        BossRaidParticipantObj participant = raid.Participant(account.id);
        participant.totalDamage += damage;
        participant.bestDamage = Math.Max(participant.bestDamage, damage);
        participant.attackCount++;
        account.AccountStat.seasonDamage += damage;
        raid.Raid.updatedAt = World.Now;
        if (damage > 0 && damage == remaining)
        {
            raid.Raid.status = "CLEARED";
            raid.Raid.clearedAt = World.Now;
            raid.Raid.claimTimestamp = World.Now;
            raid.Raid.mvpFinalizedAt = World.Now;
            foreach (BossRaidParticipantObj cleared in raid.Participants)
            {
                AccountStatObj clearedStat = World.Account(cleared.GetAccountWalletId()).AccountStat;
                clearedStat.seasonBossRaidDefeated++;
                clearedStat.weeklyBossRaidDefeated++;
                clearedStat.dailyBossRaidDefeated++;
            }
        }

        BossRaidEndAttackResponse response = Result<BossRaidEndAttackResponse>(Codes.Success, "Success");
        response.data = BossRaidDetail(raid, account);
        response.data.battleSession = battle.Session;
        battle.Ended = response;
        return BossRaidDone(body.data.requestId, response);
    }

    // The rewards of a cleared raid, once per participant: the owner's bundle to its summoner, the contributor's bundle to
    // anyone who dealt the boss's minDamage, and the MVP bundle too to the top damage dealer.
    [Service("POST", "CLAIM_BOSS_RAID_REWARD_SERVICE_NAME")]
    object ClaimBossRaidReward(Request request)
    {
        BossRaidDetailRequest body = request.Read<BossRaidDetailRequest>();
        AccountWalletObj account;
        BossRaidClaimRewardResponse refused = RefuseBossRaid<BossRaidClaimRewardResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        BossRaidClaimRewardResponse done = BossRaidRepeat<BossRaidClaimRewardResponse>(body.data.requestId);
        if (done != null)
        {
            return done;
        }
        World.BossRaidRecord raid = World.BossRaid(body.data.bossRaidId ?? body.data.raidId);
        if (raid == null)
        {
            return BossRaidRefusal<BossRaidClaimRewardResponse>("RAID_NOT_FOUND", "Boss raid not found");
        }
        BossRaidParticipantObj participant = raid.Participant(account.id);
        if (participant == null)
        {
            return BossRaidRefusal<BossRaidClaimRewardResponse>("NOT_A_PARTICIPANT", "You have not joined this raid.");
        }
        if (UpdateBossRaid(raid) != "CLEARED")
        {
            return BossRaidRefusal<BossRaidClaimRewardResponse>("RAID_NOT_CLEARED", "Rewards can be claimed once the raid is cleared.");
        }
        if (participant.HasClaimed())
        {
            return BossRaidRefusal<BossRaidClaimRewardResponse>("ALREADY_CLAIMED", "Rewards already claimed.");
        }
        if (!BossRaidClaimable(raid, participant))
        {
            return BossRaidRefusal<BossRaidClaimRewardResponse>("DAMAGE_TOO_LOW", "At least " + raid.Base.minDamage.ToString("N0") + " damage is required for rewards.");
        }

        GenericItemResponseData reward = new GenericItemResponseData();
        reward.obtainedItems = new List<AccountItemObj>();
        GrantRewardBundle(account, participant.IsOwner() ? raid.Base.ownerRewardBundle : raid.Base.contributorRewardBundle, reward);
        if (raid.Mvp() == participant)
        {
            GrantRewardBundle(account, raid.Raid.mvpRewardBundle, reward);
        }
        participant.claimed = true;
        participant.claimedAt = World.Now;

        BossRaidClaimRewardResponse response = Result<BossRaidClaimRewardResponse>(Codes.Success, "Success");
        response.data = BossRaidDetail(raid, account);
        response.data.rewardData = reward;
        return BossRaidDone(body.data.requestId, response);
    }

    // ---- PvP info ----

    // get-account-pvp-info/{accountWalletId}: the address of the account's versus graph.
    [Service("GET", "get-account-pvp-info/*")]
    object GetAccountPvpInfo(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<GetAccountPvpInfoResponse>(Codes.SessionExpired, "Session expired");
        }
        string accountWalletId = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
        AccountWalletObj account = World.Account(Uri.UnescapeDataString(accountWalletId));
        if (account == null)
        {
            return Result<GetAccountPvpInfoResponse>(Codes.Rejected, "Account not found");
        }
        GetAccountPvpInfoResponse response = Result<GetAccountPvpInfoResponse>(Codes.Success, "Success");
        response.accountPvpInfo = new AccountPvpInfoObj();
        response.accountPvpInfo.versusApexGraphUrl = World.BaseUrl + "/resources/pvp/" + Uri.EscapeDataString(account.id) + "-" + account.ArenaProfile.arenaPoints + ".svg";
        return response;
    }

    // ---- Sessions ----

    World.BattleRecord NewBattle(AccountWalletObj account, string kind, TeamSetupObj team, long expiryDate)
    {
        World.BattleRecord battle = new World.BattleRecord();
        battle.Kind = kind;
        battle.TransactionId = World.NewToken();
        battle.Team = Snapshot(team);
        BattleSessionObj session = new BattleSessionObj();
        session.id = World.NewId("battle");
        session.axieIds = team.axieIds;
        session.status = "Active";
        session.battleSessionAccountWalletId = account.id;
        session.startDate = World.Now;
        session.expiryDate = expiryDate;
        battle.Session = session;
        World.Battles[session.id] = battle;
        return battle;
    }

    // Closes the session with the client's result (1: the player won, which a session past its expiry cannot) and keeps
    // the battle log; returns whether the player won.
    bool EndSession(World.BattleRecord battle, int result, string battleData)
    {
        BattleSessionObj session = battle.Session;
        bool won = result == 1 && session.expiryDate > World.Now;
        session.result = won ? 1 : 0;
        session.status = "Ended";
        session.endDate = World.Now;
        battle.BattleData = battleData;
        return won;
    }

    // The account's team with its axie states, when it is valid (three different axies the account has), else null.
    TeamSetupObj BattleTeam(AccountWalletObj account, string teamSetupId)
    {
        TeamSetupObj team = World.Team(account, teamSetupId);
        if (team == null)
        {
            return null;
        }
        World.FillTeam(account, team);
        return team.isValid ? team : null;
    }

    List<Axie> BattleAxies(AccountWalletObj account, string axieIds)
    {
        List<Axie> axies = new List<Axie>();
        foreach (string axieId in BattleTeamIds(axieIds))
        {
            Axie axie = World.TeamAxie(account, axieId);
            if (axie != null)
            {
                axies.Add(axie);
            }
        }
        return axies;
    }

    static string[] BattleTeamIds(string axieIds)
    {
        string[] ids = string.IsNullOrEmpty(axieIds) ? new string[0] : axieIds.Split(',');
        for (int i = 0; i < ids.Length; i++)
        {
            ids[i] = ids[i].Trim();
        }
        return ids;
    }

    // A copy that later changes to the account do not reach (the teams kept in sessions and the history).
    static T Snapshot<T>(T value) where T : class
    {
        return value == null ? null : JsonUtility.FromJson<T>(JsonUtility.ToJson(value));
    }

    static AccountWalletMiniObj Mini(AccountWalletObj account)
    {
        return JsonUtility.FromJson<AccountWalletMiniObj>(JsonUtility.ToJson(account));
    }

    static ArenaPointAuditMiniObj Mini(ArenaPointAuditObj audit)
    {
        return JsonUtility.FromJson<ArenaPointAuditMiniObj>(JsonUtility.ToJson(audit));
    }

    AxieStageBaseObj WildHuntStage(string stageId)
    {
        foreach (AxieStageBaseObj stage in World.Base.listStages.items)
        {
            if (stage.id == stageId)
            {
                return stage;
            }
        }
        return null;
    }

    // An amount times the account's booster while it runs, and times the bonus factor while the bonus formula is enabled.
    int Boosted(int amount, float boost, long boostEndDate, string bonusEnabled, string bonusFactor)
    {
        float total = amount;
        if (boost > 0 && boostEndDate > World.Now)
        {
            total *= boost;
        }
        float factor = World.FormulaFactors.GetFloatValue(bonusFactor);
        if (World.FormulaFactors.GetIntValue(bonusEnabled) == 1 && factor > 1)
        {
            total *= factor;
        }
        return Mathf.RoundToInt(total);
    }

    // Adds exp within the level and levels up while it reaches the level's exp (the database's levelExpRequiredMap, at index
    // level - 1), up to its maxLevel.
    void GainExp(Axie axie, int exp)
    {
        AxieDatabase database = World.Database;
        axie.exp += exp;
        while (axie.level < database.maxLevel && axie.exp >= database.levelExpRequiredMap[axie.level - 1])
        {
            axie.exp -= database.levelExpRequiredMap[axie.level - 1];
            axie.level++;
        }
        if (axie.level >= database.maxLevel)
        {
            axie.exp = 0;
        }
    }

    static AxieExtDataObj BattleAxieExtData(AccountWalletObj account, Axie axie)
    {
        AxieExtDataObj ext = new AxieExtDataObj();
        ext.id = "axie-ext-" + axie.id;
        ext.axieId = axie.id;
        ext.level = axie.level;
        ext.exp = axie.exp;
        ext.mastery = axie.mastery;
        ext.spiritGrade = axie.spiritGrade;
        ext.axieExtDataAccountWalletId = account.id;
        return ext;
    }

    // The AXP the battle gives each axie (AXP_PER_BATTLE on a win, times a running AXP booster, up to its cap; starters
    // get none), as AxpInfoObj rows for the result screen.
    List<AxpInfoObj> GainAxp(AccountWalletObj account, string axieIds, bool won)
    {
        int perBattle = won ? Math.Max(0, World.FormulaFactors.GetIntValue(FormulaFactorConstants.AXP_PER_BATTLE)) : 0;
        int defaultCap = World.FormulaFactors.GetIntValue(FormulaFactorConstants.AXP_CAP);
        AccountStatObj stat = account.AccountStat;
        List<AxpInfoObj> infos = new List<AxpInfoObj>();
        foreach (Axie axie in BattleAxies(account, axieIds))
        {
            AxpInfoObj info = new AxpInfoObj();
            info.axieId = axie.id;
            info.currentAxp = axie.gainedAxp;
            info.axpCap = axie.axpCap > 0 ? axie.axpCap : Math.Max(0, defaultCap);
            if (!IsStarterAxie(axie.id))
            {
                int gain = stat.axpMultiplier > 0 && stat.axpBoostEndDate > World.Now ? Mathf.RoundToInt(perBattle * stat.axpMultiplier) : perBattle;
                info.gainedAxp = Mathf.Clamp(gain, 0, Math.Max(0, info.axpCap - axie.gainedAxp));
                axie.gainedAxp += info.gainedAxp;
            }
            infos.Add(info);
        }
        return infos;
    }

    // The starter axies a first clear of the stage unlocks join the account's axies.
    void UnlockStarterAxies(AccountWalletObj account, int stageNo)
    {
        foreach (StarterAxieObj starter in World.Base.listStarterAxies.items)
        {
            if (starter.stageUnlock == stageNo && World.TeamAxie(account, starter.axie.id) == null)
            {
                account.accountAxies.Add(Snapshot(starter.axie));
            }
        }
    }

    int BattleItemQuantity(AccountWalletObj account, ItemBaseObj itemBase)
    {
        int quantity = 0;
        foreach (AccountItemObj item in account.accountItems)
        {
            if (item.GetItemBaseId() == itemBase.id)
            {
                quantity += Math.Max(0, item.GetAvailableQuantity());
            }
        }
        return quantity;
    }

    // Takes a quantity of an item base from the account's free stacks; a stack used up (and not on sale) is removed.
    void TakeBattleItem(AccountWalletObj account, ItemBaseObj itemBase, int quantity)
    {
        for (int i = account.accountItems.Count - 1; i >= 0 && quantity > 0; i--)
        {
            AccountItemObj item = account.accountItems[i];
            if (item.GetItemBaseId() != itemBase.id)
            {
                continue;
            }
            int taken = Math.Min(quantity, Math.Max(0, item.GetAvailableQuantity()));
            item.quantity -= taken;
            quantity -= taken;
            if (item.quantity <= 0 && item.quantityOnSale <= 0)
            {
                account.accountItems.RemoveAt(i);
            }
        }
    }

    // ---- Arena ----

    string ArenaDefenceTeamId(AccountWalletObj account)
    {
        return string.IsNullOrEmpty(account.ArenaProfile.arenaProfileDefTeamId) ? account.accountWalletDefaultTeamId : account.ArenaProfile.arenaProfileDefTeamId;
    }

    // Among the other accounts with a valid arena defence team, the three nearest in arena points (then by id) take turns
    // by the attacker's count of arena battles.
    AccountWalletObj ArenaOpponent(AccountWalletObj account)
    {
        List<AccountWalletObj> candidates = new List<AccountWalletObj>();
        foreach (AccountWalletObj other in World.Accounts)
        {
            if (other.id != account.id && other.ArenaProfile != null && BattleTeam(other, ArenaDefenceTeamId(other)) != null)
            {
                candidates.Add(other);
            }
        }
        if (candidates.Count == 0)
        {
            return null;
        }
        int points = account.ArenaProfile.arenaPoints;
        candidates.Sort((a, b) =>
        {
            int byDistance = Math.Abs(a.ArenaProfile.arenaPoints - points).CompareTo(Math.Abs(b.ArenaProfile.arenaPoints - points));
            return byDistance != 0 ? byDistance : string.CompareOrdinal(a.id, b.id);
        });
        int turns = Math.Min(3, candidates.Count);
        return candidates[(account.AccountStat.arenaCount + account.AccountStat.dailyArenaCount) % turns];
    }

    // A side of the battle as InitiateArenaBattle reads it: the account's wallet and its team in offTeam (attacker) or defTeam.
    static ArenaProfileObj ArenaPlayer(AccountWalletObj account, TeamSetupObj team, bool attacker)
    {
        ArenaProfileObj player = Snapshot(account.ArenaProfile);
        player.AccountWallet = Mini(account);
        if (attacker)
        {
            player.offTeam = team;
            player.arenaProfileOffTeamId = team.id;
        }
        else
        {
            player.defTeam = team;
            player.arenaProfileDefTeamId = team.id;
        }
        return player;
    }

    // Moves the account's arena points (never below 0) and records the move in the arena history.
    ArenaPointAuditObj MoveArenaPoints(AccountWalletObj account, int points, string type, World.BattleRecord battle)
    {
        ArenaPointAuditObj audit = new ArenaPointAuditObj();
        audit.id = World.NewId("arena-audit");
        audit.action = points > 0 ? "Gain" : points < 0 ? "Loss" : "None";
        audit.type = type;
        audit.relatedId = battle.Session.id;
        audit.timestamp = World.Now;
        audit.fromTier = account.ArenaProfile.tier;
        audit.toTier = account.ArenaProfile.tier;
        audit.fromPoint = account.ArenaProfile.arenaPoints;
        audit.toPoint = Math.Max(0, audit.fromPoint + points);
        audit.arenaPointAuditAccountWalletId = account.id;
        account.ArenaProfile.arenaPoints = audit.toPoint;
        account.AccountStat.arenaPoints = audit.toPoint;

        BattleSessionMiniObj session = JsonUtility.FromJson<BattleSessionMiniObj>(JsonUtility.ToJson(battle.Session));
        session.AccountWallet = Mini(World.Account(battle.Session.battleSessionAccountWalletId));
        session.DefAccountWallet = Mini(World.Account(battle.DefenderId));
        session.offTeam = battle.Team;
        session.defTeam = battle.DefenderTeam;
        audit.BattleSession = session;
        World.ArenaHistory.Add(Snapshot(audit));
        return audit;
    }

    // One mode of the seeded battle modes, in turn by the given count (weights repeat a mode in the turn).
    List<ModeBaseObj> ArenaModes(int turn)
    {
        List<ModeBaseObj> turns = new List<ModeBaseObj>();
        foreach (ModeBaseObj mode in World.SeedData.battleModes)
        {
            for (int i = 0; i < Math.Max(1, mode.weight); i++)
            {
                turns.Add(mode);
            }
        }
        List<ModeBaseObj> modes = new List<ModeBaseObj>();
        if (turns.Count > 0)
        {
            modes.Add(turns[turn % turns.Count]);
        }
        return modes;
    }

    ModeBaseObj BattleMode(string type)
    {
        foreach (ModeBaseObj mode in World.SeedData.battleModes)
        {
            if (string.Equals(mode.type, type, StringComparison.OrdinalIgnoreCase))
            {
                return mode;
            }
        }
        return null;
    }

    // ---- Dojos ----

    GymBaseObj DojoGymBase(GymObj gym)
    {
        return GymBase(gym.level) ?? gym.gymBaseObj;
    }

    // Why the account may not challenge the gym now, or null.
    string DojoChallengeRefusal(AccountWalletObj account, GymObj gym, string axieIds)
    {
        GymBaseObj gymBase = DojoGymBase(gym);
        if (gym.ownerAccount != null && gym.ownerAccount.id == account.id)
        {
            return "You already own this dojo";
        }
        if (gym.nextChallengeDate > World.Now)
        {
            return "This dojo is locked until " + DateTimeOffset.FromUnixTimeMilliseconds(gym.nextChallengeDate).UtcDateTime.ToString("yyyy-MM-dd HH:mm") + " UTC";
        }
        if (gym.lastChallengedByAccountId == account.id && gym.nextRepeatDate > World.Now)
        {
            return "You can challenge this dojo again after " + DateTimeOffset.FromUnixTimeMilliseconds(gym.nextRepeatDate).UtcDateTime.ToString("yyyy-MM-dd HH:mm") + " UTC";
        }
        int owned = 0;
        foreach (GymOwnerSessionObj session in World.GymOwnerSessionsOf(account.id))
        {
            if (session.endDate <= 0)
            {
                owned++;
            }
        }
        if (owned >= MaxOwnedDojos)
        {
            return "You already own the maximum of " + MaxOwnedDojos + " dojos";
        }
        int limit = World.FormulaFactors.GetIntValue(FormulaFactorConstants.DOJO_CHALLENGE_LIMIT);
        if (limit > 0 && account.AccountStat.dailyDojoChallengeCount >= limit)
        {
            return "Daily dojo challenge limit reached (" + limit + ")";
        }
        ItemBaseObj badge = World.ItemBaseByType(ItemBaseType.AuthBadge.ToString());
        if (gymBase == null || badge == null || BattleItemQuantity(account, badge) < gymBase.challengeCost)
        {
            return "Not enough Honor Badges";
        }
        TeamSetupObj team = BattleTeam(account, account.accountWalletDefaultTeamId);
        if (team == null)
        {
            return "A valid default team is required";
        }
        foreach (string axieId in BattleTeamIds(axieIds))
        {
            if (Array.IndexOf(BattleTeamIds(team.axieIds), axieId) < 0)
            {
                return "Axie " + axieId + " is not in your default team";
            }
            if (DojoGuardedBy(account, axieId, null))
            {
                return "Axie " + axieId + " already guards a dojo";
            }
        }
        return null;
    }

    // Whether the axie is the trainer of a dojo the account still holds (other than the given owner session).
    bool DojoGuardedBy(AccountWalletObj account, string axieId, string exceptSessionId)
    {
        foreach (GymOwnerSessionObj session in World.GymOwnerSessionsOf(account.id))
        {
            if (session.endDate <= 0 && session.id != exceptSessionId && session.Gym != null && session.Gym.trainer != null && session.Gym.trainer.id == axieId)
            {
                return true;
            }
        }
        return false;
    }

    // Makes the axie (one of the challenging team) the gym's trainer, with its slot's config and skills.
    void SetDojoTrainer(GymObj gym, World.BattleRecord battle, AccountWalletObj account, string axieId)
    {
        int slot = Math.Max(0, Array.IndexOf(BattleTeamIds(battle.Team.axieIds), axieId));
        Axie axie = World.TeamAxie(account, axieId);
        gym.trainer = Snapshot(axie);
        string[] configs = (battle.Team.configs ?? "").Split(',');
        string[] skills = (battle.Team.skills ?? "").Split(',');
        gym.trainerConfig = slot < configs.Length ? configs[slot] : axie.config;
        gym.trainerSkill = slot < skills.Length ? skills[slot] : "00:00:00:00:00:00";
    }

    // ---- Boss raid ----

    // As Refuse, and "6" BOSS_RAID_LOCKED until the account has cleared the wild hunt stage BossRaidController requires.
    T RefuseBossRaid<T>(Request request, string accountWalletId, out AccountWalletObj account) where T : BossRaidResponseBase, new()
    {
        T refused = Refuse<T>(request, accountWalletId, out account);
        if (refused != null)
        {
            refused.errorCode = refused.resultCode == Codes.SessionExpired ? "SESSION_EXPIRED" : "ACCOUNT_MISMATCH";
            return refused;
        }
        if (!BossRaidController.IsEntryUnlocked(account.AccountStat.latestStageCleared))
        {
            account = null;
            return BossRaidRefusal<T>("BOSS_RAID_LOCKED", "Boss Raid unlocks at Wild Hunt stage " + BossRaidController.RequiredWildHuntLevel + ".");
        }
        return null;
    }

    static T BossRaidRefusal<T>(string errorCode, string message) where T : BossRaidResponseBase, new()
    {
        T response = Result<T>(Codes.Rejected, message);
        response.errorCode = errorCode;
        return response;
    }

    // The answer already given to the request id (a retried request), marked alreadyProcessed, or null.
    T BossRaidRepeat<T>(string requestId) where T : BossRaidResponseBase
    {
        string json;
        if (string.IsNullOrEmpty(requestId) || !World.BossRaidRequests.TryGetValue(requestId, out json))
        {
            return null;
        }
        T response = JsonUtility.FromJson<T>(json);
        response.alreadyProcessed = true;
        return response;
    }

    T BossRaidDone<T>(string requestId, T response) where T : BossRaidResponseBase
    {
        if (!string.IsNullOrEmpty(requestId))
        {
            World.BossRaidRequests[requestId] = JsonUtility.ToJson(response);
        }
        return response;
    }

    BossRaidBaseObj BossRaidBase(string bossKey)
    {
        foreach (BossRaidBaseObj bossBase in World.Base.listBossRaidBases.items)
        {
            if (string.Equals(bossBase.bossKey, bossKey, StringComparison.OrdinalIgnoreCase))
            {
                return bossBase;
            }
        }
        return null;
    }

    // The raid's status, turned EXPIRED once its time is up uncleared.
    string UpdateBossRaid(World.BossRaidRecord raid)
    {
        if (raid.Raid.status == "OPEN" && raid.Raid.expiresAt <= World.Now)
        {
            raid.Raid.status = "EXPIRED";
            raid.Raid.updatedAt = World.Now;
        }
        return raid.Raid.status;
    }

    // Weeks start on Monday 00:00 UTC (the epoch was a Thursday).
    long BossRaidWeek()
    {
        return (World.Now / DayMs + 3) / 7;
    }

    // The account's attacks this week (the weekly count starts again in a new week).
    int BossRaidAttemptsUsed(AccountWalletObj account)
    {
        long week;
        if (!World.BossRaidAttemptWeeks.TryGetValue(account.id, out week) || week != BossRaidWeek())
        {
            account.AccountStat.weeklyBossRaidAttempts = 0;
            World.BossRaidAttemptWeeks[account.id] = BossRaidWeek();
        }
        return account.AccountStat.weeklyBossRaidAttempts;
    }

    // What every boss raid answer carries: the time, the weekly attempts, the bosses and the player's summon stones.
    BossRaidData BossRaidAnswerData(AccountWalletObj account)
    {
        BossRaidData data = new BossRaidData();
        data.serverTime = World.Now;
        data.weeklyAttemptsUsed = BossRaidAttemptsUsed(account);
        data.weeklyAttemptsMax = BossRaidWeeklyAttempts;
        data.weeklyAttemptsRemaining = Math.Max(0, BossRaidWeeklyAttempts - data.weeklyAttemptsUsed);
        data.nextWeeklyResetAt = ((BossRaidWeek() + 1) * 7 - 3) * DayMs;
        List<BossRaidBaseObj> bases = new List<BossRaidBaseObj>();
        List<BossRaidSummonStoneCountObj> stones = new List<BossRaidSummonStoneCountObj>();
        foreach (BossRaidBaseObj bossBase in World.Base.listBossRaidBases.items)
        {
            if (bossBase.enabled <= 0)
            {
                continue;
            }
            bases.Add(bossBase);
            ItemBaseObj stone = World.ItemBase(bossBase.GetSummonStoneItemBaseId());
            if (stone != null && stones.Find(s => s.itemBaseId == stone.id) == null)
            {
                stones.Add(new BossRaidSummonStoneCountObj { itemBaseId = stone.id, quantity = BattleItemQuantity(account, stone) });
            }
        }
        data.bossRaidBases = bases.ToArray();
        data.bossRaidBase = bases.Count > 0 ? bases[0] : null;
        data.summonStoneCounts = stones.ToArray();
        return data;
    }

    // The raids the account takes part in: view ACTIVE those still open, COMPLETED the cleared or expired ones, else all.
    BossRaidViewObj[] MyBossRaidViews(AccountWalletObj account, string view)
    {
        List<BossRaidViewObj> views = new List<BossRaidViewObj>();
        foreach (World.BossRaidRecord raid in World.BossRaids)
        {
            if (raid.Participant(account.id) == null)
            {
                continue;
            }
            bool open = UpdateBossRaid(raid) == "OPEN";
            if (string.Equals(view, "ACTIVE", StringComparison.OrdinalIgnoreCase) && !open
                || string.Equals(view, "COMPLETED", StringComparison.OrdinalIgnoreCase) && open)
            {
                continue;
            }
            views.Add(BossRaidView(raid, account));
        }
        return views.ToArray();
    }

    BossRaidViewObj BossRaidView(World.BossRaidRecord raid, AccountWalletObj account)
    {
        BossRaidData detail = BossRaidDetail(raid, account);
        BossRaidViewObj view = new BossRaidViewObj();
        view.bossRaid = detail.bossRaid;
        view.bossRaidBase = detail.bossRaidBase;
        view.myParticipant = detail.myParticipant;
        view.derivedTotalDamage = detail.derivedTotalDamage;
        view.derivedRemainingHp = detail.derivedRemainingHp;
        view.derivedCleared = detail.derivedCleared;
        view.myTotalDamage = detail.myTotalDamage;
        view.myBestDamage = detail.myBestDamage;
        view.myAttackCount = detail.myAttackCount;
        view.claimable = detail.claimable;
        view.claimPending = detail.claimPending;
        view.mvpEligible = detail.mvpEligible;
        view.ownerDisplayName = detail.ownerDisplayName;
        view.ownerProfileIconId = detail.ownerProfileIconId;
        return view;
    }

    BossRaidData BossRaidDetail(World.BossRaidRecord raid, AccountWalletObj account)
    {
        UpdateBossRaid(raid);
        BossRaidData data = BossRaidAnswerData(account);
        AccountWalletObj owner = World.Account(raid.Raid.GetOwnerAccountWalletId());
        BossRaidParticipantObj mine = raid.Participant(account.id);
        BossRaidParticipantObj mvp = raid.Raid.status == "CLEARED" ? raid.Mvp() : null;
        List<BossRaidParticipantObj> ranked = new List<BossRaidParticipantObj>(raid.Participants);
        ranked.Sort((a, b) => b.totalDamage.CompareTo(a.totalDamage));
        for (int i = 0; i < ranked.Count; i++)
        {
            ranked[i].rank = i + 1;
            ranked[i].mvp = ranked[i] == mvp;
            ranked[i].currentPlayer = ranked[i] == mine;
        }
        raid.Raid.participantCount = raid.Participants.Count;

        data.bossRaid = raid.Raid;
        data.bossRaidBase = raid.Base;
        data.participants = ranked.ToArray();
        List<BossRaidAttackLogObj> recent = raid.Attacks.GetRange(Math.Max(0, raid.Attacks.Count - 10), Math.Min(10, raid.Attacks.Count));
        recent.Reverse();
        data.recentAttacks = recent.ToArray();
        data.derivedTotalDamage = raid.TotalDamage();
        data.derivedRemainingHp = Math.Max(0, raid.Raid.maxHp - data.derivedTotalDamage);
        data.derivedCleared = raid.Raid.status == "CLEARED";
        data.myParticipant = mine;
        data.myTotalDamage = mine != null ? mine.totalDamage : 0;
        data.myBestDamage = mine != null ? mine.bestDamage : 0;
        data.myAttackCount = mine != null ? mine.attackCount : 0;
        data.claimable = mine != null && data.derivedCleared && !mine.HasClaimed() && BossRaidClaimable(raid, mine);
        data.claimPending = false;
        data.mvpEligible = mine != null && mine == mvp;
        data.ownerDisplayName = owner != null ? owner.nickname : null;
        data.ownerProfileIconId = owner != null ? owner.profileIconId : null;
        return data;
    }

    static bool BossRaidClaimable(World.BossRaidRecord raid, BossRaidParticipantObj participant)
    {
        return participant.IsOwner() || participant.totalDamage >= raid.Base.minDamage;
    }

    BossRaidParticipantObj NewBossRaidParticipant(World.BossRaidRecord raid, AccountWalletObj account, string role)
    {
        BossRaidParticipantObj participant = new BossRaidParticipantObj();
        participant.id = World.NewId("raid-participant");
        participant.bossRaidID = raid.Raid.id;
        participant.bossRaidId = raid.Raid.id;
        participant.accountWalletID = account.id;
        participant.accountWalletId = account.id;
        participant.role = role;
        participant.displayName = account.nickname;
        participant.profileIconId = account.profileIconId;
        participant.ttlDate = raid.Raid.expiresAt;
        return participant;
    }

    // Pays a reward bundle (a JSON array of {type: currency|item, key, quantity}): RainbowGem and Shard currencies, and
    // items by item base name or id; adds what was paid to the reward answer.
    void GrantRewardBundle(AccountWalletObj account, string bundle, GenericItemResponseData reward)
    {
        foreach (ProgressionRewardBundleObj entry in ProgressionJsonHelper.FromJsonArray<ProgressionRewardBundleObj>(bundle))
        {
            if (entry == null || entry.quantity <= 0)
            {
                continue;
            }
            if (entry.IsCurrency() && string.Equals(entry.key, "RainbowGem", StringComparison.OrdinalIgnoreCase))
            {
                account.gemAmount += entry.quantity;
                reward.gemObtained += entry.quantity;
            }
            else if (entry.IsCurrency() && string.Equals(entry.key, "Shard", StringComparison.OrdinalIgnoreCase))
            {
                account.shardAmount += entry.quantity;
                reward.shardObtained += entry.quantity;
            }
            else if (entry.IsItem())
            {
                ItemBaseObj itemBase = World.ItemBaseByName(entry.key) ?? World.ItemBase(entry.key);
                if (itemBase != null)
                {
                    AccountItemObj obtained = Snapshot(World.AddItem(account, itemBase, entry.quantity));
                    obtained.quantity = entry.quantity;
                    reward.obtainedItems.Add(obtained);
                }
            }
        }
    }
}

public sealed partial class World
{
    public const string WildHuntBattle = "WildHunt";
    public const string ArenaBattle = "Arena";
    public const string DojoBattle = "Dojo";
    public const string BossRaidBattle = "BossRaid";

    public sealed partial class Seed
    {
        // The game modes a ranked battle or a dojo (by its defaultModeBase) is played in.
        public List<ModeBaseObj> battleModes;
    }

    // A battle session the server opened, with what its end needs.
    public sealed class BattleRecord
    {
        public string Kind;
        public string TransactionId;
        public BattleSessionObj Session;
        // The attacking team as it was at the start.
        public TeamSetupObj Team;
        public List<ModeBaseObj> Modes;
        // Arena: the defending account and its team.
        public string DefenderId;
        public TeamSetupObj DefenderTeam;
        // Dojo: the challenged gym, and the owner session a win gave.
        public GymObj Gym;
        public string OwnerSessionId;
        public string BossRaidId;
        // The battle log the client sent at the end (base64 JSON of its BattleStateHeader).
        public string BattleData;
        // The answer given at the end, given again if the end is sent again.
        public object Ended;
    }

    // A summoned boss raid with its participants and attacks.
    public sealed class BossRaidRecord
    {
        public BossRaidObj Raid;
        public BossRaidBaseObj Base;
        public readonly List<BossRaidParticipantObj> Participants = new List<BossRaidParticipantObj>();
        public readonly List<BossRaidAttackLogObj> Attacks = new List<BossRaidAttackLogObj>();

        public BossRaidParticipantObj Participant(string accountWalletId)
        {
            return Participants.Find(p => p.GetAccountWalletId() == accountWalletId);
        }

        public int TotalDamage()
        {
            int total = 0;
            foreach (BossRaidParticipantObj participant in Participants)
            {
                total += participant.totalDamage;
            }
            return total;
        }

        // The top damage dealer (the earliest to join among equals), or null before anyone dealt damage.
        public BossRaidParticipantObj Mvp()
        {
            BossRaidParticipantObj mvp = null;
            foreach (BossRaidParticipantObj participant in Participants)
            {
                if (participant.totalDamage > 0 && (mvp == null || participant.totalDamage > mvp.totalDamage))
                {
                    mvp = participant;
                }
            }
            return mvp;
        }
    }

    // Every battle session by id.
    public readonly Dictionary<string, BattleRecord> Battles = new Dictionary<string, BattleRecord>();
    // The arena point moves of ranked arena battles, oldest first: for each battle the attacker's and the defender's
    // "ArenaAttackInit"/"ArenaDefendInit" rows at its start and their Victory/Defeat rows at its end, each with the
    // battle (both wallets and teams) in BattleSession. The rows of one account carry its arenaPointAuditAccountWalletId.
    public readonly List<ArenaPointAuditObj> ArenaHistory = new List<ArenaPointAuditObj>();
    public readonly List<BossRaidRecord> BossRaids = new List<BossRaidRecord>();
    // Boss raid request id -> the answer given (the game resends the same request id when it retries).
    public readonly Dictionary<string, string> BossRaidRequests = new Dictionary<string, string>();
    // Account id -> the week its weeklyBossRaidAttempts count.
    public readonly Dictionary<string, long> BossRaidAttemptWeeks = new Dictionary<string, long>();

    // The account's battle session of the kind, or null.
    public BattleRecord Battle(string accountWalletId, string battleSessionId, string kind)
    {
        BattleRecord battle;
        if (string.IsNullOrEmpty(battleSessionId) || !Battles.TryGetValue(battleSessionId, out battle)
            || battle.Kind != kind || battle.Session.battleSessionAccountWalletId != accountWalletId)
        {
            return null;
        }
        return battle;
    }

    // The account's unfinished, unexpired session of the kind that the transaction id (sent again by the game until the
    // battle ends) names, or null.
    public BattleRecord OpenBattle(string accountWalletId, string kind, string transactionId)
    {
        if (string.IsNullOrEmpty(transactionId))
        {
            return null;
        }
        foreach (BattleRecord battle in Battles.Values)
        {
            if (battle.TransactionId == transactionId && battle.Kind == kind && battle.Session.battleSessionAccountWalletId == accountWalletId
                && battle.Ended == null && battle.Session.expiryDate > Now)
            {
                return battle;
            }
        }
        return null;
    }

    public BossRaidRecord BossRaid(string bossRaidId)
    {
        return BossRaids.Find(raid => raid.Raid.id == bossRaidId);
    }
}
