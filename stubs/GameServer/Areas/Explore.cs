// Stand-in for the game's server: land exploration ("Wild Discovery"): scouting slots, speed-ups, rescouts and cancels,
// exploring a scouted land (the map's moves, camp and harvest).
using System;
using System.Collections.Generic;
using System.Text;

public sealed partial class GameServer
{
    // As LandExploreController's defaults: energy to scout, energy to explore before accessories, the slots every account has.
    const int ScoutEnergyRequired = 1;
    const int ExploreEnergyRequired = 5;
    const int BaseScoutingSessions = 3;
    // Only finished lands smaller than this on both sides may be rescouted.
    const int RescoutLandSizeLimit = 8;
    // AxieFormulaHelper's defaults when the formula factors do not set them.
    const int DefaultSpeedScoutGemCost = 3;
    const int DefaultCampExploreGemCost = 5;
    const int DefaultAxpCap = 1000;
    // As the map shows them: the hearts a boss fight needs (the boss takes all but one of them), a chimera's AXP,
    // a trap's damage and a shrine's recovery of health and stamina.
    const int BossRequiredHealth = 5;
    const string BossHealthWarning = "I can only fight the boss with at least 5 Hearts!";
    const int AxpPerChimera = 50;
    const int TrapDamage = 1;
    const int ShrineRecovery = 2;

    // The account's scouting sessions; each finished one shows the land it found.
    [Service("GET", "GET_EXPLORE_SESSIONS_SERVICE_NAME")]
    object GetExploreSessions(Request request)
    {
        AccountWalletObj account;
        GetExploreSessionsResponse refused = Refuse<GetExploreSessionsResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        List<ScoutSessionObj> sessions = World.ScoutSessionsOf(account.id);
        foreach (ScoutSessionObj session in sessions)
        {
            ScoutResolveLand(session);
        }
        GetExploreSessionsResponse response = Result<GetExploreSessionsResponse>(Codes.Success, "Success");
        response.data = sessions;
        return response;
    }

    // Sends an idle enlisted axie to scout in a free slot, for the scouting energy.
    [Service("POST", "INITIATE_SCOUTING_SERVICE_NAME")]
    object InitiateScouting(Request request)
    {
        InitiateScoutingRequest body = request.Read<InitiateScoutingRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericScoutingResponse refused = Refuse<GenericScoutingResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }

