// The battles, as a player plays them from the lobby: wild hunt stages, the ranked and spar arena, dojo challenges and
// spars, the boss raid, the controls in a battle, and the rules the client-side battle is played by.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the whole game through a Play harness with text commands ("press", "frames", "wait",
/// "tap", "screen"), then checks the screen dump it prints and the server's World records. Each
/// test builds its own Play in a using block, may change the World before SignIn to shape the
/// account, and navigates the lobby by pressing controller methods. The lobby tests mostly let
/// auto-battle finish the fight through Fight and then compare end-screen text with the World's
/// battle, account and item records, always read under a lock on the World. The rules tests use
/// SparOnMyTurn and take hold of the live BattleState, queue events through BattleEventHelper and
/// wait with Settle until the controller's private event queue has drained.
/// </summary>
public class BattleTests
{
    // ---- The player's hands ----

    // The game on a fast clock of a quarter second a frame, the physics stepping once a frame (the falling gems are swept,
    // so they land the same).
    static Play NewPlay()
    {
        // The "--frame 0.25" argument and the fixed step below must agree, so that one "frames N"
        // command moves both rendering and physics by N quarter-second steps and frame counts in
        // the tests map to game seconds (4 frames = 1 second).
        Play play = new Play("--frame", "0.25");
        Time.fixedDeltaTime = 0.25f;
        return play;
    }

    // Plays on until the battle's end screen shows (the player's side in auto-battle if it was switched on), and returns it.
    static string Fight(Play play, int limitFrames = 16000)
    {
        // Starts empty, so a limit of 0 returns "" without pressing anything.
        string screen = "";
        // Steps 50 frames (12.5 game seconds) between looks at the screen; at the default limit
        // that is at most 320 looks, or 4000 game seconds.
        for (int frames = 0; frames < limitFrames; frames += 50)
        {
            play.Do("frames 50");
            screen = play.Do("screen");
            // The second test also catches a battle that has already left its scene, such as a
            // return to the lobby, so the loop never waits out its whole limit for a panel that
            // can no longer appear.
            if (screen.Contains("/endGamePanel\n") || !screen.StartsWith("scene Battle", StringComparison.Ordinal))
            {
                // One more wait lets the end panels fill in their texts before the final screen is
                // taken; the returned dump is this fresh one, not the one that matched.
                play.Do("wait 1");
                return play.Do("screen");
            }
        }
        // When the limit runs out, the last dump comes back unchanged, so the caller's assertion
        // fails and shows what was on screen.
        return screen;
    }

    // Frames until it is the player's turn with the board settled (true), or the battle is over (false).
    static bool AwaitTurn(Play play, int limitFrames = 3000)
    {
        for (int frames = 0; frames < limitFrames; frames++)
        {
            // Looked up again on every frame, because the battle object is gone once the scene
            // changes and a reference held from before would be stale.
            BattleState battle = UnityEngine.Object.FindObjectOfType<BattleState>();
            // Null and an ended board both count as "no turn coming", so callers can use false to
            // stop their loops.
            if (battle == null || battle.board.isEnded)
            {
                return false;
            }
            // Both conditions are needed: input can switch on while gems are still falling, and a
            // swap tapped during that animation would land on a board that is still moving.
            if (battle.player1.inputController.IsActive() && !battle.board.isAnimating)
            {
                return true;
            }
            // Steps one frame at a time, so the default limit is 3000 frames, or 750 game seconds.
            play.Do("frames 1");
        }
        return false;
    }

    // A swap the board allows, as the player sees it: the gem at (x, y) and its right or upper neighbour.
    static int[] FindMove(BoardState board)
    {
        // Takes the first allowed swap in the board's gem order, trying the right neighbour before
        // the upper one. The bounds checks keep CheckValidMove from being asked about positions
        // past the last column or row.
        foreach (GemState gem in board.gems)
        {
            int x = gem.gemObject.xPos;
            int y = gem.gemObject.yPos;
            if (x + 1 < board.xCount && board.CheckValidMove(x, y, x + 1, y))
            {
                return new[] { x, y, x + 1, y };
            }
            if (y + 1 < board.yCount && board.CheckValidMove(x, y, x, y + 1))
            {
                return new[] { x, y, x, y + 1 };
            }
        }
        // Null when no gem has an allowed swap to its right or upward.
        return null;
    }

    // Taps a gem and then the neighbour it swaps with.
    static void TapMove(Play play, int[] move)
    {
        // Expects the four numbers in FindMove's order: x and y of the first gem, then x and y of
        // its neighbour.
        play.Do("tap " + move[0] + " " + move[1]);
        play.Do("tap " + move[2] + " " + move[3]);
    }

    /// <summary>
    /// Reads the account while holding the World's lock, the same lock every other World access in
    /// these tests takes, so the read never falls in the middle of a change made under that lock.
    /// </summary>
    static AccountWalletObj Account(Play play, string id)
    {
        lock (play.Server.World)
        {
            return play.Server.World.Account(id);
        }
    }

    /// <summary>
    /// Collects every battle record of one kind (the World's WildHuntBattle, ArenaBattle or
    /// DojoBattle constants) into a new list. The records themselves are shared, so callers read
    /// their Session fields under the lock again.
    /// </summary>
    static List<World.BattleRecord> Battles(Play play, string kind)
    {
        lock (play.Server.World)
        {
            List<World.BattleRecord> battles = new List<World.BattleRecord>();
            foreach (World.BattleRecord battle in play.Server.World.Battles.Values)
            {
                // A kind with no records gives an empty list, which tests such as the refusals
                // assert.
                if (battle.Kind == kind)
                {
                    battles.Add(battle);
                }
            }
            // In the order they were opened.
            battles.Sort((a, b) => a.Session.startDate != b.Session.startDate ? a.Session.startDate.CompareTo(b.Session.startDate)
                : string.CompareOrdinal(a.Session.id.PadLeft(32), b.Session.id.PadLeft(32)));
            return battles;
        }
    }

    /// <summary>
    /// Counts AuthBadge items on the account. A null stack counts as zero badges.
    /// </summary>
    static int Badges(Play play, AccountWalletObj account)
    {
        lock (play.Server.World)
        {
            AccountItemObj stack = play.Server.World.ItemStack(account, play.Server.World.ItemBaseByType("AuthBadge").id);
            return stack != null ? stack.quantity : 0;
        }
    }

    /// <summary>
    /// Only presses the buttons. The caller has to "wait" for the Battle scene, or for a refusal
    /// shown in the lobby.
    /// </summary>
    static void StartStage(Play play, int stageNo)
    {
        play.Do("press AxieStageSelectController.DisplayStageSelect");
        // The "#" number picks a stage node by its stage number, the same number the screen dump
        // shows after "stageNodePrefab(Clone)#".
        play.Do("press AxieStageNodeController#" + stageNo + ".SelectStage");
        play.Do("press AxieStageSelectController.InitiateBattle");
    }

