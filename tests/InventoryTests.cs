// The inventory and forge jobs of the Lobby: using and opening items, the meta crystal, primal core, mana core, scroll and
// spirit forges, spirit morph and morph extraction, the spirit temple, transfusion and the lab.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Play, edits the seeded player through Before if needed, signs in, then
/// drives the Lobby by pressing named controller methods and reading the rendered screen text.
/// Every step checks both what the screen shows and what the server's world holds afterwards, read
/// through Server under the world's lock.
/// </summary>
public class InventoryTests
{
    // The inventory's filter tabs (AxieDatabase.itemCategoryList): All, Consumable, Artifact, Chest, PrimalCore, MetaEssence, ManaCore, Material.
    const int ChestTab = 3;
    /// <summary>
    /// Tab indices count from All at 0, so Consumable is 1; the energy test passes 1 as a literal
    /// instead of a named constant.
    /// </summary>
    const int PrimalCoreTab = 4;
    const int ManaCoreTab = 6;
    const int MaterialTab = 7;

    // Changes the seeded player before signing in (what the player holds when the game starts).
    static void Before(Play play, Action<World, AccountWalletObj> change)
    {
        // Before takes the same lock on the world that Server takes, so edits and reads never
        // interleave. Call it before play.SignIn so the client loads the changed account.
        lock (play.Server.World)
        {
            change(play.Server.World, play.Server.World.Player);
        }
    }

    /// <summary>
    /// The read runs under the world's lock and its result is returned after the lock is released.
    /// Callers should return plain values such as ints or strings rather than objects they will use
    /// later outside the lock.
    /// </summary>
    static T Server<T>(Play play, Func<World, AccountWalletObj, T> read)
    {
        lock (play.Server.World)
        {
            return read(play.Server.World, play.Server.World.Player);
        }
    }

    static AccountItemObj Item(AccountWalletObj account, string accountItemId)
    {
        // List.Find returns null when no item has the id. That is how the tests detect a salvaged
        // or consumed item that was removed from the account.
        return account.accountItems.Find(item => item.id == accountItemId);
    }

    static int Quantity(Play play, string accountItemId)
    {
        // A missing item counts as 0, so Quantity can't tell a removed item from an emptied stack.
        // Item is looked up twice inside the same locked read.
        return Server(play, (world, account) => Item(account, accountItemId) == null ? 0 : Item(account, accountItemId).quantity);
    }

    static int Count(Play play, string itemBaseId)
    {
        // Counts item entries, not their quantities: two Blaze Cores held as separate entries give
        // 2. Entries at quantity 0 are left out, so opened or used stacks drop from the count.
        return Server(play, (world, account) => account.accountItems.FindAll(item => item.GetItemBaseId() == itemBaseId && item.quantity > 0).Count);
    }

    static string Grade(Play play, string accountItemId)
    {
        return Server(play, (world, account) =>
        {
            // Item returns null for an unknown id, so this throws. Only call Grade on items that
            // still exist.
            AccountItemMetadataObj grade = Item(account, accountItemId).ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
            // "none" is returned when the item has no Grade metadata at all, which keeps it apart
            // from a real grade "0".
            return grade == null ? "none" : grade.value;
        });
    }

    static Axie Axie(AccountWalletObj account, string axieId)
    {
        // Looks an axie up by id; null when the account has none with that id.
        return account.accountAxies.Find(axie => axie.id == axieId);
    }

    // A core of the player's own at a grade.
    static void AddCore(World world, AccountWalletObj account, string accountItemId, string itemBaseId, int grade)
    {
        AccountItemObj core = new AccountItemObj();
        core.id = accountItemId;
        core.itemBaseID = itemBaseId;
        core.quantity = 1;
        // The grade is stored twice, as the string value the asserts compare and as the numeric
        // factor. Both are set together, the same way the mana test edits both fields of the
        // seeded Ember Mana.
        core.ItemMetadatas = new AccountItemMetadataObjList { items = new List<AccountItemMetadataObj> { new AccountItemMetadataObj { name = "Grade", value = grade.ToString(), factor = grade } } };
        // world.Resolve is given the core before it joins account.accountItems. Keep that order
        // when building other seeded items this way.
        world.Resolve(account, core);
        account.accountItems.Add(core);
    }

    // A button whose request the game waits for.
    static void Act(Play play, string command)
    {
        // The "wait" step lets the request the button sent finish before the next screen or server
        // read.
        play.Do(command);
        play.Do("wait");
    }

    // A button that asks first, answered yes; the screen after.
    static string Confirm(Play play, string command)
    {
        play.Do(command);
        // A yes is pressed with no check that a popup appeared. The tests that expect no popup
        // press the Initiate buttons without Confirm and assert popupText is absent instead.
        play.Do("press ConfirmationController.ConfirmYes");
        play.Do("wait");
        // Returns the screen after the wait, so callers can assert on the result panel (Obtained,
        // error) in one step.
        return play.Do("screen");
    }

    static void OpenInventoryTab(Play play, int tab)
    {
        // The inventory panel is opened before the filter is chosen, and the filter index is
        // appended to the press command as a plain number.
        play.Do("press InventoryController.DisplayInventoryPanel");
        play.Do("press InventoryController.SelectFilterIndex " + tab);
    }

    // ---- Inventory ----

