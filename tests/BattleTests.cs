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

    // ---- Wild hunt ----

    [Fact]
    public void WildHuntStageIsWonAndPaysTheTeam()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#11.SelectStage");
            string popup = play.Do("screen");
            Assert.Contains("stageName: STAGE 11", popup);
            Assert.Contains("expAmount: 220", popup);
            Assert.Contains("shardAmount: 110", popup);

            play.Do("press AxieStageSelectController.InitiateBattle");
            string battle = play.Do("wait");
            Assert.Contains("scene Battle", battle);
            Assert.Contains("player2Name: Wild Hunt Stage 11", play.Do("screen"));

            play.Do("press AxieBattleController.ToggleAutoBattle");
            string end = Fight(play);
            Assert.Contains("AxieBattleUIController/victoryPanel\n", end);
            Assert.Contains("victoryStageText: Stage 11", end);
            Assert.Contains("expGainRewardText: 220", end);
            Assert.Contains("shardGainRewardText: 110", end);
            Assert.Contains("expBarTexts[0]: 220/1200", end);

            AccountWalletObj player = Account(play, "acct-player");
            lock (play.Server.World)
            {
                Assert.Equal(11, player.AccountStat.latestStageCleared);
                Assert.Equal(25410, player.shardAmount);
                Assert.Equal(1, player.AccountStat.dailyEnergyCount);
                Assert.Equal(220, player.accountAxies.Find(a => a.id == "1001").exp);
                Assert.Equal(1, Battles(play, World.WildHuntBattle)[0].Session.result);
            }

            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
            string lobby = play.Do("screen");
            Assert.Contains("shardCount: 25410", lobby);
            Assert.Contains("energyCount: 19/20", lobby);
        }
    }

    [Fact]
    public void WildHuntNextStageRetryAndForfeit()
    {
        using (Play play = new Play())
        {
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
                Assert.Equal(3, battles.Count);
                Assert.Equal(new[] { "Ended", "Ended", "Ended" }, battles.ConvertAll(b => b.Session.status).ToArray());
                Assert.Equal(new[] { 1, 0, 0 }, battles.ConvertAll(b => b.Session.result).ToArray());
                Assert.Equal(10, Account(play, "acct-player").AccountStat.latestStageCleared);
            }
        }
    }

    [Fact]
    public void WildHuntWithAMultiplierAsksFirstAndAutoRetries()
    {
        using (Play play = new Play())
        {
            lock (play.Server.World)
            {
                play.Server.World.Player.AccountStat.autoBattlePremiumEnabled = 1;
            }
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
                Assert.Equal(battles[0].Session.battleSessionStageId, battles[1].Session.battleSessionStageId);
            }
        }
    }
}