    static GymObj Gym(Play play, string name)
    {
        lock (play.Server.World)
        {
            // Gives null when no gym has that name. Otherwise it gives the World's own GymObj, so
            // later changes to it act on the server's gym.
            return play.Server.World.Gyms.Find(g => g.name == name);
        }
    }

    static void SetBadges(Play play, AccountWalletObj account, int quantity)
    {
        lock (play.Server.World)
        {
            // Writes straight onto the quantity of the account's existing AuthBadge stack.
            play.Server.World.ItemStack(account, play.Server.World.ItemBaseByType("AuthBadge").id).quantity = quantity;
        }
    }

    // ---- Wild hunt ----

    [Fact]
    public void WildHuntNewStageIsWonAndLevelsTheTeam()
    {
        using (Play play = NewPlay())
        {
            // The stage number and the exp are set before SignIn so that the lobby loads them.
            // With stage 2 cleared, stage 3 is the newest one offered, which the absence of node
            // #4 confirms.
            lock (play.Server.World)
            {
                play.Server.World.Player.AccountStat.latestStageCleared = 2;
                // 950 exp plus the stage's 60 makes 1010. The level 11 and the "10/1100" asserted
                // below put the level-10 threshold at 1000, so 10 exp carries over into level 11.
                play.Server.World.Player.accountAxies.Find(a => a.id == "1003").exp = 950;
            }
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            Assert.DoesNotContain("stageNodePrefab(Clone)#4", play.Do("screen"));
            play.Do("press AxieStageNodeController#3.SelectStage");
            string popup = play.Do("screen");
            Assert.Contains("stageName: STAGE 3", popup);
            Assert.Contains("expAmount: 60", popup);
            Assert.Contains("shardAmount: 30", popup);

            play.Do("press AxieStageSelectController.InitiateBattle");
            Assert.Contains("scene Battle", play.Do("wait"));
            Assert.Contains("player2Name: Wild Hunt Stage 3", play.Do("screen"));
            // Auto-battle lets the player's side play itself, so Fight only has to wait for the
            // end.
            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("AxieBattleUIController/victoryPanel\n", end);
            Assert.Contains("victoryStageText: Stage 3", end);
            Assert.Contains("expGainRewardText: 60", end);
            Assert.Contains("shardGainRewardText: 30", end);
            // The first axie starts from no exp in this account, so the stage's 60 shows as 60 of
            // its 1200.
            Assert.Contains("expBarTexts[0]: 60/1200", end);
            Assert.Contains("axieLevelTexts[2]: 11", end);
            Assert.Contains("expBarTexts[2]: 10/1100", end);

            lock (play.Server.World)
            {
                AccountWalletObj player = play.Server.World.Player;
                Assert.Equal(3, player.AccountStat.latestStageCleared);
                // One energy spent on the win, which the lobby shows below as 19 of 20 left.
                Assert.Equal(1, player.AccountStat.dailyEnergyCount);
                Axie thorn = player.accountAxies.Find(a => a.id == "1003");
                Assert.Equal(11, thorn.level);
                Assert.Equal(10, thorn.exp);
            }
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
            string lobby = play.Do("screen");
            // 25300 shards before the battle, as the no-energy test shows with no reward paid,
            // plus the stage's 30 makes 25330.
            Assert.Contains("shardCount: 25330", lobby);
            Assert.Contains("energyCount: 19/20", lobby);
            Assert.Contains("axieMixers[2]: axie 1003 Thorn level 11", lobby);
        }
    }

