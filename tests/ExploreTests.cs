/*
 * Drives the Lobby's land exploration with the same Play text commands, searching the dump under
 * the three path prefixes below and checking the shared server World under its lock. Explore edits
 * the World in an optional setUp, signs in and opens the panel; Press sends a press, waits and
 * returns the dump, while presses that only open a confirmation popup are read without a wait.
 * Helpers find scoutings by id or by scout axie and prepare World state. The tests run from the
 * slot list through scouting, speed-ups and rescouts to the map, camping, harvesting and the index
 * popups.
 */
using System;
using System.Collections.Generic;
using Xunit;

// Land exploration ("Wild Discovery") in the Lobby: scouting slots, scouting, speed-ups, rescouts, the explore map, camp and
// harvest, and the index popups. The seeded player has a finished scouting on the Whispering Forest (5x5, Marina: 3 hearts,
// 10 stamina) and one still running (Thorn); the forest's tiles as the server resolves them:
//   y=0: Primal Dust, Primal Dust, Shard, Shard, Primal Dust
//   y=1: Chimera, Shard, Shard, Shard, Primal Dust
//   y=2: Shrine, Chimera, Chimera, Shrine, Chimera
public class ExploreTests
{
    /// <summary>
    /// Path prefixes of the screen dump; Node ends in "#" so a 1-based slot number and the rest of
    /// the path follow.
    /// </summary>
    const string Panel = "Lobby/LandExploreController/landExplorePanel/";
    const string Node = Panel + "sessionListContentRoot/landExploreNodePrefab(Clone)#";
    const string Map = "Lobby/LandExploreMapController/landExploreMapPanel/";

    // Signs the seeded player in after the world is set up (no dojo collection on arrival), and opens Wild Discovery.
    static Play Explore(Action<World> setUp = null)
    {
        Play play = new Play();
        lock (play.Server.World)
        {
            if (setUp != null)
            {
                setUp(play.Server.World);
            }
        }
        play.Do("pref LAST_COLLECT_TIMESTAMP " + DateUtil.AddMinutesToUnixTimestamp(DateUtil.GetCurrentUnixTimestamp(), -10));
        Assert.Contains("scene Lobby", play.SignIn());
        // Opens the panel and waits, so every test starts with the slot list in the dump.
        play.Do("press LandExploreController.LoadLandExplore");
        play.Do("wait");
        return play;
    }

    /// <summary>
    /// For presses whose outcome is read at once: press, wait, then dump. Presses that only open a
    /// confirmation popup use play.Do and a bare screen read instead.
    /// </summary>
    static string Press(Play play, string button)
    {
        play.Do("press " + button);
        play.Do("wait");
        return play.Do("screen");
    }

    // A tile of the open map (5 tiles a row on the forest), as the player clicks it.
    static string Tile(Play play, int x, int y, int xCount = 5)
    {
        // Map nodes are numbered 1-based in row-major order, y * xCount + x + 1: (1,1) on the
        // 5-wide forest is node 7, (4,2) on the 8-wide ruins node 21.
        return Press(play, "LandExploreMapNodeController#" + (y * xCount + x + 1) + ".MoveExplore");
    }

    static ScoutSessionObj Session(World world, string id)
    {
        // List.Find gives null when no scouting has the id; tests use that to check a scouting is
        // gone.
        return world.ScoutSessions.Find(s => s.id == id);
    }

    static ScoutSessionObj SessionOf(World world, string axieId)
    {
        // The first scouting sent with that axie, or null.
        return world.ScoutSessions.Find(s => s.scoutAxieId == axieId);
    }

    // The running seeded scouting (Thorn's) finished: the land it found is resolved on the next read.
    static void ThornFinished(World world)
    {
        // World times are in milliseconds, so the scouting completed one second ago.
        Session(world, "scout-seed-2").completeDate = world.Now - 1000;
    }

    // What the player has used up today (energy, explores); signed in already today, so the day's counts stand.
    static void SpentToday(World world, int energy, int explores)
    {
        AccountStatObj stat = world.Player.AccountStat;
        stat.lastLoginDate = world.Now;
        stat.dailyEnergyCount = energy;
        stat.dailyExploreCount = explores;
    }

