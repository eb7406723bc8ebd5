/*
 * Drives the Lobby through a Play harness of text commands: "press Controller.Method args" runs a
 * UI action, "wait" is sent after presses whose outcome is read next, and "screen" returns a text
 * dump of the UI that the assertions search. SignedIn runs an optional setUp on the shared server
 * World under its lock before sign-in, and later reads of the World lock it too, since the server
 * uses the same object. Presses that only open a popup are read without a wait. The tests cover
 * owned-dojo management, training a part at a dojo and the skill upgrade paid in shards and gems.
 */
using System;
using UnityEngine;
using Xunit;

// The dojos a player owns, and part training (at a dojo, and the skill training upgrade), in the Lobby.
public class DojoTests
{
    // Signs the seeded player in after the world is set up; the last dojo collection was 10 minutes ago, so the
    // Lobby does not collect on arrival and Collect All is allowed.
    static Play SignedIn(Action<World> setUp = null)
    {
        Play play = new Play();
        // The setUp callback is optional; when given it runs under the World's lock because the
        // server reads and writes the same World object.
        if (setUp != null)
        {
            lock (play.Server.World)
            {
                setUp(play.Server.World);
            }
        }
        // Set before SignIn, so the value is in place when the Lobby scene loads.
        play.Do("pref LAST_COLLECT_TIMESTAMP " + DateUtil.AddMinutesToUnixTimestamp(DateUtil.GetCurrentUnixTimestamp(), -10));
        // SignIn returns text naming the scene reached; a sign-in that does not land in the Lobby
        // fails here, before any step of the test.
        Assert.Contains("scene Lobby", play.SignIn());
        return play;
    }