        Axie axie = ScoutAxie(account, body.data.axieId);
        if (axie == null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Axie not found");
        }
        List<ScoutSessionObj> sessions = World.ScoutSessionsOf(account.id);
        foreach (ScoutSessionObj other in sessions)
        {
            if (other.scoutAxieId == axie.id)
            {
                return Result<GenericScoutingResponse>(Codes.Rejected, "This Axie is already out scouting");
            }
        }
        if (sessions.Count >= MaxScoutingSessions(account))
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "No free scouting slot");
        }
        if (ExploreAvailableEnergy(account) < ScoutEnergyRequired)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Not enough energy");
        }

        ExploreSpendEnergy(account, ScoutEnergyRequired);
        ExploreCountScouts(account, 1);

        ScoutSessionObj session = new ScoutSessionObj();
        session.id = World.NewId("scout");
        session.accountWalletID = account.id;
        session.scoutAxieId = axie.id;
        session.scoutAccessories = ScoutAccessories(axie);
        session.landKeys = "";
        ScoutStart(account, session);
        World.ScoutSessions.Add(session);

        GenericScoutingResponse response = Result<GenericScoutingResponse>(Codes.Success, "Success");
        response.data = session;
        return response;
    }

    // Ends a scouting session (or an exploration with its loot) without harvesting it; nothing is given back.
    [Service("POST", "CANCEL_SESSION_SERVICE_NAME")]
    object CancelScoutSession(Request request)
    {
        GenericScoutingRequest body = request.Read<GenericScoutingRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ScoutSession(account.id, body.data.scoutSessionId);
        if (session == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Scouting session not found");
        }
        World.ScoutSessions.Remove(session);
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Finishes a scouting at once for the speed-up gem cost; the land it found shows in the answer.
    [Service("POST", "INITIATE_SPEED_SCOUT_SERVICE_NAME")]
    object InitiateSpeedScout(Request request)
    {
        GenericScoutingRequest body = request.Read<GenericScoutingRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericScoutingResponse refused = Refuse<GenericScoutingResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ScoutSession(account.id, body.data.scoutSessionId);
        if (session == null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Scouting session not found");
        }
        if (!IsScouting(session))
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Scouting is already finished");
        }
        int cost = ExploreFormulaFactor(FormulaFactorConstants.SPEED_SCOUT_GEM_COST, DefaultSpeedScoutGemCost);
        if (account.gemAmount < cost)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Not enough Rainbow Gems");
        }

        ExploreSpendGems(account, cost);
        ScoutFinishNow(session);
        account.AccountStat.speedUpCount++;

        GenericScoutingResponse response = Result<GenericScoutingResponse>(Codes.Success, "Success");
        response.data = session;
        return response;
    }

    // Speeds up every listed scouting still running (ones that finished meanwhile are skipped and not charged).
    [Service("POST", "INITIATE_MASS_SPEED_SCOUT_SERVICE_NAME")]
    object InitiateMassSpeedScout(Request request)
    {
        GenericMassScoutingRequest body = request.Read<GenericMassScoutingRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        List<ScoutSessionObj> sessions;
        string missing = ScoutSessionsListed(account, body.data.scoutSessionIds, out sessions);
        if (missing != null)
        {
            return Result<GenericResponse>(Codes.Rejected, missing);
        }
        List<ScoutSessionObj> running = new List<ScoutSessionObj>();
        foreach (ScoutSessionObj session in sessions)
        {
            if (IsScouting(session))
            {
                running.Add(session);
            }
        }
        if (running.Count == 0)
        {
            return Result<GenericResponse>(Codes.Rejected, "No scouting to speed up");
        }
        int cost = running.Count * ExploreFormulaFactor(FormulaFactorConstants.SPEED_SCOUT_GEM_COST, DefaultSpeedScoutGemCost);
        if (account.gemAmount < cost)
        {
            return Result<GenericResponse>(Codes.Rejected, "Not enough Rainbow Gems");
        }

        ExploreSpendGems(account, cost);
        foreach (ScoutSessionObj session in running)
        {
            ScoutFinishNow(session);
        }
        account.AccountStat.speedUpCount += running.Count;
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Sends the axie out again from a finished, unexplored land smaller than 8x8, for the scouting energy.
    [Service("POST", "INITIATE_RESCOUTING_SERVICE_NAME")]
    object InitiateRescouting(Request request)
    {
        GenericScoutingRequest body = request.Read<GenericScoutingRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericScoutingResponse refused = Refuse<GenericScoutingResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ScoutSession(account.id, body.data.scoutSessionId);
        if (session == null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Scouting session not found");
        }
        string notAllowed = RescoutRefusal(session);
        if (notAllowed != null)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, notAllowed);
        }
        if (ExploreAvailableEnergy(account) < ScoutEnergyRequired)
        {
            return Result<GenericScoutingResponse>(Codes.Rejected, "Not enough energy");
        }

        ExploreSpendEnergy(account, ScoutEnergyRequired);
        ExploreCountScouts(account, 1);
        ScoutStart(account, session);

        GenericScoutingResponse response = Result<GenericScoutingResponse>(Codes.Success, "Success");
        response.data = session;
        return response;
    }

    // Rescouts every listed session; each must be a finished, unexplored land smaller than 8x8, one energy each.
    [Service("POST", "INITIATE_MASS_RESCOUTING_SERVICE_NAME")]
    object InitiateMassRescouting(Request request)
    {
        GenericMassScoutingRequest body = request.Read<GenericMassScoutingRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        List<ScoutSessionObj> sessions;
        string missing = ScoutSessionsListed(account, body.data.scoutSessionIds, out sessions);
        if (missing != null)
        {
            return Result<GenericResponse>(Codes.Rejected, missing);
        }
        if (sessions.Count == 0)
        {
            return Result<GenericResponse>(Codes.Rejected, "No land to rescout");
        }
        foreach (ScoutSessionObj session in sessions)
        {
            string notAllowed = RescoutRefusal(session);
            if (notAllowed != null)
            {
                return Result<GenericResponse>(Codes.Rejected, notAllowed);
            }
        }
        int energy = sessions.Count * ScoutEnergyRequired;
        if (ExploreAvailableEnergy(account) < energy)
        {
            return Result<GenericResponse>(Codes.Rejected, "Not enough energy");
        }

        ExploreSpendEnergy(account, energy);
        ExploreCountScouts(account, sessions.Count);
        foreach (ScoutSessionObj session in sessions)
        {
            ScoutStart(account, session);
        }
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Starts exploring a scouted land, paid in energy or in honor plates (useHonorPlates=1); uses one of the day's explores.
    // The map starts unexplored with the axie's stamina and health (its base stats and the accessories it scouted with).
    [Service("POST", "INITIATE_EXPLORE_SERVICE_NAME")]
    object InitiateExplore(Request request)
    {
        InitiateExploreRequest body = request.Read<InitiateExploreRequest>();
        if (body == null || body.data == null)
        {
            return Result<InitiateExploreResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        InitiateExploreResponse refused = Refuse<InitiateExploreResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ScoutSession(account.id, body.data.scoutSessionId);
        if (session == null)
        {
            return Result<InitiateExploreResponse>(Codes.Rejected, "Scouting session not found");
        }
        ScoutResolveLand(session);
        if (session.explored != 0)
        {
            return Result<InitiateExploreResponse>(Codes.Rejected, "This land is already being explored");
        }
        LandBaseObj land = World.LandBase(session.landKeys);
        if (IsScouting(session) || land == null)
        {
            return Result<InitiateExploreResponse>(Codes.Rejected, "Scouting is not finished yet");
        }
        Axie axie = ScoutAxie(account, session.scoutAxieId);
        if (axie == null)
        {
            return Result<InitiateExploreResponse>(Codes.Rejected, "Missing Axie #" + session.scoutAxieId);
        }
        if (account.enlistLimit - account.AccountStat.dailyExploreCount <= 0)
        {
            return Result<InitiateExploreResponse>(Codes.Rejected, "No explores left today");
        }

        int energyRequired;
        int stamina;
        int health;
        ExploreStats(axie, session.scoutAccessories, out energyRequired, out stamina, out health);
        if (body.data.useHonorPlates == 1)
        {
            ItemBaseObj honorPlate = World.ItemBaseByType(ItemBaseType.AuthBadge.ToString());
            AccountItemObj plates = honorPlate != null ? World.ItemStack(account, honorPlate.id) : null;
            if (plates == null || plates.GetAvailableQuantity() < energyRequired)
            {
                return Result<InitiateExploreResponse>(Codes.Rejected, "Not enough Honor Plates");
            }
            plates.quantity -= energyRequired;
            AccountStatObj plateStat = account.AccountStat;
            plateStat.dailyHonorPlateCount += energyRequired;
            plateStat.weeklyHonorPlateCount += energyRequired;
            plateStat.seasonHonorPlateCount += energyRequired;
        }
        else
        {
            if (ExploreAvailableEnergy(account) < energyRequired)
            {
                return Result<InitiateExploreResponse>(Codes.Rejected, "Not enough energy");
            }
            ExploreSpendEnergy(account, energyRequired);
        }
        AccountStatObj stat = account.AccountStat;
        stat.dailyExploreCount++;
        stat.weeklyExploreCount++;
        stat.seasonExploreCount++;

        ExploreSessionObj explore = new ExploreSessionObj();
        explore.id = World.NewId("explore");
        explore.accountWalletID = account.id;
        explore.scoutSessionID = session.id;
        explore.timestamp = World.Now;
        explore.landKey = land.key;
        explore.status = 1;
        explore.scoutAccessories = session.scoutAccessories;
        explore.cachedData = NewExploreMap(land, stamina, health);
        session.explored = 1;
        session.exploreSession = explore;

        InitiateExploreResponse response = Result<InitiateExploreResponse>(Codes.Success, "Success");
        response.data = new InitiateExploreResponseData();
        response.data.scoutSession = session;
        return response;
    }

    // One step on the map. The server resolves the tile from the land and its position: an unexplored tile (1 stamina) reveals
    // loot, nothing, a trap (1 heart), a shrine, a chimera or a boss; a revealed chimera is fought for 1 heart and leaves AXP;
    // a boss needs 5 hearts, takes 4 and leaves a reward from the boss's land; a shrine gives back 2 health and 2 stamina.
    // Locked tiles (not next to an explored tile, or next to a chimera or boss) are refused, as the map shows them.
    [Service("POST", "MOVE_EXPLORE_SERVICE_NAME")]
    object MoveExplore(Request request)
    {
        MoveExploreRequest body = request.Read<MoveExploreRequest>();
        if (body == null || body.data == null)
        {
            return Result<MoveExploreResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        MoveExploreResponse refused = Refuse<MoveExploreResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ExploringSession(account.id, body.data.exploreSessionId);
        if (session == null)
        {
            return Result<MoveExploreResponse>(Codes.Rejected, "Explore session not found");
        }
        ExploreMapObj map = session.exploreSession.cachedData;
        int x = body.data.xPos;
        int y = body.data.yPos;
        if (x < 0 || y < 0 || x >= map.xCount || y >= map.yCount)
        {
            return Result<MoveExploreResponse>(Codes.Rejected, "This area is locked.");
        }
        ExploreMapNodeObj node = map.GetNodeMap()[x, y];
        string notAllowed = ExploreMoveRefusal(map, node);
        if (notAllowed != null)
        {
            return Result<MoveExploreResponse>(Codes.Rejected, notAllowed);
        }

        int staminaBefore = map.stamina;
        int healthBefore = map.health;
        bool wasUnexplored = node.IsUnexplored();
        ExploreResolveNode(account, session, map, node);
        map.turn++;

        AccountStatObj stat = account.AccountStat;
        int staminaUsed = Math.Max(0, staminaBefore - map.stamina);
        int heartUsed = Math.Max(0, healthBefore - map.health);
        stat.dailyStaminaUsed += staminaUsed;
        stat.weeklyStaminaUsed += staminaUsed;
        stat.seasonStaminaUsed += staminaUsed;
        stat.dailyHeartUsed += heartUsed;
        stat.weeklyHeartUsed += heartUsed;
        stat.seasonHeartUsed += heartUsed;
        if (wasUnexplored)
        {
            stat.dailyTilesExplored++;
            stat.weeklyTilesExplored++;
            stat.seasonTilesExplored++;
        }

        MoveExploreResponse response = Result<MoveExploreResponse>(Codes.Success, "Success");
        response.data = new MoveExploreResponseData();
        response.data.exploreSession = session.exploreSession;
        response.data.nodesExplored = new List<ExploreMapNodeObj> { node };
        return response;
    }

    // Rests on the map for the camp gem cost: stamina and health back to full.
    [Service("POST", "CAMP_EXPLORE_SERVICE_NAME")]
    object CampExplore(Request request)
    {
        GenericExploreRequest body = request.Read<GenericExploreRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericExploreResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericExploreResponse refused = Refuse<GenericExploreResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ExploringSession(account.id, body.data.exploreSessionId);
        if (session == null)
        {
            return Result<GenericExploreResponse>(Codes.Rejected, "Explore session not found");
        }
        ExploreMapObj map = session.exploreSession.cachedData;
        if (map.stamina >= map.totalStamina && map.health >= map.totalHealth)
        {
            return Result<GenericExploreResponse>(Codes.Rejected, "Your Axie is already well rested");
        }
        int cost = ExploreFormulaFactor(FormulaFactorConstants.CAMP_EXPLORE_GEM_COST, DefaultCampExploreGemCost);
        if (account.gemAmount < cost)
        {
            return Result<GenericExploreResponse>(Codes.Rejected, "Not enough Rainbow Gems");
        }

        ExploreSpendGems(account, cost);
        map.stamina = map.totalStamina;
        map.health = map.totalHealth;

        GenericExploreResponse response = Result<GenericExploreResponse>(Codes.Success, "Success");
        response.data = session.exploreSession;
        return response;
    }

    // Leaves the map with its loot: shards and gems to the account, AXP to the scouting axie (up to its cap), items into the
    // account's items, and one explore point per explored tile. The session ends. Refused on the first turn.
    [Service("POST", "HARVEST_EXPLORE_SERVICE_NAME")]
    object HarvestExplore(Request request)
    {
        HarvestExploreRequest body = request.Read<HarvestExploreRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Bad request");
        }
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        ScoutSessionObj session = World.ExploringSession(account.id, body.data.exploreSessionId);
        if (session == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Explore session not found");
        }
        ExploreMapObj map = session.exploreSession.cachedData;
        if (map.IsFirstTurn())
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Explore at least one tile before harvesting");
        }

        GenericItemResponseData data = new GenericItemResponseData();
        data.obtainedItems = new List<AccountItemObj>();
        data.profileIconsObtained = new List<string>();
        int axp = 0;
        foreach (ExploreLootObj loot in map.lootData)
        {
            if (loot.itemName == "Shard")
            {
                data.shardObtained += loot.quantity;
            }
            else if (loot.itemName == "Gem")
            {
                data.gemObtained += loot.quantity;
            }
            else if (loot.itemName == "AXP")
            {
                axp += loot.quantity;
            }
            else
            {
                ItemBaseObj itemBase = World.ItemBaseByName(loot.itemName);
                if (itemBase != null && loot.quantity > 0)
                {
                    AccountItemObj item = World.AddItem(account, itemBase, loot.quantity);
                    data.obtainedItems.Add(ExploreObtainedItem(item, loot.quantity));
                }
            }
        }
        foreach (ExploreMapNodeObj node in map.mapData)
        {
            if (node.IsExplored())
            {
                data.exploreObtained++;
            }
        }

        account.shardAmount += data.shardObtained;
        account.gemAmount += data.gemObtained;
        Axie axie = ScoutAxie(account, session.scoutAxieId);
        if (axie != null && axp > 0)
        {
            int cap = axie.axpCap > 0 ? axie.axpCap : ExploreFormulaFactor(FormulaFactorConstants.AXP_CAP, DefaultAxpCap);
            data.axpObtained = Math.Min(axp, Math.Max(0, cap - axie.gainedAxp));
            axie.gainedAxp += data.axpObtained;
        }
        AccountStatObj stat = account.AccountStat;
        stat.explorePoints += data.exploreObtained;
        stat.seasonExplorePoints += data.exploreObtained;
        account.ArenaProfile.explorePoints += data.exploreObtained;
        stat.harvestCount++;
        World.ScoutSessions.Remove(session);

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // The refusal for a move onto the tile, as the map decides which tiles can be clicked, or null.
    static string ExploreMoveRefusal(ExploreMapObj map, ExploreMapNodeObj node)
    {
        if (node.IsUnexplored())
        {
            bool openEdge = map.IsFirstTurn() && map.IsSideNode(node);
            if (!openEdge && (!map.HasExploredNeighbourNode(node) || map.HasBlockedNeighbourNode(node)))
            {
                return "This area is locked.";
            }
            if (map.health <= 0)
            {
                return "I'm hurt, let's harvest and leave.";
            }
            if (map.stamina <= 0)
            {
                return "I'm tired, let's harvest and leave.";
            }
            return null;
        }
        if (node.IsBlocked() && node.IsBoss())
        {
            return map.health < BossRequiredHealth ? BossHealthWarning : null;
        }
        if (node.IsBlocked() && node.IsChimera())
        {
            return map.health <= 0 ? "I'm hurt, let's harvest and leave." : null;
        }
        if (node.IsPendingAction() && node.IsShrine())
        {
            return null;
        }
        if (node.IsExplored())
        {
            return "This tile is already explored.";
        }
        return "This area is locked.";
    }

    void ExploreResolveNode(AccountWalletObj account, ScoutSessionObj session, ExploreMapObj map, ExploreMapNodeObj node)
    {
        LandBaseObj land = World.LandBase(session.exploreSession.landKey);
        if (node.IsUnexplored())
        {
            map.stamina--;
            LandDropRateObj drop = ExploreDrop(land, land.key + ":" + node.xPos + ":" + node.yPos);
            string dropType = drop != null ? ExploreNormalize(drop.dropType) : "none";
            if (dropType == "chimera" || ((dropType == "boss" || dropType == "bosschimera" || dropType == "bossthornberry" || dropType == "bossghost") && map.IsSideNode(node)))
            {
                // A boss keeps to the inner tiles: on an edge it is a plain chimera.
                ExploreSetNode(node, ExploreMapNodeObj.NODE_BLOCKED, "Chimera", "", 0);
            }
            else if (dropType == "boss" || dropType == "bosschimera" || dropType == "bossthornberry" || dropType == "bossghost")
            {
                ExploreSetNode(node, ExploreMapNodeObj.NODE_BLOCKED, drop.dropType, "", 0);
            }
            else if (dropType == "trap")
            {
                map.health = Math.Max(0, map.health - TrapDamage);
                ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "TrapBroken", "", 0);
            }
            else if (dropType == "shrine")
            {
                ExploreSetNode(node, ExploreMapNodeObj.NODE_PENDING, "Shrine", "", 0);
            }
            else if (dropType == "none" || dropType == "empty")
            {
                ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "None", "", 0);
            }
            else
            {
                string itemName = !string.IsNullOrEmpty(drop.itemName) ? drop.itemName : drop.dropType;
                ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "Item", itemName, drop.itemQuantity);
                ExploreAddLoot(map, itemName, drop.itemQuantity);
            }
        }
        else if (node.IsBlocked() && node.IsBoss())
        {
            map.health = Math.Max(0, map.health - (BossRequiredHealth - 1));
            LandDropRateObj reward = ExploreDrop(World.LandBase(node.dropType), land.key + ":" + node.xPos + ":" + node.yPos + ":" + node.dropType);
            if (reward != null && !string.IsNullOrEmpty(reward.itemName) && reward.itemQuantity > 0)
            {
                ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "Item", reward.itemName, reward.itemQuantity);
                ExploreAddLoot(map, reward.itemName, reward.itemQuantity);
            }
            else
            {
                ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "None", node.dropType, 0);
            }
        }
        else if (node.IsBlocked() && node.IsChimera())
        {
            map.health = Math.Max(0, map.health - 1);
            ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "Item", "AXP", AxpPerChimera);
            ExploreAddLoot(map, "AXP", AxpPerChimera);
        }
        else
        {
            map.health = Math.Min(map.totalHealth, map.health + ShrineRecovery);
            map.stamina = Math.Min(map.totalStamina, map.stamina + ShrineRecovery);
            ExploreSetNode(node, ExploreMapNodeObj.NODE_EXPLORED, "None", "Shrine", 0);
        }
    }

    static void ExploreSetNode(ExploreMapNodeObj node, int status, string dropType, string itemName, int itemQuantity)
    {
        node.status = status;
        node.dropType = dropType;
        node.itemName = itemName;
        node.itemQuantity = itemQuantity;
    }

    static void ExploreAddLoot(ExploreMapObj map, string itemName, int quantity)
    {
        foreach (ExploreLootObj loot in map.lootData)
        {
            if (loot.itemName == itemName)
            {
                loot.quantity += quantity;
                return;
            }
        }
        map.lootData.Add(new ExploreLootObj { itemName = itemName, quantity = quantity });
    }

    // The land's drop for a key: one of its drop rates, picked by weight from a hash of the key (null when it has none).
    static LandDropRateObj ExploreDrop(LandBaseObj land, string key)
    {
        if (land == null || land.landDropRates == null || land.landDropRates.items == null)
        {
            return null;
        }
        int total = 0;
        foreach (LandDropRateObj drop in land.landDropRates.items)
        {
            total += Math.Max(0, drop.rate);
        }
        if (total <= 0)
        {
            return null;
        }
        long roll = ExploreHash(key) % (uint)total;
        foreach (LandDropRateObj drop in land.landDropRates.items)
        {
            roll -= Math.Max(0, drop.rate);
            if (roll < 0)
            {
                return drop;
            }
        }
        return null;
    }

    static string ExploreNormalize(string dropType)
    {
        return string.IsNullOrEmpty(dropType) ? "none" : dropType.Replace("_", "").Replace("-", "").Replace(" ", "").ToLowerInvariant();
    }

    // A stable hash (FNV-1a) of the text, the same in every run.
    static uint ExploreHash(string text)
    {
        uint hash = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(text))
        {
            hash = (hash ^ b) * 16777619;
        }
        return hash;
    }

    static ExploreMapObj NewExploreMap(LandBaseObj land, int stamina, int health)
    {
        ExploreMapObj map = new ExploreMapObj();
        map.xCount = land.xCount;
        map.yCount = land.yCount;
        map.mapData = new List<ExploreMapNodeObj>();
        for (int y = 0; y < land.yCount; y++)
        {
            for (int x = 0; x < land.xCount; x++)
            {
                map.mapData.Add(new ExploreMapNodeObj { xPos = x, yPos = y, status = ExploreMapNodeObj.NODE_UNEXPLORED, dropType = "", itemName = "" });
            }
        }
        map.lootData = new List<ExploreLootObj>();
        map.stamina = stamina;
        map.totalStamina = stamina;
        map.health = health;
        map.totalHealth = health;
        map.turn = 0;
        return map;
    }

    // As AxieState.CalculateExploreStats: the explore energy less the accessories' reductions, and the base stamina and
    // hearts of the axie's class plus the accessories it wears that it also scouted with.
    void ExploreStats(Axie axie, string scoutAccessories, out int energyRequired, out int stamina, out int health)
    {
        energyRequired = ExploreEnergyRequired;
        stamina = 0;
        health = 0;
        foreach (AxieBaseObj axieBase in World.Base.listAxieBases.items)
        {
            if (string.Equals(axieBase.axieClass, axie.type, StringComparison.OrdinalIgnoreCase))
            {
                stamina = axieBase.baseStamina;
                health = axieBase.baseHeart;
            }
        }
        List<string> scouted = new List<string>(string.IsNullOrEmpty(scoutAccessories) ? new string[0] : scoutAccessories.Split(','));
        if (axie.equipmentInstances != null)
        {
            foreach (EquipmentInstance equipment in axie.equipmentInstances)
            {
                AccessoryBaseObj accessory = ExploreAccessory(equipment.alias);
                if (accessory != null && scouted.Contains(equipment.alias))
                {
                    energyRequired -= accessory.reduceEnergy;
                    stamina += accessory.addStamina;
                    health += accessory.addHealth;
                }
            }
        }
        energyRequired = Math.Max(0, energyRequired);
    }

    // The accessories the axie wears when it goes scouting, as the session keeps them ("key,key").
    string ScoutAccessories(Axie axie)
    {
        List<string> keys = new List<string>();
        if (axie.equipmentInstances != null)
        {
            foreach (EquipmentInstance equipment in axie.equipmentInstances)
            {
                if (ExploreAccessory(equipment.alias) != null)
                {
                    keys.Add(equipment.alias);
                }
            }
        }
        return string.Join(",", keys);
    }

    AccessoryBaseObj ExploreAccessory(string key)
    {
        if (World.Base.listAccessoryBases == null || World.Base.listAccessoryBases.items == null)
        {
            return null;
        }
        foreach (AccessoryBaseObj accessory in World.Base.listAccessoryBases.items)
        {
            if (accessory.key == key)
            {
                return accessory;
            }
        }
        return null;
    }

    // An enlisted axie of the account.
    static Axie ScoutAxie(AccountWalletObj account, string axieId)
    {
        foreach (Axie axie in account.accountAxies)
        {
            if (axie.id == axieId)
            {
                return axie;
            }
        }
        return null;
    }

    // As LandExploreController.GetMaxScoutingSession.
    static int MaxScoutingSessions(AccountWalletObj account)
    {
        return Math.Max(Math.Max(BaseScoutingSessions, account.scoutingLimit), BaseScoutingSessions + Math.Max(0, account.addScoutSlots));
    }

    bool IsScouting(ScoutSessionObj session)
    {
        return session.explored == 0 && session.completeDate > World.Now;
    }

    string RescoutRefusal(ScoutSessionObj session)
    {
        ScoutResolveLand(session);
        if (session.explored != 0)
        {
            return "This land is already being explored";
        }
        LandBaseObj land = World.LandBase(session.landKeys);
        if (session.completeDate > World.Now || land == null)
        {
            return "Scouting is not finished yet";
        }
        if (land.xCount >= RescoutLandSizeLimit || land.yCount >= RescoutLandSizeLimit)
        {
            return "Only lands smaller than " + RescoutLandSizeLimit + "x" + RescoutLandSizeLimit + " can be rescouted";
        }
        return null;
    }

    // The listed sessions of the account, or the refusal when one is unknown.
    string ScoutSessionsListed(AccountWalletObj account, List<string> scoutSessionIds, out List<ScoutSessionObj> sessions)
    {
        sessions = new List<ScoutSessionObj>();
        if (scoutSessionIds == null)
        {
            return null;
        }
        foreach (string scoutSessionId in scoutSessionIds)
        {
            ScoutSessionObj session = World.ScoutSession(account.id, scoutSessionId);
            if (session == null)
            {
                return "Scouting session not found";
            }
            if (!sessions.Contains(session))
            {
                sessions.Add(session);
            }
        }
        return null;
    }

    // (Re)starts the scouting: the land is found when it finishes, drawn with the account's scout count at the start.
    void ScoutStart(AccountWalletObj account, ScoutSessionObj session)
    {
        World.ScoutDraws[session.id] = account.AccountStat.scoutCount;
        session.timestamp = World.Now;
        session.completeDate = World.Now + World.ScoutDurationMs;
        session.landKeys = "";
    }

    void ScoutFinishNow(ScoutSessionObj session)
    {
        session.completeDate = World.Now;
        ScoutResolveLand(session);
    }

    // A finished scouting finds its land: picked by the lands' scout rates from a hash of the session and its draw.
    void ScoutResolveLand(ScoutSessionObj session)
    {
        if (session.explored != 0 || session.completeDate > World.Now || World.LandBase(session.landKeys) != null)
        {
            return;
        }
        List<LandBaseObj> lands = new List<LandBaseObj>();
        int total = 0;
        foreach (LandBaseObj land in World.Base.listLandBases.items)
        {
            bool open = (land.startDate <= 0 || land.startDate <= World.Now) && (land.endDate <= 0 || land.endDate > World.Now);
            if (land.rate > 0 && open && !IsBossRewardLand(land.key))
            {
                lands.Add(land);
                total += land.rate;
            }
        }
        if (total <= 0)
        {
            return;
        }
        int draw;
        World.ScoutDraws.TryGetValue(session.id, out draw);
        long roll = ExploreHash(session.id + ":" + draw) % (uint)total;
        foreach (LandBaseObj land in lands)
        {
            roll -= land.rate;
            if (roll < 0)
            {
                session.landKeys = land.key;
                return;
            }
        }
    }

    // The lands that only hold a boss's rewards (keyed by the boss's drop type) are never scouted.
    static bool IsBossRewardLand(string landKey)
    {
        string key = (landKey ?? "").Trim();
        return string.Equals(key, "BossChimera", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "BossThornberry", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "BossGhost", StringComparison.OrdinalIgnoreCase);
    }

    int ExploreFormulaFactor(string name, int fallback)
    {
        int value = World.FormulaFactors.GetIntValue(name);
        return value != -999 ? value : fallback;
    }

    // As AxieSessionHelper.GetAvailableEnergy: the day's energy left.
    static int ExploreAvailableEnergy(AccountWalletObj account)
    {
        return account.energyLimit - account.AccountStat.dailyEnergyCount;
    }

    void ExploreSpendEnergy(AccountWalletObj account, int amount)
    {
        AccountStatObj stat = account.AccountStat;
        stat.dailyEnergyCount += amount;
        stat.weeklyEnergyCount += amount;
        stat.seasonEnergyCount += amount;
        stat.lastEnergyUseDate = World.Now;
    }

    static void ExploreSpendGems(AccountWalletObj account, int amount)
    {
        account.gemAmount -= amount;
        AccountStatObj stat = account.AccountStat;
        stat.dailySpendGem += amount;
        stat.weeklySpendGem += amount;
        stat.seasonSpendGem += amount;
    }

    static void ExploreCountScouts(AccountWalletObj account, int count)
    {
        AccountStatObj stat = account.AccountStat;
        stat.scoutCount += count;
        stat.dailyScoutCount += count;
        stat.weeklyScoutCount += count;
        stat.seasonScoutCount += count;
    }

    // The account item as the game adds it: its id and base, with the quantity just obtained.
    static AccountItemObj ExploreObtainedItem(AccountItemObj item, int quantity)
    {
        AccountItemObj obtained = new AccountItemObj();
        obtained.id = item.id;
        obtained.quantity = quantity;
        obtained.itemBaseID = item.itemBaseID;
        obtained.accountItemItemBaseId = item.accountItemItemBaseId;
        obtained.accountItemAccountWalletId = item.accountItemAccountWalletId;
        obtained.ItemBase = item.ItemBase;
        return obtained;
    }
}