    /// <summary>
    /// The seeded header: 2 of 3 slots in use, 0 of 10 daily explores, no explore points; slot 1 is
    /// finished, slot 2 still scouting, slot 3 empty.
    /// </summary>
    [Fact]
    public void ScoutingSlotsShowEachLandAndTheHeaderCounts()
    {
        using (Play play = Explore())
        {
            string screen = play.Do("screen");
            Assert.Contains(Panel + "maxScoutText: 2/3", screen);
            Assert.Contains(Panel + "dailyLimitText: 0/10", screen);
            Assert.Contains(Panel + "explorePointText: 0", screen);
            Assert.Contains(Node + "1/statusRoot/statusText: Whispering Forest", screen);
            Assert.Contains(Node + "1/mapSizeStatText: 5x5", screen);
            Assert.Contains(Node + "1/healthText: 3", screen);
            Assert.Contains(Node + "1/staminaText: 10", screen);
            // Slot 1 costs 5 energy or 5 honor plates to explore; the explore test pays each once.
            Assert.Contains(Node + "1/energyRequiredText: 5", screen);
            Assert.Contains(Node + "1/honorPlatesRequiredText: 5", screen);
            Assert.Contains(Node + "2/timerRoot/timerStatusText: Scouting...", screen);
            // A regex, because the hour-long timer has ticked a few seconds since sign-in: any of
            // 00:59:50 to 00:59:59 passes.
            Assert.Matches("landExploreNodePrefab\\(Clone\\)#2/timerRoot/timerText: 00:59:5\\d", screen);
            // An unfinished scouting shows ? for the map size, as its land is not resolved yet.
            Assert.Contains(Node + "2/mapSizeStatText: ?", screen);
            Assert.Contains(Node + "2/speedScoutGemCostText: 3", screen);
            Assert.Contains(Node + "3/statusRoot/statusText: Send Axie to Scout", screen);
            // Mass rescout costs one energy per finished scouting that can be rescouted: one here,
            // two once Thorn's scouting finishes.
            Assert.Contains(Panel + "massRescoutCostText: 1", screen);
            // Mass speed-up costs 3 gems per running scouting: 3 now, 6 with two running, ? with
            // none.
            Assert.Contains(Panel + "massSpeedUpCostText: 3", screen);
            Assert.Contains(Node + "1/axieMixer: axie 1002 Marina", screen);
            Assert.Contains(Node + "2/axieMixer: axie 1003 Thorn", screen);
            lock (play.Server.World)
            {
                Assert.Equal("forest", Session(play.Server.World, "scout-seed-1").landKeys);
                // The running scouting has no land yet, so landKeys is empty.
                Assert.Equal("", Session(play.Server.World, "scout-seed-2").landKeys);
            }
        }
    }