    [Fact]
    public void WildHuntFavouriteStagesMakeTheirOwnGroup()
    {
        using (Play play = NewPlay())
        {
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#2.SelectStage");
            // The toggle acts on whichever stage is selected at that moment, so each stage is
            // selected before it is marked.
            play.Do("press AxieStageSelectController.ToggleFavouriteSelectedStage");
            play.Do("press AxieStageNodeController#5.SelectStage");
            play.Do("press AxieStageSelectController.ToggleFavouriteSelectedStage");
            // The favourites' group is the one whose stageStart is negative, which is why it is
            // opened below with -1.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AxieStageGroupNodeController>(), group => group.stageStart < 0);

            // The favourites' group shows those stages only, the first one selected.
            play.Do("press AxieStageSelectController.SelectStageGroup -1");
            string favourites = play.Do("screen");
            Assert.Contains("stageName: STAGE 2", favourites);
            Assert.Contains("stageNodePrefab(Clone)#2/activeStageRoot/activeStageText: 2", favourites);
            Assert.Contains("stageNodePrefab(Clone)#5/activeStageRoot/activeStageText: 5", favourites);
            // Stage 3 is not a favourite, so its node must not be built in this group at all.
            Assert.DoesNotContain("stageNodePrefab(Clone)#3/", favourites);

            // Unmarked, a favourite leaves the group (the next one is selected); the last one takes the group away.
            play.Do("press AxieStageSelectController.ToggleFavouriteSelectedStage");
            Assert.Contains("stageName: STAGE 5", play.Do("screen"));
            play.Do("press AxieStageSelectController.ToggleFavouriteSelectedStage");
            // A frame has to pass before the group's controller is gone, because Unity destroys
            // objects at the end of the frame and FindObjectsOfType could still return it.
            play.Do("frames 1");
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AxieStageGroupNodeController>(), group => group.stageStart < 0);
            Assert.Contains("stageNodePrefab(Clone)#3/activeStageRoot/activeStageText: 3", play.Do("screen"));
        }
    }

    [Fact]
    public void WildHuntNextStageRetryAndForfeit()
    {
        using (Play play = NewPlay())
        {
            // Set before SignIn, so the session signs in as acct-raider, an account that can open
            // stage 10.
            play.Server.World.PlayerId = "acct-raider";
            play.SignIn();
            StartStage(play, 10);
            play.Do("wait");
            play.Do("press AxieBattleController.ToggleAutoBattle");
            Assert.Contains("victoryStageText: Stage 10", Fight(play));

            // The next stage, given up and tried again, then given up for the lobby.
            play.Do("press AxieBattleController.AttemptNextBattle");
            play.Do("wait");
            Assert.Contains("player2Name: Wild Hunt Stage 11", play.Do("screen"));
            // Retrying ends the running stage-11 battle and opens a new one for the same stage.
            play.Do("press AxieBattleController.AttemptEndAndRetry");
            Assert.Contains("scene Battle", play.Do("wait"));
            Assert.Contains("player2Name: Wild Hunt Stage 11", play.Do("screen"));
            play.Do("press AxieBattleController.EndAndLoadLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));

            List<World.BattleRecord> battles = Battles(play, World.WildHuntBattle);
            lock (play.Server.World)
            {
                // The Battles helper is sorted by start time, so the three records line up as the
                // win, the abandoned try and the abandoned retry.
                Assert.Equal(new[] { "Ended", "Ended", "Ended" }, battles.ConvertAll(b => b.Session.status).ToArray());
                // 1 marks the win; the abandoned try and retry end with 0.
                Assert.Equal(new[] { 1, 0, 0 }, battles.ConvertAll(b => b.Session.result).ToArray());
                Assert.Equal(new[] { "stage-10", "stage-11", "stage-11" }, battles.ConvertAll(b => b.Session.battleSessionStageId).ToArray());
            }
        }
    }

    [Fact]
    public void WildHuntWithAMultiplierAsksFirstAndAutoRetries()
    {
        using (Play play = NewPlay())
        {
            play.Server.World.PlayerId = "acct-raider";
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#9.SelectStage");
            // Each AddAutoRetry raises the count by one; two presses give 2, which the battle then
            // uses as its x2 multiplier.
            play.Do("press AxieStageSelectController.AddAutoRetry");
            play.Do("press AxieStageSelectController.AddAutoRetry");
            Assert.Contains("autoText: 2", play.Do("screen"));
            // A multiplier above one asks for confirmation before the battle starts, so ConfirmYes
            // is needed before the scene changes.
            play.Do("press AxieStageSelectController.InitiateBattle");
            string ask = play.Do("screen");
            Assert.Contains("confirmationPanel", ask);
            Assert.Contains("popupText: Battle with Multiplier x2?", ask);
            play.Do("press ConfirmationController.ConfirmYes");
            Assert.Contains("scene Battle", play.Do("wait"));

            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("rewardText: REWARDS (x2)", end);
            // Doubled rewards: 360 exp and 180 shards mean stage 9 alone pays 180 and 90.
            Assert.Contains("expGainRewardText: 360", end);
            Assert.Contains("shardGainRewardText: 180", end);

            // Auto-retry: the end screen counts down, then the same stage starts again on its own.
            play.Do("press AxieBattleController.ToggleAutoRetry");
            // The countdown starts at 10 seconds. The 60 frames below are 15 game seconds, enough
            // for it to run out and start the battle again.
            Assert.Contains("wildHuntVictoryAutoText: 10", play.Do("screen"));
            play.Do("frames 60");
            Assert.Contains("scene Battle", play.Do("wait"));
            List<World.BattleRecord> battles = Battles(play, World.WildHuntBattle);
            lock (play.Server.World)
            {
                Assert.Equal(2, battles.Count);
                // The record of the finished multiplier battle holds 2, matching the x2; the new
                // battle's record holds 10.
                Assert.Equal(2, battles[0].Session.hasEnergy);
                Assert.Equal(10, battles[1].Session.hasEnergy);
                Assert.Equal("Active", battles[1].Session.status);
                Assert.Equal("stage-09", battles[1].Session.battleSessionStageId);
            }
        }
    }

    [Fact]
    public void WildHuntWithoutEnergyAsksAndPaysNothingAndAnInvalidTeamIsRefused()
    {
        using (Play play = NewPlay())
        {
            lock (play.Server.World)
            {
                // All of today's energy spent (signed in today already, so no new day starts).
                play.Server.World.Player.AccountStat.dailyEnergyCount = 20;
                // Setting lastLoginDate to the World's own Now is what keeps sign-in from treating
                // this as a new day and giving the energy back.
                play.Server.World.Player.AccountStat.lastLoginDate = play.Server.World.Now;
            }
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#3.SelectStage");
            play.Do("press AxieStageSelectController.InitiateBattle");
            // With no energy left, the game asks whether to fight for nothing instead of refusing.
            Assert.Contains("popupText: Proceed with no Rewards?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            Assert.Contains("scene Battle", play.Do("wait"));
            play.Do("press AxieBattleController.ToggleAutoBattle");
            Assert.Contains("victoryStageText: Stage 3", Fight(play));
            lock (play.Server.World)
            {
                    // Battles takes the same lock again from the same thread, which a C# lock
                    // allows.
                    World.BattleRecord battle = Battles(play, World.WildHuntBattle)[0];
                Assert.Equal(0, battle.Session.hasEnergy);
                Assert.Equal(0, battle.Session.expReward);
                // The shards stay at the starting 25300 and the first axie's exp at 0, because a
                // battle started without energy pays neither.
                Assert.Equal(25300, play.Server.World.Player.shardAmount);
                Assert.Equal(0, play.Server.World.Player.accountAxies.Find(a => a.id == "1001").exp);
            }
        }

        // A second Play, so the refusal case starts from the unchanged starting accounts.
        using (Play play = NewPlay())
        {
            lock (play.Server.World)
            {
                // The third id is not one of the player's axies, which makes the default team
                // invalid.
                play.Server.World.Player.accountTeams.Find(t => t.id == "team-player-1").axieIds = "1001,1002,9999";
            }
            play.SignIn();
            StartStage(play, 3);
            play.Do("wait");
            string refused = play.Do("screen");
            // The refusal keeps the player in the lobby, and no battle record is made.
            Assert.StartsWith("scene Lobby", refused);
            Assert.Contains("A valid default team is required", refused);
            Assert.Empty(Battles(play, World.WildHuntBattle));
        }
    }

    // ---- Arena ----

    [Fact]
    public void RankedArenaBattleMovesThePointsAndAutoRetries()
    {
        using (Play play = NewPlay())
        {
            play.SignIn();
            play.Do("press ArenaModeSelectController.DisplayArenaModeSelect");
            string select = play.Do("screen");
            // No ranked battles fought yet out of 10, and the starting 1200 points.
            Assert.Contains("arenaLimitText: 0/10", select);
            Assert.Contains("arenaPointText: 1200", select);
            play.Do("press ArenaModeSelectController.InitiateBattle");
            Assert.Contains("scene Battle", play.Do("wait"));
            World.BattleRecord battle = Battles(play, World.ArenaBattle)[0];
            // The opponent is looked up from the server's record, so the test does not depend on
            // which defender the server chose.
            string defender = Account(play, battle.DefenderId).nickname;
            Assert.Contains("player2Name: " + defender, play.Do("screen"));

            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            AccountWalletObj player = Account(play, "acct-player");
            lock (play.Server.World)
            {
                Assert.Equal("Ended", battle.Session.status);
                // Either result passes; the panel names and the point change are picked to match
                // whichever one the server recorded.
                string outcome = battle.Session.result == 1 ? "arenaVictory" : "arenaDefeat";
                Assert.Contains(outcome + "Panel/" + outcome + "OffTeamPointText: " + player.ArenaProfile.arenaPoints, end);
                Assert.Contains(outcome + "Panel/" + outcome + "OffTeamPlayerNameText: Lunacian", end);
                // A win adds 10 points (1200 → 1210) and a loss takes 10 (1200 → 1190).
                Assert.Equal(battle.Session.result == 1 ? 1210 : 1190, player.ArenaProfile.arenaPoints);
                // The account starts with 25 badges, and each ranked battle costs one: 25 − 1 = 24
                // here, and 23 after the auto-retried battle below.
                Assert.Equal(24, Badges(play, player));
                // The battle log the client sent: its players and every turn it played.
                BattleStateHeader log = JsonUtility.FromJson<BattleStateHeader>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(battle.BattleData)));
                Assert.Equal("Arena", log.type);
                Assert.NotEmpty(log.turns);
                // Six axies in the log's turn order.
                Assert.Equal(6, log.turnSequence.Length);
            }

            // Auto-retry: the next ranked battle starts on its own after the countdown.
            play.Do("press AxieBattleController.ToggleAutoRetry");
            play.Do("frames 60");
            Assert.Contains("scene Battle", play.Do("wait"));
            // A second arena record means the countdown opened a new ranked battle on the server,
            // and paid for it with one more badge.
            Assert.Equal(2, Battles(play, World.ArenaBattle).Count);
            Assert.Equal(23, Badges(play, player));
        }
    }

    [Fact]
    public void RankedArenaIsRefusedWithoutBadgesOrWithAnInvalidTeam()
    {
        using (Play play = NewPlay())
        {
            SetBadges(play, Account(play, "acct-player"), 0);
            play.SignIn();
            play.Do("press ArenaModeSelectController.DisplayArenaModeSelect");
            ArenaModeSelectController arena = UnityEngine.Object.FindObjectOfType<ArenaModeSelectController>();
            // With no badges the ranked button is greyed out. The press below still reaches the
            // server's check, which refuses with its own message.
            Assert.False(arena.rankedBattleButtonGroup.interactable);
            play.Do("press ArenaModeSelectController.InitiateBattle");
            play.Do("wait");
            Assert.Contains("Not enough Honor Badges", play.Do("screen"));

            lock (play.Server.World)
            {
                play.Server.World.Player.accountTeams.Find(t => t.id == "team-player-1").axieIds = "1001,1002,9999";
            }
            // Enough badges now, so the refusal that follows can only come from the team with the
            // unknown axie.
            SetBadges(play, Account(play, "acct-player"), 3);
            play.Do("press ArenaModeSelectController.InitiateBattle");
            play.Do("wait");
            Assert.Contains("A valid default team is required", play.Do("screen"));
            Assert.Empty(Battles(play, World.ArenaBattle));
        }
    }

    // ---- Spar ----

    [Fact]
    public void SparArenaAndSparDojoArePlayedWithoutTheServer()
    {
        using (Play play = NewPlay())
        {
            play.SignIn();
            play.Do("press AxieLobbyController.InitiateSparArena");
            Assert.Contains("scene Battle", play.Do("wait"));
            // The practice lifts the team to level 20.
            Assert.Contains("player1PanelAxieLevels[2]: 20", play.Do("screen"));
            play.Do("press AxieBattleController.ToggleAutoBattle");
            play.Do("press AxieBattleController.ToggleBlitzMode");
            // A spar ends on its own panel, not the victory or defeat panels of the ranked modes.
            Assert.Contains("AxieBattleUIController/sparEndPanel\n", Fight(play));
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));

            // The dojo's spar: one axie against its master, held to the dojo's level.
            play.Do("press DojoChallengeController.InitializeDojoChallenge");
            play.Do("wait");
            // A dojo has to be selected first; the spar button and its axie picker act on that
            // selection.
            play.Do("press DojoChallengeNodeController#2.SelectGym");
            play.Do("press AxieLobbyController.InitiateSparDojo");
            play.Do("press DojoAxieSelectNodeController#1.SelectAxie");
            Assert.Contains("scene Battle", play.Do("wait"));
            string spar = play.Do("screen");
            Assert.Contains("player2Name: Riverside Dojo", spar);
            // Both sides are shown at level 10, the dojo's level.
            Assert.Contains("player1BossMixer: axie 1001 Brutus level 10", spar);
            Assert.Contains("player2BossMixer: axie 2001 Kaito's Beast level 10", spar);
            play.Do("press AxieBattleController.EndAndLoadLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
            lock (play.Server.World)
            {
                // Neither spar leaves a record on the server, which is what "without the server"
                // means here.
                Assert.Empty(play.Server.World.Battles);
            }
        }
    }

    // ---- Dojo challenge ----

    [Fact]
    public void DojoChallengeWonTakesTheDojo()
    {
        using (Play play = NewPlay())
        {
            GymObj riverside = Gym(play, "Riverside Dojo");
            lock (play.Server.World)
            {
                // The dojo's master is set to level 1 before sign-in, so that the player's
                // auto-battle can be counted on to win.
                riverside.trainer.level = 1;
            }
            play.SignIn();
            play.Do("press DojoChallengeController.InitializeDojoChallenge");
            play.Do("wait");
            string list = play.Do("screen");
            Assert.Contains("dojoNodePrefab(Clone)#2/dojoNameText: Riverside Dojo", list);
            Assert.Contains("dojoNodePrefab(Clone)#2/ownerNameText: Kaito", list);
            play.Do("press DojoChallengeNodeController#2.SelectGym");
            // The challenge costs 10 badges; the spaces are part of the displayed text.
            Assert.Contains("spendCostText: CHALLENGE         10", play.Do("screen"));
            play.Do("press DojoChallengeController.DisplayAxieSelectionPopup");
            Assert.Contains("dojoAxieSelectNodePrefab(Clone)#1/axieName: Brutus", play.Do("screen"));
            play.Do("press DojoAxieSelectNodeController#1.SelectAxie");
            Assert.Contains("scene Battle", play.Do("wait"));
            Assert.Contains("player2Name: Riverside Dojo", play.Do("screen"));

            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("victoryDojoPanel\n", end);
            Assert.Contains("victoryDojoPanelName: Riverside Dojo", end);
            Assert.Contains("victoryDojoPanelOwnerName: Lunacian", end);
            Assert.Contains("victoryDojoPanelAxieName: Brutus", end);
            // After the win the player picks which axie guards the dojo; index 0 here is Brutus,
            // id 1001, as the trainer check below shows.
            play.Do("press AxieBattleController.SelectMasterAxie 0");
            play.Do("press AxieBattleController.ConfirmMasterAxie");
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));

            AccountWalletObj player = Account(play, "acct-player");
            lock (play.Server.World)
            {
                Assert.Equal("acct-player", riverside.ownerAccount.id);
                Assert.Equal("1001", riverside.trainer.id);
                Assert.Equal(1, Battles(play, World.DojoBattle)[0].Session.result);
                // 25 starting badges less the challenge's 10 leaves 15.
                Assert.Equal(15, Badges(play, player));
            }
        }
    }

    [Fact]
    public void DojoChallengeIsRefusedWithTooFewBadgesALockedDojoOrAtTheDojoLimit()
    {
        using (Play play = NewPlay())
        {
            AccountWalletObj player = Account(play, "acct-player");
            // Five badges are below the challenge's cost of 10.
            SetBadges(play, player, 5);
            play.SignIn();
            play.Do("press DojoChallengeController.InitializeDojoChallenge");
            play.Do("wait");
            play.Do("press DojoChallengeNodeController#2.SelectGym");
            DojoChallengeController dojos = UnityEngine.Object.FindObjectOfType<DojoChallengeController>();
            Assert.False(dojos.challengeButtonGroup.interactable);
            // Pressed even though the button is greyed out, so that the server's own check is
            // reached and shows its refusal.
            play.Do("press AxieLobbyController.InitiateChallengeDojoSolo 1001");
            play.Do("wait");
            Assert.Contains("Not enough Honor Badges", play.Do("screen"));

            SetBadges(play, player, 25);
            lock (play.Server.World)
            {
                // Puts the next allowed challenge 3,600,000 past World.Now, which keeps the dojo
                // locked for the rest of the test.
                Gym(play, "Riverside Dojo").nextChallengeDate = play.Server.World.Now + 3600000L;
            }
            play.Do("press DojoChallengeController.RefreshDojoChallenge");
            play.Do("wait");
            // The same controller found above is checked again; the refresh updates it and does
            // not replace it.
            Assert.False(dojos.challengeButtonGroup.interactable);
            play.Do("press AxieLobbyController.InitiateChallengeDojoSolo 1001");
            play.Do("wait");
            Assert.Contains("This dojo is locked until", play.Do("screen"));

            // Holding three dojos already (Bamboo and two more): the button says so.
            lock (play.Server.World)
            {
                // OccupyGym gives the dojos straight to the player with the named axies as their
                // guards, without a battle.
                play.Server.World.OccupyGym(player, Gym(play, "Stone Dojo"), player.accountAxies.Find(a => a.id == "1002"));
                play.Server.World.OccupyGym(player, Gym(play, "Summit Dojo"), player.accountAxies.Find(a => a.id == "1003"));
            }
            play.Do("press DojoChallengeController.RefreshDojoChallenge");
            play.Do("wait");
            // At the dojo limit the cost text is replaced by "MAXED DOJO", and no challenge is
            // ever recorded.
            Assert.Contains("spendCostText: MAXED DOJO", play.Do("screen"));
            Assert.Empty(Battles(play, World.DojoBattle));
        }
    }

    // ---- Boss raid ----

    [Fact]
    public void BossRaidIsSummonedBeatenAndClaimed()
    {
        using (Play play = NewPlay())
        {
            // acct-raider has reached the stage the raid needs, as the next test shows for the
            // default player, and it starts with the stone and shards a summon takes.
            play.Server.World.PlayerId = "acct-raider";
            play.SignIn();
            play.Do("press BossRaidController.DisplayBossRaidPanel");
            play.Do("wait");
            string lobby = play.Do("screen");
            // 10 raid attempts a week, none used yet.
            Assert.Contains("lobbyView/weeklyAttemptsText: 0/10", lobby);
            play.Do("press BossRaidController.ShowSummonPopup");
            string summon = play.Do("screen");
            Assert.Contains("summonView/bossNameText: Ancient Golem", summon);
            Assert.Contains("summonView/hpText: 50,000 / 50,000", summon);
            play.Do("press BossRaidController.OpenBossRaid");
            play.Do("wait");
            string detail = play.Do("screen");
            Assert.Contains("detailView/ownerNameText: Valka", detail);
            Assert.Contains("detailView/hpText: 50,000 / 50,000", detail);
            Assert.Contains("detailView/battleButton/battleButtonText: BATTLE", detail);
            Assert.DoesNotContain("endedButtonText", detail);
            // One raid of one's own at a time.
            play.Do("press BossRaidController.ShowSummonPopup");
            Assert.Contains("validationText: A summoned raid must expire or be completed first.", play.Do("screen"));
            play.Do("press BossRaidController.CloseSummonPopup");

            play.Do("press BossRaidController.InitiateBossRaidAttack");
            Assert.Contains("scene Battle", play.Do("wait"));
            Assert.Contains("player2Name: Ancient Golem", play.Do("screen"));
            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("bossRaidResultPanel\n", end);
            Assert.Contains("bossRaidResultTitleText: VICTORY", end);
            Assert.Contains("bossRaidResultHpText: RAID HP  0 / 50,000", end);
            // One of the 10 weekly attempts is used, leaving 9.
            Assert.Contains("bossRaidResultAttemptsText: 9 ATTEMPTS REMAINING", end);

            // Back in the lobby the raid opens again, cleared, with its rewards to claim.
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
            string cleared = play.Do("screen");
            Assert.Contains("detailView/endedButton/endedButtonText: CLEARED", cleared);
            Assert.Contains("RaidRankNode_0/damageText: 50,000", cleared);
            play.Do("press BossRaidController.ClaimBossRaidReward");
            play.Do("wait");
            Assert.Contains("obtainedPanel", play.Do("screen"));
            // The MVP claim is refused because this account's rewards are already claimed, which
            // the claimed flag checked below confirms.
            play.Do("press BossRaidController.ClaimBossRaidMvpReward");
            play.Do("wait");
            Assert.Contains("Rewards already claimed.", play.Do("screen"));

            lock (play.Server.World)
            {
                World.BossRaidRecord raid = play.Server.World.BossRaids[0];
                // Every point of the boss's 50,000 HP was taken by this one attack.
                Assert.Equal(50000, raid.TotalDamage());
                Assert.True(raid.Participant("acct-raider").claimed);
                // The gem and shard totals after the claim.
                Assert.Equal(550, Account(play, "acct-raider").gemAmount);
                Assert.Equal(59000, Account(play, "acct-raider").shardAmount);
            }
        }
    }

    [Fact]
    public void BossRaidOpensAtStage500AndASummonNeedsAStoneAndShards()
    {
        using (Play play = NewPlay())
        {
            play.SignIn();
            play.Do("press BossRaidController.DisplayBossRaidPanel");
            play.Do("wait");
            // The default player has not reached the stage the raid needs, so the panel never
            // shows its lobby view.
            Assert.DoesNotContain("BossRaidController/lobbyView", play.Do("screen"));
        }

        using (Play play = NewPlay())
        {
            play.Server.World.PlayerId = "acct-raider";
            AccountWalletObj raider = Account(play, "acct-raider");
            lock (play.Server.World)
            {
                // Without a Summon Stone the summon popup shows a validation message.
                play.Server.World.ItemStack(raider, play.Server.World.ItemBaseByType("SummonStone").id).quantity = 0;
            }
            play.SignIn();
            play.Do("press BossRaidController.DisplayBossRaidPanel");
            play.Do("wait");
            play.Do("press BossRaidController.ShowSummonPopup");
            Assert.Contains("validationText: One Summon Stone is required.", play.Do("screen"));
        }

        using (Play play = NewPlay())
        {
            play.Server.World.PlayerId = "acct-raider";
            lock (play.Server.World)
            {
                // 500 shards are too few to summon.
                Account(play, "acct-raider").shardAmount = 500;
            }
            play.SignIn();
            play.Do("press BossRaidController.DisplayBossRaidPanel");
            play.Do("wait");
            play.Do("press BossRaidController.ShowSummonPopup");
            Assert.Contains("validationText: Not enough Shards.", play.Do("screen"));
            // Pressing open despite the validation message must not create a raid.
            play.Do("press BossRaidController.OpenBossRaid");
            play.Do("wait");
            lock (play.Server.World)
            {
                Assert.Empty(play.Server.World.BossRaids);
            }
        }
    }

    // ---- In the battle ----

    [Fact]
    public void InBattleThePlayerSwapsGemsCastsASkillAndSetsTheSpeed()
    {
        using (Play play = NewPlay())
        {
            play.SignIn();
            StartStage(play, 3);
            Assert.Contains("scene Battle", play.Do("wait"));
            BattleState battle = UnityEngine.Object.FindObjectOfType<BattleState>();

            // The player's own moves: a gem tapped, then its neighbour, until an axie's skill is ready and cast.
            bool cast = false;
            int swaps = 0;
            // Stops when a skill has been cast, after 40 turns, or when AwaitTurn reports the
            // battle over.
            for (int turn = 0; turn < 40 && !cast && AwaitTurn(play); turn++)
            {
                int axie = battle.player1.axies.IndexOf(battle.currentAxie);
                if (battle.currentAxie.skillReady)
                {
                    // Copies the resources, so that the skill's cost can be seen by comparing the
                    // sums of the first three.
                    int[] before = (int[])battle.player1.resources.Clone();
                    play.Do("press SkillCastController#" + (axie + 1) + ".CastSkill");
                    play.Do("frames 2");
                    // Counts the casts; exactly one after this single press.
                    Assert.Equal(1, battle.player1.playerUseSkill);
                    Assert.True(battle.player1.resources[0] + battle.player1.resources[1] + battle.player1.resources[2] < before[0] + before[1] + before[2]);
                    cast = true;
                }
                else
                {
                    int[] move = FindMove(battle.board);
                    TapMove(play, move);
                    // Input switches off as soon as the second gem is tapped, so the swap counts
                    // as the player's move.
                    Assert.False(battle.player1.inputController.IsActive());
                    swaps++;
                }
            }
            Assert.True(cast);
            Assert.True(swaps > 0);
            // Each allowed swap lines up at least three gems, so the four match counters together
            // must reach at least three per swap.
            Assert.True(battle.player1.playerMatchMoon + battle.player1.playerMatchStar + battle.player1.playerMatchSun + battle.player1.playerMatchPower >= 3 * swaps);

            // An axie's details, and the game modes of the battle.
            play.Do("press SkillCastController#1.DisplayPopupInfo");
            Assert.Contains("damageText: " + battle.player1.axies[0].damagePower, play.Do("screen"));
            play.Do("press AxieBattleUIController.DisplayGameModePopup");
            Assert.True(UnityEngine.Object.FindObjectOfType<AxieBattleUIController>().gameModePopupRoot.activeSelf);
            play.Do("press AxieBattleUIController.HideGameModePopup");

            // Blitz: the battle's waits halve, and the speed setting keeps it once reloaded.
            play.Do("press AxieBattleController.ToggleBlitzMode");
            // Blitz halves the short event wait from 0.5 to 0.25 seconds.
            Assert.Equal(0.25f, TimerConstants.SHORT_BATTLE_EVENT_DURATION);
            play.Do("press SpeedController.Reload");
            // Reloading the speed setting keeps the halved value, and toggling blitz off brings
            // back 0.5.
            Assert.Equal(0.25f, TimerConstants.SHORT_BATTLE_EVENT_DURATION);
            play.Do("press AxieBattleController.ToggleBlitzMode");
            Assert.Equal(0.5f, TimerConstants.SHORT_BATTLE_EVENT_DURATION);

            play.Do("press AxieBattleController.ToggleAutoBattle");
            Assert.Contains("victoryStageText: Stage 3", Fight(play));
        }
    }

    [Fact]
    public void BattleEndsWhenItsTimeRunsOut()
    {
        using (Play play = NewPlay())
        {
            // The server's clock runs behind, so the session it opens expires a few seconds from now.
            lock (play.Server.World)
            {
                // The clock reads 1,200,000 − 8,000 = 1,192,000 ms behind real time, so the
                // session the server opens counts as almost used up.
                play.Server.World.Clock = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 20L * 60 * 1000 + 8000;
            }
            play.SignIn();
            StartStage(play, 3);
            Assert.Contains("scene Battle", play.Do("wait"));
            // The timer shows fewer than ten seconds left.
            Assert.Contains("timerText: 00:0", play.Do("screen"));
            string screen = "";
            // At most 400 rounds of 25 ms real time, about 10 seconds, to outlast the 8 seconds
            // the session has left. Real time is needed because the server's clock follows the
            // wall clock, not the game frames.
            for (int i = 0; i < 400 && !screen.Contains("expiredPanel"); i++)
            {
                System.Threading.Thread.Sleep(25);
                play.Do("frames 1");
                screen = play.Do("screen");
            }
            Assert.Contains("AxieBattleUIController/expiredPanel\n", screen);
            Assert.Contains("AxieBattleUIController/endGamePanel\n", screen);
            // Once the battle has run out of time, the player's input is switched off.
            Assert.False(UnityEngine.Object.FindObjectOfType<BattleState>().player1.inputController.IsActive());
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
        }
    }

    // ---- The rules of the battle ----

    // A spar battle (no server in the way), on the player's turn with the board settled.
    static BattleState SparOnMyTurn(Play play)
    {
        play.SignIn();
        play.Do("press AxieLobbyController.InitiateSparArena");
        play.Do("wait");
        BattleState battle = UnityEngine.Object.FindObjectOfType<BattleState>();
        // The loop body is empty: the condition does the waiting, and stops after 10 turns, at the
        // end of the battle, or once the player's side is the current one.
        for (int turn = 0; turn < 10 && AwaitTurn(play) && battle.currentPlayer != battle.player1; turn++)
        {
        }
        // Fails the test if the battle ended before the player's turn came.
        Assert.True(AwaitTurn(play));
        return battle;
    }

    // Runs frames until the battle's queue of events is worked through.
    static void Settle(Play play, BattleState battle)
    {
        AxieBattleController controller = UnityEngine.Object.FindObjectOfType<AxieBattleController>();
        // eventQueue is a private field, read by reflection; if it is renamed, GetField gives null
        // and the GetValue call throws.
        System.Collections.ICollection queue = (System.Collections.ICollection)typeof(AxieBattleController)
            .GetField("eventQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(controller);
        // Gives up after 400 frames (100 game seconds) even if events keep coming.
        for (int i = 0; i < 400 && queue.Count > 0; i++)
        {
            play.Do("frames 1");
        }
    }

    [Fact]
    public void ABattleActionBreaksTheShieldThenDamagesStealsHealsShieldsAndMovesResources()
    {
        using (Play play = NewPlay())
        {
            BattleState battle = SparOnMyTurn(play);
            PlayerState me = battle.player1;
            PlayerState enemy = battle.player2;
            // Fixed numbers on both sides, so every effect of the action can be worked out
            // exactly.
            enemy.currentHealth = 5000;
            enemy.currentShield = 600;
            enemy.totalDefenseFactor = 0.5f;
            enemy.resources = new[] { 5, 5, 5 };
            // 1000 below the maximum, so that the 150 heal from the steal and the 100 heal both
            // fit.
            me.currentHealth = me.maxHealth - 1000;
            me.currentShield = 0;
            me.resources = new[] { 0, 0, 0 };

            BattleActionResult action = new BattleActionResult();
            action.breakShieldFactor = 0.5f;
            action.attackDamage = 1000;
            action.stealHealthDamage = 200;
            action.stealHealthHeal = 150;
            action.healAmount = 100;
            action.shieldAmount = 250;
            action.gainResources = new BoardModifier(2, 0, 0, 0);
            action.stealResourcesReduce.Add(new BoardModifier(3, 0, 0, 0));
            action.stealResourcesGain.Add(new BoardModifier(3, 0, 0, 0));
            action.destroyResources = new BoardModifier(0, 1, 0, 0);
            // With shouldTrigger off, only the action's own effects are applied, which keeps the
            // totals below exact.
            action.shouldTrigger = false;
            BattleEventHelper.EnqueueEvent(new BattleActionEvent(action));
            Settle(play, battle);

            // Half the shield broken (300 left); the defence takes off up to that shield (300 of 1000), the shield the
            // next 300, the health the rest; the stolen 200 hits health and heals the thief by at most 150.
            Assert.Equal(0, enemy.currentShield);
            // 1000 − 300 − 300 = 400 reaches the health, then the stolen 200: 5000 − 400 − 200 =
            // 4400.
            Assert.Equal(5000 - 400 - 200, enemy.currentHealth);
            Assert.Equal(me.maxHealth - 1000 + 150 + 100, me.currentHealth);
            Assert.Equal(250, me.currentShield);
            // 2 gained plus 3 stolen makes 5 moon, and the enemy loses the 3 taken plus 1 star
            // destroyed.
            Assert.Equal(new[] { 2 + 3, 0, 0 }, me.resources);
            Assert.Equal(new[] { 5 - 3, 5 - 1, 5 }, enemy.resources);

            // Heal and shield stop at their maximum; a steal takes no more than the enemy has; a dodged hit does nothing.
            BattleActionResult more = new BattleActionResult();
            more.healAmount = 5000;
            more.shieldAmount = me.maxShield * 2;
            more.attackDamage = 900;
            more.isDodged = true;
            more.stealResourcesReduce.Add(new BoardModifier(9, 0, 0, 0));
            more.stealResourcesGain.Add(new BoardModifier(9, 0, 0, 0));
            more.shouldTrigger = false;
            BattleEventHelper.EnqueueEvent(new BattleActionEvent(more));
            Settle(play, battle);
            Assert.Equal(me.maxHealth, me.currentHealth);
            Assert.Equal(me.maxShield, me.currentShield);
            // The dodged 900 leaves the enemy at the 4400 from before.
            Assert.Equal(4400, enemy.currentHealth);
            Assert.Equal(1, enemy.playerDodge);
            // The steal asks for 9 but the enemy holds only 2, so the player goes from 5 to 7 and
            // the enemy to 0.
            Assert.Equal(new[] { 7, 0, 0 }, me.resources);
            Assert.Equal(0, enemy.resources[0]);

            // A Bloodmoon round halves the maximum health: the shield's cap follows the new maximum.
            me.SetMaxHealthFactor(0.5f);
            // The cap is maxHealth × 0.5, rounded to a whole number, and the shield that was full
            // is cut down to it.
            Assert.Equal(UnityEngine.Mathf.RoundToInt(me.maxHealth * 0.5f), me.maxShield);
            Assert.Equal(me.maxShield, me.currentShield);

            // A blow through the rest of the health ends the battle.
            BattleActionResult last = new BattleActionResult();
            // 10,000 is far more than the 4400 left, so health stops at 0 rather than going below
            // it.
            last.attackDamage = 10000;
            last.shouldTrigger = false;
            BattleEventHelper.EnqueueEvent(new BattleActionEvent(last));
            Settle(play, battle);
            Assert.Equal(0, enemy.currentHealth);
            Assert.Contains("AxieBattleUIController/sparEndPanel\n", play.Do("screen"));
        }
    }

    [Fact]
    public void TurnsFollowSpeedRoundsRaiseTheDamageTriggersFireOncePerTurnAndTheLogKeepsEveryTurn()
    {
        using (Play play = NewPlay())
        {
            BattleState battle = SparOnMyTurn(play);

            // The fastest axie first; equal speeds by axie id.
            for (int i = 1; i < battle.turnSequence.Count; i++)
            {
                AxieState before = battle.turnSequence[i - 1];
                AxieState after = battle.turnSequence[i];
                // Equal speeds are ordered by axie id read as a number, so id 9 sorts before id
                // 10.
                Assert.True(before.finalSpeed > after.finalSpeed
                    || before.finalSpeed == after.finalSpeed && int.Parse(before.axie.id) <= int.Parse(after.axie.id));
            }
            // The axie whose turn it is has to be the one at turnSequenceIndex, and the current
            // player has to be that axie's owner.
            Assert.Same(battle.turnSequence[battle.turnSequenceIndex], battle.currentAxie);
            Assert.Same(battle.currentAxie.playerState, battle.currentPlayer);

            // A trigger on receiving damage: the parts listening to it fire, once each in a turn.
            PlayerState enemy = battle.player2;
            int listening = 0;
            foreach (AxieState axie in enemy.axies)
            {
                foreach (Part part in axie.axie.parts)
                {
                    foreach (TriggerSkillEffectBase effect in part.GetAxieSkillBase(false).triggerEffects)
                    {
                        // Adds up the rounded factor of every ReceiveDamage trigger whose effect
                        // is GainSun on the enemy's parts, giving the sun the trigger should add.
                        listening += effect.triggerEventType == TriggerEventType.ReceiveDamage && effect.triggerEffectType == ActiveSkillEffectType.GainSun ? Mathf.RoundToInt(effect.factor) : 0;
                    }
                }
            }
            Assert.True(listening > 0);
            // Index 2 of resources holds sun.
            int sun = enemy.resources[2];
            BattleEventHelper.EnqueueEvent(new TriggerEvent(TriggerEventType.ReceiveDamage, enemy, battle.player1));
            Settle(play, battle);
            Assert.Equal(sun + listening, enemy.resources[2]);
            // The same trigger a second time in the same turn leaves the sun unchanged.
            BattleEventHelper.EnqueueEvent(new TriggerEvent(TriggerEventType.ReceiveDamage, enemy, battle.player1));
            Settle(play, battle);
            Assert.Equal(sun + listening, enemy.resources[2]);

            // Combos add up within a turn; the best streak is kept.
            battle.ResetComboCounter();
            // 3 + 2 = 5, added within one turn after the reset.
            BattleEventHelper.EnqueueEvent(new AddComboEvent(3));
            BattleEventHelper.EnqueueEvent(new AddComboEvent(2));
            Settle(play, battle);
            Assert.Equal(5, battle.comboCounter);
            Assert.True(battle.currentPlayer.playerComboStreak >= 5);

            // Played on: each new round raises the damage by a quarter, and the log holds every finished turn in order.
            play.Do("press AxieBattleController.ToggleAutoBattle");
            // Plays in steps of 50 frames until round 3, the end of the battle, or 6000 frames.
            for (int i = 0; i < 6000 && battle.roundCount < 3 && !battle.board.isEnded; i += 50)
            {
                play.Do("frames 50");
            }
            Assert.Equal(3, battle.roundCount);
            // Each round adds a quarter: 1.0 in round 1, 1.25 in round 2, 1.5 in round 3.
            Assert.Equal(1.5f, battle.damageModifier);
            Assert.Contains("damageModifierText: 150%", play.Do("screen"));
            BattleStateHeader log = battle.ConvertToStateData();
            // Reaching round 3 means two full rounds were played, so at least two turns per axie
            // in the order.
            Assert.True(log.turns.Count >= 2 * battle.turnSequence.Count);
            for (int i = 0; i < log.turns.Count; i++)
            {
                TurnStateLog turn = log.turns[i];
                Assert.Equal(i, turn.turnCount);
                Assert.Equal(battle.turnSequence[turn.axieTurn].playerState.playerIndex, turn.playerTurn);
                if (i > 0)
                {
                    // Each turn starts from the first summary value the turn before ended on, for
                    // both players.
                    Assert.Equal(log.turns[i - 1].player1EndSummary[0], turn.player1StartSummary[0]);
                    Assert.Equal(log.turns[i - 1].player2EndSummary[0], turn.player2StartSummary[0]);
                }
            }
        }
    }

    [Fact]
    public void TheAiPlaysTheMoveItsConfigValuesMost()
    {
        using (Play play = NewPlay())
        {
            // The team's AI config: power gems only (High), nothing for moon, star and sun, a skill at random.
            lock (play.Server.World)
            {
                // The config string is given to each of the three axies.
                play.Server.World.Player.accountTeams.Find(t => t.id == "team-player-1").configs = "0:0:0:3:2,0:0:0:3:2,0:0:0:3:2";
            }
            BattleState battle = SparOnMyTurn(play);
            BoardState board = battle.board;
            // Stripes of moon, star and sun with no line of three, and three power gems where one swap lines them up.
            AxieGemType[] stripes = { AxieGemType.Moon, AxieGemType.Star, AxieGemType.Sun };
            foreach (GemState gem in board.gems)
            {
                int x = gem.gemObject.xPos;
                int y = gem.gemObject.yPos;
                // (x + 2y) % 3 moves one type along for each step in x and two for each step in y,
                // so neither a row nor a column ever has three of one type: (0,0) Moon, (1,0)
                // Star, (2,0) Sun, (0,1) Sun, (0,2) Star.
                gem.gemObject.gemType = stripes[(x + 2 * y) % 3];
            }
            foreach (GemState gem in board.gems)
            {
                int x = gem.gemObject.xPos;
                // Power gems at x = 0, 1 and 3 in row 5; swapping the gems at x 2 and 3 makes x 0,
                // 1 and 2 power, a line of three.
                if (gem.gemObject.yPos == 5 && (x == 0 || x == 1 || x == 3))
                {
                    gem.gemObject.gemType = AxieGemType.Power;
                }
            }
            Assert.True(board.CheckValidMove(2, 5, 3, 5));
            // The skill ready, and the turn's one roll for it coming out "not now" (a seed whose first roll is 0).
            battle.player1.resources[0] = battle.player1.resources[1] = battle.player1.resources[2] = 99;
            battle.player1.RefreshSkillReady();
            Assert.True(battle.currentAxie.skillReady);
            int seed = 0;
            do
            {
                // Tries seeds from 1 upward until the first Range(0, 2), which gives 0 or 1, comes
                // out 0.
                UnityEngine.Random.InitState(++seed);
            } while (UnityEngine.Random.Range(0, 2) != 0);
            // Sets the found seed again, because the search used up its first roll; the AI's roll
            // is then that first 0.
            UnityEngine.Random.InitState(seed);

            play.Do("press AxieBattleController.ToggleAutoBattle");
            play.Do("frames 1");
            AxieBattleInputController ai = battle.player1.inputController;
            Assert.True(ai.isFoundMove);
            int[] chosen = { ai.fromGem.gemObject.xPos, ai.fromGem.gemObject.yPos, ai.targetGem.gemObject.xPos, ai.targetGem.gemObject.yPos };
            // The swap may be chosen in either direction, so either gem may be the first.
            Assert.True(chosen[0] == 2 && chosen[2] == 3 || chosen[0] == 3 && chosen[2] == 2);
            Assert.Equal(5, chosen[1]);
            Assert.Equal(5, chosen[3]);
            // The skill is not rolled for again in the same turn: the move is played, and no skill cast.
            for (int i = 0; i < 40 && ai.IsActive(); i++)
            {
                play.Do("frames 1");
            }
            // Four more frames let the swap's matches be counted before the checks.
            play.Do("frames 4");
            Assert.Equal(0, battle.player1.playerUseSkill);
            Assert.True(battle.player1.playerMatchPower >= 3);
        }
    }
}
