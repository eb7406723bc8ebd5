// The battles, as a player plays them from the lobby: wild hunt stages, the ranked and spar arena, dojo challenges and
// spars, the boss raid, the controls in a battle, and the rules the client-side battle is played by.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleTests
{
    static Xunit.Abstractions.ITestOutputHelper Out;
    public BattleTests(Xunit.Abstractions.ITestOutputHelper output) { Out = output; }

    // ---- The player's hands ----

    // The game on a fast clock of a quarter second a frame, the physics stepping once a frame (the falling gems are swept,
    // so they land the same).
    static Play NewPlay()
    {
        Play play = new Play("--frame", "0.25");
        Time.fixedDeltaTime = 0.25f;
        return play;
    }

    // Plays on until the battle's end screen shows (the player's side in auto-battle if it was switched on), and returns it.
    static string Fight(Play play, int limitFrames = 8000)
    {
        string screen = "";
        for (int frames = 0; frames < limitFrames; frames += 50)
        {
            play.Do("frames 50");
            screen = play.Do("screen");
            if (screen.Contains("/endGamePanel\n") || !screen.StartsWith("scene Battle", StringComparison.Ordinal))
            {
                play.Do("wait 1");
                string end = play.Do("screen");
                Out.WriteLine(screen + "\n-----\n" + end);
                return end;
            }
        }
        Out.WriteLine("LIMIT\n" + screen);
        return screen;
    }

    // Frames until it is the player's turn with the board settled (true), or the battle is over (false).
    static bool AwaitTurn(Play play, int limitFrames = 3000)
    {
        for (int frames = 0; frames < limitFrames; frames++)
        {
            BattleState battle = UnityEngine.Object.FindObjectOfType<BattleState>();
            if (battle == null || battle.board.isEnded)
            {
                return false;
            }
            if (battle.player1.inputController.IsActive() && !battle.board.isAnimating)
            {
                return true;
            }
            play.Do("frames 1");
        }
        return false;
    }

    // A swap the board allows, as the player sees it: the gem at (x, y) and its right or upper neighbour.
    static int[] FindMove(BoardState board)
    {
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
        return null;
    }

    // Taps a gem and then the neighbour it swaps with.
    static void TapMove(Play play, int[] move)
    {
        play.Do("tap " + move[0] + " " + move[1]);
        play.Do("tap " + move[2] + " " + move[3]);
    }

    static AccountWalletObj Account(Play play, string id)
    {
        lock (play.Server.World)
        {
            return play.Server.World.Account(id);
        }
    }

    static List<World.BattleRecord> Battles(Play play, string kind)
    {
        lock (play.Server.World)
        {
            List<World.BattleRecord> battles = new List<World.BattleRecord>();
            foreach (World.BattleRecord battle in play.Server.World.Battles.Values)
            {
                if (battle.Kind == kind)
                {
                    battles.Add(battle);
                }
            }
            battles.Sort((a, b) => a.Session.startDate.CompareTo(b.Session.startDate));
            return battles;
        }
    }

    static int Badges(Play play, AccountWalletObj account)
    {
        lock (play.Server.World)
        {
            AccountItemObj stack = play.Server.World.ItemStack(account, play.Server.World.ItemBaseByType("AuthBadge").id);
            return stack != null ? stack.quantity : 0;
        }
    }

    static void StartStage(Play play, int stageNo)
    {
        play.Do("press AxieStageSelectController.DisplayStageSelect");
        play.Do("press AxieStageNodeController#" + stageNo + ".SelectStage");
        play.Do("press AxieStageSelectController.InitiateBattle");
    }

    static GymObj Gym(Play play, string name)
    {
        lock (play.Server.World)
        {
            return play.Server.World.Gyms.Find(g => g.name == name);
        }
    }

    static void SetBadges(Play play, AccountWalletObj account, int quantity)
    {
        lock (play.Server.World)
        {
            play.Server.World.ItemStack(account, play.Server.World.ItemBaseByType("AuthBadge").id).quantity = quantity;
        }
    }

    // ---- Wild hunt ----

    [Fact]
    public void WildHuntNewStageIsWonAndLevelsTheTeam()
    {
        using (Play play = NewPlay())
        {
            lock (play.Server.World)
            {
                play.Server.World.Player.AccountStat.latestStageCleared = 2;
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
            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("AxieBattleUIController/victoryPanel\n", end);
            Assert.Contains("victoryStageText: Stage 3", end);
            Assert.Contains("expGainRewardText: 60", end);
            Assert.Contains("shardGainRewardText: 30", end);
            Assert.Contains("expBarTexts[0]: 60/1200", end);
            Assert.Contains("axieLevelTexts[2]: 11", end);
            Assert.Contains("expBarTexts[2]: 10/1100", end);

            lock (play.Server.World)
            {
                AccountWalletObj player = play.Server.World.Player;
                Assert.Equal(3, player.AccountStat.latestStageCleared);
                Assert.Equal(1, player.AccountStat.dailyEnergyCount);
                Axie thorn = player.accountAxies.Find(a => a.id == "1003");
                Assert.Equal(11, thorn.level);
                Assert.Equal(10, thorn.exp);
            }
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
            string lobby = play.Do("screen");
            Assert.Contains("shardCount: 25330", lobby);
            Assert.Contains("energyCount: 19/20", lobby);
            Assert.Contains("axieMixers[2]: axie 1003 Thorn level 11", lobby);
        }
    }

    [Fact]
    public void WildHuntNextStageRetryAndForfeit()
    {
        using (Play play = NewPlay())
        {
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
            play.Do("press AxieBattleController.AttemptEndAndRetry");
            Assert.Contains("scene Battle", play.Do("wait"));
            Assert.Contains("player2Name: Wild Hunt Stage 11", play.Do("screen"));
            play.Do("press AxieBattleController.EndAndLoadLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));

            List<World.BattleRecord> battles = Battles(play, World.WildHuntBattle);
            lock (play.Server.World)
            {
                Assert.Equal(new[] { "Ended", "Ended", "Ended" }, battles.ConvertAll(b => b.Session.status).ToArray());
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
            play.Do("press AxieStageSelectController.AddAutoRetry");
            play.Do("press AxieStageSelectController.AddAutoRetry");
            Assert.Contains("autoText: 2", play.Do("screen"));
            play.Do("press AxieStageSelectController.InitiateBattle");
            string ask = play.Do("screen");
            Assert.Contains("confirmationPanel", ask);
            Assert.Contains("popupText: Battle with Multiplier x2?", ask);
            play.Do("press ConfirmationController.ConfirmYes");
            Assert.Contains("scene Battle", play.Do("wait"));

            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("rewardText: REWARDS (x2)", end);
            Assert.Contains("expGainRewardText: 360", end);
            Assert.Contains("shardGainRewardText: 180", end);

            // Auto-retry: the end screen counts down, then the same stage starts again on its own.
            play.Do("press AxieBattleController.ToggleAutoRetry");
            Assert.Contains("wildHuntVictoryAutoText: 10", play.Do("screen"));
            play.Do("frames 60");
            Assert.Contains("scene Battle", play.Do("wait"));
            List<World.BattleRecord> battles = Battles(play, World.WildHuntBattle);
            lock (play.Server.World)
            {
                Assert.Equal(2, battles.Count);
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
                play.Server.World.Player.AccountStat.lastLoginDate = play.Server.World.Now;
            }
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#3.SelectStage");
            play.Do("press AxieStageSelectController.InitiateBattle");
            Assert.Contains("popupText: Proceed with no Rewards?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            Assert.Contains("scene Battle", play.Do("wait"));
            play.Do("press AxieBattleController.ToggleAutoBattle");
            Assert.Contains("victoryStageText: Stage 3", Fight(play));
            lock (play.Server.World)
            {
                    World.BattleRecord battle = Battles(play, World.WildHuntBattle)[0];
                Assert.Equal(0, battle.Session.hasEnergy);
                Assert.Equal(0, battle.Session.expReward);
                Assert.Equal(25300, play.Server.World.Player.shardAmount);
                Assert.Equal(0, play.Server.World.Player.accountAxies.Find(a => a.id == "1001").exp);
            }
        }

        using (Play play = NewPlay())
        {
            lock (play.Server.World)
            {
                play.Server.World.Player.accountTeams.Find(t => t.id == "team-player-1").axieIds = "1001,1002,9999";
            }
            play.SignIn();
            StartStage(play, 3);
            play.Do("wait");
            string refused = play.Do("screen");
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
            Assert.Contains("arenaLimitText: 0/10", select);
            Assert.Contains("arenaPointText: 1200", select);
            play.Do("press ArenaModeSelectController.InitiateBattle");
            Assert.Contains("scene Battle", play.Do("wait"));
            World.BattleRecord battle = Battles(play, World.ArenaBattle)[0];
            string defender = Account(play, battle.DefenderId).nickname;
            Assert.Contains("player2Name: " + defender, play.Do("screen"));

            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            AccountWalletObj player = Account(play, "acct-player");
            lock (play.Server.World)
            {
                Assert.Equal("Ended", battle.Session.status);
                string outcome = battle.Session.result == 1 ? "arenaVictory" : "arenaDefeat";
                Assert.Contains(outcome + "Panel/" + outcome + "OffTeamPointText: " + player.ArenaProfile.arenaPoints, end);
                Assert.Contains(outcome + "Panel/" + outcome + "OffTeamPlayerNameText: Lunacian", end);
                Assert.Equal(battle.Session.result == 1 ? 1210 : 1190, player.ArenaProfile.arenaPoints);
                Assert.Equal(24, Badges(play, player));
                // The battle log the client sent: its players and every turn it played.
                BattleStateHeader log = JsonUtility.FromJson<BattleStateHeader>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(battle.BattleData)));
                Assert.Equal("Arena", log.type);
                Assert.NotEmpty(log.turns);
                Assert.Equal(6, log.turnSequence.Length);
            }

            // Auto-retry: the next ranked battle starts on its own after the countdown.
            play.Do("press AxieBattleController.ToggleAutoRetry");
            play.Do("frames 60");
            Assert.Contains("scene Battle", play.Do("wait"));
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
            Assert.False(arena.rankedBattleButtonGroup.interactable);
            play.Do("press ArenaModeSelectController.InitiateBattle");
            play.Do("wait");
            Assert.Contains("Not enough Honor Badges", play.Do("screen"));

            lock (play.Server.World)
            {
                play.Server.World.Player.accountTeams.Find(t => t.id == "team-player-1").axieIds = "1001,1002,9999";
            }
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
            Assert.Contains("AxieBattleUIController/sparEndPanel\n", Fight(play));
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));

            // The dojo's spar: one axie against its master, held to the dojo's level.
            play.Do("press DojoChallengeController.InitializeDojoChallenge");
            play.Do("wait");
            play.Do("press DojoChallengeNodeController#2.SelectGym");
            play.Do("press AxieLobbyController.InitiateSparDojo");
            play.Do("press DojoAxieSelectNodeController#1.SelectAxie");
            Assert.Contains("scene Battle", play.Do("wait"));
            string spar = play.Do("screen");
            Assert.Contains("player2Name: Riverside Dojo", spar);
            Assert.Contains("player1BossMixer: axie 1001 Brutus level 10", spar);
            Assert.Contains("player2BossMixer: axie 2001 Kaito's Beast level 10", spar);
            play.Do("press AxieBattleController.ToggleAutoBattle");
            Assert.Contains("AxieBattleUIController/sparEndPanel\n", Fight(play));
            lock (play.Server.World)
            {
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
                riverside.trainer.level = 1;
            }
            play.SignIn();
            play.Do("press DojoChallengeController.InitializeDojoChallenge");
            play.Do("wait");
            string list = play.Do("screen");
            Assert.Contains("dojoNodePrefab(Clone)#2/dojoNameText: Riverside Dojo", list);
            Assert.Contains("dojoNodePrefab(Clone)#2/ownerNameText: Kaito", list);
            play.Do("press DojoChallengeNodeController#2.SelectGym");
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
            SetBadges(play, player, 5);
            play.SignIn();
            play.Do("press DojoChallengeController.InitializeDojoChallenge");
            play.Do("wait");
            play.Do("press DojoChallengeNodeController#2.SelectGym");
            DojoChallengeController dojos = UnityEngine.Object.FindObjectOfType<DojoChallengeController>();
            Assert.False(dojos.challengeButtonGroup.interactable);
            play.Do("press AxieLobbyController.InitiateChallengeDojoSolo 1001");
            play.Do("wait");
            Assert.Contains("Not enough Honor Badges", play.Do("screen"));

            SetBadges(play, player, 25);
            lock (play.Server.World)
            {
                Gym(play, "Riverside Dojo").nextChallengeDate = play.Server.World.Now + 3600000L;
            }
            play.Do("press DojoChallengeController.RefreshDojoChallenge");
            play.Do("wait");
            Assert.False(dojos.challengeButtonGroup.interactable);
            play.Do("press AxieLobbyController.InitiateChallengeDojoSolo 1001");
            play.Do("wait");
            Assert.Contains("This dojo is locked until", play.Do("screen"));

            // Holding three dojos already (Bamboo and two more): the button says so.
            lock (play.Server.World)
            {
                play.Server.World.OccupyGym(player, Gym(play, "Stone Dojo"), player.accountAxies.Find(a => a.id == "1002"));
                play.Server.World.OccupyGym(player, Gym(play, "Summit Dojo"), player.accountAxies.Find(a => a.id == "1003"));
            }
            play.Do("press DojoChallengeController.RefreshDojoChallenge");
            play.Do("wait");
            Assert.Contains("spendCostText: MAXED DOJO", play.Do("screen"));
            Assert.Empty(Battles(play, World.DojoBattle));
        }
    }
}
