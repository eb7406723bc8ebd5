// Stand-in for the game's server: the lobby's account extras (Atia's blessing, mails, quests, the daily login, season rewards,
// event-campaign quest claims, shop offers and the season pass, enlisting axies).
using System;
using System.Collections.Generic;
using System.Reflection;

public sealed partial class GameServer
{
    // The blessing's shard bonus grows with the streak up to this many days, as the game's BoostHelper caps its boosts.
    const int BlessingStreakCap = 10;

    // What COLLECT_ALL_MAIL answers when no mail can be collected; the mailbox takes it as benign.
    const string NothingToCollect = "2";

    // Atia's blessing: once per UTC day (the next one opens at the daily reset); the streak goes on from yesterday's
    // blessing, else starts again. Pays the seed's blessingReward: shards growing with the streak, and an item.
    [Service("GET", "RECEIVE_BLESSING_SERVICE_NAME")]
    object ReceiveBlessing(Request request)
    {
        AccountWalletObj account;
        ReceiveBlessingResponse refused = Refuse<ReceiveBlessingResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        if (account.blessingStatus == null)
        {
            account.blessingStatus = new AtiaBlessingStatusObj();
        }
        AtiaBlessingStatusObj status = account.blessingStatus;
        if (!status.blessingAvailable && !(status.currentlyActivated && World.Now >= status.nextBlessingDate))
        {
            return Result<ReceiveBlessingResponse>(Codes.Rejected, status.currentlyActivated ? "Atia's Blessing is not ready yet." : "Atia's Blessing is not active.");
        }

        long today = World.Now / World.AccountDayMs;
        bool continued = status.lastBlessingDate > 0 && status.lastBlessingDate / World.AccountDayMs == today - 1;
        status.streak = continued ? status.streak + 1 : 1;
        status.blessingAvailable = false;
        status.currentlyActivated = true;
        status.lastActivated = World.Now;
        status.lastBlessingDate = World.Now;
        status.nextBlessingDate = (today + 1) * World.AccountDayMs;

        AccountStatObj stat = account.AccountStat;
        stat.blessingCount++;
        stat.lastBlessingDate = status.lastBlessingDate;
        stat.nextBlessingDate = status.nextBlessingDate;

        World.SeedBlessingReward reward = World.SeedData.blessingReward;
        ReceiveBlessingResponseData data = new ReceiveBlessingResponseData();
        data.accountItemAuditList = new List<AccountItemAuditObj>();
        int shard = reward.shard + reward.shardPerStreak * (Math.Min(status.streak, BlessingStreakCap) - 1);
        account.shardAmount += shard;
        data.shardAudit = new ShardAuditObj { action = "ReceiveBlessing", quantity = shard, type = "Shard" };
        ItemBaseObj itemBase = World.ItemBase(reward.itemBaseId);
        if (itemBase != null && reward.quantity > 0)
        {
            AccountItemObj item = World.AddItem(account, itemBase, reward.quantity);
            data.accountItemAuditList.Add(new AccountItemAuditObj { quantity = reward.quantity, AccountItem = ObtainedCopy(item, reward.quantity) });
        }

        ReceiveBlessingResponse response = Result<ReceiveBlessingResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // One mail's rewards, when it is active, unexpired and not yet collected.
    [Service("GET", "COLLECT_MAIL_SERVICE_NAME")]
    object CollectMail(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountMailObj mail = FindMail(account, request["accountMailId"]);
        if (mail == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Mail not found.");
        }
        if (mail.collected != 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This mail has already been collected.");
        }
        if (mail.active != 1 || mail.expiryDate <= World.Now)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This mail has expired.");
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        GiveMailReward(account, mail, response.data);
        return response;
    }