    [Fact]
    public void InventoryOpensChestsUpgradesAndSalvagesCores()
    {
        // Disposing Play at the end of the using block closes down this test's session, so later
        // tests start from a fresh seeded world.
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                AddCore(world, account, "item-test-frost-on-sale", "item-frost-mana", 0);
                Item(account, "item-test-frost-on-sale").quantityOnSale = 1;
            });
            play.SignIn();
            OpenInventoryTab(play, ChestTab);
            // InventoryNodeController#n is the nth item shown under the current tab; on the Chest
            // tab the first is the Primal Chest.
            play.Do("press InventoryNodeController#1.SelectItem");
            Assert.Contains("inventoryPanel/itemNameText: Primal Chest", play.Do("screen"));
            Act(play, "press InventoryController.UseItem");
            string opened = play.Do("screen");
            Assert.Contains("obtainedTitleText: OBTAINED", opened);
            Assert.Contains("obtainedNodePrefab(Clone)/itemNameText: Blaze Core", opened);
            // The seeded primal chest was a single one: its quantity falls from 1 to 0.
            Assert.Equal(0, Quantity(play, "item-player-primal-chest"));
            // Two Blaze Core entries: the seeded item-player-blaze plus the one the chest gave.
            Assert.Equal(2, Count(play, "item-blaze-core"));

            // The emptied chest leaves the tab: the mana chest is first, two of them, opened at once.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press InventoryNodeController#1.SelectItem");
            // The Open All label carries the stack size, here the two seeded mana chests.
            Assert.Contains("openAllText: Open 2", play.Do("screen"));
            Act(play, "press InventoryController.UseAllItem");
            string openedAll = play.Do("screen");
            Assert.Contains("itemNameText: Ember Mana", openedAll);
            Assert.Contains("itemNameText: Frost Mana", openedAll);
            // Opening both chests showed both an Ember Mana and a Frost Mana in the obtained list.
            Assert.Equal(0, Quantity(play, "item-player-mana-chest"));

            // The seeded Blaze Core one grade up for 10 primal dust; the new one salvaged for 50.
            play.Do("press ObtainedController.CloseObtainedPanel");
            // The Primal Core tab is chosen with the inventory still open; only the Obtained panel
            // was closed.
            play.Do("press InventoryController.SelectFilterIndex " + PrimalCoreTab);
            play.Do("press InventoryNodeController#1.SelectItem");
            Act(play, "press InventoryController.UpgradeItem");
            // The upgrade result is checked on screen and on the server alike: grade 0 to 1, with
            // primal dust going from 500 to 490.
            Assert.Contains("equipGradeText[0]: 1", play.Do("screen"));
            Assert.Equal("1", Grade(play, "item-player-blaze"));
            Assert.Equal(490, Quantity(play, "item-player-primal-dust"));

            play.Do("press ObtainedController.CloseObtainedPanel");
            // Node #3 on the Primal Core tab is the Blaze Core from the chest. Salvaging it leaves
            // the seeded one, so the Blaze count goes from 2 to 1.
            play.Do("press InventoryNodeController#3.SelectItem");
            Act(play, "press InventoryController.SalvageItem");
            Assert.Contains("itemQuantityText[0]: 50", play.Do("screen"));
            Assert.Equal(1, Count(play, "item-blaze-core"));
            // 490 plus the 50 from the salvage.
            Assert.Equal(540, Quantity(play, "item-player-primal-dust"));

            // Salvage all: the two new grade 0 mana cores of the selected one's rank (the seeded Ember Mana is graded, the
            // Frost Mana on sale stays).
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press InventoryController.SelectFilterIndex " + ManaCoreTab);
            play.Do("press InventoryNodeController#1.SelectItem");
            Act(play, "press InventoryController.SalvageAllItem");
            Assert.Contains("itemQuantityText[0]: 100", play.Do("screen"));
            Assert.Equal(2, Count(play, "item-ember-mana") + Count(play, "item-frost-mana"));
            Assert.Equal(1, Quantity(play, "item-test-frost-on-sale"));
            Assert.Equal(400, Quantity(play, "item-player-mana-dust"));
        }
    }

    [Fact]
    public void EnergyPackIsRefusedAtFullEnergyAndAsksFirstPastTheCap()
    {
        using (Play play = new Play())
        {
            // 3 of the 20 energy spent today: a pack of 5 would go past the cap.
            Before(play, (world, account) =>
            {
                // The last login is set to the world's current time so the daily count of 3 counts
                // as today's.
                account.AccountStat.lastLoginDate = world.Now;
                account.AccountStat.dailyEnergyCount = 3;
            });
            play.SignIn();
            OpenInventoryTab(play, 1);
            play.Do("press InventoryNodeController#1.SelectItem");
            // The consumable tab's first item is the energy pack. The popup is read before
            // answering, so the Confirm helper isn't used here.
            play.Do("press InventoryController.UseConsumableItem");
            Assert.Contains("popupText: Cannot go beyond Energy Cap.<br>Are you sure?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            // Energy is capped at 20/20 even though the pack's 5 would go past it.
            Assert.Contains("energyCount: 20/20", play.Do("screen"));
            // The seeded energy packs drop from 3 to 2 after one use.
            Assert.Equal(2, Quantity(play, "item-player-energy"));
            // Using the pack resets the day's spent-energy count from 3 to 0.
            Assert.Equal(0, Server(play, (world, account) => account.AccountStat.dailyEnergyCount));

            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press InventoryNodeController#1.SelectItem");
            play.Do("press InventoryController.UseConsumableItem");
            // No popup appears at full energy: the request goes straight out and the wait lets its
            // error arrive.
            play.Do("wait");
            Assert.Contains("errorText: You have full energy", play.Do("screen"));
            // The refused use leaves the pack count at 2.
            Assert.Equal(2, Quantity(play, "item-player-energy"));
        }
    }

    [Fact]
    public void OpenAllOpensAtMost500()
    {
        using (Play play = new Play())
        {
            // One more than the 500 cap, so one chest must remain after Open All.
            Before(play, (world, account) => Item(account, "item-player-mana-chest").quantity = 501);
            play.SignIn();
            OpenInventoryTab(play, ChestTab);
            // Node #2 is the mana chest, because the Primal Chest still sits first on the Chest
            // tab.
            play.Do("press InventoryNodeController#2.SelectItem");
            Assert.Contains("openAllText: Open 500", play.Do("screen"));
            Act(play, "press InventoryController.UseAllItem");
            // 501 minus the 500 opened.
            Assert.Equal(1, Quantity(play, "item-player-mana-chest"));
            // Each opened chest adds one separate core entry. The 500 new entries plus the seeded
            // Ember Mana make 501.
            Assert.Equal(501, Count(play, "item-ember-mana") + Count(play, "item-frost-mana"));
        }
    }

    [Fact]
    public void EssencesLabItemsAndTransCrystalsLeadToTheirScreens()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            // The Material tab in account order: the dusts, the three essences, ..., the trans crystal (10th), the EXP booster (11th).
            OpenInventoryTab(play, MaterialTab);
            play.Do("press InventoryNodeController#4.SelectItem");
            // Node #4 on the Material tab is the first of the three essences, after the dusts.
            Assert.Contains("inventoryPanel/itemNameText: Fiery Essence", play.Do("screen"));
            play.Do("press InventoryController.UseConsumableItem");
            // The trailing newline makes the match hit the panel's own line and not a child path
            // under it.
            Assert.Contains("Lobby/ForgeController/forgePanel\n", play.Do("screen"));

            play.Do("press InventoryNodeController#11.SelectItem");
            Assert.Contains("inventoryPanel/itemNameText: EXP Booster", play.Do("screen"));
            play.Do("press InventoryController.UseConsumableItem");
            Assert.Contains("Lobby/LabResearchController/labResearchPanel\n", play.Do("screen"));

            play.Do("press InventoryNodeController#10.SelectItem");
            Assert.Contains("inventoryPanel/itemNameText: Trans Crystal", play.Do("screen"));
            play.Do("press InventoryController.UseConsumableItem");
            Assert.Contains("Lobby/TransfusionController/transfusionPanel\n", play.Do("screen"));

            // Nothing was used on the way.
            Assert.Equal(50, Quantity(play, "item-player-fiery"));
            Assert.Equal(1, Quantity(play, "item-player-exp-boost"));
            Assert.Equal(1, Quantity(play, "item-player-trans"));
        }
    }
    // ---- Meta crystal forge ----

    [Fact]
    public void MetaForgeCraftsUpgradesAndSalvagesCrystalsAndCraftsEssence()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            // The shard balance is read after sign-in, so the later check is relative to it and
            // not to a fixed number.
            int shards = Server(play, (world, account) => account.shardAmount);
            play.Do("press ForgeModeSelectController.DisplayForgeModeSelect");
            play.Do("press ForgeModeSelectController.DisplayMetaForge");
            // Mode 1 is the craft list; the same press is repeated before each craft below.
            play.Do("press ForgeController.SelectModeType 1");
            play.Do("press MetaForgeNodeController#1.SelectMeta");
            string craft = play.Do("screen");
            // The label reads held/needed: 50 Fiery Essence held and 10 needed, with shards shown
            // as held/1000.
            Assert.Contains("essenceCostText: 50/10", craft);
            Assert.Contains("shardCostText: " + shards + "/1000", craft);
            Act(play, "press ForgeController.CraftMeta");
            Assert.Contains("obtainedNodePrefab(Clone)/itemNameText: Swift Crystal", play.Do("screen"));
            // Two Swift Crystal entries: the seeded item-player-swift and the new one.
            Assert.Equal(2, Count(play, "item-swift-crystal"));
            // 50 minus the 10 the craft costs.
            Assert.Equal(40, Quantity(play, "item-player-fiery"));
            Assert.Equal(shards - 1000, Server(play, (world, account) => account.shardAmount));

            // The crafted crystal stays selected: the first try of a 50% upgrade succeeds.
            play.Do("press ObtainedController.CloseObtainedPanel");
            Assert.Contains("upgradeSuccessRateText: 50% Success", play.Do("screen"));
            // The test relies on the 50% roll succeeding on the first try; a failure would fail
            // the asserts below.
            Act(play, "press ForgeController.UpgradeMeta");
            string upgraded = play.Do("screen");
            Assert.Contains("obtainedTitleText: Success", upgraded);
            Assert.Contains("equipNameText[0]: Swift Crystal II", upgraded);
            // A successful upgrade gives the crystal the item-swift-crystal-2 base id. The refusal
            // test checks that the base id stays item-swift-crystal.
            Assert.Equal(1, Count(play, "item-swift-crystal-2"));
            // 40 minus the 20 the upgrade costs, the same 20 the refusal test shows as
            // upgradeEssenceCostText.
            Assert.Equal(20, Quantity(play, "item-player-fiery"));

            play.Do("press ObtainedController.CloseObtainedPanel");
            // The salvage gain is shown before confirming. It takes Fiery Essence from 20 to 30.
            Assert.Contains("salvageGainText: +10", play.Do("screen"));
            string salvaged = Confirm(play, "press ForgeController.InitiateSalvageMeta");
            Assert.Contains("itemNameText: Fiery Essence", salvaged);
            // Salvaging removes the Swift Crystal II entirely.
            Assert.Equal(0, Count(play, "item-swift-crystal-2"));
            Assert.Equal(30, Quantity(play, "item-player-fiery"));

            // The essence for meta fragments: Swift, Guard, then the three essences.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press ForgeController.SelectModeType 1");
            play.Do("press MetaForgeNodeController#3.SelectMeta");
            Assert.Contains("metaNameText: Fiery Essence", play.Do("screen"));
            Act(play, "press ForgeController.CraftMeta");
            // The fragment recipe turns 10 meta fragments (100 to 90) into one Fiery Essence (30
            // to 31).
            Assert.Equal(31, Quantity(play, "item-player-fiery"));
            Assert.Equal(90, Quantity(play, "item-player-fragment"));
        }
    }

    [Fact]
    public void MetaForgeRefusesTooLittleEssenceOrShardsAndEquippedCrystals()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // Fiery Essence is set to 5, below both the upgrade cost of 20 and the craft cost
                // of 10.
                Item(account, "item-player-fiery").quantity = 5;
                account.shardAmount = 500;
                // metaIds holds one team's three slots as a comma-separated string. Only the first
                // is filled, which equips the seeded Swift Crystal.
                account.accountTeams[0].metaIds = "item-player-swift,,";
            });
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplayMetaForge");
            play.Do("press MetaForgeNodeController#1.SelectMeta");
            Assert.Contains("upgradeEssenceCostText: 5/20", play.Do("screen"));
            // No wait follows the upgrade press. The refusal is checked only through the crystal's
            // base id on the server.
            play.Do("press ForgeController.UpgradeMeta");
            Assert.Equal("item-swift-crystal", Server(play, (world, account) => Item(account, "item-player-swift").GetItemBaseId()));

            // Equipped: the salvage button is off; the server refuses it too.
            Confirm(play, "press ForgeController.InitiateSalvageMeta");
            Assert.Contains("errorText: Unequip this from all teams first", play.Do("screen"));
            Assert.Equal(1, Quantity(play, "item-player-swift"));

            // The favourite star, kept by the game on this device.
            play.Do("press ForgeController.ToggleFavouriteSelectedMeta");
            // Only the helper's record is checked; no server state is read for the favourite.
            Assert.True(MetaCrystalFavouriteHelper.IsFavourite("item-player-swift"));

            play.Do("press ForgeController.SelectModeType 1");
            play.Do("press MetaForgeNodeController#1.SelectMeta");
            Act(play, "press ForgeController.CraftMeta");
            Assert.Contains("errorText: Not enough Fiery Essence", play.Do("screen"));
            // Only the seeded crystal remains.
            Assert.Equal(1, Count(play, "item-swift-crystal"));
            // The failed craft took no essence.
            Assert.Equal(5, Quantity(play, "item-player-fiery"));

            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press MetaForgeNodeController#3.SelectMeta");
            Act(play, "press ForgeController.CraftMeta");
            // 500 shards, set in Before, fall short of the fragment recipe's cost.
            Assert.Contains("errorText: Not enough shards", play.Do("screen"));
            // The seeded 100 fragments are untouched.
            Assert.Equal(100, Quantity(play, "item-player-fragment"));
        }
    }
    // ---- Primal core forge and enchant ----

    [Fact]
    public void PrimalForgeUpgradesResetsEnchantsDisenchantsAndSalvages()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // Exactly the three prime crystals the first enchantment asks for, so all are used
                // up.
                Item(account, "item-player-prime").quantity = 3;
                AddCore(world, account, "item-test-tide", "item-tide-core", 0);
            });
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplayPrimalForge");
            play.Do("press PrimalForgeNodeController#1.SelectPrimal");
            // AddQuantity 1 raises the planned upgrade to two grades. The cost of 30 here against
            // 10 for the single grade in the inventory test puts the second grade at 20.
            play.Do("press PrimalForgeController.AddQuantity 1");
            Assert.Contains("upgradeCostText: 500/30", play.Do("screen"));
            Act(play, "press PrimalForgeController.UpgradePrimal");
            Assert.Contains("equipGradeText[0]: 2", play.Do("screen"));
            Assert.Equal("2", Grade(play, "item-player-blaze"));
            // 500 minus 30.
            Assert.Equal(470, Quantity(play, "item-player-primal-dust"));

            play.Do("press ObtainedController.CloseObtainedPanel");
            // The reset returns 15 of the 30 spent, taking dust from 470 to 485.
            Assert.Contains("resetReturnText: +15", play.Do("screen"));
            Assert.Contains("itemNameText: Primal Dust", Confirm(play, "press PrimalForgeController.InitiateResetItem"));
            Assert.Equal("0", Grade(play, "item-player-blaze"));
            Assert.Equal(485, Quantity(play, "item-player-primal-dust"));

            // Three prime crystals for the first of the prime crystal's enchantments.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press PrimalForgeController.DisplayPrimalEnchant");
            Assert.Contains("primeCrystalQuantityText: 3/3", play.Do("screen"));
            // Enchanting takes all 3 prime crystals and writes an Enchant metadata entry,
            // BreakMoon, on the core.
            Assert.Contains("obtainedTitleText: Success", Confirm(play, "press PrimalEnchantController.AttemptEnchantItem"));
            Assert.Equal(0, Quantity(play, "item-player-prime"));
            Assert.Equal("BreakMoon", Server(play, (world, account) => Item(account, "item-player-blaze").ItemMetadatas.GetMetadataByName("Enchant").value));

            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press PrimalEnchantController.ClosePanel");
            Assert.Contains("obtainedTitleText: Disenchanted", Confirm(play, "press PrimalForgeController.InitiateDisenchantItem"));
            // Disenchanting removes the Enchant metadata entry altogether rather than blanking its
            // value.
            Assert.Null(Server(play, (world, account) => Item(account, "item-player-blaze").ItemMetadatas.GetMetadataByName("Enchant")));

            play.Do("press ObtainedController.CloseObtainedPanel");
            string salvaged = Confirm(play, "press PrimalForgeController.InitiateSalvageItem");
            // After the salvage the details panel shows no core and no return labels.
            Assert.DoesNotContain("primalNameText", salvaged);
            Assert.DoesNotContain("ReturnText", salvaged);
            Assert.Null(Server(play, (world, account) => Item(account, "item-player-blaze")));
            // 485 plus the 50 from the salvage.
            Assert.Equal(535, Quantity(play, "item-player-primal-dust"));

            // Salvage all of the Tide Cores' rank: the new one; the seeded one on sale stays.
            play.Do("press PrimalForgeNodeController#1.SelectPrimal");
            string salvagedAll = Confirm(play, "press PrimalForgeController.InitiateSalvageAllItem");
            Assert.DoesNotContain("primalNameText", salvagedAll);
            Assert.DoesNotContain("salvageAllActionText", salvagedAll);
            Assert.Null(Server(play, (world, account) => Item(account, "item-test-tide")));
            Assert.Equal(1, Quantity(play, "item-player-tide"));
            // Only one Tide Core is salvaged, adding 50: 535 to 585.
            Assert.Equal(585, Quantity(play, "item-player-primal-dust"));
        }
    }

    [Fact]
    public void PrimalForgeRefusesFavouriteEnchantedGradedAndEquippedCores()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // The Enchant entry is added straight into the seeded Blaze Core's metadata, the
                // same shape the enchant step writes.
                Item(account, "item-player-blaze").ItemMetadatas.items.Add(new AccountItemMetadataObj { name = "Enchant", value = "BreakMoon", factor = 1 });
                // A second Tide Core at grade 2, which sorts first in the list.
                AddCore(world, account, "item-test-graded", "item-tide-core", 2);
                AddCore(world, account, "item-test-equipped", "item-blaze-core", 0);
                // primalCoreIds equips item-test-equipped in the first team's first slot.
                account.accountTeams[0].primalCoreIds = "item-test-equipped,,";
            });
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplayPrimalForge");
            // Graded first, then the grade 0 cores: the Tide Core +2, the enchanted Blaze Core, the Tide Core on sale, the equipped one.
            play.Do("press PrimalForgeNodeController#2.SelectPrimal");
            // The enchanted core is made a favourite too. With both set, the favourite message is
            // shown; turning the favourite off again brings up the enchant message.
            play.Do("press PrimalForgeController.ToggleFavouriteSelectedPrimal");
            play.Do("press PrimalForgeController.InitiateSalvageItem");
            // These messages come without an errorText prefix and no request is waited for, so
            // they come from the client's own checks.
            Assert.Contains("Favourited primal cores cannot be salvaged.", play.Do("screen"));
            play.Do("press PrimalForgeController.ToggleFavouriteSelectedPrimal");
            play.Do("press PrimalForgeController.InitiateSalvageItem");
            Assert.Contains("Enchanted primal cores cannot be salvaged.", play.Do("screen"));
            Assert.Equal(1, Quantity(play, "item-player-blaze"));

            // The buttons a graded or equipped core hides; the server refuses them as well.
            play.Do("press PrimalForgeNodeController#1.SelectPrimal");
            Assert.Contains("primalDetailsPanel/primalGradeText: +2", play.Do("screen"));
            // SalvageItem is pressed directly, skipping the Initiate step the screen would gate,
            // so the server's own refusal can be checked.
            Act(play, "press PrimalForgeController.SalvageItem");
            Assert.Contains("errorText: Reset graded cores before salvaging them", play.Do("screen"));
            Assert.Equal(1, Quantity(play, "item-test-graded"));

            play.Do("press PrimalForgeNodeController#4.SelectPrimal");
            Act(play, "press PrimalForgeController.SalvageItem");
            Assert.Contains("errorText: Unequip this from all teams first", play.Do("screen"));
            Assert.Equal(1, Quantity(play, "item-test-equipped"));
        }
    }

    // ---- Mana core forge ----

    [Fact]
    public void ManaForgeUpgradesResetsAndSalvagesAfterConfirming()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplayManaForge");
            string selected = play.Do("screen");
            Assert.Contains("manaCoreNameText: Ember Mana", selected);
            // The forge opens with the Ember Mana already selected, so no node press is needed
            // before upgrading.
            Assert.Contains("manaActiveTierBadgeText: 1 Active Tier", selected);
            play.Do("press ManaForgeController.AddQuantity 1");
            // The label reads held/needed: 300 mana dust held, 20 needed for the two grades that
            // AddQuantity 1 plans.
            Assert.Contains("upgradeCostText: 300/20", play.Do("screen"));
            Act(play, "press ManaForgeController.UpgradeItem");
            Assert.Contains("manaCoreGradeText: +2", play.Do("screen"));
            Assert.Equal("2", Grade(play, "item-player-ember"));
            // 300 minus 20.
            Assert.Equal(280, Quantity(play, "item-player-mana-dust"));

            string reset = Confirm(play, "press ManaForgeController.ResetItem");
            // After the reset the screen shows the salvage return of 50 for the now grade 0 core.
            Assert.Contains("salvageReturnText: +50", reset);
            Assert.Equal("0", Grade(play, "item-player-ember"));
            // The reset returns 15 of the 20 spent: 280 to 295.
            Assert.Equal(295, Quantity(play, "item-player-mana-dust"));

            string salvaged = Confirm(play, "press ManaForgeController.SalvageItem");
            Assert.DoesNotContain("manaCoreNameText", salvaged);
            // The core is gone after the salvage.
            Assert.Null(Server(play, (world, account) => Item(account, "item-player-ember")));
            // 295 plus 50.
            Assert.Equal(345, Quantity(play, "item-player-mana-dust"));
        }
    }

    [Fact]
    public void ManaForgeRefusesPastTheGradeLimitWithTooLittleDustAndEquippedOrFavouriteCores()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // items[0] is the Ember Mana's Grade entry. Its value and factor are both set to
                // 5, as AddCore sets them together.
                Item(account, "item-player-ember").ItemMetadatas.items[0].value = "5";
                Item(account, "item-player-ember").ItemMetadatas.items[0].factor = 5;
                AddCore(world, account, "item-test-frost", "item-frost-mana", 1);
                // 10 mana dust, half of the 20 the Frost Mana's next grade costs.
                Item(account, "item-player-mana-dust").quantity = 10;
                // manaCoreIds equips the Ember Mana in the first team's first slot.
                account.accountTeams[0].manaCoreIds = "item-player-ember,,";
            });
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplayManaForge");
            // Highest grade first: the Ember Mana at the limit of 5 takes no more grades, and it is equipped.
            Assert.Contains("manaCoreGradeText: +5", play.Do("screen"));
            play.Do("press ManaForgeController.AddQuantity 1");
            play.Do("press ManaForgeController.UpgradeItem");
            play.Do("press ManaForgeController.ResetItem");
            play.Do("press ManaForgeController.SalvageItem");
            // None of the upgrade, reset or salvage presses opened a confirmation.
            Assert.DoesNotContain("popupText", play.Do("screen"));
            // The Ember Mana is still at grade 5.
            Assert.Equal("5", Grade(play, "item-player-ember"));

            // The Frost Mana +1 needs 20 dust for its next grade; a favourite is not salvaged.
            play.Do("press ManaForgeNodeController#2.Select");
            play.Do("press ManaForgeController.AddQuantity 1");
            Assert.Contains("upgradeCostText: 10/20", play.Do("screen"));
            play.Do("press ManaForgeController.UpgradeItem");
            play.Do("wait");
            // The refused upgrade leaves the Frost Mana at grade 1.
            Assert.Equal("1", Grade(play, "item-test-frost"));
            play.Do("press ManaForgeController.ToggleFavouriteSelectedMana");
            play.Do("press ManaForgeController.SalvageItem");
            // The favourite check stops the salvage on the client before any request is sent.
            Assert.Contains("Favourited mana runes cannot be salvaged.", play.Do("screen"));
            Assert.Equal(1, Quantity(play, "item-test-frost"));
        }
    }
    // ---- Scroll forge and spirit forge ----

    [Fact]
    public void ScrollForgeSalvagesAndMergesScrollsAndSpiritForgeCraftsOne()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // 300000 shards cover a merge at 100000 with plenty to spare.
                account.shardAmount = 300000;
                // Brutus, axie 1001, gets spirit grade 1 so the spirit forge lets him craft.
                Axie(account, "1001").spiritGrade = 1;
            });
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplayScrollForge");
            play.Do("press ScrollForgeNodeController#1.SelectScroll");
            // The first scroll node is the seeded Twig Horn scroll, item-player-morph.
            Assert.Contains("forgePanel/partNameText: Twig Horn", play.Do("screen"));
            Assert.Contains("itemNameText: Spirit Dust", Confirm(play, "press ScrollForgeController.InitiateSalvageScroll"));
            Assert.Null(Server(play, (world, account) => Item(account, "item-player-morph")));
            // The seeded 20 spirit dust (unchanged in the refusal test) plus 5 from the salvage.
            Assert.Equal(25, Quantity(play, "item-player-spirit-dust"));

            // A merge: 10 spirit dust and 100000 shards for a random part of the scroll.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press ScrollForgeController.SelectModeType 1");
            play.Do("press ScrollForgeNodeController#1.SelectScroll");
            // Merge mode shows 25 spirit dust held against 10 needed.
            Assert.Contains("dustCostText: 25/10", play.Do("screen"));
            string merged = Confirm(play, "press ScrollForgeController.InitiateMergeScroll");
            Assert.Contains("obtainedTitleText: SCROLL CRAFTED", merged);
            Assert.Equal(1, Count(play, "item-beast-morph-scroll"));
            // 25 minus the 10 the merge costs.
            Assert.Equal(15, Quantity(play, "item-player-spirit-dust"));

            // The event morph's shortcut opens the forge on the scroll to merge.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press ScrollForgeController.CloseForgePanel");
            // The shortcut is pressed after the forge panel was closed, so the title seen is
            // opened fresh by it.
            play.Do("press ScrollForgeController.DisplayDirectEventMorph");
            Assert.Contains("scrollBaseCraftTitleText: Beast Morph Scroll", play.Do("screen"));

            // The spirit forge: Brutus at spirit grade 1 crafts a scroll of one of his parts for 5 Fiery Essence a part.
            play.Do("press ScrollForgeController.CloseForgePanel");
            play.Do("press ForgeModeSelectController.DisplaySpiritForge");
            Assert.Contains("craftButtonText: CRAFT", play.Do("screen"));
            Act(play, "press SpiritForgeController.CraftScroll");
            Assert.Contains("obtainedTitleText: SCROLL CRAFTED", play.Do("screen"));
            // A second Beast Morph Scroll, made from Brutus's parts.
            Assert.Equal(2, Count(play, "item-beast-morph-scroll"));
            // The craft uses up the one seeded Spirit Scroll.
            Assert.Equal(0, Quantity(play, "item-player-spirit-scroll"));
            // The seeded 50 Fiery Essence drop to 20.
            Assert.Equal(20, Quantity(play, "item-player-fiery"));
        }
    }

    [Fact]
    public void ScrollMergeWantsShardsAndSpiritForgeRefusesLowSpiritGradeAndStarterAxies()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // A JSON round trip through JsonUtility makes a separate copy of the base starter
                // axie. Setting its spirit grade below leaves the game's base list as it was.
                Axie starter = JsonUtility.FromJson<Axie>(JsonUtility.ToJson(world.Base.listStarterAxies.items[0].axie));
                starter.spiritGrade = 1;
                account.accountAxies.Add(starter);
            });
            play.SignIn();
            play.Do("press ForgeModeSelectController.DisplaySpiritForge");
            // Brutus, shown first, still has spirit grade 0, so both the button and the server
            // refuse.
            Assert.Contains("craftButtonText: Spirit Grade 1 Required", play.Do("screen"));
            Act(play, "press SpiritForgeController.CraftScroll");
            Assert.Contains("errorText: Spirit Grade 1 Required", play.Do("screen"));

            // The starter axie comes after the player's four.
            play.Do("press SpiritForgeController.PrevAxie");
            Assert.Contains("axieNameText: Buba", play.Do("screen"));
            Assert.Contains("craftButtonText: Cannot use Starter Axie", play.Do("screen"));
            Act(play, "press SpiritForgeController.CraftScroll");
            Assert.Contains("errorText: Cannot use Starter Axie", play.Do("screen"));
            // Neither refusal used up the Spirit Scroll.
            Assert.Equal(1, Quantity(play, "item-player-spirit-scroll"));

            play.Do("press ForgeModeSelectController.DisplayScrollForge");
            play.Do("press ScrollForgeController.SelectModeType 1");
            play.Do("press ScrollForgeNodeController#1.SelectScroll");
            // MergeScroll is pressed without the confirming step, with the default shards.
            play.Do("press ScrollForgeController.MergeScroll");
            play.Do("wait");
            Assert.Contains("errorText: Not enough shards", play.Do("screen"));
            // The refused merge keeps all 20 seeded spirit dust.
            Assert.Equal(20, Quantity(play, "item-player-spirit-dust"));
        }
    }
    // ---- Spirit morph and morph extraction ----

    [Fact]
    public void SpiritMorphMorphsAPartAndExtractionTurnsItBackIntoAScroll()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                // 250000 shards are enough for the 200000 extraction below.
                account.shardAmount = 250000;
                Axie(account, "1001").spiritGrade = 1;
            });
            play.SignIn();
            int shards = Server(play, (world, account) => account.shardAmount);
            play.Do("press SpiritMorphController.DisplaySpiritMorphPanel");
            // Part index 1 is Brutus's horn, which the seeded Twig Horn scroll fits.
            play.Do("press SpiritMorphController.SelectPart 1");
            string horn = play.Do("screen");
            // 0 parts morphed out of the 1 his spirit grade allows.
            Assert.Contains("morphPartCountText: 0/1", horn);
            Assert.Contains("morphButtonText: MORPH", horn);
            play.Do("press SpiritMorphController.InitiateMorphPart");
            Assert.Contains("popupText: Confirm Morph?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            Assert.Contains("obtainedTitleText: PART MORPHED", play.Do("screen"));
            // Morphing writes the scroll's part id onto the axie's part.
            Assert.Equal("beast-horn-twig-horn", Server(play, (world, account) => Axie(account, "1001").parts[1].morphPartId));
            // Morphing uses up the Twig Horn scroll.
            Assert.Null(Server(play, (world, account) => Item(account, "item-player-morph")));

            // The morphed part back into its scroll, for a Spirit Scroll and 200000 shards.
            play.Do("press ObtainedController.CloseObtainedPanel");
            Assert.Contains("buttonText: EXTRACT", play.Do("screen"));
            string extracted = Confirm(play, "press MorphExtractionController.InitiateExtraction");
            Assert.Contains("obtainedTitleText: MORPH EXTRACTED", extracted);
            // Extraction clears the part's morph id, whether to null or to an empty string.
            Assert.True(string.IsNullOrEmpty(Server(play, (world, account) => Axie(account, "1001").parts[1].morphPartId)));
            // The extracted part comes back as a Beast Morph Scroll rather than the original Twig
            // Horn item id.
            Assert.Equal(1, Count(play, "item-beast-morph-scroll"));
            Assert.Equal(0, Quantity(play, "item-player-spirit-scroll"));
            // Relative to the balance read after sign-in, since only the 200000 extraction cost is
            // checked.
            Assert.Equal(shards - 200000, Server(play, (world, account) => account.shardAmount));

            // Morphed again with the scroll it gave back: no Spirit Scroll is left for another extraction.
            play.Do("press ObtainedController.CloseObtainedPanel");
            // Morphing again uses the Beast Morph Scroll the extraction gave back.
            Confirm(play, "press SpiritMorphController.InitiateMorphPart");
            play.Do("press ObtainedController.CloseObtainedPanel");
            // The Spirit Scroll went into the first extraction, so the button asks for one.
            Assert.Contains("buttonText: NEED SCROLL", play.Do("screen"));
        }
    }

    [Fact]
    public void MorphAndExtractionRefuseWithoutARoomyGradeAMatchingScrollOrShards()
    {
        using (Play play = new Play())
        {
            // Brutus may morph one part: his horn is morphed (a scroll exists for it), and so is his mouth (no scroll exists).
            Before(play, (world, account) =>
            {
                Axie brutus = Axie(account, "1001");
                brutus.spiritGrade = 1;
                // Parts 0 and 1 are both morphed, which is over the one part spirit grade 1
                // allows.
                brutus.parts[0].morphPartId = "beast-mouth-sharp-fangs";
                brutus.parts[1].morphPartId = "beast-horn-twig-horn";
            });
            play.SignIn();
            play.Do("press SpiritMorphController.DisplaySpiritMorphPanel");
            play.Do("press SpiritMorphController.SelectPart 0");
            Assert.Contains("buttonText: UNAVAILABLE", play.Do("screen"));
            play.Do("press SpiritMorphController.SelectPart 1");
            string horn = play.Do("screen");
            Assert.Contains("morphButtonText: MAXED", horn);
            // The default shards are below what extraction costs.
            Assert.Contains("buttonText: NEED SHARDS", horn);
            play.Do("press MorphExtractionController.InitiateExtraction");
            // The extraction press opens no confirmation when shards are short.
            Assert.DoesNotContain("popupText", play.Do("screen"));

            // MorphPart is pressed directly, skipping the confirmation, so the server's grade
            // limit is checked.
            Act(play, "press SpiritMorphController.MorphPart");
            Assert.Contains("errorText: This axie has morphed all the parts its spirit grade allows", play.Do("screen"));
            // Nothing was taken: the morph scroll and the Spirit Scroll keep their seeded single
            // copies.
            Assert.Equal(1, Quantity(play, "item-player-morph"));
            Assert.Equal(1, Quantity(play, "item-player-spirit-scroll"));
        }
    }

    // ---- Spirit temple, transfusion and the lab ----

    [Fact]
    public void SpiritTempleRefinesTransfusionSwapsLevelsAndTheLabActivatesBoosts()
    {
        using (Play play = new Play())
        {
            Before(play, (world, account) =>
            {
                Axie(account, "1001").level = 40;
                account.blessingStatus.currentlyActivated = true;
                // A streak of 3 gives the +30% shard boost shown on the lobby.
                account.blessingStatus.streak = 3;
            });
            play.SignIn();
            int shards = Server(play, (world, account) => account.shardAmount);
            // Atia's Blessing at a streak of 3: +30% shards.
            Assert.Contains("shardBoostText: +30%", play.Do("screen"));

            play.Do("press SpiritTempleController.InitiateAndDisplaySpiritTemple");
            string temple = play.Do("screen");
            Assert.Contains("rebornButtonText: REBORN", temple);
            // 10 spirit stones held against 1 needed.
            Assert.Contains("spiritStoneCountText: 10/1", temple);
            Assert.Contains("toSpiritGradeText: 1", temple);
            // Only a positive health gain starting with 1 to 9 is checked, not an exact value.
            Assert.Matches("toHealthText: \\+[1-9]", temple);
            Act(play, "press SpiritTempleController.RefineSpirit");
            string refined = play.Do("screen");
            Assert.Contains("obtainedTitleText: SPIRIT UPGRADED", refined);
            Assert.Contains("Spirit Grade 1", refined);
            // Refining raises spirit grade from 0 to 1 and brings the level back to 1.
            Assert.Equal("1 1", Server(play, (world, account) => Axie(account, "1001").spiritGrade + " " + Axie(account, "1001").level));
            Assert.Equal(9, Quantity(play, "item-player-spirit-stone"));
            // Refining cost 10000 shards, measured from the balance after sign-in.
            Assert.Equal(shards - 10000, Server(play, (world, account) => account.shardAmount));

            // From Thorn (level 10) to Zephyr (level 9): the level 10 trans crystal is the one picked.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press SpiritTempleController.CloseSpiritTemple");
            play.Do("press TransfusionController.InitiateAndDisplayTranfusion");
            // One step on each side moves the picks from Brutus and Marina, the defaults in the
            // last test, to Thorn and Zephyr.
            play.Do("press TransfusionController.NextFromAxie");
            play.Do("press TransfusionController.NextToAxie");
            string transfusion = play.Do("screen");
            Assert.Contains("fromAxieNameText: Thorn", transfusion);
            Assert.Contains("toAxieNameText: Zephyr", transfusion);
            Act(play, "press TransfusionController.TransferExp");
            Assert.Contains("obtainedTitleText: TRANSFUSED", play.Do("screen"));
            // Transfusion swapped the two levels: Thorn (1003) 10 to 9, Zephyr (1004) 9 to 10.
            Assert.Equal("9 10", Server(play, (world, account) => Axie(account, "1003").level + " " + Axie(account, "1004").level));
            Assert.Equal(0, Quantity(play, "item-player-trans"));

            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press TransfusionController.CloseTransfusion");
            play.Do("press LabResearchController.RefreshStatusAndDisplayLabResearch");
            Act(play, "press LabResearchController.InitiateActivateShardBoost");
            string lab = play.Do("screen");
            Assert.Contains("obtainedTitleText: ACTIVATED", lab);
            Assert.Contains("shardBoostActivateButtonText: ACTIVE", lab);
            // The 50% lab boost plus the blessing's 30% gives the shown 80%.
            Assert.Contains("shardBoostText: +80%", lab);
            // The lab boost sets shardMultiplier to 0.5, apart from the blessing's 30%.
            Assert.Equal(0.5f, Server(play, (world, account) => account.AccountStat.shardMultiplier));
            Assert.Equal(0, Quantity(play, "item-player-shard-boost"));

            play.Do("press ObtainedController.CloseObtainedPanel");
            Act(play, "press LabResearchController.ActivateAuthCharm");
            Assert.Contains("authCharmActivateButtonText: ACTIVE", play.Do("screen"));
            // autoBattleEnabled is an int, set to 1 by the charm.
            Assert.Equal(1, Server(play, (world, account) => account.AccountStat.autoBattleEnabled));
        }
    }

    [Fact]
    public void TempleWantsTheMaxLevelAndTransfusionACrystalOfTheAxiesLevel()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press SpiritTempleController.InitiateAndDisplaySpiritTemple");
            // The button label is read before any press: the seeded Brutus (level 12) is far below
            // either level.
            Assert.Contains("rebornButtonText: Lv 50 Required", play.Do("screen"));
            Act(play, "press SpiritTempleController.RefineSpirit");
            Assert.Contains("errorText: Lv 40 Required", play.Do("screen"));
            // Spirit grade stays 0.
            Assert.Equal(0, Server(play, (world, account) => Axie(account, "1001").spiritGrade));

            // Brutus (12) and Marina (11): the only trans crystal goes up to level 10.
            play.Do("press SpiritTempleController.CloseSpiritTemple");
            play.Do("press TransfusionController.InitiateAndDisplayTranfusion");
            // TransferExp is pressed with the default picks, Brutus and Marina.
            Act(play, "press TransfusionController.TransferExp");
            Assert.Contains("errorText: Trans Crystal works up to level 10", play.Do("screen"));
            // Neither level changed and the trans crystal is still there.
            Assert.Equal("12 11", Server(play, (world, account) => Axie(account, "1001").level + " " + Axie(account, "1002").level));
            Assert.Equal(1, Quantity(play, "item-player-trans"));
        }
    }
}
