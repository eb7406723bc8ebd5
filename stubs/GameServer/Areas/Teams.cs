// Stand-in for the game's server: the teams (create, edit, default and arena defence team, rename, delete, reorder, list)
// and taking an equipped item off every team.
using System;
using System.Collections.Generic;

public sealed partial class GameServer
{
    // A team always has three slots; the game writes an empty one as "null".
    const int TeamSlots = 3;

    [Service("POST", "CREATE_TEAM_SERVICE_NAME")]
    object CreateTeam(Request request)
    {
        CreateTeamRequest body = request.Read<CreateTeamRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericTeamResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        GenericTeamResponse refused = Refuse<GenericTeamResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        if (account.accountTeams.Count >= account.teamLimit)
        {
            return Result<GenericTeamResponse>(Codes.Rejected, "Team limit reached (" + account.teamLimit + ")");
        }
        CreateTeamRequestData data = body.data;
        string refusal = CheckTeamSetup(account, data.axieIds, data.primalCoreIds, data.metaIds, data.manaCoreIds);
        if (refusal != null)
        {
            return Result<GenericTeamResponse>(Codes.Rejected, refusal);
        }

        TeamSetupObj team = new TeamSetupObj();
        team.id = World.NewId("team");
        team.active = LastTeamSlot(account) + 1;
        team.teamName = "Team " + team.active;
        SetTeamSetup(account, team, data.axieIds, data.primalCoreIds, data.metaIds, data.manaCoreIds, data.configs, data.skills);
        account.accountTeams.Add(team);

        GenericTeamResponse response = Result<GenericTeamResponse>(Codes.Success, "Success");
        response.data = team;
        return response;
    }

    [Service("POST", "UPDATE_TEAM_SERVICE_NAME")]
    object UpdateTeam(Request request)
    {
        UpdateTeamRequest body = request.Read<UpdateTeamRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericTeamResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        GenericTeamResponse refused = Refuse<GenericTeamResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        UpdateTeamRequestData data = body.data;
        TeamSetupObj team = World.Team(account, data.teamSetupId);
        if (team == null)
        {
            return Result<GenericTeamResponse>(Codes.Rejected, "Team not found");
        }
        string refusal = CheckTeamSetup(account, data.axieIds, data.primalCoreIds, data.metaIds, data.manaCoreIds);
        if (refusal != null)
        {
            return Result<GenericTeamResponse>(Codes.Rejected, refusal);
        }

        SetTeamSetup(account, team, data.axieIds, data.primalCoreIds, data.metaIds, data.manaCoreIds, data.configs, data.skills);

        GenericTeamResponse response = Result<GenericTeamResponse>(Codes.Success, "Success");
        response.data = team;
        return response;
    }

    [Service("POST", "SET_DEFAULT_TEAM_SERVICE_NAME")]
    object SetDefaultTeam(Request request)
    {
        SetTeamRequest body = request.Read<SetTeamRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        TeamSetupObj team = World.Team(account, body.data.teamSetupId);
        if (team == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Team not found");
        }
        account.accountWalletDefaultTeamId = team.id;
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // The arena defends with this team: only a full team of the account's own axies may defend.
    [Service("POST", "SET_ARENA_DEF_TEAM_SERVICE_NAME")]
    object SetArenaDefTeam(Request request)
    {
        SetTeamRequest body = request.Read<SetTeamRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        TeamSetupObj team = World.Team(account, body.data.teamSetupId);
        if (team == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Team not found");
        }
        World.FillTeam(account, team);
        if (!team.isValid)
        {
            return Result<GenericResponse>(Codes.Rejected, "This team cannot defend: it needs three axies");
        }
        account.ArenaProfile.arenaProfileDefTeamId = team.id;
        account.ArenaProfile.defTeam = team;
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    [Service("POST", "SET_TEAM_NAME_SERVICE_NAME")]
    object SetTeamName(Request request)
    {
        SetTeamNameRequest body = request.Read<SetTeamNameRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        TeamSetupObj team = World.Team(account, body.data.teamSetupId);
        if (team == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Team not found");
        }
        if (string.IsNullOrWhiteSpace(body.data.teamName))
        {
            return Result<GenericResponse>(Codes.Rejected, "Team name cannot be empty");
        }
        team.teamName = body.data.teamName;
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // The teams after the deleted one move up a slot, so the slots stay 1..n.
    [Service("POST", "DELETE_TEAM_SERVICE_NAME")]
    object DeleteTeam(Request request)
    {
        DeleteTeamRequest body = request.Read<DeleteTeamRequest>();
        if (body == null || body.data == null)
        {
            return Result<DeleteTeamResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        DeleteTeamResponse refused = Refuse<DeleteTeamResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        TeamSetupObj team = World.Team(account, body.data.teamSetupId);
        if (team == null)
        {
            return Result<DeleteTeamResponse>(Codes.Rejected, "Team not found");
        }
        if (account.accountTeams.Count <= 1)
        {
            return Result<DeleteTeamResponse>(Codes.Rejected, "You cannot delete your last team");
        }
        if (team.id == account.accountWalletDefaultTeamId)
        {
            return Result<DeleteTeamResponse>(Codes.Rejected, "You cannot delete your active team");
        }
        if (account.ArenaProfile != null && (team.id == account.ArenaProfile.arenaProfileOffTeamId || team.id == account.ArenaProfile.arenaProfileDefTeamId))
        {
            return Result<DeleteTeamResponse>(Codes.Rejected, "You cannot delete an arena team");
        }

        account.accountTeams.Remove(team);
        foreach (TeamSetupObj other in account.accountTeams)
        {
            if (other.active > team.active)
            {
                other.active--;
            }
        }

        DeleteTeamResponse response = Result<DeleteTeamResponse>(Codes.Success, "Success");
        response.data = new DeleteTeamResponseData();
        response.data.deletedTeamSetupId = team.id;
        response.data.teams = account.accountTeams;
        return response;
    }