    /// <summary>
    /// Scouts with Zephyr, whose two accessories change energy, stamina and hearts: the selection
    /// shows base and change, the slot the totals.
    /// </summary>
    [Fact]
    public void ScoutsWithAnAxieWearingAccessories()
    {
        using (Play play = Explore())
        {
            Assert.Contains("axieName: Brutus", Press(play, "LandExploreNodeController#3.DisplayAxieSelection"));
            // PrevChar from the first axie, Brutus, wraps around to the last, Zephyr.
            string zephyr = Press(play, "LandExploreAxieSelectController.PrevChar");
            Assert.Contains("landExploreAxieSelectPanel/axieName: Zephyr", zephyr);
            Assert.Contains("landExploreAxieSelectPanel/exploreEnergyText: 5(-1)", zephyr);
            Assert.Contains("landExploreAxieSelectPanel/staminaText: 10(+1)", zephyr);
            Assert.Contains("landExploreAxieSelectPanel/healthText: 3(+5)", zephyr);
            Assert.Contains("accessoryNames[0]: Iron Boots", zephyr);
            Assert.Contains("accessoryNames[1]: Explorer Cap", zephyr);

            string selected = Press(play, "LandExploreAxieSelectController.SelectAxie");
            // Totals: 3 + 5 = 8 hearts and 10 + 1 = 11 stamina.
            Assert.Contains(Node + "3/healthText: 8", selected);
            Assert.Contains(Node + "3/staminaText: 11", selected);
            Assert.Contains(Node + "3/scoutEnergyRequiredText: 1", selected);

            string scouting = Press(play, "LandExploreNodeController#3.InitiateScouting");
            Assert.Contains(Panel + "maxScoutText: 3/3", scouting);
            Assert.Contains(Node + "3/timerRoot/timerStatusText: Scouting...", scouting);
            Assert.Contains(Node + "3/axieMixer: axie 1004 Zephyr", scouting);
            // Scouting took 1 energy: 20 - 1 = 19.
            Assert.Contains("energyCount: 19/20", scouting);
            // Two scoutings running now: 2 x 3 = 6 gems.
            Assert.Contains(Panel + "massSpeedUpCostText: 6", scouting);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                ScoutSessionObj session = SessionOf(world, "1004");
                // The accessory keys are stored comma-joined on the scouting.
                Assert.Equal("ground1,air1", session.scoutAccessories);
                Assert.True(session.completeDate > world.Now);
                Assert.Equal(1, world.Player.AccountStat.dailyEnergyCount);
                // Both the day's energy count and the scout count rose by one.
                Assert.Equal(1, world.Player.AccountStat.scoutCount);
            }
        }
    }

    /// <summary>
    /// All 20 of today's energy is spent, so any scouting is refused, and Thorn is already out
    /// scouting.
    /// </summary>
    [Fact]
    public void ScoutingIsRefusedForABusyAxieAndWithoutEnergy()
    {
        using (Play play = Explore(world => SpentToday(world, 20, 0)))
        {
            LandExploreController explore = UnityEngine.Object.FindObjectOfType<LandExploreController>();
            LandExploreAxieSelectController selection = UnityEngine.Object.FindObjectOfType<LandExploreAxieSelectController>();
            play.Do("press LandExploreNodeController#3.DisplayAxieSelection");
            play.Do("press LandExploreAxieSelectController.NextChar");
            // Two NextChar steps from Brutus reach Thorn, the axie of the running scouting.
            Assert.Contains("axieName: Thorn", Press(play, "LandExploreAxieSelectController.NextChar"));
            // Selecting Thorn is disabled, yet the SelectAxie press still goes through and the
            // server gives the refusal.
            Assert.False(selection.selectCanvasGroup.interactable);
            play.Do("press LandExploreAxieSelectController.SelectAxie");
            Assert.Contains("errorText: This Axie is already out scouting", Press(play, "LandExploreNodeController#3.InitiateScouting"));

            play.Do("press LandExploreNodeController#3.DisplayAxieSelection");
            // The reopened selection starts from Thorn, the axie selected last, so one NextChar
            // reaches Zephyr.
            Assert.Contains("axieName: Zephyr", Press(play, "LandExploreAxieSelectController.NextChar"));
            play.Do("press LandExploreAxieSelectController.SelectAxie");
            // With no energy left the scout button of the empty slot is disabled.
            Assert.False(explore.emptySessionNode.scoutButtonCanvasGroup.interactable);
            string refused = Press(play, "LandExploreNodeController#3.InitiateScouting");
            Assert.Contains("errorText: Not enough energy", refused);
            Assert.Contains(Panel + "maxScoutText: 2/3", refused);
            lock (play.Server.World)
            {
                // Only the two seeded scoutings remain, and no scouting was counted.
                Assert.Equal(2, play.Server.World.ScoutSessions.Count);
                Assert.Equal(0, play.Server.World.Player.AccountStat.scoutCount);
            }
        }
    }

    /// <summary>
    /// The setUp adds a running scouting for axie 9999, which the player does not own, taking the
    /// third slot.
    /// </summary>
    [Fact]
    public void CancelsAScoutingWhoseAxieIsGone()
    {
        using (Play play = Explore(world => world.ScoutSessions.Add(new ScoutSessionObj { id = "scout-gone", accountWalletID = world.PlayerId,
            timestamp = world.Now, completeDate = world.Now + 600000, landKeys = "", scoutAxieId = "9999", scoutAccessories = "" })))
        {
            string screen = play.Do("screen");
            Assert.Contains(Panel + "maxScoutText: 3/3", screen);
            // The doubled backslash matches the two characters \n in the dump text.
            Assert.Contains(Node + "3/missingAxieText: Missing Axie\\n#9999", screen);
            // The slot with the missing axie still counts, so no slot is left to send an axie
            // from.
            Assert.DoesNotContain("Send Axie to Scout", screen);

            string cancelled = Press(play, "LandExploreNodeController#3.CancelSession");
            Assert.Contains(Panel + "maxScoutText: 2/3", cancelled);
            Assert.DoesNotContain("#9999", cancelled);
            Assert.Contains(Node + "3/statusRoot/statusText: Send Axie to Scout", cancelled);
            lock (play.Server.World)
            {
                // Cancelling removes the scouting from the World entirely.
                Assert.Null(Session(play.Server.World, "scout-gone"));
                Assert.Equal(2, play.Server.World.ScoutSessions.Count);
            }
        }
    }

    /// <summary>
    /// A single speed-up on Thorn's scouting, then a mass speed-up on a new one; each costs 3 gems
    /// from the seeded 300.
    /// </summary>
    [Fact]
    public void SpeedsUpOneScoutingAndThenAllForGems()
    {
        using (Play play = Explore())
        {
            play.Do("press LandExploreNodeController#2.InitiateSpeedScout");
            // InitiateSpeedScout only opens the confirmation popup, so the screen is read without
            // a wait.
            Assert.Contains("popupText: Spend 3 Rainbow Gems to speed up?", play.Do("screen"));
            string one = Press(play, "ConfirmationController.ConfirmYes");
            Assert.Contains(Node + "2/statusRoot/statusText: Whispering Forest", one);
            Assert.Contains(Node + "2/mapSizeStatText: 5x5", one);
            // 300 - 3 = 297 gems.
            Assert.Contains("gemCount: 297", one);
            // No scouting is running any more, so the mass speed-up cost shows ?.
            Assert.Contains(Panel + "massSpeedUpCostText: ?", one);

            play.Do("press LandExploreNodeController#3.DisplayAxieSelection");
            // SelectAxie with no NextChar or PrevChar takes the first axie, Brutus (1001), whose
            // scouting is checked below.
            play.Do("press LandExploreAxieSelectController.SelectAxie");
            Assert.Contains(Panel + "massSpeedUpCostText: 3", Press(play, "LandExploreNodeController#3.InitiateScouting"));
            play.Do("press LandExploreController.AttemptInitiateMassSpeedScout");
            Assert.Contains("popupText: Spend 3 Rainbow Gems to speed up all?", play.Do("screen"));
            string all = Press(play, "ConfirmationController.ConfirmYes");
            // 297 - 3 = 294 gems.
            Assert.Contains("gemCount: 294", all);
            Assert.Contains(Panel + "massSpeedUpCostText: ?", all);
            Assert.DoesNotContain("Scouting...", all);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Equal(294, world.Player.gemAmount);
                // One single and one mass speed-up make two.
                Assert.Equal(2, world.Player.AccountStat.speedUpCount);
                Assert.Equal("forest", Session(world, "scout-seed-2").landKeys);
                // The sped-up scouting got a land at once and its completion time is no later than
                // now.
                Assert.NotEqual("", SessionOf(world, "1001").landKeys);
                Assert.True(SessionOf(world, "1001").completeDate <= world.Now);
            }
        }
    }

    /// <summary>
    /// Two gems are one short of the 3 every speed-up here costs.
    /// </summary>
    [Fact]
    public void SpeedUpsAreRefusedWithTooFewGems()
    {
        using (Play play = Explore(world => world.Player.gemAmount = 2))
        {
            LandExploreController explore = UnityEngine.Object.FindObjectOfType<LandExploreController>();
            Assert.False(explore.massSpeedScoutButtonGroup.interactable);
            play.Do("press LandExploreController.AttemptInitiateMassSpeedScout");
            // The mass button is disabled, but the confirmed request still reaches the server,
            // which refuses it.
            Assert.Contains("errorText: Not enough Rainbow Gems", Press(play, "ConfirmationController.ConfirmYes"));
            play.Do("press AxieLobbyController.HideErrorPanel");

            play.Do("press LandExploreNodeController#2.InitiateSpeedScout");
            string refused = Press(play, "ConfirmationController.ConfirmYes");
            Assert.Contains("errorText: Not enough Rainbow Gems", refused);
            Assert.Contains(Node + "2/timerRoot/timerStatusText: Scouting...", refused);
            Assert.Contains("gemCount: 2", refused);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Equal(2, world.Player.gemAmount);
                // The refused speed-up left the scouting running.
                Assert.True(Session(world, "scout-seed-2").completeDate > world.Now);
            }
        }
    }

    /// <summary>
    /// With both seeded scoutings finished, rescouts one for 1 energy, then the other with the mass
    /// rescout.
    /// </summary>
    [Fact]
    public void RescoutsOneLandAndThenAllForEnergy()
    {
        using (Play play = Explore(ThornFinished))
        {
            Assert.Contains(Panel + "massRescoutCostText: 2", play.Do("screen"));
            // The rescout asks for confirmation first, read without a wait.
            play.Do("press LandExploreNodeController#1.InitiateRescouting");
            Assert.Contains("popupText: Are you sure?", play.Do("screen"));
            string one = Press(play, "ConfirmationController.ConfirmYes");
            Assert.Contains(Node + "1/timerRoot/timerStatusText: Scouting...", one);
            // Rescouting sends the slot back to scouting, so its land is unknown again.
            Assert.Contains(Node + "1/mapSizeStatText: ?", one);
            Assert.Contains("energyCount: 19/20", one);
            Assert.Contains(Panel + "massRescoutCostText: 1", one);

            play.Do("press LandExploreController.AttemptInitiateMassRescouting");
            string all = Press(play, "ConfirmationController.ConfirmYes");
            Assert.Contains(Node + "2/timerRoot/timerStatusText: Scouting...", all);
            // Each rescout took one energy: 20 - 2 = 18.
            Assert.Contains("energyCount: 18/20", all);
            Assert.Contains(Panel + "massRescoutCostText: ?", all);
            // Both scoutings are running again: 2 x 3 = 6 gems.
            Assert.Contains(Panel + "massSpeedUpCostText: 6", all);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                // Every scouting restarted: no land yet and a completion time ahead.
                foreach (ScoutSessionObj session in world.ScoutSessions)
                {
                    Assert.Equal("", session.landKeys);
                    Assert.True(session.completeDate > world.Now);
                }
                Assert.Equal(2, world.Player.AccountStat.dailyEnergyCount);
                Assert.Equal(2, world.Player.AccountStat.scoutCount);
            }
        }
    }

    /// <summary>
    /// The forest scouting is switched to the 8x8 ruins and today's energy is all spent.
    /// </summary>
    [Fact]
    public void RescoutsAreRefusedForLargeLandsAndWithoutEnergy()
    {
        using (Play play = Explore(world =>
        {
            Session(world, "scout-seed-1").landKeys = "ruins";
            ThornFinished(world);
            SpentToday(world, 20, 0);
        }))
        {
            LandExploreController explore = UnityEngine.Object.FindObjectOfType<LandExploreController>();
            string screen = play.Do("screen");
            Assert.Contains(Node + "1/mapSizeStatText: 8x8", screen);
            // Only the finished forest scouting counts for mass rescout, so the cost is 1 and the
            // list holds its id alone; the 8x8 ruins are left out.
            Assert.Contains(Panel + "massRescoutCostText: 1", screen);
            Assert.Equal(new List<string> { "scout-seed-2" }, explore.massRescoutSessionIdList);
            // No energy left, so the mass rescout button is disabled.
            Assert.False(explore.massRescoutButtonGroup.interactable);

            play.Do("press LandExploreNodeController#1.InitiateRescouting");
            Assert.Contains("errorText: Only lands smaller than 8x8 can be rescouted", Press(play, "ConfirmationController.ConfirmYes"));
            play.Do("press AxieLobbyController.HideErrorPanel");
            play.Do("press LandExploreController.AttemptInitiateMassRescouting");
            // The mass rescout covers the eligible forest scouting only, and is refused for
            // energy.
            Assert.Contains("errorText: Not enough energy", Press(play, "ConfirmationController.ConfirmYes"));
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Equal("ruins", Session(world, "scout-seed-1").landKeys);
                Assert.Equal("forest", Session(world, "scout-seed-2").landKeys);
                // Nothing was rescouted: both lands and the scout count are unchanged.
                Assert.Equal(0, world.Player.AccountStat.scoutCount);
            }
        }
    }

    /// <summary>
    /// Explores the forest paying energy (argument 0) and the other finished land paying honor
    /// plates (argument 1); reopening with ContinueExplore costs nothing.
    /// </summary>
    [Fact]
    public void ExploresWithEnergyOrHonorPlatesAndContinues()
    {
        using (Play play = Explore(ThornFinished))
        {
            string map = Press(play, "LandExploreNodeController#1.InitiateExplore 0");
            Assert.Contains(Map + "landNameText: Whispering Forest", map);
            Assert.Contains(Map + "staminaText: 10/10", map);
            Assert.Contains(Map + "healthText: 3/3", map);
            Assert.Contains(Map + "exploredText: 0%", map);
            Assert.Contains(Map + "dialogText: Let's start exploring!", map);
            Assert.Contains(Map + "axieMixer: axie 1002 Marina", map);
            // 5 energy paid: 20 - 5 = 15.
            Assert.Contains("energyCount: 15/20", map);
            Assert.Contains(Panel + "dailyLimitText: 1/10", map);

            // Closing the map takes its panel out of the dump; ContinueExplore brings back the
            // same land without a new charge or daily explore.
            Assert.DoesNotContain(Map, Press(play, "LandExploreMapController.CloseLandExploreMapPanel"));
            Assert.Contains(Map + "landNameText: Whispering Forest", Press(play, "LandExploreNodeController#1.ContinueExplore"));
            play.Do("press LandExploreMapController.CloseLandExploreMapPanel");

            string plates = Press(play, "LandExploreNodeController#2.InitiateExplore 1");
            Assert.Contains(Map + "axieMixer: axie 1003 Thorn", plates);
            // The plates are the AuthBadge item: 5 paid, leaving 20 of the seeded 25.
            Assert.Contains("badgeCount: 20", plates);
            // Paying with plates leaves energy at 15.
            Assert.Contains("energyCount: 15/20", plates);
            Assert.Contains(Panel + "dailyLimitText: 2/10", plates);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                AccountStatObj stat = world.Player.AccountStat;
                Assert.Equal(5, stat.dailyEnergyCount);
                Assert.Equal(5, stat.dailyHonorPlateCount);
                // Two explores: the continued one did not count.
                Assert.Equal(2, stat.dailyExploreCount);
                Assert.Equal(20, world.ItemStack(world.Player, world.ItemBaseByType("AuthBadge").id).quantity);
                foreach (ScoutSessionObj session in world.ScoutSessions)
                {
                    Assert.Equal(1, session.explored);
                    // Each explored scouting now holds a 5 x 5 = 25-node map.
                    Assert.Equal(25, session.exploreSession.cachedData.mapData.Count);
                }
            }
        }
    }

    /// <summary>
    /// 10 of 10 daily explores used and 16 of 20 energy spent, so 4 energy remains against the 5 an
    /// explore costs.
    /// </summary>
    [Fact]
    public void ExploringIsRefusedWithoutExploresEnergyPlatesOrAFinishedScouting()
    {
        using (Play play = Explore(world => SpentToday(world, 16, 10)))
        {
            LandExploreNodeController forest = UnityEngine.Object.FindObjectOfType<LandExploreController>().landExploreNodeControllers[0];
            // Both explore buttons are disabled, but pressing them still reaches the server and
            // shows why.
            Assert.False(forest.exploreButtonCanvasGroup.interactable);
            Assert.False(forest.exploreHonorPlatesButtonCanvasGroup.interactable);
            // Energy is short too, but the daily explore limit is reported first.
            Assert.Contains("errorText: No explores left today", Press(play, "LandExploreNodeController#1.InitiateExplore 0"));
            play.Do("press AxieLobbyController.HideErrorPanel");
            lock (play.Server.World)
            {
                // Under the lock, the daily explores are reset and the plates set to 4, one short
                // of 5, so the next refusals are about energy and plates.
                play.Server.World.Player.AccountStat.dailyExploreCount = 0;
                play.Server.World.ItemStack(play.Server.World.Player, play.Server.World.ItemBaseByType("AuthBadge").id).quantity = 4;
            }
            Assert.Contains("errorText: Not enough energy", Press(play, "LandExploreNodeController#1.InitiateExplore 0"));
            play.Do("press AxieLobbyController.HideErrorPanel");
            Assert.Contains("errorText: Not enough Honor Plates", Press(play, "LandExploreNodeController#1.InitiateExplore 1"));
            play.Do("press AxieLobbyController.HideErrorPanel");
            // Slot 2 is still scouting, so it cannot be explored and no map opens.
            string scouting = Press(play, "LandExploreNodeController#2.InitiateExplore 0");
            Assert.Contains("errorText: Scouting is not finished yet", scouting);
            Assert.DoesNotContain(Map, scouting);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Equal(16, world.Player.AccountStat.dailyEnergyCount);
                Assert.Equal(0, world.Player.AccountStat.dailyExploreCount);
                // No refused attempt marked the forest explored or spent energy.
                Assert.Equal(0, Session(world, "scout-seed-1").explored);
            }
        }
    }

    /// <summary>
    /// Clicks forest tiles to check each kind of answer: loot, a revealed chimera, locked tiles, a
    /// fight and a shard drop.
    /// </summary>
    [Fact]
    public void MovesOnTheMapAsTheServerResolvesIt()
    {
        using (Play play = Explore())
        {
            play.Do("press LandExploreNodeController#1.InitiateExplore 0");
            play.Do("wait");
            // (0,0) is Primal Dust: x10 on the tile and in the loot list.
            string loot = Tile(play, 0, 0);
            Assert.Contains(Map + "dialogText: Look what I found!", loot);
            Assert.Contains(Map + "mapNodeContentRoot[5]/mapNodePrefab(Clone)#1/lootQuantityText#1: x10", loot);
            Assert.Contains(Map + "lootNodeContentRoot/lootNodePrefab(Clone)/lootQuantityText: x10", loot);
            // The loot step costs one stamina: 10 - 1 = 9.
            Assert.Contains(Map + "staminaText: 9/10", loot);
            // One of 25 tiles explored: 4%.
            Assert.Contains(Map + "exploredText: 4%", loot);

            // The first click on the chimera at (0,1) reveals it with a warning; the fight comes
            // on the second click.
            Assert.Contains(Map + "dialogText: Watch out!", Tile(play, 0, 1));
            // (1,1) is locked now but opens once the chimera at (0,1) is beaten below; (4,4) stays
            // locked.
            Assert.Contains(Map + "dialogText: This area is locked.", Tile(play, 1, 1));
            Assert.Contains(Map + "dialogText: This area is locked.", Tile(play, 4, 4));
            // The second click fights: hearts 3 to 2, stamina down to 8, and 50 AXP at node 6,
            // which is (0,1).
            string fought = Tile(play, 0, 1);
            Assert.Contains(Map + "healthText: 2/3", fought);
            Assert.Contains(Map + "staminaText: 8/10", fought);
            Assert.Contains(Map + "mapNodeContentRoot[5]/mapNodePrefab(Clone)#6/lootQuantityText#1: 50", fought);
            Assert.Contains(Map + "lootNodeContentRoot/lootNodePrefab(Clone)#2/lootQuantityText: 50", fought);

            string shard = Tile(play, 1, 1);
            // The shard drop of 1000 is shown as 1K.
            Assert.Contains(Map + "lootNodeContentRoot/lootNodePrefab(Clone)#3/lootQuantityText: 1K", shard);
            Assert.Contains(Map + "staminaText: 7/10", shard);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                ExploreMapObj map = Session(world, "scout-seed-1").exploreSession.cachedData;
                // Four turns from six clicks: the two locked clicks took none.
                Assert.Equal(4, map.turn);
                Assert.Equal(7, map.stamina);
                Assert.Equal(2, map.health);
                // GetNodeMap is indexed [x, y] here: (0,1) explored, (4,4) not.
                Assert.Equal(ExploreMapNodeObj.NODE_EXPLORED, map.GetNodeMap()[0, 1].status);
                Assert.Equal(ExploreMapNodeObj.NODE_UNEXPLORED, map.GetNodeMap()[4, 4].status);
                // Loot is listed in the order found.
                Assert.Equal(new[] { "Primal Dust:10", "AXP:50", "Shard:1000" }, map.lootData.ConvertAll(l => l.itemName + ":" + l.quantity).ToArray());
                Assert.Equal(3, world.Player.AccountStat.dailyTilesExplored);
            }
        }
    }

    /// <summary>
    /// Loses all 3 hearts to the three chimeras, camps for 5 gems, harvests, and scouts again with
    /// Marina.
    /// </summary>
    [Fact]
    public void CampsWhenHurtThenHarvestsAndScoutsAgain()
    {
        using (Play play = Explore())
        {
            play.Do("press LandExploreNodeController#1.InitiateExplore 0");
            play.Do("wait");
            // Harvesting an untouched map is refused.
            Assert.Contains("errorText: Explore at least one tile before harvesting", Press(play, "LandExploreMapController.HarvestExplore"));
            play.Do("press AxieLobbyController.HideErrorPanel");

            Tile(play, 0, 0);
            // Each chimera takes two clicks, a reveal and a fight, and each fight costs a heart: 3
            // - 3 = 0.
            foreach (int[] chimera in new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 2, 2 } })
            {
                Tile(play, chimera[0], chimera[1]);
                Tile(play, chimera[0], chimera[1]);
            }
            string hurt = play.Do("screen");
            Assert.Contains(Map + "healthText: 0/3", hurt);
            // Camping is offered while hearts are not full; it costs 5 gems.
            Assert.Contains(Map + "campButtonRoot/campExploreGemCostText: 5", hurt);
            // With 0 hearts the next move is refused.
            Assert.Contains("errorText: I'm hurt, let's harvest and leave.", Tile(play, 3, 3));
            play.Do("press AxieLobbyController.HideErrorPanel");

            play.Do("press LandExploreMapController.AttemptCampExplore");
            Assert.Contains("popupText: Spend 5 Rainbow Gems to recover?", play.Do("screen"));
            string rested = Press(play, "ConfirmationController.ConfirmYes");
            Assert.Contains(Map + "healthText: 3/3", rested);
            Assert.Contains(Map + "staminaText: 10/10", rested);
            // Camping restored hearts and stamina to full: 300 - 5 = 295 gems.
            Assert.Contains("gemCount: 295", rested);
            // At full hearts the camp cost is no longer shown.
            Assert.DoesNotContain("campExploreGemCostText", rested);

            string harvested = Press(play, "LandExploreMapController.HarvestExplore");
            Assert.Contains("Lobby/ObtainedController/obtainedPanel", harvested);
            // 150 AXP from three fights of 50 each.
            Assert.Contains("obtainedNodePrefab(Clone)#1/itemQuantityText: 150", harvested);
            Assert.Contains("obtainedNodePrefab(Clone)#2/itemNameText: Primal Dust", harvested);
            Assert.Contains("obtainedNodePrefab(Clone)#2/itemQuantityText: 10", harvested);
            // Four tiles were explored (the loot tile and three fights), and explore points rise
            // to 4 below.
            Assert.Contains("obtainedNodePrefab(Clone)#3/itemQuantityText: 4", harvested);
            Assert.Contains(Panel + "explorePointText: 4", harvested);
            // Harvesting ends the scouting, freeing its slot: 2 - 1 = 1 of 3.
            Assert.Contains(Panel + "maxScoutText: 1/3", harvested);
            Assert.Contains("popupText: Scout with same Axie?", harvested);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Null(Session(world, "scout-seed-1"));
                Assert.Equal(295, world.Player.gemAmount);
                Assert.Equal(4, world.Player.AccountStat.explorePoints);
                // The AXP goes to Marina (1002), the axie that explored.
                Assert.Equal(150, world.Player.accountAxies.Find(a => a.id == "1002").gainedAxp);
            }

            string again = Press(play, "ConfirmationController.ConfirmYes");
            Assert.Contains(Panel + "maxScoutText: 2/3", again);
            // Energy: 20 - 5 for the explore - 1 for the new scouting = 14.
            Assert.Contains("energyCount: 14/20", again);
            lock (play.Server.World)
            {
                Assert.True(SessionOf(play.Server.World, "1002").completeDate > play.Server.World.Now);
            }
        }
    }

    // The seeded forest scouting turned into Zephyr's exploration of the Forgotten Ruins (8x8), three turns in: the path (4,0),
    // (4,1) explored and a Boss Chimera revealed at (4,2), with 4 of Zephyr's 8 hearts left.
    static void BossRevealed(World world)
    {
        ScoutSessionObj session = Session(world, "scout-seed-1");
        session.landKeys = "ruins";
        session.scoutAxieId = "1004";
        session.scoutAccessories = "ground1,air1";
        session.explored = 1;
        // Totals include Zephyr's accessories as the scouting test shows them: 3 + 5 = 8 hearts
        // and 10 + 1 = 11 stamina.
        ExploreMapObj map = new ExploreMapObj { xCount = 8, yCount = 8, stamina = 9, totalStamina = 11, health = 4, totalHealth = 8, turn = 3 };
        map.mapData = new List<ExploreMapNodeObj>();
        map.lootData = new List<ExploreLootObj>();
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                // Fills all 64 nodes row by row, so a node's index is y * 8 + x: (4,0) is 4, (4,1)
                // 12 and (4,2) 20, replaced below.
                map.mapData.Add(new ExploreMapNodeObj { xPos = x, yPos = y, dropType = "", itemName = "" });
            }
        }
        map.mapData[4] = new ExploreMapNodeObj { xPos = 4, yPos = 0, status = ExploreMapNodeObj.NODE_EXPLORED, dropType = "None", itemName = "" };
        map.mapData[12] = new ExploreMapNodeObj { xPos = 4, yPos = 1, status = ExploreMapNodeObj.NODE_EXPLORED, dropType = "None", itemName = "" };
        map.mapData[20] = new ExploreMapNodeObj { xPos = 4, yPos = 2, status = ExploreMapNodeObj.NODE_BLOCKED, dropType = "BossChimera", itemName = "" };
        // The built map becomes the session's cachedData, which the slot and map texts then show
        // (4 hearts of 8).
        session.exploreSession = new ExploreSessionObj { id = "explore-boss", accountWalletID = world.PlayerId, scoutSessionID = session.id,
            timestamp = world.Now, landKey = "ruins", status = 1, scoutAccessories = session.scoutAccessories, cachedData = map };
    }

    /// <summary>
    /// Refuses the boss at 4 hearts without taking a turn, camps to full, then wins for 4 hearts
    /// and a Primal Chest.
    /// </summary>
    [Fact]
    public void FightsARevealedBossOnlyWithFiveHearts()
    {
        using (Play play = Explore(BossRevealed))
        {
            string list = play.Do("screen");
            Assert.Contains(Node + "1/statusRoot/statusText: Forgotten Ruins", list);
            // The slot shows the hearts left on the map (4), not the axie's total.
            Assert.Contains(Node + "1/healthText: 4", list);

            string map = Press(play, "LandExploreNodeController#1.ContinueExplore");
            Assert.Contains(Map + "healthText: 4/8", map);
            Assert.Contains(Map + "staminaText: 9/11", map);
            // Below full hearts, so camping is offered for 5 gems.
            Assert.Contains(Map + "campButtonRoot/campExploreGemCostText: 5", map);
            // (3,1) on the 8-wide map is node 3 + 8 + 1 = 12.
            Assert.Contains(Map + "dialogText: This area is locked.", Tile(play, 3, 1, 8));
            Assert.Contains(Map + "dialogText: I can only fight the boss with at least 5 Hearts!", Tile(play, 4, 2, 8));
            lock (play.Server.World)
            {
                // Neither refused click took a turn: still 3.
                Assert.Equal(3, Session(play.Server.World, "scout-seed-1").exploreSession.cachedData.turn);
            }

            play.Do("press LandExploreMapController.AttemptCampExplore");
            Assert.Contains(Map + "healthText: 8/8", Press(play, "ConfirmationController.ConfirmYes"));
            string won = Tile(play, 4, 2, 8);
            // The win cost 4 hearts: 8 - 4 = 4.
            Assert.Contains(Map + "healthText: 4/8", won);
            Assert.Contains(Map + "dialogText: Boss defeated! Path unlocked.", won);
            Assert.Contains(Map + "lootNodeContentRoot/lootNodePrefab(Clone)/lootQuantityText: x1", won);

            string harvested = Press(play, "LandExploreMapController.HarvestExplore");
            Assert.Contains("obtainedNodePrefab(Clone)#1/itemNameText: Primal Chest", harvested);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Null(Session(world, "scout-seed-1"));
                // The seeded chest and the boss's.
                Assert.Equal(2, world.ItemStack(world.Player, world.ItemBaseByName("Primal Chest").id).quantity);
                // 300 - 5 for the camp = 295.
                Assert.Equal(295, world.Player.gemAmount);
                // The day's heart count records the 4 hearts of the boss fight.
                Assert.Equal(4, world.Player.AccountStat.dailyHeartUsed);
            }
        }
    }

    /// <summary>
    /// The three index popups, read from the dump: scout rates per land, drop rates of a land and
    /// what each accessory gives.
    /// </summary>
    [Fact]
    public void IndexPopupsShowScoutRatesDropRatesAndAccessories()
    {
        using (Play play = Explore())
        {
            string scout = Press(play, "LandExploreController.DisplayWildExploreScoutRates");
            const string Land = "Lobby/LandScoutIndexPopupController/contentRoot/LandNode#";
            Assert.Contains("Lobby/LandScoutIndexPopupController/popupRoot", scout);
            Assert.Contains(Land + "1/LandName: Whispering Forest", scout);
            Assert.Contains(Land + "1/StatGroup/MapSizeStat/Count: 5x5", scout);
            Assert.Contains(Land + "1/StatGroup/RateStat/Count: 54.55%", scout);
            Assert.Contains(Land + "2/LandName: Sunken Reef", scout);
            Assert.Contains(Land + "3/LandName: Forgotten Ruins", scout);
            Assert.Contains(Land + "3/StatGroup/RateStat/Count: 9.09%", scout);
            Assert.DoesNotContain("Boss Chimera Rewards", scout);

            string drops = Press(play, "LandExploreNodeController#1.DisplayDropRateInfo");
            const string Drop = "Lobby/LandDropIndexPopupController/contentRoot/LandDropNode#";
            Assert.Contains("titleText: Land Drop Rates [ Whispering Forest ]", drops);
            Assert.Contains(Drop + "1/DropName: Chimera", drops);
            Assert.Contains(Drop + "1/StatRate/Text_Value: 10.71%", drops);
            Assert.Contains(Drop + "3/DropName: Shrine", drops);
            Assert.Contains(Drop + "3/Stat/Text_Value: +2", drops);
            Assert.Contains(Drop + "4/DropName: Shard", drops);
            Assert.Contains(Drop + "4/Quantity: x1000", drops);
            Assert.Contains(Drop + "5/DropName: Primal Dust", drops);
            // The forest has exactly five drop kinds: no sixth node.
            Assert.DoesNotContain(Drop + "6", drops);

            string accessories = Press(play, "LandExploreController.DisplayWildExploreAccessoryBenefits");
            const string Accessory = "Lobby/AccessoriesIndexPopupController/contentRoot/AccessoryNode#";
            Assert.Contains(Accessory + "1/AccessoryName: Explorer Cap", accessories);
            Assert.Contains(Accessory + "1/StatValue: +1", accessories);
            Assert.Contains(Accessory + "2/AccessoryName: Iron Boots", accessories);
            // Two stats and their values share one label, joined by the two characters \n that the
            // doubled backslash matches.
            Assert.Contains(Accessory + "2/StatName: Energy Reduction\\nHeart Increase", accessories);
            Assert.Contains(Accessory + "2/StatValue: -1\\n+5", accessories);
        }
    }
}