    /// <summary>
    /// Scans every owned axie and each of its parts for the pair of ids and returns null when none
    /// matches; callers read fields of the result directly, under the World lock.
    /// </summary>
    static Part PartOf(World world, string axieId, string partId)
    {
        foreach (Axie axie in world.Player.accountAxies)
        {
            foreach (Part part in axie.parts)
            {
                if (axie.id == axieId && part.id == partId)
                {
                    return part;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Writes the level as text into every formula factor named MAX_SKILL_LEVEL, since factor
    /// values are strings; with no such factor nothing changes.
    /// </summary>
    static void SetMaxSkillLevel(World world, int level)
    {
        foreach (Setting setting in world.FormulaFactors.items)
        {
            if (setting.name == FormulaFactorConstants.MAX_SKILL_LEVEL)
            {
                setting.value = level.ToString();
            }
        }
    }

    // The part panel's axie and part, with a target level tapped (which makes them the training target), then the dojo list.
    static string OpenDojoSelection(Play play, int nextAxieTaps, int partIndex, int targetLevel)
    {
        // Opens the part panel; each NextAxie tap moves one axie along, so three taps reach the
        // fourth axie.
        play.Do("press PartSelectController.InitializeAndDisplayPartSelectionAxies");
        for (int i = 0; i < nextAxieTaps; i++)
        {
            play.Do("press PartSelectController.NextAxie");
        }
        // partIndex picks a part of the shown axie; on the first axie these tests use 0 for Sharp
        // Fangs, 1 for Twig Horn and 2 for Furball.
        play.Do("press PartSelectController.SelectPart " + partIndex);
        play.Do("press PartSelectController.SelectTrainingTargetLevel " + targetLevel);
        play.Do("press DojoSelectionController.InitializeDojoSelection");
        play.Do("wait");
        return play.Do("screen");
    }

    /// <summary>
    /// Walks an owned dojo through list, collect one, an hour passing, collect all, then abandon.
    /// Shards start from the seeded 25000: 25000 + 300 = 25300, then + 60 = 25360.
    /// </summary>
    [Fact]
    public void ManagesOwnedDojosCollectingOneAllAndAbandoning()
    {
        using (Play play = SignedIn())
        {
            World world = play.Server.World;
            play.Do("press DojoManageController.LoadDojoManageMode");
            play.Do("wait");
            string list = play.Do("screen");
            Assert.Contains("dojoNameText: Bamboo Dojo", list);
            Assert.Contains("dojoShardEarningText: 300", list);
            Assert.Contains("dojoPointText: 10", list);
            Assert.Contains("honorCoreText: 1", list);
            Assert.Contains("trainerAxieNameText: Zephyr", list);
            DojoManageNodeController node = UnityEngine.Object.FindObjectOfType<DojoManageNodeController>();
            // Abandon stays disabled while the dojo holds uncollected earnings; the test expects
            // it enabled only after Collect All.
            Assert.False(node.abandonButtonGroup.interactable);

            play.Do("press DojoManageNodeController.CollectGymEarning");
            play.Do("wait");
            string collected = play.Do("screen");
            Assert.Contains("obtainedTitleText: Dojo Earning Collected", collected);
            Assert.Contains("itemQuantityText[0]: 300", collected);
            Assert.Contains("shardCount: 25300", collected);
            Assert.DoesNotContain("dojoShardEarningText", collected);

            // An hour later the level 1 dojo has earned 60 shards and 60 dojo points.
            lock (world)
            {
                // The clock is replaced by a function returning one fixed instant an hour (3600000
                // ms) ahead, so World time stays there for the rest of the test instead of running
                // on.
                long later = world.Now + 3600000L;
                world.Clock = () => later;
            }
            play.Do("press DojoManageController.LoadDojoManageMode");
            play.Do("wait");
            Assert.Contains("dojoShardEarningText: 60", play.Do("screen"));
            Assert.True(UnityEngine.Object.FindObjectOfType<DojoManageController>().collectAllGroup.interactable);
            play.Do("press DojoManageController.CollectAllGymEarning");
            play.Do("wait");
            string all = play.Do("screen");
            Assert.Contains("itemQuantityText[0]: 60", all);
            Assert.Contains("shardCount: 25360", all);
            Assert.True(UnityEngine.Object.FindObjectOfType<DojoManageNodeController>().abandonButtonGroup.interactable);

            // AbandonGym only opens a confirmation popup, so the screen is read without a wait;
            // the World changes only after ConfirmYes.
            play.Do("press DojoManageNodeController.AbandonGym");
            Assert.Contains("popupText: Are you sure?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            Assert.DoesNotContain("dojoNameText: Bamboo Dojo", play.Do("screen"));
            lock (world)
            {
                Assert.Equal(25360, world.Player.shardAmount);
                Assert.Empty(world.GymOwnerSessionsOf(world.PlayerId));
                // The dojo passes to another seeded account and loses its owner session id.
                Assert.Equal("acct-rival-3", world.Gym("gym-01").ownerAccount.id);
                Assert.Null(world.Gym("gym-01").gymOwnerSessionId);
            }
        }
    }

    /// <summary>
    /// The setUp ends the player's first owner session with status "Ended" and keeps the dojo,
    /// which the list then shows as taken; index [0] needs the seeded session to exist.
    /// </summary>
    [Fact]
    public void ATakenDojoCannotBeAbandonedAndLeavesTheListOnceCollected()
    {
        using (Play play = SignedIn(world =>
        {
            GymObj gym = world.Gym("gym-01");
            world.EndGymOwnerSession(world.GymOwnerSessionsOf(world.PlayerId)[0], "Ended");
            world.KeepGym(gym);
        }))
        {
            World world = play.Server.World;
            play.Do("press DojoManageController.LoadDojoManageMode");
            play.Do("wait");
            string list = play.Do("screen");
            Assert.Contains("dojoShardEarningText: 300", list);
            Assert.Contains("dojoManageNodePrefab(Clone)/takenInfoPanel", list);
            Assert.DoesNotContain("playerTagPanel", list);
            Assert.False(UnityEngine.Object.FindObjectOfType<DojoManageNodeController>().abandonButtonGroup.interactable);

            // The server refuses it too.
            play.Do("press DojoManageNodeController.AbandonGym");
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            Assert.Contains("errorText: This dojo has already been taken", play.Do("screen"));

            // The earning of a taken dojo can still be collected, and collecting it removes the
            // dojo from the list: 25000 + 300 = 25300.
            play.Do("press DojoManageNodeController.CollectGymEarning");
            play.Do("wait");
            string collected = play.Do("screen");
            Assert.Contains("itemQuantityText[0]: 300", collected);
            Assert.DoesNotContain("dojoNameText: Bamboo Dojo", collected);
            lock (world)
            {
                Assert.Equal(25300, world.Player.shardAmount);
                Assert.Empty(world.GymOwnerSessionsOf(world.PlayerId));
            }
        }
    }

    /// <summary>
    /// Trains Sharp Fangs at the second dojo in the list: 100 shards, 50 skill exp, and the level
    /// stays 3.
    /// </summary>
    [Fact]
    public void TrainsAPartAtADojo()
    {
        using (Play play = SignedIn())
        {
            World world = play.Server.World;
            // Brutus's Sharp Fangs (level 3) at the level 1 dojos: the player's own Bamboo Dojo and Kaito's Riverside Dojo.
            string dojos = OpenDojoSelection(play, 0, 0, 4);
            Assert.Contains("dojoNodePrefab(Clone)#1/dojoNameText: Bamboo Dojo", dojos);
            Assert.Contains("dojoNodePrefab(Clone)#2/ownerNameText: Kaito", dojos);
            Assert.Contains("dojoExpText: +50 EXP", dojos);

            DojoSelectionController selection = UnityEngine.Object.FindObjectOfType<DojoSelectionController>();
            // A fresh 1x1 sprite replaces starOnSprite before the gym is selected, so the star
            // images can be checked by reference with Assert.Same.
            selection.starOnSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            play.Do("press DojoNodeController#2.SelectGym");
            string chosen = play.Do("screen");
            Assert.Contains("trainerNameText: Kaito's Beast", chosen);
            Assert.Contains("spendCostText: SPEND 100", chosen);
            Assert.True(selection.trainButtonGroup.interactable);
            // Same part, same part class, a higher level and the same class: four stars.
            for (int i = 0; i < 4; i++)
            {
                Assert.Same(selection.starOnSprite, selection.trainerStarImages[i].sprite);
            }

            play.Do("press DojoSelectionController.InitiateTraining");
            play.Do("wait");
            string result = play.Do("screen");
            Assert.Contains("dojoResultPanel/gymNameText: Riverside Dojo", result);
            Assert.Contains("dojoResultPanel/gymExpText: +50", result);
            // 50 of the 400 skill exp that level 4 needs, so the part stays at level 3.
            Assert.Contains("skillExpBarTexts[1]: 50/400", result);
            // 25000 - 100 spent on the dojo = 24900.
            Assert.Contains("shardCount: 24900", result);
            lock (world)
            {
                Part fangs = PartOf(world, "1001", "beast-mouth-sharp-fangs");
                Assert.Equal(3, fangs.level);
                Assert.Equal(50, fangs.exp);
                Assert.Equal(24900, world.Player.shardAmount);
            }
        }
    }

    /// <summary>
    /// Only 50 shards against a 100-shard dojo, and the first dojo's trainer is the part's own
    /// axie.
    /// </summary>
    [Fact]
    public void DojoTrainingIsRefusedUnderItselfAndWithTooFewShards()
    {
        using (Play play = SignedIn(world => world.Player.shardAmount = 50))
        {
            World world = play.Server.World;
            // Zephyr (the fourth axie) is the trainer of the player's own Bamboo Dojo.
            OpenDojoSelection(play, 3, 0, 2);
            DojoSelectionController selection = UnityEngine.Object.FindObjectOfType<DojoSelectionController>();
            play.Do("press DojoNodeController#1.SelectGym");
            // The player's own dojo, trained by this very axie, shows NOT POSSIBLE and disables
            // training.
            Assert.Contains("spendCostText: NOT POSSIBLE", play.Do("screen"));
            Assert.False(selection.trainButtonGroup.interactable);

            play.Do("press DojoNodeController#2.SelectGym");
            Assert.Contains("spendCostText: SPEND 100", play.Do("screen"));
            // The other dojo shows its cost, but 50 shards are short of 100, so training stays
            // disabled.
            Assert.False(selection.trainButtonGroup.interactable);

            // The server refuses it too.
            play.Do("press DojoSelectionController.InitiateTraining");
            play.Do("wait");
            Assert.Contains("errorText: Not Enough Shards", play.Do("screen"));
            lock (world)
            {
                Assert.Equal(50, world.Player.shardAmount);
                Assert.Equal(0, PartOf(world, "1004", "bird-mouth-peck-beak").exp);
            }
        }
    }

    /// <summary>
    /// Upgrades Twig Horn from level 2 to 7 in three presses: the first paid in shards, the next
    /// two topped up with gems, each gem buying 1000 shards as the message in the next test states.
    /// </summary>
    [Fact]
    public void UpgradesAPartSkillWithShardsThenWithAGemTopUp()
    {
        using (Play play = SignedIn(world => world.Player.shardAmount = 150))
        {
            World world = play.Server.World;
            // Brutus's Twig Horn, level 2 -> 3: 200 skill exp, 100 shards.
            play.Do("press PartSelectController.InitializeAndDisplayPartSelectionAxies");
            play.Do("press PartSelectController.SelectPart 1");
            // No target level was tapped, so the press trains one level, 2 to 3.
            play.Do("press PartSelectController.InitiateNextPartTraining");
            play.Do("wait");
            string next = play.Do("screen");
            Assert.Contains("dojoResultPanel/gymNameText: Part Training", next);
            Assert.Contains("partLevelTexts[1]: Lv 3", next);
            // 150 - 100 = 50 shards left.
            Assert.Contains("shardCount: 50", next);

            // Level 3 -> 4: 400 skill exp, 200 shards; 150 missing, topped up with a gem. The top-up buys that level only
            // (the 2100 skill exp of the shards and the top-up would reach level 5): the other 850 shards stay.
            play.Do("press DojoResultController.HideDojoResult");
            play.Do("press PartSelectController.InitiateNextPartTraining");
            Assert.Contains("popupText: Exchange 1 Gem for Shards?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            string topUp = play.Do("screen");
            Assert.Contains("partLevelTexts[1]: Lv 4", topUp);
            // 50 + 1000 from the gem - 200 spent = 850.
            Assert.Contains("shardCount: 850", topUp);
            // The seeded 300 gems less one.
            Assert.Contains("gemCount: 299", topUp);
            lock (world)
            {
                Part horn = PartOf(world, "1001", "beast-horn-twig-horn");
                Assert.Equal(4, horn.level);
                Assert.Equal(0, horn.exp);
                Assert.Equal(850, world.Player.shardAmount);
                Assert.Equal(299, world.Player.gemAmount);
            }

            // A chosen level further ahead: 4 -> 7 costs 2800 shards, 1950 missing, 2 gems. The top-up buys up to the
            // chosen level: 50 shards stay.
            play.Do("press DojoResultController.HideDojoResult");
            // Tapping target level 7 makes the next press train all the way from 4 to 7.
            play.Do("press PartSelectController.SelectTrainingTargetLevel 7");
            play.Do("press PartSelectController.InitiateNextPartTraining");
            Assert.Contains("popupText: Exchange 2 Gem for Shards?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            string ahead = play.Do("screen");
            Assert.Contains("partLevelTexts[1]: Lv 7", ahead);
            // 850 + 2000 from two gems - 2800 = 50.
            Assert.Contains("shardCount: 50", ahead);
            // 299 - 2 = 297 gems.
            Assert.Contains("gemCount: 297", ahead);
        }
    }

    /// <summary>
    /// Three refusals on one axie: a part at the raised cap of 10, a part held back by spirit
    /// grade, and a part short of shards with no gems.
    /// </summary>
    [Fact]
    public void SkillUpgradeIsClosedWhenFullyTrainedAndRefusedBelowTheSpiritGradeOrShortOfShardsAndGems()
    {
        using (Play play = SignedIn(world =>
        {
            SetMaxSkillLevel(world, 10);
            PartOf(world, "1001", "beast-mouth-sharp-fangs").level = 10;
            PartOf(world, "1001", "beast-horn-twig-horn").level = 7;
            world.Player.shardAmount = 50;
            world.Player.gemAmount = 0;
        }))
        {
            World world = play.Server.World;
            // Sharp Fangs at level 10: no train button.
            play.Do("press PartSelectController.InitializeAndDisplayPartSelectionAxies");
            PartSelectController partSelect = UnityEngine.Object.FindObjectOfType<PartSelectController>();
            // The test expects part 0, Sharp Fangs, to be shown when the panel opens, so its
            // hidden train button is checked without a SelectPart press.
            Assert.False(partSelect.trainButton.gameObject.activeSelf);

            // Twig Horn at level 7: level 8 needs spirit grade 2, Brutus has 0.
            play.Do("press PartSelectController.SelectPart 1");
            Assert.Contains("trainingTopUpText: Require Spirit Grade 2", play.Do("screen"));
            // The button is only non-interactable, so pressing InitiateNextPartTraining still runs
            // and shows the reason in a message.
            Assert.False(partSelect.trainButton.interactable);
            play.Do("press PartSelectController.InitiateNextPartTraining");
            string spirit = play.Do("screen");
            Assert.Contains("messageTitleText: Spirit Grade Required", spirit);
            Assert.Contains("messageText: Require Spirit Grade 2", spirit);

            // Furball, level 2 -> 3: 100 shards, 50 missing, and no gem to top up with.
            play.Do("press PartSelectController.SelectPart 2");
            Assert.False(partSelect.trainButton.interactable);
            play.Do("press PartSelectController.InitiateNextPartTraining");
            string shards = play.Do("screen");
            Assert.Contains("messageTitleText: Not Enough Shards", shards);
            // Worked: 100 needed - 50 held = 50 short; one gem buys 1000, and 1000 - 50 = 950
            // would stay unused.
            Assert.Contains("messageText: Need 50 more Shards for Lv 3. Top up 1000 Shards for 1 Rainbow Gems. 950 unused Shards stay in your balance. You have 0 Rainbow Gems.", shards);
            play.Do("wait");
            lock (world)
            {
                Assert.Equal(2, PartOf(world, "1001", "beast-back-furball").level);
                Assert.Equal(7, PartOf(world, "1001", "beast-horn-twig-horn").level);
                Assert.Equal(50, world.Player.shardAmount);
            }
        }
    }
}