    // Swaps the slots of two neighbouring teams, both inside the slots the account may use (at least three).
    [Service("POST", "REORDER_TEAM_SERVICE_NAME")]
    object ReorderTeam(Request request)
    {
        ReorderTeamRequest body = request.Read<ReorderTeamRequest>();
        if (body == null || body.data == null)
        {
            return Result<ReorderTeamResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        ReorderTeamResponse refused = Refuse<ReorderTeamResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        TeamSetupObj team = World.Team(account, body.data.teamSetupId);
        TeamSetupObj swapTeam = World.Team(account, body.data.swapTeamSetupId);
        if (team == null || swapTeam == null || team == swapTeam)
        {
            return Result<ReorderTeamResponse>(Codes.Rejected, "Team not found");
        }
        int lastSlot = Math.Max(account.teamLimit, TeamSlots);
        if (team.active < 1 || team.active > lastSlot || swapTeam.active < 1 || swapTeam.active > lastSlot)
        {
            return Result<ReorderTeamResponse>(Codes.Rejected, "The team cannot move outside slots 1 to " + lastSlot);
        }
        if (Math.Abs(team.active - swapTeam.active) != 1)
        {
            return Result<ReorderTeamResponse>(Codes.Rejected, "A team can only move one slot at a time");
        }

        int active = team.active;
        team.active = swapTeam.active;
        swapTeam.active = active;
        // The list keeps slot order: the game renames a team by its index in the slot-ordered list.
        account.accountTeams.Sort((left, right) => left.active.CompareTo(right.active));

        ReorderTeamResponse response = Result<ReorderTeamResponse>(Codes.Success, "Success");
        response.data = new ReorderTeamResponseData();
        response.data.teamSetup = team;
        response.data.swapTeamSetup = swapTeam;
        return response;
    }

    [Service("GET", "GET_TEAM_LIST_SERVICE_NAME")]
    object GetTeamList(Request request)
    {
        AccountWalletObj account;
        GetTeamListResponse refused = Refuse<GetTeamListResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        foreach (TeamSetupObj team in account.accountTeams)
        {
            World.FillTeam(account, team);
        }
        GetTeamListResponse response = Result<GetTeamListResponse>(Codes.Success, "Success");
        response.data = account.accountTeams;
        return response;
    }

    // Takes the item out of every slot of every team of the account; the item itself stays in the inventory.
    [Service("POST", "REMOVE_EQUIP_SERVICE_NAME")]
    object RemoveEquip(Request request)
    {
        GenericItemRequest body = request.Read<GenericItemRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        AccountItemObj item = EquipmentItem(account, body.data.accountItemId);
        if (item == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Item not found");
        }
        if (!World.IsEquipped(account, item.id))
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This item is not equipped");
        }

        foreach (TeamSetupObj team in account.accountTeams)
        {
            team.primalCoreIds = ClearTeamSlot(team.primalCoreIds, item.id);
            team.metaIds = ClearTeamSlot(team.metaIds, item.id);
            team.manaCoreIds = ClearTeamSlot(team.manaCoreIds, item.id);
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        response.data.obtainedItems = new List<AccountItemObj> { item };
        return response;
    }

    // Null when the slots may be saved: three different axies of the account, and in the equipment slots only items of
    // the account of the slot's kind, not on sale, each used once in the team. Else the refusal shown to the player.
    string CheckTeamSetup(AccountWalletObj account, string axieIds, string primalCoreIds, string metaIds, string manaCoreIds)
    {
        List<string> axies = new List<string>();
        foreach (string axieId in TeamSlotIds(axieIds))
        {
            if (!IsTeamSlotFilled(axieId))
            {
                return "A team needs three axies";
            }
            if (World.TeamAxie(account, axieId) == null)
            {
                return "Axie " + axieId + " is not enlisted";
            }
            if (axies.Contains(axieId))
            {
                return "Axie " + axieId + " is in the team twice";
            }
            axies.Add(axieId);
        }
        if (axies.Count != TeamSlots)
        {
            return "A team needs three axies";
        }

        return CheckTeamEquipment(account, primalCoreIds, ItemBaseType.PrimalCore, "Primal core")
            ?? CheckTeamEquipment(account, metaIds, ItemBaseType.MetaCrystal, "Meta crystal")
            ?? CheckTeamEquipment(account, manaCoreIds, ItemBaseType.ManaCore, "Mana core");
    }