public sealed partial class World
{
    public sealed partial class Seed
    {
        // How long a scouting takes.
        public int scoutMinutes;
        // Scouting sessions when the server starts; one without a completion date starts scouting when the world first reads it.
        public List<ScoutSessionObj> scoutSessions;
    }

    List<ScoutSessionObj> scoutSessions;

    // Scouting session id -> the account's scout count when it (re)started: which land it finds (0 for the seeded ones).
    public readonly Dictionary<string, int> ScoutDraws = new Dictionary<string, int>();

    // Every account's scouting sessions (with their explorations), oldest first.
    public List<ScoutSessionObj> ScoutSessions
    {
        get
        {
            if (scoutSessions == null)
            {
                scoutSessions = new List<ScoutSessionObj>();
                if (SeedData.scoutSessions != null)
                {
                    foreach (ScoutSessionObj session in SeedData.scoutSessions)
                    {
                        if (session.completeDate == 0)
                        {
                            session.timestamp = Now;
                            session.completeDate = Now + ScoutDurationMs;
                        }
                        scoutSessions.Add(session);
                    }
                }
            }
            return scoutSessions;
        }
    }

    public long ScoutDurationMs
    {
        get { return Math.Max(1, SeedData.scoutMinutes) * 60000L; }
    }

    public List<ScoutSessionObj> ScoutSessionsOf(string accountWalletId)
    {
        List<ScoutSessionObj> sessions = new List<ScoutSessionObj>();
        foreach (ScoutSessionObj session in ScoutSessions)
        {
            if (session.accountWalletID == accountWalletId)
            {
                sessions.Add(session);
            }
        }
        return sessions;
    }

    public ScoutSessionObj ScoutSession(string accountWalletId, string scoutSessionId)
    {
        foreach (ScoutSessionObj session in ScoutSessions)
        {
            if (session.accountWalletID == accountWalletId && session.id == scoutSessionId)
            {
                return session;
            }
        }
        return null;
    }

    // The scouting session whose exploration has the id.
    public ScoutSessionObj ExploringSession(string accountWalletId, string exploreSessionId)
    {
        if (string.IsNullOrEmpty(exploreSessionId))
        {
            return null;
        }
        foreach (ScoutSessionObj session in ScoutSessions)
        {
            if (session.accountWalletID == accountWalletId && session.explored != 0 && session.exploreSession != null && session.exploreSession.id == exploreSessionId)
            {
                return session;
            }
        }
        return null;
    }

    public LandBaseObj LandBase(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        foreach (LandBaseObj land in Base.listLandBases.items)
        {
            if (land.key == key)
            {
                return land;
            }
        }
        return null;
    }
}
