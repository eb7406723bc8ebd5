// Stand-in for the game's server: the inventory and the forges (using and opening items, primal and mana core upgrade,
// reset, salvage and enchant, the meta crystal forge, the scroll forge, the spirit forge and temple, transfusion, morphing).
using System;
using System.Collections.Generic;
using UnityEngine;

// What only the real server decides (chest contents, upgrade luck, enchantments, scroll parts) is drawn in turn from the
// base data: each kind of draw keeps a count in the world, and the next outcome is the next one of the candidates.
public sealed partial class GameServer
{
    /// <summary>
    /// The services read their input from the request's query values (GET) or from its body (POST),
    /// get the account through Refuse, look up the item or axie, and collect a refusal text from
    /// helpers such as CoreRefusal, CrystalRefusal, ScrollRefusal or CostRefusal; any refusal goes
    /// back as a Rejected result before the account is changed. Only after these checks are costs
    /// taken, through TakeStack, SpendShards or TakeInventoryItem, and the outcome written into the
    /// account's items, stats or axies. Obtained items are collected by NewObtained and ObtainItem
    /// into one GenericItemResponseData, and ObtainItem merges repeated gains of the same stack
    /// into a single entry before ObtainedResponse wraps them. The services share the account
    /// returned by Refuse, the base tables in World.Base, the forge tables of ForgeDatabase and the
    /// draw counts in World.ForgeDraws, which are keyed by the account id and the kind of draw, or
    /// by the crystal id for meta upgrades.
    /// </summary>
    const string EssenceMetaType = "Essence";

    // The game's AxieDatabase (max level and spirit grade, scroll costs, the forge tables) and the essence of each axie class.
    AxieDatabase ForgeDatabase
    {
        get { return World.Database; }
    }