    // Every collectable mail at once; "2" (which the game takes as "nothing to collect") when there is none.
    [Service("GET", "COLLECT_ALL_MAIL_SERVICE_NAME")]
    object CollectAllMail(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        GenericItemResponseData data = new GenericItemResponseData();
        int collected = 0;
        foreach (AccountMailObj mail in account.accountMails)
        {
            if (mail.active == 1 && mail.collected == 0 && mail.expiryDate > World.Now)
            {
                GiveMailReward(account, mail, data);
                collected++;
            }
        }
        if (collected == 0)
        {
            return Result<GenericItemResponse>(NothingToCollect, "No mail to collect.");
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // Removes a collected mail from the mailbox (the game offers removal only once a mail is collected).
    [Service("GET", "REMOVE_MAIL_SERVICE_NAME")]
    object RemoveMail(Request request)
    {
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountMailObj mail = FindMail(account, request["accountMailId"]);
        if (mail == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Mail not found.");
        }
        if (mail.collected == 0)
        {
            return Result<GenericResponse>(Codes.Rejected, "Collect this mail before removing it.");
        }
        account.accountMails.Remove(mail);
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // One quest of the quest panel, the daily login or the season track: the type's next quest in sequence, today's
    // (daily) or this week's (weekly), met as QuestHelper reckons it from the account's stats.
    [Service("GET", "CLAIM_QUEST_SERVICE_NAME")]
    object ClaimQuest(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        QuestBaseObj quest = World.QuestBase(request["questBaseId"]);
        if (quest == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Quest not found.");
        }
        World.RefreshQuestClaims(account);
        string refusal = QuestRefusal(account, quest);
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        ClaimQuestReward(account, quest, response.data);
        return response;
    }

    // The quest panel's claimable quests: the next one of each type but the daily login and the season tracks.
    [Service("GET", "CLAIM_ALL_QUESTS_SERVICE_NAME")]
    object ClaimAllQuests(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        World.RefreshQuestClaims(account);
        GenericItemResponseData data = new GenericItemResponseData();
        int claimed = 0;
        foreach (string type in World.QuestTypes())
        {
            if (type == QuestBaseType.DailyLoginStreak.ToString() || type == QuestBaseType.SeasonLevel.ToString() || type == QuestBaseType.PremiumSeasonLevel.ToString())
            {
                continue;
            }
            QuestBaseObj quest = World.NextQuest(account, type);
            if (quest != null && QuestRefusal(account, quest) == null)
            {
                ClaimQuestReward(account, quest, data);
                claimed++;
            }
        }
        if (claimed == 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "No quest rewards to claim.");
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // Every season level reached and not yet claimed, on the free track and (with the season pass) the premium track.
    [Service("GET", "CLAIM_ALL_SEASON_QUESTS_SERVICE_NAME")]
    object ClaimAllSeasonQuests(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["id"], out account);
        if (refused != null)
        {
            return refused;
        }
        GenericItemResponseData data = new GenericItemResponseData();
        int claimed = 0;
        foreach (string type in new[] { QuestBaseType.SeasonLevel.ToString(), QuestBaseType.PremiumSeasonLevel.ToString() })
        {
            QuestBaseObj quest = World.NextQuest(account, type);
            while (quest != null && QuestRefusal(account, quest) == null)
            {
                ClaimQuestReward(account, quest, data);
                claimed++;
                quest = World.NextQuest(account, type);
            }
        }
        if (claimed == 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "No season rewards to claim.");
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // An event-campaign quest: enabled, on a day already unlocked, met as QuestHelper.IsEventQuestFulfilled reckons it,
    // claimed once; pays its reward bundle.
    [Service("POST", "CLAIM_PROGRESSION_QUEST_SERVICE_NAME")]
    object ClaimProgressionQuest(Request request)
    {
        ProgressionClaimRequest body = request.Read<ProgressionClaimRequest>();
        AccountWalletObj account;
        ProgressionClaimResponse refused = Refuse<ProgressionClaimResponse>(request, body != null ? body.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        World.ProgressionCampaign campaign = World.SeedData.progressionCampaign;
        ProgressionCampaignQuestObj quest = null;
        foreach (ProgressionCampaignQuestObj campaignQuest in campaign.quests)
        {
            if (campaignQuest.id == body.claimQuestId)
            {
                quest = campaignQuest;
            }
        }
        string refusal = null;
        if (quest == null)
        {
            refusal = "Quest not found.";
        }
        else if (World.Now < campaign.startDate || World.Now >= campaign.endDate)
        {
            refusal = "The event has ended.";
        }
        else if (quest.isEnabled != 1 || (quest.startDate > 0 && World.Now < quest.startDate) || (quest.endDate > 0 && World.Now >= quest.endDate))
        {
            refusal = "This quest is not available.";
        }
        else if (quest.day > (World.Now - campaign.startDate) / World.AccountDayMs + 1)
        {
            refusal = "This day is not unlocked yet.";
        }
        else if (World.ClaimedProgressionQuests.Contains(account.id + "/" + quest.id))
        {
            refusal = "This quest has already been claimed.";
        }
        else if (!QuestHelper.IsEventQuestFulfilled(quest, account.AccountStat))
        {
            refusal = "This quest is not completed yet.";
        }
        if (refusal != null)
        {
            ProgressionClaimResponse refusedClaim = Result<ProgressionClaimResponse>(Codes.Rejected, refusal);
            refusedClaim.serverTime = World.Now;
            refusedClaim.campaignId = campaign.campaignId;
            refusedClaim.claimQuestId = body.claimQuestId;
            refusedClaim.claimStatus = "REJECTED";
            return refusedClaim;
        }

        GenericItemResponseData data = new GenericItemResponseData();
        List<ProgressionRewardBundleObj> bundle = quest.GetRewardBundle();
        foreach (ProgressionRewardBundleObj reward in bundle)
        {
            GiveBundleReward(account, reward, data);
        }
        World.ClaimedProgressionQuests.Add(account.id + "/" + quest.id);

        ProgressionClaimResponse response = Result<ProgressionClaimResponse>(Codes.Success, "Success");
        response.serverTime = World.Now;
        response.campaignId = campaign.campaignId;
        response.claimQuestId = quest.id;
        response.day = quest.day;
        response.index = quest.index;
        response.claimStatus = "CLAIMED";
        response.data = data;
        response.rewardBundle = bundle.ToArray();
        response.quests = new ProgressionQuestClaimStateObj[campaign.quests.Length];
        for (int i = 0; i < campaign.quests.Length; i++)
        {
            response.quests[i] = new ProgressionQuestClaimStateObj { campaignQuestId = campaign.quests[i].id, isClaimed = World.ClaimedProgressionQuests.Contains(account.id + "/" + campaign.quests[i].id) };
        }
        return response;
    }

    // A shop offer: the price times the quantity taken in gems or shards, the offer's items (shards, a profile icon, or
    // its item base times the quantity) given. Refused: an offer out of its dates, a second icon or artifact, more than the
    // daily limit, too little currency. The season pass also turns on the premium track and auto battle.
    [Service("POST", "PURCHASE_OFFER_SERVICE_NAME")]
    object PurchaseOffer(Request request)
    {
        PurchaseOfferRequest body = request.Read<PurchaseOfferRequest>();
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        OfferBaseObj offer = World.OfferBase(body.data.offerBaseId);
        if (offer == null || !OfferHelper.IsValidOffer(offer, World.Now))
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This offer is not available.");
        }
        ItemBaseObj itemBase = World.ItemBase(offer.offerBaseItemBaseId);
        bool isIcon = offer.type == ItemBaseType.Icon.ToString();
        bool isArtifact = itemBase != null && itemBase.category == ItemCategory.Artifact.ToString();
        int quantity = body.data.quantity;
        if (quantity < 1 || ((isIcon || isArtifact) && quantity > 1))
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Invalid quantity.");
        }
        AccountOfferObj accountOffer = AccountOffer(account, offer.id);
        AccountItemObj owned = isArtifact ? World.ItemStack(account, itemBase.id) : null;
        bool artifactOwned = isArtifact && ((owned != null && owned.quantity > 0) || (offer.dailyLimit <= 0 && accountOffer != null && accountOffer.purchasedQuantity > 0));
        if ((isIcon && OwnsProfileIcon(account, offer.profileIconId)) || artifactOwned)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "You already own this.");
        }
        int boughtToday = accountOffer != null && accountOffer.lastPurchasedDate / World.AccountDayMs == World.Now / World.AccountDayMs ? accountOffer.purchasedQuantity : 0;
        if (offer.dailyLimit > 0 && boughtToday + quantity > offer.dailyLimit)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Daily limit reached for this offer.");
        }
        int price = offer.price * quantity;
        bool payInShards = offer.priceType == PriceType.Shard.ToString();
        if (price > (payInShards ? account.shardAmount : account.gemAmount))
        {
            return Result<GenericItemResponse>(Codes.Rejected, payInShards ? "Not enough shards." : "Not enough gems.");
        }

        AccountStatObj stat = account.AccountStat;
        if (payInShards)
        {
            account.shardAmount -= price;
            stat.dailySpendShard += price;
            stat.weeklySpendShard += price;
            stat.seasonSpendShard += price;
        }
        else
        {
            account.gemAmount -= price;
            stat.dailySpendGem += price;
            stat.weeklySpendGem += price;
            stat.seasonSpendGem += price;
        }
        if (accountOffer == null)
        {
            accountOffer = new AccountOfferObj { id = World.NewId("offer"), offerBaseId = offer.id };
            account.AccountOffers.items.Add(accountOffer);
        }
        accountOffer.purchasedQuantity = boughtToday + quantity;
        accountOffer.lastPurchasedDate = World.Now;

        GenericItemResponseData data = new GenericItemResponseData();
        if (offer.type == ItemBaseType.Shard.ToString())
        {
            account.shardAmount += offer.shardQuantity * quantity;
            data.shardObtained = offer.shardQuantity * quantity;
        }
        else if (isIcon)
        {
            GiveProfileIcon(account, offer.profileIconId, data);
        }
        else if (itemBase != null)
        {
            GiveObtainedItem(account, itemBase, offer.quantity * quantity, data);
        }
        if ((offer.type ?? "").StartsWith("SeasonPass", StringComparison.Ordinal) || (itemBase != null && (itemBase.type ?? "").StartsWith("SeasonPass", StringComparison.Ordinal)))
        {
            stat.seasonPassEnabled = 1;
            stat.autoBattleEnabled = 1;
        }

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // The account's enlisted axies become exactly the ones listed (starters stay): the others go back to the Ronin wallet.
    // Refused: more than the enlist limit, or an axie the account does not hold. Teams with a moved axie are checked again.
    [Service("POST", "UPDATE_ENLIST_AXIE_SERVICE_NAME")]
    object UpdateEnlistAxie(Request request)
    {
        UpdateEnlistAxieRequest body = request.Read<UpdateEnlistAxieRequest>();
        AccountWalletObj account;
        GenericResponse refused = Refuse<GenericResponse>(request, body != null && body.data != null ? body.data.accountWalletId : null, out account);
        if (refused != null)
        {
            return refused;
        }
        HashSet<string> axieIds = new HashSet<string>(body.data.axieIds ?? new List<string>());
        if (axieIds.Count > account.enlistLimit)
        {
            return Result<GenericResponse>(Codes.Rejected, "You can enlist up to " + account.enlistLimit + " axies.");
        }
        List<Axie> wallet = World.WalletAxiesOf(account.id);
        foreach (string axieId in axieIds)
        {
            if (!wallet.Exists(axie => axie.id == axieId) && !account.accountAxies.Exists(axie => axie.id == axieId && !IsStarterAxie(axie.id)))
            {
                return Result<GenericResponse>(Codes.Rejected, "Axie " + axieId + " is not in your wallet.");
            }
        }

        HashSet<string> moved = new HashSet<string>();
        foreach (Axie axie in account.accountAxies.ToArray())
        {
            if (!IsStarterAxie(axie.id) && !axieIds.Contains(axie.id))
            {
                account.accountAxies.Remove(axie);
                wallet.Add(axie);
                moved.Add(axie.id);
            }
        }
        foreach (Axie axie in wallet.ToArray())
        {
            if (axieIds.Contains(axie.id) && !moved.Contains(axie.id))
            {
                wallet.Remove(axie);
                account.accountAxies.Add(axie);
                moved.Add(axie.id);
            }
        }
        account.AccountStat.enlistAxieCount = account.accountAxies.FindAll(axie => !IsStarterAxie(axie.id)).Count;

        foreach (TeamSetupObj team in account.accountTeams)
        {
            string[] teamAxieIds = (team.axieIds ?? "").Split(',');
            if (Array.Exists(teamAxieIds, axieId => moved.Contains(axieId.Trim())))
            {
                team.isValid = Array.TrueForAll(teamAxieIds, axieId => axieId.Trim().Length == 0 || axieId.Trim() == "null" || account.accountAxies.Exists(axie => axie.id == axieId.Trim()));
            }
        }
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Null when the account may claim the quest now, else why not.
    string QuestRefusal(AccountWalletObj account, QuestBaseObj quest)
    {
        int claimedSequence = account.AccountQuestClaim.GetSequenceClaimByType(quest.type);
        if (quest.sequence <= claimedSequence)
        {
            return "This quest has already been claimed.";
        }
        if (quest.sequence != claimedSequence + 1)
        {
            return "Claim the earlier rewards first.";
        }
        DateTime today = DateTimeOffset.FromUnixTimeMilliseconds(World.Now).UtcDateTime;
        if (quest.category == "Daily" && quest.index != DateUtil.GetDayOfWeek(today))
        {
            return "This quest is not for today.";
        }
        if (quest.category == "Weekly" && quest.index != DateUtil.GetFullWeekOfMonth(today))
        {
            return "This quest is not for this week.";
        }
        if (quest.type == QuestBaseType.PremiumSeasonLevel.ToString() && account.AccountStat.seasonPassEnabled <= 0)
        {
            return "The season pass is required for this reward.";
        }
        if (QuestHelper.GetCurrentProgress(quest.type, account.AccountStat) < quest.required)
        {
            return "This quest is not completed yet.";
        }
        return null;
    }

    // Pays the quest's rewards and records the claim (the type's claimed sequence, and the day or week of a periodic quest).
    void ClaimQuestReward(AccountWalletObj account, QuestBaseObj quest, GenericItemResponseData data)
    {
        if (quest.rewardShard > 0)
        {
            account.shardAmount += quest.rewardShard;
            data.shardObtained += quest.rewardShard;
        }
        if (quest.rewardGem > 0)
        {
            account.gemAmount += quest.rewardGem;
            data.gemObtained += quest.rewardGem;
        }
        if (quest.rewardSeasonPoint > 0)
        {
            World.AddSeasonPoints(account.AccountStat, quest.rewardSeasonPoint);
            data.seasonPointsObtained += quest.rewardSeasonPoint;
        }
        if (quest.rewardValor > 0)
        {
            account.AccountStat.seasonValor += quest.rewardValor;
            account.ArenaProfile.valorPoints += quest.rewardValor;
            data.valorObtained += quest.rewardValor;
        }
        if (!string.IsNullOrEmpty(quest.rewardProfileIconId))
        {
            GiveProfileIcon(account, quest.rewardProfileIconId, data);
        }
        ItemBaseObj itemBase = string.IsNullOrEmpty(quest.rewardItemName) ? null : World.ItemBaseByName(quest.rewardItemName);
        if (itemBase != null && quest.rewardItemQuantity > 0)
        {
            GiveObtainedItem(account, itemBase, quest.rewardItemQuantity, data);
        }
        account.AccountQuestClaim.IncreaseSequenceClaimByType(quest.type);
        World.RecordQuestClaim(account, quest.type);
    }

    void GiveMailReward(AccountWalletObj account, AccountMailObj mail, GenericItemResponseData data)
    {
        account.shardAmount += mail.rewardShard;
        data.shardObtained += mail.rewardShard;
        account.gemAmount += mail.rewardGem;
        data.gemObtained += mail.rewardGem;
        foreach (AccountMailRewardItemObj rewardItem in mail.GetRewardItems())
        {
            ItemBaseObj itemBase = World.ItemBaseByName(rewardItem.GetDisplayName());
            if (itemBase != null && rewardItem.GetQuantity() > 0)
            {
                GiveObtainedItem(account, itemBase, rewardItem.GetQuantity(), data);
            }
        }
        mail.collected = 1;
    }

    // A reward of an event-campaign bundle: the currencies RainbowGem and Shard, or an item named by its key.
    void GiveBundleReward(AccountWalletObj account, ProgressionRewardBundleObj reward, GenericItemResponseData data)
    {
        if (reward.IsCurrency() && reward.GetSpriteKey() == "Gem")
        {
            account.gemAmount += reward.quantity;
            data.gemObtained += reward.quantity;
        }
        else if (reward.IsCurrency() && reward.GetSpriteKey() == "Shard")
        {
            account.shardAmount += reward.quantity;
            data.shardObtained += reward.quantity;
        }
        else
        {
            ItemBaseObj itemBase = World.ItemBaseByName(reward.key) ?? World.ItemBaseByType(reward.GetSpriteKey());
            if (itemBase != null && reward.quantity > 0)
            {
                GiveObtainedItem(account, itemBase, reward.quantity, data);
            }
        }
    }

    // Adds the item to the account and lists it as obtained the way the game merges it: the account item's id, the quantity added.
    void GiveObtainedItem(AccountWalletObj account, ItemBaseObj itemBase, int quantity, GenericItemResponseData data)
    {
        AccountItemObj item = World.AddItem(account, itemBase, quantity);
        if (data.obtainedItems == null)
        {
            data.obtainedItems = new List<AccountItemObj>();
        }
        data.obtainedItems.Add(ObtainedCopy(item, quantity));
    }

    void GiveProfileIcon(AccountWalletObj account, string profileIconId, GenericItemResponseData data)
    {
        if (World.ProfileIcon(profileIconId) == null || OwnsProfileIcon(account, profileIconId))
        {
            return;
        }
        account.accountProfileIcons.Add(new AccountProfileIconObj { id = World.NewId("icon"), accountWalletID = account.id, profileIconId = profileIconId, timestamp = World.Now });
        if (data.profileIconsObtained == null)
        {
            data.profileIconsObtained = new List<string>();
        }
        data.profileIconsObtained.Add(profileIconId);
    }

    static AccountItemObj ObtainedCopy(AccountItemObj item, int quantity)
    {
        AccountItemObj copy = new AccountItemObj();
        copy.id = item.id;
        copy.quantity = quantity;
        copy.accountItemItemBaseId = item.accountItemItemBaseId;
        copy.itemBaseID = item.itemBaseID;
        copy.accountItemAccountWalletId = item.accountItemAccountWalletId;
        copy.ItemBase = item.ItemBase;
        copy.ItemMetadatas = item.ItemMetadatas;
        return copy;
    }

    static AccountMailObj FindMail(AccountWalletObj account, string accountMailId)
    {
        return account.accountMails.Find(mail => mail.id == accountMailId);
    }

    static AccountOfferObj AccountOffer(AccountWalletObj account, string offerBaseId)
    {
        if (account.AccountOffers == null)
        {
            account.AccountOffers = new AccountOfferObjList();
        }
        if (account.AccountOffers.items == null)
        {
            account.AccountOffers.items = new List<AccountOfferObj>();
        }
        return account.AccountOffers.items.Find(accountOffer => accountOffer.offerBaseId == offerBaseId);
    }
}

public sealed partial class World
{
    public const long AccountDayMs = 24L * 60 * 60 * 1000;

    // What Atia's blessing pays: shard plus shardPerStreak for each day of the streak after the first, and quantity of an item.
    [Serializable]
    public sealed class SeedBlessingReward
    {
        public int shard;
        public int shardPerStreak;
        public string itemBaseId;
        public int quantity;
    }

    public sealed partial class Seed
    {
        public SeedBlessingReward blessingReward;
    }

    // "accountId/questType" -> the period of the type's last claim, in days since the epoch: the day (daily quests and the
    // daily login) or the week's Monday (weekly quests).
    public readonly Dictionary<string, long> QuestClaimPeriods = new Dictionary<string, long>();

    public QuestBaseObj QuestBase(string questBaseId)
    {
        foreach (QuestBaseObj quest in Base.listQuestBases.items)
        {
            if (quest.id == questBaseId)
            {
                return quest;
            }
        }
        return null;
    }

    // Every quest type of the base data, in their order.
    public List<string> QuestTypes()
    {
        List<string> types = new List<string>();
        foreach (QuestBaseObj quest in Base.listQuestBases.items)
        {
            if (!types.Contains(quest.type))
            {
                types.Add(quest.type);
            }
        }
        return types;
    }

    // The type's quest after the account's last claimed one, or null.
    public QuestBaseObj NextQuest(AccountWalletObj account, string type)
    {
        int sequence = account.AccountQuestClaim.GetSequenceClaimByType(type) + 1;
        foreach (QuestBaseObj quest in Base.listQuestBases.items)
        {
            if (quest.type == type && quest.sequence == sequence)
            {
                return quest;
            }
        }
        return null;
    }

    public OfferBaseObj OfferBase(string offerBaseId)
    {
        foreach (OfferBaseObj offer in Base.listOfferBases.items)
        {
            if (offer.id == offerBaseId)
            {
                return offer;
            }
        }
        return null;
    }

    // Adds season points and goes up the season levels they reach, as the game's SeasonHelper does: the database's
    // seasonExpRequiredMap holds the points from each season level to the next, up to its maxSeasonLevel.
    public void AddSeasonPoints(AccountStatObj stat, int points)
    {
        int[] required = Database.seasonExpRequiredMap;
        int top = Database.maxSeasonLevel;
        stat.seasonPoint += points;
        while (stat.seasonLevel < top && stat.seasonPoint >= required[stat.seasonLevel])
        {
            stat.seasonPoint -= required[stat.seasonLevel];
            stat.seasonLevel++;
        }
        if (stat.seasonLevel >= top)
        {
            stat.seasonLevel = top;
            stat.seasonPoint = 0;
        }
    }

    // Daily quests have one quest per weekday (index 1 = Monday) and weekly quests one per week of the month, in sequence,
    // and the daily login one per day of its cycle; the game offers the quest whose sequence follows the claimed one. So
    // the claimed sequence of such a type is the current day's (week's, cycle day's) position, less one unless it was
    // claimed in this period. Set at sign-in and before every claim.
    public void RefreshQuestClaims(AccountWalletObj account)
    {
        if (account.AccountQuestClaim == null)
        {
            account.AccountQuestClaim = new AccountQuestClaimObj { id = NewId("claim"), accountQuestClaimedAccountWalletId = account.id };
        }
        foreach (string type in QuestTypes())
        {
            long period = QuestPeriod(type);
            if (period < 0)
            {
                continue;
            }
            long claimedPeriod;
            bool claimedNow = QuestClaimPeriods.TryGetValue(account.id + "/" + type, out claimedPeriod) && claimedPeriod == period;
            int position = QuestPosition(account, type);
            FieldInfo field = typeof(AccountQuestClaimObj).GetField(type);
            if (field != null)
            {
                field.SetValue(account.AccountQuestClaim, claimedNow ? position : Math.Max(0, position - 1));
            }
        }
    }

    public void RecordQuestClaim(AccountWalletObj account, string type)
    {
        long period = QuestPeriod(type);
        if (period >= 0)
        {
            QuestClaimPeriods[account.id + "/" + type] = period;
        }
    }

    // The current period of a periodic quest type in days since the epoch (today, or this week's Monday), or -1.
    long QuestPeriod(string type)
    {
        long today = Now / AccountDayMs;
        string category = QuestCategory(type);
        if (type == QuestBaseType.DailyLoginStreak.ToString() || category == "Daily")
        {
            return today;
        }
        if (category == "Weekly")
        {
            return today - (DateUtil.GetDayOfWeek(DateTimeOffset.FromUnixTimeMilliseconds(Now).UtcDateTime) - 1);
        }
        return -1;
    }

    // Today's position among a periodic type's quests: the weekday, the week of the month, or the day of the login cycle.
    int QuestPosition(AccountWalletObj account, string type)
    {
        DateTime today = DateTimeOffset.FromUnixTimeMilliseconds(Now).UtcDateTime;
        if (type == QuestBaseType.DailyLoginStreak.ToString())
        {
            int cycle = 0;
            foreach (QuestBaseObj quest in Base.listQuestBases.items)
            {
                if (quest.type == type)
                {
                    cycle = Math.Max(cycle, quest.sequence);
                }
            }
            int streak = account.AccountStat.dailyLoginStreak;
            return streak <= 0 || cycle == 0 ? 0 : (streak - 1) % cycle + 1;
        }
        return QuestCategory(type) == "Daily" ? DateUtil.GetDayOfWeek(today) : DateUtil.GetFullWeekOfMonth(today);
    }

    string QuestCategory(string type)
    {
        foreach (QuestBaseObj quest in Base.listQuestBases.items)
        {
            if (quest.type == type)
            {
                return quest.category;
            }
        }
        return null;
    }
}
