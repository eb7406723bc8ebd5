/*
 * Each Apply method takes the data a lobby request returned and writes it into the session state
 * AxieSessionHelper holds: the account wallet, team list, mails, gym owner sessions and blessing
 * status. Most changes go through that helper's update methods, and some edit the cached objects
 * in place. Null input is ignored. Equipped items are stored on teams as comma-separated id
 * strings, so unequipping rewrites those strings with a placeholder. Team changes are applied as
 * upserts, followed by clearing references to team ids that no longer exist.
 */
using System.Collections.Generic;

// Applies the result of a lobby request to AxieSessionHelper's state, so that the lobby
// shows it without loading the whole account again.
public static class LobbyMutationHelper
{
    /// <summary>
    /// Placeholder written into a slot whose item has been unequipped.
    /// </summary>
    private const string EMPTY_SLOT = "null";
    /// <summary>
    /// Item type credited with dojo honor core earnings.
    /// </summary>
    private const string HONOR_CORE_ITEM_TYPE = "HonorCore";

    //ACCOUNT

    // A summary account (not "full") carries no items, axies, teams, mails or profile icons:
    // those stay as loaded, and so does any part of the account the summary leaves out.
    public static void ApplyAccountWalletSummary(AccountWalletObj accountWalletSummary)
    {
        if (accountWalletSummary == null)
        {
            return;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet != null)
        {
            // These five are copied without any check, so any value the summary carries for them
            // is dropped.
            accountWalletSummary.accountItems = accountWallet.accountItems;
            accountWalletSummary.accountAxies = accountWallet.accountAxies;
            accountWalletSummary.accountTeams = accountWallet.accountTeams;
            accountWalletSummary.accountMails = accountWallet.accountMails;
            accountWalletSummary.accountProfileIcons = accountWallet.accountProfileIcons;

            // The remaining parts keep the summary's value and fall back to the loaded value only
            // when the summary's is null.
            if (accountWalletSummary.AccountQuestClaim == null)
            {
                accountWalletSummary.AccountQuestClaim = accountWallet.AccountQuestClaim;
            }
            if (accountWalletSummary.AccountStat == null)
            {
                accountWalletSummary.AccountStat = accountWallet.AccountStat;
            }
            if (accountWalletSummary.AccountOffers == null)
            {
                accountWalletSummary.AccountOffers = accountWallet.AccountOffers;
            }
            if (accountWalletSummary.ArenaProfile == null)
            {
                accountWalletSummary.ArenaProfile = accountWallet.ArenaProfile;
            }
            if (accountWalletSummary.profileCachedAxie == null)
            {
                accountWalletSummary.profileCachedAxie = accountWallet.profileCachedAxie;
            }
            if (accountWalletSummary.blessingStatus == null)
            {
                accountWalletSummary.blessingStatus = accountWallet.blessingStatus;
            }
        }

        // When no wallet is loaded yet, the summary is stored as it came.
        AxieSessionHelper.SetAccountWallet(accountWalletSummary);
    }

    public static void ApplyProfileIconChanged(string profileIconId)
    {
        AxieSessionHelper.SetProfileIconId(profileIconId);
    }

    public static void ApplyQuestClaims(List<string> questTypes)
    {
        if (questTypes == null)
        {
            return;
        }

        foreach (string questType in questTypes)
        {
            AxieSessionHelper.UpdateAccountQuestClaim(questType);
        }
    }

    //BLESSING