    string CheckTeamEquipment(AccountWalletObj account, string itemIds, ItemBaseType type, string kind)
    {
        string[] slots = TeamSlotIds(itemIds);
        if (slots.Length > TeamSlots)
        {
            return kind + ": a team has " + TeamSlots + " slots";
        }
        List<string> used = new List<string>();
        foreach (string itemId in slots)
        {
            if (!IsTeamSlotFilled(itemId))
            {
                continue;
            }
            AccountItemObj item = EquipmentItem(account, itemId);
            ItemBaseObj itemBase = item != null ? World.ItemBase(item.GetItemBaseId()) : null;
            if (itemBase == null || itemBase.type != type.ToString())
            {
                return kind + " " + itemId + " not found";
            }
            if (item.IsOnSale())
            {
                return kind + " " + itemBase.name + " is on sale";
            }
            if (used.Contains(itemId))
            {
                return kind + " " + itemBase.name + " is equipped twice";
            }
            used.Add(itemId);
        }
        return null;
    }

    // Stores the slots as the request sends them, then the axies they hold and the equip counters the quests read.
    void SetTeamSetup(AccountWalletObj account, TeamSetupObj team, string axieIds, string primalCoreIds, string metaIds, string manaCoreIds, string configs, string skills)
    {
        team.axieIds = axieIds;
        team.primalCoreIds = primalCoreIds;
        team.metaIds = metaIds;
        team.manaCoreIds = manaCoreIds;
        team.configs = configs;
        team.skills = skills;
        World.FillTeam(account, team);
        if (HasFilledTeamSlot(metaIds))
        {
            account.AccountStat.equipMetaCount = 1;
        }
        if (HasFilledTeamSlot(primalCoreIds))
        {
            account.AccountStat.equipPrimalCount = 1;
        }
    }

    static int LastTeamSlot(AccountWalletObj account)
    {
        int last = 0;
        foreach (TeamSetupObj team in account.accountTeams)
        {
            last = Math.Max(last, team.active);
        }
        return last;
    }

    static AccountItemObj EquipmentItem(AccountWalletObj account, string accountItemId)
    {
        foreach (AccountItemObj item in account.accountItems)
        {
            if (item.id == accountItemId)
            {
                return item;
            }
        }
        return null;
    }

    static string[] TeamSlotIds(string ids)
    {
        return string.IsNullOrEmpty(ids) ? new string[0] : ids.Split(',');
    }

    static bool IsTeamSlotFilled(string id)
    {
        return !string.IsNullOrWhiteSpace(id) && id.Trim() != "null";
    }

    static bool HasFilledTeamSlot(string ids)
    {
        foreach (string id in TeamSlotIds(ids))
        {
            if (IsTeamSlotFilled(id))
            {
                return true;
            }
        }
        return false;
    }

    static string ClearTeamSlot(string ids, string accountItemId)
    {
        string[] slots = TeamSlotIds(ids);
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].Trim() == accountItemId)
            {
                slots[i] = "null";
            }
        }
        return ids == null ? null : string.Join(",", slots);
    }
}

public sealed partial class World
{
    // The account's team, or null.
    public TeamSetupObj Team(AccountWalletObj account, string teamSetupId)
    {
        if (string.IsNullOrEmpty(teamSetupId))
        {
            return null;
        }
        foreach (TeamSetupObj team in account.accountTeams)
        {
            if (team.id == teamSetupId)
            {
                return team;
            }
        }
        return null;
    }

    // An axie of the account that may play in its teams (its enlisted axies, starters included), or null.
    public Axie TeamAxie(AccountWalletObj account, string axieId)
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

    // Sets the axie states of the team's three slots from the account's axies, and isValid: three different axies it still has.
    public void FillTeam(AccountWalletObj account, TeamSetupObj team)
    {
        string[] axieIds = string.IsNullOrEmpty(team.axieIds) ? new string[0] : team.axieIds.Split(',');
        Axie[] states = new Axie[3];
        bool valid = axieIds.Length == 3;
        for (int i = 0; i < states.Length; i++)
        {
            states[i] = i < axieIds.Length ? TeamAxie(account, axieIds[i].Trim()) : null;
            if (states[i] == null || (i > 0 && Array.IndexOf(states, states[i], 0, i) >= 0))
            {
                valid = false;
            }
        }
        team.axie1State = states[0];
        team.axie2State = states[1];
        team.axie3State = states[2];
        team.isValid = valid;
    }

    // Whether the item sits in a primal core, meta or mana core slot of any of the account's teams.
    public bool IsEquipped(AccountWalletObj account, string accountItemId)
    {
        foreach (TeamSetupObj team in account.accountTeams)
        {
            foreach (string ids in new[] { team.primalCoreIds, team.metaIds, team.manaCoreIds })
            {
                foreach (string id in string.IsNullOrEmpty(ids) ? new string[0] : ids.Split(','))
                {
                    if (id.Trim() == accountItemId)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