    // Uses or opens quantity of an item (at most InventoryController.MAX_OPEN_QUANTITY): energy packs, chests, boosters
    // and the authority charm. An energy pack at full energy is refused.
    [Service("GET", "USE_ITEM_SERVICE_NAME")]
    object UseItem(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountItemObj item = InventoryItem(account, request["id"]);
        if (item == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Item not found");
        }
        int quantity;
        int.TryParse(request["quantity"], out quantity);
        if (quantity < 1 || quantity > InventoryController.MAX_OPEN_QUANTITY)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "You can use 1 to " + InventoryController.MAX_OPEN_QUANTITY + " at a time");
        }
        if (item.GetAvailableQuantity() < quantity)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Not enough " + item.ItemBase.name);
        }

        GenericItemResponseData data = NewObtained();
        string refusal = UseInventoryItem(account, item.ItemBase, quantity, data);
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }
        TakeInventoryItem(account, item, quantity);
        return ObtainedResponse(data);
    }

    // Null when the item was used (its effect is in the account and in data), else the refusal.
    string UseInventoryItem(AccountWalletObj account, ItemBaseObj itemBase, int quantity, GenericItemResponseData data)
    {
        AccountStatObj stat = account.AccountStat;
        switch (itemBase.type)
        {
            case "EnergyPack":
                if (stat.dailyEnergyCount <= 0)
                {
                    return "You have full energy";
                }
                data.energyObtained = (int)ItemBaseFactor(itemBase, ItemMetadataName.Energy) * quantity;
                stat.dailyEnergyCount = Math.Max(0, stat.dailyEnergyCount - data.energyObtained);
                return null;
            case "PrimalChest":
            case "PrimalChest2":
            case "ManaChest":
                bool primal = itemBase.type != "ManaChest";
                List<ItemBaseObj> cores = CoreItemBases(primal);
                if (cores.Count == 0)
                {
                    return "The chest is empty";
                }
                for (int i = 0; i < quantity; i++)
                {
                    ItemBaseObj core = cores[ForgeDraw(account.id + (primal ? "/primal-chest" : "/mana-chest")) % cores.Count];
                    data.obtainedItems.Add(NewInventoryItem(account, core, GradeMetadata(0)));
                }
                if (primal)
                {
                    stat.primalChestOpened += quantity;
                }
                else
                {
                    stat.manaChestOpened += quantity;
                }
                return null;
            case "ExpBooster":
                stat.expMultiplier = ItemBaseFactor(itemBase, ItemMetadataName.Experience);
                stat.expBoostStartDate = World.Now;
                stat.expBoostEndDate = World.Now + BoostDurationMs(itemBase, quantity);
                return null;
            case "AxpBooster":
                stat.axpMultiplier = ItemBaseFactor(itemBase, ItemMetadataName.AXP);
                stat.axpBoostStartDate = World.Now;
                stat.axpBoostEndDate = World.Now + BoostDurationMs(itemBase, quantity);
                return null;
            case "ShardBooster":
                stat.shardMultiplier = ItemBaseFactor(itemBase, ItemMetadataName.Shard);
                stat.shardBoostStartDate = World.Now;
                stat.shardBoostEndDate = World.Now + BoostDurationMs(itemBase, quantity);
                return null;
            case "AuthCharm":
                stat.autoBattleEnabled = 1;
                stat.autoBattleStartDate = World.Now;
                stat.autoBattleEndDate = World.Now + BoostDurationMs(itemBase, quantity);
                return null;
        }
        return itemBase.name + " cannot be used here";
    }

    // Raises a primal or mana core by count grades (up to the last grade its base has effects for), for the dust of each grade.
    [Service("GET", "UPGRADE_ITEM_SERVICE_NAME")]
    object UpgradeItem(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountItemObj core = InventoryItem(account, request["id"]);
        string refusal = CoreRefusal(core, "upgraded");
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }
        int count;
        if (!int.TryParse(request["count"], out count))
        {
            count = 1;
        }
        int grade = CoreGrade(core);
        int maxGrade = CoreMaxGrade(core);
        if (count < 1 || grade + count > maxGrade)
        {
            return Result<GenericItemResponse>(Codes.Rejected, grade >= maxGrade ? "This core is at its highest grade" : "This core can go up to grade " + maxGrade);
        }
        string dustType = IsPrimalCore(core) ? "PrimalDust" : "ManaDust";
        int dustRequired = 0;
        for (int i = 0; i < count; i++)
        {
            dustRequired += ForgeTable(ForgeDatabase.primalGradeDustRequiredMap, grade + i);
        }
        if (StackQuantity(account, dustType) < dustRequired)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Not enough " + StackName(dustType));
        }

        TakeStack(account, dustType, dustRequired);
        SetCoreGrade(core, grade + count);
        if (IsPrimalCore(core))
        {
            account.AccountStat.highestPrimalGrade = Math.Max(account.AccountStat.highestPrimalGrade, grade + count);
        }
        GenericItemResponseData data = NewObtained();
        data.obtainedItems.Add(core);
        return ObtainedResponse(data);
    }

    // Takes a graded primal or mana core back to grade 0 and returns dust for the grade it had; not while it is equipped.
    [Service("GET", "RESET_ITEM_SERVICE_NAME")]
    object ResetItem(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountItemObj core = InventoryItem(account, request["id"]);
        string refusal = CoreRefusal(core, "reset");
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }
        int grade = CoreGrade(core);
        if (grade <= 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This core is already at grade 0");
        }
        if (IsItemEquipped(account, core.id))
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Unequip this from all teams first");
        }

        SetCoreGrade(core, 0);
        GenericItemResponseData data = NewObtained();
        ObtainStack(account, IsPrimalCore(core) ? "PrimalDust" : "ManaDust", ForgeTable(ForgeDatabase.primalGradeDustObtainedMap, grade), data);
        return ObtainedResponse(data);
    }

    // Salvages one core or many (ids joined by ',', at most InventoryController.MAX_SALVAGE_QUANTITY) into their dust, and
    // a rank 6 primal core also into its salvage item. Graded, enchanted and equipped cores are refused.
    [Service("GET", "SALVAGE_ITEM_SERVICE_NAME")]
    object SalvageItem(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        string[] ids = (request["id"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (ids.Length == 0 || ids.Length > InventoryController.MAX_SALVAGE_QUANTITY)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "You can salvage 1 to " + InventoryController.MAX_SALVAGE_QUANTITY + " cores at a time");
        }
        List<AccountItemObj> cores = new List<AccountItemObj>();
        foreach (string id in ids)
        {
            AccountItemObj core = InventoryItem(account, id.Trim());
            string refusal = CoreRefusal(core, "salvaged");
            if (refusal == null && cores.Contains(core))
            {
                refusal = "The same core is listed twice";
            }
            else if (refusal == null && CoreGrade(core) > 0)
            {
                refusal = "Reset graded cores before salvaging them";
            }
            else if (refusal == null && CoreEnchant(core) != null)
            {
                refusal = "Enchanted primal cores cannot be salvaged.";
            }
            else if (refusal == null && IsItemEquipped(account, core.id))
            {
                refusal = "Unequip this from all teams first";
            }
            if (refusal != null)
            {
                return Result<GenericItemResponse>(Codes.Rejected, refusal);
            }
            cores.Add(core);
        }

        GenericItemResponseData data = NewObtained();
        foreach (AccountItemObj core in cores)
        {
            if (IsPrimalCore(core))
            {
                PrimalCoreBaseObj coreBase = PrimalCoreBase(core.ItemBase.name);
                ObtainStack(account, "PrimalDust", coreBase.salvageDustQuantity, data);
                ItemBaseObj salvageItem = World.ItemBaseByName(coreBase.salvageItemName);
                if (core.ItemBase.rank == 6 && salvageItem != null)
                {
                    ObtainItem(account, salvageItem, coreBase.salvageItemQuantity, data);
                }
                account.AccountStat.salvagePrimalCount++;
            }
            else
            {
                ObtainStack(account, "ManaDust", ManaCoreBase(core.ItemBase.name).salvageDustQuantity, data);
            }
            account.accountItems.Remove(core);
        }
        return ObtainedResponse(data);
    }

    // Enchants (or re-enchants) a primal core for PrimalEnchantHelper's count of prime crystals; the enchantment is the
    // next of the prime crystal's enchant bases (those keyed by its type), in sequence.
    [Service("GET", "ENCHANT_ITEM_SERVICE_NAME")]
    object EnchantItem(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountItemObj core = InventoryItem(account, request["id"]);
        string refusal = CoreRefusal(core, "enchanted");
        if (refusal == null && !IsPrimalCore(core))
        {
            refusal = "Only primal cores can be enchanted";
        }
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }
        ItemBaseObj crystal = World.ItemBase(request["enchantItemBaseId"]);
        if (crystal == null || !crystal.type.StartsWith("PrimeCrystal", StringComparison.Ordinal))
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Choose a prime crystal");
        }
        int crystalsRequired = PrimalEnchantHelper.GetEnchantCrystalRequired();
        AccountItemObj crystals = World.ItemStack(account, crystal.id);
        if (crystals == null || crystals.GetAvailableQuantity() < crystalsRequired)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Not enough " + crystal.name);
        }
        List<PrimalEnchantBaseObj> enchants = new List<PrimalEnchantBaseObj>();
        foreach (PrimalEnchantBaseObj enchant in World.Base.listPrimalEnchantBases.items)
        {
            if (enchant.key == crystal.type)
            {
                enchants.Add(enchant);
            }
        }
        if (enchants.Count == 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, crystal.name + " has no enchantments");
        }
        enchants.Sort((a, b) => a.sequence.CompareTo(b.sequence));

        TakeInventoryItem(account, crystals, crystalsRequired);
        PrimalEnchantBaseObj chosen = enchants[ForgeDraw(account.id + "/enchant/" + crystal.type) % enchants.Count];
        AccountItemMetadataObj metadata = CoreEnchant(core);
        if (metadata == null)
        {
            metadata = new AccountItemMetadataObj { name = ItemMetadataName.Enchant.ToString() };
            core.ItemMetadatas.items.Add(metadata);
        }
        metadata.value = chosen.type;
        metadata.factor = chosen.factor;

        GenericItemResponseData data = NewObtained();
        data.obtainedItems.Add(core);
        return ObtainedResponse(data);
    }

    [Service("POST", "DISENCHANT_ITEM_SERVICE_NAME")]
    object DisenchantItem(Request request)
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
        AccountItemObj core = InventoryItem(account, body.data.accountItemId);
        string refusal = CoreRefusal(core, "disenchanted");
        if (refusal == null && CoreEnchant(core) == null)
        {
            refusal = "This primal core has no enchantment";
        }
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        core.ItemMetadatas.items.Remove(CoreEnchant(core));
        GenericItemResponseData data = NewObtained();
        data.obtainedItems.Add(core);
        return ObtainedResponse(data);
    }

    // Crafts quantity of a meta crystal (for its essence and shards) or of an essence (for meta fragments and shards;
    // the essence's meta base holds the fragment cost in essenceRequired). A crystal's traits are the middle of their range.
    [Service("POST", "CRAFT_META_SERVICE_NAME")]
    object CraftMeta(Request request)
    {
        GenericItemBaseRequest body = request.Read<GenericItemBaseRequest>();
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
        ItemBaseObj itemBase = World.ItemBase(body.data.itemBaseId);
        MetaBaseObj metaBase = itemBase != null ? MetaBase(itemBase.name) : null;
        if (metaBase == null || metaBase.craftable < 1)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This cannot be crafted");
        }
        int quantity = body.data.quantity;
        if (quantity < ForgeController.MIN_CRAFT_QUANTITY || quantity > ForgeController.MAX_CRAFT_QUANTITY)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "You can craft " + ForgeController.MIN_CRAFT_QUANTITY + " to " + ForgeController.MAX_CRAFT_QUANTITY + " at a time");
        }
        bool essence = metaBase.type == EssenceMetaType;
        string materialType = essence ? ItemBaseType.MetaFragment.ToString() : metaBase.type + "Essence";
        string refusal = CostRefusal(account, materialType, metaBase.essenceRequired * quantity, metaBase.shardRequired * quantity);
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        TakeStack(account, materialType, metaBase.essenceRequired * quantity);
        SpendShards(account, metaBase.shardRequired * quantity);
        GenericItemResponseData data = NewObtained();
        if (essence)
        {
            ObtainItem(account, itemBase, quantity, data);
        }
        else
        {
            for (int i = 0; i < quantity; i++)
            {
                data.obtainedItems.Add(NewInventoryItem(account, itemBase, MetaTraits(metaBase)));
            }
            account.AccountStat.metaCraftCount += quantity;
        }
        return ObtainedResponse(data);
    }

    // Tries to raise a meta crystal to the next grade of its type, for essence and shards. The n-th try on a crystal succeeds
    // when floor(n * upgradeRate + 0.5) goes up; a success gives the crystal the next grade's base and traits.
    [Service("POST", "UPGRADE_META_SERVICE_NAME")]
    object UpgradeMeta(Request request)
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
        AccountItemObj crystal = InventoryItem(account, body.data.accountItemId);
        string refusal = CrystalRefusal(crystal, "upgraded");
        MetaBaseObj metaBase = refusal == null ? MetaBase(crystal.ItemBase.name) : null;
        MetaBaseObj nextBase = metaBase != null && metaBase.upgradable >= 1 ? MetaBaseOfGrade(metaBase.type, metaBase.grade + 1) : null;
        ItemBaseObj nextItemBase = nextBase != null ? World.ItemBaseByName(nextBase.name) : null;
        if (refusal == null && nextItemBase == null)
        {
            refusal = "This crystal cannot be upgraded";
        }
        if (refusal == null)
        {
            refusal = CostRefusal(account, metaBase.type + "Essence", metaBase.upgradeEssenceRequired, metaBase.upgradeShardRequired);
        }
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        TakeStack(account, metaBase.type + "Essence", metaBase.upgradeEssenceRequired);
        SpendShards(account, metaBase.upgradeShardRequired);
        int tries = ForgeDraw("upgrade-meta/" + crystal.id) + 1;
        GenericItemResponseData data = NewObtained();
        if (Math.Floor(tries * metaBase.upgradeRate + 0.5) > Math.Floor((tries - 1) * metaBase.upgradeRate + 0.5))
        {
            crystal.itemBaseID = nextItemBase.id;
            crystal.accountItemItemBaseId = nextItemBase.id;
            crystal.ItemBase = nextItemBase;
            crystal.ItemMetadatas.items = MetaTraits(nextBase);
            data.obtainedItems.Add(crystal);
        }
        return ObtainedResponse(data);
    }

    // Salvages a meta crystal into salvageReturn of its essence; not while it is equipped.
    [Service("POST", "SALVAGE_META_SERVICE_NAME")]
    object SalvageMeta(Request request)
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
        AccountItemObj crystal = InventoryItem(account, body.data.accountItemId);
        string refusal = CrystalRefusal(crystal, "salvaged");
        MetaBaseObj metaBase = refusal == null ? MetaBase(crystal.ItemBase.name) : null;
        if (refusal == null && (metaBase == null || metaBase.salvagable < 1))
        {
            refusal = "This crystal cannot be salvaged";
        }
        if (refusal == null && IsItemEquipped(account, crystal.id))
        {
            refusal = "Unequip this from all teams first";
        }
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        account.accountItems.Remove(crystal);
        GenericItemResponseData data = NewObtained();
        ObtainStack(account, metaBase.type + "Essence", metaBase.salvageReturn, data);
        return ObtainedResponse(data);
    }

    // Merges spirit dust and shards (AxieDatabase's scroll merge costs) into quantity morph scrolls of the chosen kind, each
    // for the next of that kind's scroll bases.
    [Service("POST", "MERGE_SCROLL_SERVICE_NAME")]
    object MergeScroll(Request request)
    {
        GenericItemBaseRequest body = request.Read<GenericItemBaseRequest>();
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
        ItemBaseObj scrollBase = World.ItemBase(body.data.itemBaseId);
        List<ScrollBaseObj> parts = new List<ScrollBaseObj>();
        if (scrollBase != null && scrollBase.type == ItemBaseType.MorphScroll.ToString())
        {
            foreach (ScrollBaseObj scroll in World.Base.listScrollBases.items)
            {
                if (scroll.name == scrollBase.name)
                {
                    parts.Add(scroll);
                }
            }
        }
        if (parts.Count == 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This scroll cannot be merged");
        }
        int quantity = Math.Max(1, body.data.quantity);
        int dust = ForgeDatabase.scrollMergeSpiritDustRequired * quantity;
        int shards = ForgeDatabase.scrollMergeShardRequired * quantity;
        string refusal = CostRefusal(account, ItemBaseType.SpiritDust.ToString(), dust, shards);
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        TakeStack(account, ItemBaseType.SpiritDust.ToString(), dust);
        SpendShards(account, shards);
        GenericItemResponseData data = NewObtained();
        for (int i = 0; i < quantity; i++)
        {
            ScrollBaseObj part = parts[ForgeDraw(account.id + "/merge/" + scrollBase.id) % parts.Count];
            data.obtainedItems.Add(NewInventoryItem(account, scrollBase, PartMetadata(part.partId)));
        }
        return ObtainedResponse(data);
    }

    // Salvages a morph scroll into half the spirit dust a merge costs.
    [Service("GET", "SALVAGE_SCROLL_SERVICE_NAME")]
    object SalvageScroll(Request request)
    {
        AccountWalletObj account;
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        AccountItemObj scroll = InventoryItem(account, request["id"]);
        string refusal = ScrollRefusal(scroll, "salvaged");
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        TakeInventoryItem(account, scroll, 1);
        GenericItemResponseData data = NewObtained();
        ObtainStack(account, ItemBaseType.SpiritDust.ToString(), ForgeDatabase.scrollMergeSpiritDustRequired / 2, data);
        return ObtainedResponse(data);
    }

    // The spirit forge: an axie of spirit grade 1 or more (not a starter) crafts a morph scroll of one of its own parts (the
    // next of the parts that have a scroll base), for essence of each part's class, shards and spirit scrolls. An axie none
    // of whose parts has a scroll gives spirit dust instead.
    [Service("POST", "CRAFT_SCROLL_SERVICE_NAME")]
    object CraftScroll(Request request)
    {
        GenericAxieRequest body = request.Read<GenericAxieRequest>();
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
        Axie axie = ForgeAxie(account, body.data.axieId);
        if (axie == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Axie not found");
        }
        if (IsStarterAxie(axie.id))
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Cannot use Starter Axie");
        }
        if (axie.spiritGrade < 1)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Spirit Grade 1 Required");
        }
        Dictionary<string, int> essences = new Dictionary<string, int>();
        int essencePerPart = ForgeTable(ForgeDatabase.essenceRequiredBySpiritGrade, axie.spiritGrade);
        List<ScrollBaseObj> scrolls = new List<ScrollBaseObj>();
        foreach (Part part in axie.parts)
        {
            string essenceType = PartEssenceType(part.id);
            if (essenceType != ItemBaseType.None.ToString())
            {
                essences[essenceType] = (essences.ContainsKey(essenceType) ? essences[essenceType] : 0) + essencePerPart;
            }
            foreach (ScrollBaseObj scroll in World.Base.listScrollBases.items)
            {
                if (scroll.partId == part.id)
                {
                    scrolls.Add(scroll);
                }
            }
        }
        foreach (KeyValuePair<string, int> essence in essences)
        {
            if (StackQuantity(account, essence.Key) < essence.Value)
            {
                return Result<GenericItemResponse>(Codes.Rejected, "Not enough " + StackName(essence.Key));
            }
        }
        string refusal = CostRefusal(account, ItemBaseType.SpiritScroll.ToString(), ForgeDatabase.scrollCraftSpiritScrollRequired, ForgeDatabase.scrollCraftShardRequired);
        if (refusal != null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, refusal);
        }

        foreach (KeyValuePair<string, int> essence in essences)
        {
            TakeStack(account, essence.Key, essence.Value);
        }
        TakeStack(account, ItemBaseType.SpiritScroll.ToString(), ForgeDatabase.scrollCraftSpiritScrollRequired);
        SpendShards(account, ForgeDatabase.scrollCraftShardRequired);
        GenericItemResponseData data = NewObtained();
        ItemBaseObj scrollItemBase = null;
        ScrollBaseObj crafted = null;
        if (scrolls.Count > 0)
        {
            crafted = scrolls[ForgeDraw(account.id + "/craft-scroll/" + axie.id) % scrolls.Count];
            scrollItemBase = World.ItemBaseByName(crafted.name);
        }
        if (scrollItemBase != null)
        {
            data.obtainedItems.Add(NewInventoryItem(account, scrollItemBase, PartMetadata(crafted.partId)));
        }
        else
        {
            ObtainStack(account, ItemBaseType.SpiritDust.ToString(), ForgeDatabase.scrollMergeSpiritDustRequired, data);
        }
        return ObtainedResponse(data);
    }

    // The spirit temple: an axie at the max level below the max spirit grade goes up one spirit grade and back to level 1,
    // for spirit stones (by grade and tier) and shards (by grade).
    [Service("POST", "REFINE_SPIRIT_SERVICE_NAME")]
    object RefineSpirit(Request request)
    {
        GenericAxieRequest body = request.Read<GenericAxieRequest>();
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
        Axie axie = ForgeAxie(account, body.data.axieId);
        if (axie == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Axie not found");
        }
        if (axie.spiritGrade >= ForgeDatabase.maxSpiritGrade)
        {
            return Result<GenericResponse>(Codes.Rejected, "This axie is at the highest spirit grade");
        }
        if (axie.level < ForgeDatabase.maxLevel)
        {
            return Result<GenericResponse>(Codes.Rejected, "Lv " + ForgeDatabase.maxLevel + " Required");
        }
        int stones = SpiritStoneRequired(axie.spiritGrade, axie.tier);
        int shards = ForgeTable(ForgeDatabase.spiritGradeShardRequired, axie.spiritGrade);
        string refusal = CostRefusal(account, ItemBaseType.SpiritStone.ToString(), stones, shards);
        if (refusal != null)
        {
            return Result<GenericResponse>(Codes.Rejected, refusal);
        }

        TakeStack(account, ItemBaseType.SpiritStone.ToString(), stones);
        SpendShards(account, shards);
        axie.spiritGrade++;
        axie.level = 1;
        axie.exp = 0;
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Transfusion: two axies swap level, experience and spirit grade for one trans crystal of a high enough level (the max
    // level when either has a spirit grade); the difference in spirit stones the swapped grades are worth is paid or returned.
    [Service("POST", "TRANSFER_EXP_SERVICE_NAME")]
    object TransferExp(Request request)
    {
        TransferExpRequest body = request.Read<TransferExpRequest>();
        if (body == null || body.data == null)
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        TransferExpResponse refused = Refuse<TransferExpResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        Axie from = ForgeAxie(account, body.data.fromAxieId);
        Axie to = ForgeAxie(account, body.data.toAxieId);
        if (from == null || to == null)
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Axie not found");
        }
        if (from == to)
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Choose two different axies");
        }
        ItemBaseObj crystalBase = World.ItemBase(body.data.itemBaseId);
        if (crystalBase == null || crystalBase.type != ItemBaseType.TransCrystal.ToString())
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Choose a trans crystal");
        }
        AccountItemObj crystals = World.ItemStack(account, crystalBase.id);
        if (crystals == null || crystals.GetAvailableQuantity() < 1)
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Not enough " + crystalBase.name);
        }
        int crystalLevel = (int)ItemBaseFactor(crystalBase, ItemMetadataName.Level);
        if (crystalLevel < Math.Max(from.level, to.level))
        {
            return Result<TransferExpResponse>(Codes.Rejected, crystalBase.name + " works up to level " + crystalLevel);
        }
        if ((from.spiritGrade > 0 || to.spiritGrade > 0) && crystalLevel < ForgeDatabase.maxLevel)
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Axies with a spirit grade need a level " + ForgeDatabase.maxLevel + " trans crystal");
        }
        int stoneDelta = SpiritStonesUpTo(to.spiritGrade, from.tier) + SpiritStonesUpTo(from.spiritGrade, to.tier)
            - SpiritStonesUpTo(from.spiritGrade, from.tier) - SpiritStonesUpTo(to.spiritGrade, to.tier);
        if (StackQuantity(account, ItemBaseType.SpiritStone.ToString()) < stoneDelta)
        {
            return Result<TransferExpResponse>(Codes.Rejected, "Not enough " + StackName(ItemBaseType.SpiritStone.ToString()));
        }

        TakeInventoryItem(account, crystals, 1);
        if (stoneDelta > 0)
        {
            TakeStack(account, ItemBaseType.SpiritStone.ToString(), stoneDelta);
        }
        else if (stoneDelta < 0)
        {
            ObtainStack(account, ItemBaseType.SpiritStone.ToString(), -stoneDelta, NewObtained());
        }
        int level = from.level;
        int exp = from.exp;
        int spiritGrade = from.spiritGrade;
        from.level = to.level;
        from.exp = to.exp;
        from.spiritGrade = to.spiritGrade;
        to.level = level;
        to.exp = exp;
        to.spiritGrade = spiritGrade;

        TransferExpResponse response = Result<TransferExpResponse>(Codes.Success, "Success");
        response.data = new TransferExpResponseData();
        response.data.fromAxieExtData = AxieExtData(account, from);
        response.data.toAxieExtData = AxieExtData(account, to);
        response.data.obtainedItems = new List<AccountItemObj>();
        return response;
    }

    // Morphs the axie's part of the scroll part's type into the scroll's part, using the scroll up. An axie may have as many
    // morphed parts as its spirit grade allows; replacing a morph does not count again.
    [Service("POST", "MORPH_PART_SERVICE_NAME")]
    object MorphPart(Request request)
    {
        MorphPartRequest body = request.Read<MorphPartRequest>();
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
        Axie axie = ForgeAxie(account, body.data.axieId);
        if (axie == null)
        {
            return Result<GenericResponse>(Codes.Rejected, "Axie not found");
        }
        AccountItemObj scroll = InventoryItem(account, body.data.accountItemId);
        string refusal = ScrollRefusal(scroll, "used");
        AccountItemMetadataObj scrollPart = refusal == null ? scroll.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()) : null;
        PartBaseObj morphBase = scrollPart != null ? ForgePartBase(scrollPart.value) : null;
        Part target = null;
        if (morphBase != null)
        {
            target = Array.Find(axie.parts, part => string.Equals(part.type, morphBase.partType, StringComparison.OrdinalIgnoreCase));
        }
        if (refusal == null && target == null)
        {
            refusal = "This axie has no part this scroll can morph";
        }
        if (refusal != null)
        {
            return Result<GenericResponse>(Codes.Rejected, refusal);
        }
        int morphed = 0;
        foreach (Part part in axie.parts)
        {
            if (!string.IsNullOrWhiteSpace(part.morphPartId))
            {
                morphed++;
            }
        }
        int maxMorphs = MorphPartCount(axie.spiritGrade, axie.tier);
        bool replacing = !string.IsNullOrWhiteSpace(target.morphPartId);
        if (maxMorphs <= 0)
        {
            return Result<GenericResponse>(Codes.Rejected, "This axie's spirit grade allows no morph");
        }
        if (morphed > maxMorphs || (morphed == maxMorphs && !replacing))
        {
            return Result<GenericResponse>(Codes.Rejected, "This axie has morphed all the parts its spirit grade allows");
        }

        target.morphPartId = morphBase.partId;
        TakeInventoryItem(account, scroll, 1);
        return Result<GenericResponse>(Codes.Success, "Success");
    }

    // Turns a morphed part back into its scroll (MorphExtractionHelper's scroll for the morph), for a spirit scroll and
    // MorphExtractionHelper.ShardCost shards; the part loses its morph and the teams stop selecting its morph skill.
    [Service("POST", "extract-morph-part")]
    object ExtractMorphPart(Request request)
    {
        ExtractMorphPartRequest body = request.Read<ExtractMorphPartRequest>();
        if (body == null || body.data == null)
        {
            return Result<ExtractMorphPartResponse>(Codes.Rejected, "Invalid request");
        }
        AccountWalletObj account;
        ExtractMorphPartResponse refused = Refuse<ExtractMorphPartResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        Axie axie = ForgeAxie(account, body.data.axieId);
        Part source = axie != null ? Array.Find(axie.parts, part => part.id == body.data.sourcePartId) : null;
        if (source == null)
        {
            return Result<ExtractMorphPartResponse>(Codes.Rejected, "Part not found");
        }
        if (string.IsNullOrWhiteSpace(source.morphPartId) || source.morphPartId != body.data.expectedMorphId)
        {
            return Result<ExtractMorphPartResponse>(Codes.Rejected, "This part's morph has changed. Refresh and try again.");
        }
        PartBaseObj morphBase = ForgePartBase(source.morphPartId);
        PartBase morphPart = new PartBase();
        morphPart.partId = source.morphPartId;
        morphPart.specialType = morphBase != null ? morphBase.specialType : null;
        string scrollName = MorphExtractionHelper.ResolveScrollName(morphPart, World.Base.listScrollBases.items);
        ItemBaseObj scrollBase = scrollName != null ? World.ItemBaseByName(scrollName) : null;
        if (scrollBase == null || scrollBase.type != ItemBaseType.MorphScroll.ToString())
        {
            return Result<ExtractMorphPartResponse>(Codes.Rejected, "Matching scroll unavailable");
        }
        string refusal = CostRefusal(account, ItemBaseType.SpiritScroll.ToString(), 1, MorphExtractionHelper.ShardCost);
        if (refusal != null)
        {
            return Result<ExtractMorphPartResponse>(Codes.Rejected, refusal);
        }

        TakeStack(account, ItemBaseType.SpiritScroll.ToString(), 1);
        SpendShards(account, MorphExtractionHelper.ShardCost);
        string morphPartId = source.morphPartId;
        MorphExtractionHelper.ClearMorph(source);
        foreach (TeamSetupObj team in account.accountTeams)
        {
            team.skills = MorphExtractionHelper.NormalizeTeamSkills(team.skills, team.axieIds, axieId => ForgeAxie(account, axieId));
        }

        ExtractMorphPartResponse response = Result<ExtractMorphPartResponse>(Codes.Success, "Success");
        response.data = new ExtractMorphPartResponseData();
        response.data.obtainedItems = new List<AccountItemObj> { NewInventoryItem(account, scrollBase, PartMetadata(morphPartId)) };
        response.data.axieId = axie.id;
        response.data.sourcePartId = source.id;
        response.data.morphPartId = morphPartId;
        return response;
    }

    // ---- Items ----

    static AccountItemObj InventoryItem(AccountWalletObj account, string accountItemId)
    {
        if (string.IsNullOrEmpty(accountItemId))
        {
            return null;
        }
        foreach (AccountItemObj item in account.accountItems)
        {
            if (item.id == accountItemId && item.ItemBase != null && item.quantity > 0)
            {
                return item;
            }
        }
        return null;
    }

    // Takes quantity of the item: a stack stays (at 0), an item of its own (a core, a crystal, a scroll) leaves at 0.
    static void TakeInventoryItem(AccountWalletObj account, AccountItemObj item, int quantity)
    {
        item.quantity -= quantity;
        if (item.quantity <= 0 && item.ItemMetadatas != null && item.ItemMetadatas.items != null && item.ItemMetadatas.items.Count > 0)
        {
            account.accountItems.Remove(item);
        }
    }

    // A new item of its own (a core, a crystal, a scroll) with its metadata, added to the account.
    AccountItemObj NewInventoryItem(AccountWalletObj account, ItemBaseObj itemBase, List<AccountItemMetadataObj> metadatas)
    {
        AccountItemObj item = new AccountItemObj();
        item.id = World.NewId("item");
        item.itemBaseID = itemBase.id;
        item.quantity = 1;
        item.ItemMetadatas = new AccountItemMetadataObjList { items = metadatas };
        World.Resolve(account, item);
        account.accountItems.Add(item);
        return item;
    }

    // The stack of the item type (its first item base of the type), or null.
    AccountItemObj TypeStack(AccountWalletObj account, string type)
    {
        ItemBaseObj itemBase = World.ItemBaseByType(type);
        return itemBase != null ? World.ItemStack(account, itemBase.id) : null;
    }

    int StackQuantity(AccountWalletObj account, string type)
    {
        AccountItemObj stack = TypeStack(account, type);
        return stack != null ? stack.GetAvailableQuantity() : 0;
    }

    string StackName(string type)
    {
        ItemBaseObj itemBase = World.ItemBaseByType(type);
        return itemBase != null ? itemBase.name : type;
    }

    void TakeStack(AccountWalletObj account, string type, int quantity)
    {
        if (quantity > 0)
        {
            TypeStack(account, type).quantity -= quantity;
        }
    }

    // Adds quantity of the item base to the account and lists it in data as the game adds it (the stack's id, the quantity
    // obtained), one entry per stack.
    void ObtainItem(AccountWalletObj account, ItemBaseObj itemBase, int quantity, GenericItemResponseData data)
    {
        if (quantity <= 0)
        {
            return;
        }
        AccountItemObj stack = World.AddItem(account, itemBase, quantity);
        foreach (AccountItemObj obtained in data.obtainedItems)
        {
            if (obtained.id == stack.id)
            {
                obtained.quantity += quantity;
                return;
            }
        }
        AccountItemObj copy = new AccountItemObj();
        copy.id = stack.id;
        copy.quantity = quantity;
        copy.itemBaseID = stack.itemBaseID;
        copy.accountItemItemBaseId = stack.accountItemItemBaseId;
        copy.accountItemAccountWalletId = stack.accountItemAccountWalletId;
        copy.ItemBase = stack.ItemBase;
        copy.ItemMetadatas = stack.ItemMetadatas;
        data.obtainedItems.Add(copy);
    }

    void ObtainStack(AccountWalletObj account, string type, int quantity, GenericItemResponseData data)
    {
        ItemBaseObj itemBase = World.ItemBaseByType(type);
        if (itemBase != null)
        {
            ObtainItem(account, itemBase, quantity, data);
        }
    }

    // Null when the account has the material and the shards, else the refusal.
    string CostRefusal(AccountWalletObj account, string materialType, int material, int shards)
    {
        if (StackQuantity(account, materialType) < material)
        {
            return "Not enough " + StackName(materialType);
        }
        if (account.shardAmount < shards)
        {
            return "Not enough shards";
        }
        return null;
    }

    static void SpendShards(AccountWalletObj account, int shards)
    {
        account.shardAmount -= shards;
        account.AccountStat.dailySpendShard += shards;
        account.AccountStat.weeklySpendShard += shards;
        account.AccountStat.seasonSpendShard += shards;
    }

    static bool IsItemEquipped(AccountWalletObj account, string accountItemId)
    {
        foreach (TeamSetupObj team in account.accountTeams)
        {
            foreach (string slots in new[] { team.primalCoreIds, team.metaIds, team.manaCoreIds })
            {
                foreach (string slot in (slots ?? "").Split(','))
                {
                    if (slot.Trim() == accountItemId)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    static float ItemBaseFactor(ItemBaseObj itemBase, ItemMetadataName name)
    {
        ItemBaseMetadataObj metadata = itemBase.metadatas != null ? itemBase.metadatas.GetItemBaseMetadataByName(name) : null;
        return metadata != null ? metadata.factor : 0f;
    }

    // A booster's Duration is in hours (as LabResearchController reads it), once per item used.
    static long BoostDurationMs(ItemBaseObj itemBase, int quantity)
    {
        return (long)ItemBaseFactor(itemBase, ItemMetadataName.Duration) * 3600000L * quantity;
    }

    static GenericItemResponseData NewObtained()
    {
        GenericItemResponseData data = new GenericItemResponseData();
        data.obtainedItems = new List<AccountItemObj>();
        data.profileIconsObtained = new List<string>();
        return data;
    }

    static GenericItemResponse ObtainedResponse(GenericItemResponseData data)
    {
        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = data;
        return response;
    }

    // The draws of this kind made so far (then one more).
    int ForgeDraw(string kind)
    {
        int draws;
        World.ForgeDraws.TryGetValue(kind, out draws);
        World.ForgeDraws[kind] = draws + 1;
        return draws;
    }

    static int ForgeTable(int[] table, int index)
    {
        return table != null && index >= 0 && index < table.Length ? table[index] : 0;
    }

    // ---- Primal and mana cores ----

    static bool IsPrimalCore(AccountItemObj item)
    {
        return item.ItemBase.type == ItemBaseType.PrimalCore.ToString();
    }

    // Null when the item is a primal or mana core of the account, not on sale, that may be changed, else the refusal.
    static string CoreRefusal(AccountItemObj core, string change)
    {
        if (core == null)
        {
            return "Item not found";
        }
        if (core.ItemBase.type != ItemBaseType.PrimalCore.ToString() && core.ItemBase.type != ItemBaseType.ManaCore.ToString())
        {
            return core.ItemBase.name + " cannot be " + change;
        }
        if (core.quantityOnSale > 0)
        {
            return "Items on sale cannot be " + change;
        }
        return null;
    }

    static int CoreGrade(AccountItemObj core)
    {
        AccountItemMetadataObj grade = core.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
        return grade != null ? Mathf.RoundToInt(grade.factor) : 0;
    }

    static void SetCoreGrade(AccountItemObj core, int grade)
    {
        AccountItemMetadataObj metadata = core.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
        if (metadata == null)
        {
            metadata = new AccountItemMetadataObj { name = ItemMetadataName.Grade.ToString() };
            core.ItemMetadatas.items.Add(metadata);
        }
        metadata.value = grade.ToString();
        metadata.factor = grade;
    }

    static AccountItemMetadataObj CoreEnchant(AccountItemObj core)
    {
        return core.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString());
    }

    static List<AccountItemMetadataObj> GradeMetadata(int grade)
    {
        return new List<AccountItemMetadataObj> { new AccountItemMetadataObj { name = ItemMetadataName.Grade.ToString(), value = grade.ToString(), factor = grade } };
    }

    // The highest grade the core's base has effects for.
    int CoreMaxGrade(AccountItemObj core)
    {
        int maxGrade = 0;
        if (IsPrimalCore(core))
        {
            foreach (PrimalEffectBaseObj effect in PrimalCoreBase(core.ItemBase.name).primalEffectBases.items)
            {
                maxGrade = Math.Max(maxGrade, effect.grade);
            }
        }
        else
        {
            foreach (ManaCoreEffectBaseObj effect in ManaCoreBase(core.ItemBase.name).manaCoreEffectBases.items)
            {
                maxGrade = Math.Max(maxGrade, effect.grade);
            }
        }
        return maxGrade;
    }

    PrimalCoreBaseObj PrimalCoreBase(string name)
    {
        foreach (PrimalCoreBaseObj coreBase in World.Base.listPrimalCoreBases.items)
        {
            if (coreBase.name == name)
            {
                return coreBase;
            }
        }
        return null;
    }

    ManaCoreBaseObj ManaCoreBase(string name)
    {
        foreach (ManaCoreBaseObj coreBase in World.Base.listManaCoreBases.items)
        {
            if (coreBase.name == name)
            {
                return coreBase;
            }
        }
        return null;
    }

    // The core item bases a chest holds: primal (or mana) core item bases that have a core base of their name.
    List<ItemBaseObj> CoreItemBases(bool primal)
    {
        List<ItemBaseObj> cores = new List<ItemBaseObj>();
        foreach (ItemBaseObj itemBase in World.Base.listItemBases.items)
        {
            if (primal ? itemBase.type == ItemBaseType.PrimalCore.ToString() && PrimalCoreBase(itemBase.name) != null
                : itemBase.type == ItemBaseType.ManaCore.ToString() && ManaCoreBase(itemBase.name) != null)
            {
                cores.Add(itemBase);
            }
        }
        return cores;
    }

    // ---- Meta crystals and scrolls ----

    static string CrystalRefusal(AccountItemObj crystal, string change)
    {
        if (crystal == null)
        {
            return "Item not found";
        }
        if (crystal.ItemBase.type != ItemBaseType.MetaCrystal.ToString())
        {
            return crystal.ItemBase.name + " cannot be " + change;
        }
        if (crystal.quantityOnSale > 0)
        {
            return "Items on sale cannot be " + change;
        }
        return null;
    }

    static string ScrollRefusal(AccountItemObj scroll, string change)
    {
        if (scroll == null)
        {
            return "Item not found";
        }
        if (scroll.ItemBase.type != ItemBaseType.MorphScroll.ToString() || scroll.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()) == null)
        {
            return scroll.ItemBase.name + " cannot be " + change;
        }
        if (scroll.GetAvailableQuantity() < 1)
        {
            return "Items on sale cannot be " + change;
        }
        return null;
    }

    static List<AccountItemMetadataObj> PartMetadata(string partId)
    {
        return new List<AccountItemMetadataObj> { new AccountItemMetadataObj { name = ItemMetadataName.Part.ToString(), value = partId } };
    }

    MetaBaseObj MetaBase(string name)
    {
        foreach (MetaBaseObj metaBase in World.Base.listMetaBases.items)
        {
            if (metaBase.name == name)
            {
                return metaBase;
            }
        }
        return null;
    }

    MetaBaseObj MetaBaseOfGrade(string type, int grade)
    {
        foreach (MetaBaseObj metaBase in World.Base.listMetaBases.items)
        {
            if (metaBase.type == type && metaBase.grade == grade)
            {
                return metaBase;
            }
        }
        return null;
    }

    // A crystal's metadata as MetaObj reads it: traitsNo "Traits" and specialsNo "Specials" (value the trait type, factor
    // the middle step of the trait base's range), taken in turn from the meta base's trait bases of that category.
    static List<AccountItemMetadataObj> MetaTraits(MetaBaseObj metaBase)
    {
        List<AccountItemMetadataObj> metadatas = new List<AccountItemMetadataObj>();
        AddMetaTraits(metadatas, metaBase, "Trait", "Traits", metaBase.traitsNo);
        AddMetaTraits(metadatas, metaBase, "Special", "Specials", metaBase.specialsNo);
        return metadatas;
    }

    static void AddMetaTraits(List<AccountItemMetadataObj> metadatas, MetaBaseObj metaBase, string category, string name, int count)
    {
        List<MetaTraitBaseObj> traitBases = new List<MetaTraitBaseObj>();
        foreach (MetaTraitBaseObj traitBase in metaBase.metaTraitBases.items)
        {
            if (string.Equals(traitBase.category, category, StringComparison.OrdinalIgnoreCase))
            {
                traitBases.Add(traitBase);
            }
        }
        for (int i = 0; i < count && traitBases.Count > 0; i++)
        {
            MetaTraitBaseObj traitBase = traitBases[i % traitBases.Count];
            float delta = traitBase.deltaFactor > 0 ? traitBase.deltaFactor : 1f;
            float factor = traitBase.minFactor + delta * Mathf.Floor((traitBase.maxFactor - traitBase.minFactor) / delta / 2f);
            metadatas.Add(new AccountItemMetadataObj { name = name, value = traitBase.type, factor = factor });
        }
    }

    // ---- Axies ----

    // An axie of the account, enlisted or in its wallet.
    Axie ForgeAxie(AccountWalletObj account, string axieId)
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
        return null;
    }

    PartBaseObj ForgePartBase(string partId)
    {
        foreach (PartBaseObj partBase in World.Base.listPartBases.items)
        {
            if (partBase.partId == partId)
            {
                return partBase;
            }
        }
        return null;
    }

    // The essence item type of the part's class (AxieDatabase's map), or "None".
    string PartEssenceType(string partId)
    {
        PartBaseObj partBase = ForgePartBase(partId);
        if (partBase == null)
        {
            return ItemBaseType.None.ToString();
        }
        foreach (AxieBaseObj axieBase in World.Base.listAxieBases.items)
        {
            AxieClass axieClass;
            if (axieBase.id == partBase.axiebaseID && Enum.TryParse(axieBase.axieClass, true, out axieClass))
            {
                return ForgeDatabase.essenceItemBaseTypeByAxieClassMap[axieClass].ToString();
            }
        }
        return ItemBaseType.None.ToString();
    }

    // As AxieDatabaseHelper.GetSpiritStoneRequired: the stones from a spirit grade to the next, by tier.
    int SpiritStoneRequired(int spiritGrade, int tier)
    {
        AxieDatabase database = ForgeDatabase;
        return ForgeTable(tier >= 9 ? database.spiritGradeStoneRequiredTierHigh : tier >= 7 ? database.spiritGradeStoneRequiredTierMedium : database.spiritGradeStoneRequiredTierNormal, spiritGrade);
    }

    // As AxieDatabaseHelper.GetMorphPartCount: the parts an axie may have morphed, from a row of 7 spirit grades per tier
    // 1-10 (tier 0 counts as 1).
    int MorphPartCount(int spiritGrade, int tier)
    {
        int row = tier == 0 ? 1 : tier;
        if (spiritGrade < 0 || spiritGrade > 6 || row < 1 || row > 10)
        {
            return 0;
        }
        return ForgeTable(ForgeDatabase.morphCountByTierAndSpiritGrade, (row - 1) * 7 + spiritGrade);
    }

    // The stones all the spirit grades up to this one cost, at a tier.
    int SpiritStonesUpTo(int spiritGrade, int tier)
    {
        int total = 0;
        for (int i = 0; i < spiritGrade; i++)
        {
            total += SpiritStoneRequired(i, tier);
        }
        return total;
    }

    static AxieExtDataObj AxieExtData(AccountWalletObj account, Axie axie)
    {
        AxieExtDataObj extData = new AxieExtDataObj();
        extData.id = axie.id;
        extData.axieId = axie.id;
        extData.level = axie.level;
        extData.exp = axie.exp;
        extData.mastery = axie.mastery;
        extData.spiritGrade = axie.spiritGrade;
        extData.axieExtDataAccountWalletId = account.id;
        return extData;
    }
}

public sealed partial class World
{
    // Draws made so far by kind: what the forges' random outcomes are taken in turn from.
    public readonly Dictionary<string, int> ForgeDraws = new Dictionary<string, int>();
}