    public static void ApplyBlessingClaim(ReceiveBlessingResponseData data)
    {
        if (data == null)
        {
            return;
        }

        // Only a positive quantity counts; zero or negative audits change nothing.
        if (data.shardAudit != null && data.shardAudit.quantity > 0)
        {
            AxieSessionHelper.UpdateShardAmount(data.shardAudit.quantity);
        }

        if (data.accountItemAuditList != null)
        {
            List<AccountItemObj> obtainedItems = new List<AccountItemObj>();
            foreach (AccountItemAuditObj audit in data.accountItemAuditList)
            {
                if (audit != null && audit.AccountItem != null && audit.quantity > 0)
                {
                    // Copy that carries the audited quantity in place of the item's own, leaving
                    // the audit's item object unchanged.
                    obtainedItems.Add(CopyAccountItem(audit.AccountItem, audit.quantity));
                }
            }

            if (obtainedItems.Count > 0)
            {
                AxieSessionHelper.UpdateObtainedItems(obtainedItems);
            }
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        // Without a loaded wallet, the shard and item updates above still apply, but the blessing
        // state is left alone.
        if (accountWallet == null)
        {
            return;
        }

        // The next blessing opens at the daily reset.
        long blessingDate = DateUtil.GetCurrentUnixTimestamp();
        long nextBlessingDate = DateUtil.ConvertDateTimeToUnixTimestamp(DateUtil.GetStartOfNextDayUtc());

        AtiaBlessingStatusObj blessingStatus = accountWallet.blessingStatus;
        if (blessingStatus != null)
        {
            // Marks today's blessing as taken and active.
            blessingStatus.blessingAvailable = false;
            blessingStatus.currentlyActivated = true;
            // The streak goes on from a blessing on the day before; after a missed day it starts again at 1.
            bool streakContinued = blessingStatus.lastBlessingDate > 0
                && DateUtil.UnixTimeStampToDateTimeUtc(blessingStatus.lastBlessingDate).Date == DateUtil.GetStartOfDayUTCWithDayOffSet(-1);
            // Example: last blessing yesterday with streak 4 gives 5; a last blessing two days
            // ago, or none (0), gives 1.
            blessingStatus.streak = streakContinued ? blessingStatus.streak + 1 : 1;
            blessingStatus.lastBlessingDate = blessingDate;
            blessingStatus.nextBlessingDate = nextBlessingDate;
        }

        AccountStatObj accountStat = accountWallet.AccountStat;
        if (accountStat != null)
        {
            // The count goes up by one on every applied claim, even when blessingStatus is null.
            accountStat.blessingCount++;
            accountStat.lastBlessingDate = blessingDate;
            accountStat.nextBlessingDate = nextBlessingDate;
        }
    }

    //ITEMS

    public static void ApplyGenericItemResponse(GenericItemResponseData data)
    {
        if (data == null)
        {
            return;
        }

        AxieSessionHelper.UpdateGenericItemResponse(data);
    }

    // Currencies, points and profile icons only: the caller reloads or updates the items itself.
    public static void ApplyGenericItemResponseWithoutItems(GenericItemResponseData data)
    {
        if (data == null)
        {
            return;
        }

        // A new object copies only the non-item fields, so UpdateGenericItemResponse gets no item
        // list.
        GenericItemResponseData dataWithoutItems = new GenericItemResponseData();
        dataWithoutItems.shardObtained = data.shardObtained;
        dataWithoutItems.gemObtained = data.gemObtained;
        dataWithoutItems.energyObtained = data.energyObtained;
        dataWithoutItems.seasonPointsObtained = data.seasonPointsObtained;
        dataWithoutItems.valorObtained = data.valorObtained;
        dataWithoutItems.exploreObtained = data.exploreObtained;
        dataWithoutItems.axpObtained = data.axpObtained;
        dataWithoutItems.dojoPointsObtained = data.dojoPointsObtained;
        dataWithoutItems.hunterPointsObtained = data.hunterPointsObtained;
        dataWithoutItems.profileIconsObtained = data.profileIconsObtained;
        AxieSessionHelper.UpdateGenericItemResponse(dataWithoutItems);
    }

    // The item was taken off every team: its slots become empty.
    public static void ApplyItemUnequipped(AccountItemObj accountItem)
    {
        if (accountItem == null || string.IsNullOrEmpty(accountItem.id))
        {
            return;
        }

        // Each team in the session list is cleared; a null list is skipped.
        List<TeamSetupObj> teamList = AxieSessionHelper.GetTeamList();
        if (teamList != null)
        {
            foreach (TeamSetupObj team in teamList)
            {
                ClearEquippedItem(team, accountItem.id);
            }
        }

        // The team being edited and its revert copy are cleared as well, each skipped when null.
        ClearEquippedItem(AxieSessionHelper.GetCurrentEditTeam(), accountItem.id);
        ClearEquippedItem(AxieSessionHelper.GetRevertEditTeam(), accountItem.id);
    }

    //MAIL

    public static void ApplyMailCollected(AccountMailObj accountMail, GenericItemResponseData data)
    {
        // ApplyGenericItemResponse ignores null data, but the mail is still marked collected.
        ApplyGenericItemResponse(data);
        MarkMailCollected(accountMail);
    }

    public static void ApplyClaimableMailsCollected(List<AccountMailObj> accountMails)
    {
        if (accountMails == null)
        {
            return;
        }

        foreach (AccountMailObj accountMail in accountMails)
        {
            MarkMailCollected(accountMail);
        }
    }

    public static void ApplyMailRemoved(AccountMailObj accountMail)
    {
        if (accountMail != null)
        {
            AxieSessionHelper.RemoveAccountMail(accountMail.id);
        }
    }

    //DOJO

    public static void ApplyDojoEarning(int shardEarned, int dojoPointEarned, int honorCoreEarned, GymOwnerSessionObj collectedGymOwnerSession = null, GymOwnerSessionObj updatedGymOwnerSession = null)
    {
        // Each amount is credited only when it is positive.
        if (shardEarned > 0)
        {
            AxieSessionHelper.UpdateShardAmount(shardEarned);
        }

        if (dojoPointEarned > 0)
        {
            AxieSessionHelper.UpdateDojoPointsAmount(dojoPointEarned);
        }

        if (honorCoreEarned > 0)
        {
            AxieSessionHelper.AddAccountItemQuantityByType(HONOR_CORE_ITEM_TYPE, honorCoreEarned);
        }

        if (collectedGymOwnerSession != null)
        {
            // The collected session's pending amounts are set to zero, with the current time as
            // its last collection.
            ClearPendingEarning(collectedGymOwnerSession, DateUtil.GetCurrentUnixTimestamp());
        }

        if (updatedGymOwnerSession != null)
        {
            AxieSessionHelper.UpsertGymOwnerSession(updatedGymOwnerSession);
        }
    }

    public static void ApplyCollectAllDojoEarning(long collectTimestamp)
    {
        // The collect time is recorded even when there is no session list to clear.
        AxieSessionHelper.SetLastCollectTimestamp(collectTimestamp);

        List<GymOwnerSessionObj> gymOwnerSessionList = AxieSessionHelper.GetGymOwnerSessionList();
        if (gymOwnerSessionList == null)
        {
            return;
        }

        foreach (GymOwnerSessionObj gymOwnerSession in gymOwnerSessionList)
        {
            if (gymOwnerSession != null)
            {
                ClearPendingEarning(gymOwnerSession, collectTimestamp);
            }
        }
    }

    //TEAM

    public static void ApplyTeamUpdated(TeamSetupObj team, string previousTeamId = null)
    {
        if (team == null)
        {
            return;
        }

        AxieSessionHelper.UpsertTeam(team, previousTeamId);

        // Saved under a new id: the old one is gone.
        if (!string.IsNullOrEmpty(previousTeamId) && !string.Equals(previousTeamId, team.id))
        {
            AxieSessionHelper.ClearRetiredTeamReferences(previousTeamId);
        }
    }

    public static void ApplyDefaultTeamChanged(string teamId)
    {
        AxieSessionHelper.SetDefaultTeamId(teamId);
    }

    // The two teams have swapped their order (active); the team list follows it.
    public static void ApplyTeamReordered(TeamSetupObj team, TeamSetupObj swapTeam)
    {
        if (team == null || swapTeam == null)
        {
            return;
        }

        AxieSessionHelper.UpsertTeam(team);
        AxieSessionHelper.UpsertTeam(swapTeam);

        List<TeamSetupObj> teamList = AxieSessionHelper.GetTeamList();
        // Both positions are looked up after the upserts; -1 for a missing team, in which case
        // nothing is swapped.
        int teamIndex = teamList.FindIndex(existingTeam => existingTeam != null && string.Equals(existingTeam.id, team.id));
        int swapTeamIndex = teamList.FindIndex(existingTeam => existingTeam != null && string.Equals(existingTeam.id, swapTeam.id));
        // The entries are swapped only when their list order disagrees with their active values.
        // Example: team at index 0 with active 2 and swapTeam at index 3 with active 1 gives 0<3
        // true and 2<1 false, so they trade places; if the two already agree, the list stays as it
        // is.
        if (teamIndex >= 0 && swapTeamIndex >= 0 && (teamIndex < swapTeamIndex) != (team.active < swapTeam.active))
        {
            teamList[teamIndex] = swapTeam;
            teamList[swapTeamIndex] = team;
        }
    }

    public static bool TryApplyTeamDeleted(DeleteTeamResponse response, string deletedTeamId)
    {
        // Only a resultCode of "0" counts as success; anything else leaves the session unchanged
        // and returns false.
        if (response == null || response.resultCode == null || !response.resultCode.Equals("0"))
        {
            return false;
        }

        DeleteTeamResponseData data = response.data;
        // The id from the server wins; the caller's id is used when the response has none.
        string teamId = data != null && !string.IsNullOrEmpty(data.deletedTeamSetupId) ? data.deletedTeamSetupId : deletedTeamId;

        List<TeamSetupObj> teamList;
        // A team list from the server replaces the local one outright; otherwise every team with
        // that id is removed from a copy of the local list.
        if (data != null && data.teams != null)
        {
            teamList = data.teams;
        }
        else
        {
            // Copied, so the removal works on a new list, not on the one the session holds.
            teamList = AxieSessionHelper.GetTeamList() != null ? new List<TeamSetupObj>(AxieSessionHelper.GetTeamList()) : new List<TeamSetupObj>();
            teamList.RemoveAll(team => team != null && string.Equals(team.id, teamId));
        }

        AxieSessionHelper.SetTeamList(teamList);
        if (AxieSessionHelper.GetAccountWallet() != null)
        {
            // The wallet now points at the same list object as the session's team list.
            AxieSessionHelper.GetAccountWallet().accountTeams = teamList;
        }
        AxieSessionHelper.ClearRetiredTeamReferences(teamId);
        return true;
    }

    private static void ClearEquippedItem(TeamSetupObj team, string accountItemId)
    {
        if (team == null)
        {
            return;
        }

        team.primalCoreIds = ClearSlotId(team.primalCoreIds, accountItemId);
        team.metaIds = ClearSlotId(team.metaIds, accountItemId);
        team.manaCoreIds = ClearSlotId(team.manaCoreIds, accountItemId);
    }

    private static string ClearSlotId(string slotIds, string accountItemId)
    {
        // Null or empty strings are returned as they are.
        if (string.IsNullOrEmpty(slotIds))
        {
            return slotIds;
        }

        // Example: "a, b,c" with id "b" becomes "a,null,c"; slots are trimmed only for the match,
        // so untouched slots keep their spaces.
        string[] slots = slotIds.Split(",");
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].Trim().Equals(accountItemId))
            {
                slots[i] = EMPTY_SLOT;
            }
        }
        return string.Join(",", slots);
    }

    private static void MarkMailCollected(AccountMailObj accountMail)
    {
        if (accountMail == null)
        {
            return;
        }

        // Set on the caller's object and also, by id, through the session helper.
        accountMail.collected = 1;
        AxieSessionHelper.MarkAccountMailCollected(accountMail.id);
    }

    private static void ClearPendingEarning(GymOwnerSessionObj gymOwnerSession, long collectTimestamp)
    {
        // Sets every pending amount to zero and records the collection time.
        gymOwnerSession.pendingEarning = 0;
        gymOwnerSession.pendingDojoPoint = 0;
        gymOwnerSession.pendingHonorCore = 0;
        gymOwnerSession.lastCollectionDate = collectTimestamp;
    }

    /// <summary>
    /// Shallow copy: ItemBase and ItemMetadatas are shared with the source, not duplicated.
    /// </summary>
    private static AccountItemObj CopyAccountItem(AccountItemObj accountItem, int quantity)
    {
        AccountItemObj accountItemCopy = new AccountItemObj();
        accountItemCopy.id = accountItem.id;
        accountItemCopy.quantity = quantity;
        accountItemCopy.quantityOnSale = accountItem.quantityOnSale;
        accountItemCopy.accountItemItemBaseId = accountItem.accountItemItemBaseId;
        accountItemCopy.itemBaseID = accountItem.itemBaseID;
        accountItemCopy.accountItemAccountWalletId = accountItem.accountItemAccountWalletId;
        accountItemCopy.ItemBase = accountItem.ItemBase;
        accountItemCopy.ItemMetadatas = accountItem.ItemMetadatas;
        return accountItemCopy;
    }
}
