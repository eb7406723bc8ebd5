// The leaderboard jobs of the Lobby (wild hunt stage, hunter, arena, dojo, wild explore, valor, airdrop) and the arena
// history, against the seeded accounts.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class LeaderboardTests
{
    // The board's button in the lobby's board chooser; the screen once the board is in.
    static string Open(Play play, string button)
    {
        // The chooser is opened and its panel checked first, so the board button is pressed from
        // inside the chooser. The trailing "\n" makes the assertion match the panel node itself
        // rather than one of its children.
        play.Do("press LeaderboardSelectController.DisplayLeaderboardSelect");
        Assert.Contains("Lobby/LeaderboardSelectController/leaderboardSelectPanel\n", play.Do("screen"));
        play.Do("press AxieLobbyController." + button);
        // "wait" lets the board's answer arrive before the screen is read; without it the returned
        // screen could show the lobby from before the board loaded.
        play.Do("wait");
        return play.Do("screen");
    }

    // The arena history's button (on the arena panel); the screen once the history is in.
    static string OpenHistory(Play play)
    {
        play.Do("press AxieLobbyController.InitiateGetArenaHistory");
        play.Do("wait");
        return play.Do("screen");
    }

    // The board's rows as the player reads them ("rank nickname figure"), and its self row last ("self: ...").
    static List<string> Rows(string screen, string controller, string figure)
    {
        List<string> rows = new List<string>();
        // The two leading spaces are part of every pattern built from root, so a screen line only
        // matches if it carries them before "Lobby/".
        string root = "  Lobby/" + controller + "/";
        // Each row is a clone under leaderboardContentRoot. Group 1 is the optional "#n" that
        // later clones carry, and group 2 is the nickname. Matches come back in screen order, so
        // the list keeps the board's display order.
        foreach (Match node in Regex.Matches(screen, Regex.Escape(root) + @"leaderboardRoot/leaderboardContentRoot/\w+\(Clone\)(#\d+)?/nicknameText: (.*)\n"))
        {
            // Cutting just after the slash before "nicknameText" leaves the row's own node path,
            // for example "  Lobby/X/leaderboardRoot/leaderboardContentRoot/Y(Clone)#2/". The
            // rankText and figure lookups then stay inside the same row.
            string path = node.Value.Substring(0, node.Value.IndexOf("/nicknameText", StringComparison.Ordinal) + 1);
            rows.Add(Text(screen, path + "rankText") + " " + node.Groups[2].Value + " " + Text(screen, path + figure));
        }
        // selfNode sits beside leaderboardContentRoot, so the row pattern never picks it up. It is
        // appended exactly once, last, even when the board has no rows at all.
        string self = root + "leaderboardRoot/selfNode/";
        rows.Add("self: " + Text(screen, self + "rankText") + " " + Text(screen, self + "nicknameText") + " " + Text(screen, self + figure));
        return rows;
    }

    /// <summary>
    /// Returns the text after the first "path: " up to the line's end, or "-" when no such node is
    /// on screen. An absent figure therefore reads as "-" in a row, as in the valor board's fourth
    /// gem reward.
    /// </summary>
    static string Text(string screen, string path)
    {
        Match text = Regex.Match(screen, Regex.Escape(path) + ": (.*)\n");
        return text.Success ? text.Groups[1].Value : "-";
    }

    [Fact]
    public void WildHuntBoardRanksTheLatestStageCleared()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetLeaderboard");
            Assert.Contains("Lobby/WildHuntLeaderboardController/leaderboardRoot\n", screen);
            Assert.Equal(new[] { "1 Valka Stage 500", "2 Kaito Stage 25", "3 Mira Stage 18", "4 Lunacian Stage 10", "5 Odin Stage 7", "self: 4 Lunacian Stage 10" },
                Rows(screen, "WildHuntLeaderboardController", "latestStageText"));
            lock (play.Server.World)
            {
                Assert.Equal(10, play.Server.World.Player.AccountStat.latestStageCleared);
            }
        }
    }

    [Fact]
    public void HunterBoardRanksHunterPoints()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetHunterLeaderboard");
            // Valka and Kaito both have 900 but get ranks 1 and 2. Tied accounts take consecutive
            // ranks rather than sharing one, and this test pins their order.
            Assert.Equal(new[] { "1 Valka 900", "2 Kaito 900", "3 Mira 650", "4 Lunacian 300", "5 Odin 200", "self: 4 Lunacian 300" },
                Rows(screen, "HunterLeaderboardController", "hunterPointsText"));
            lock (play.Server.World)
            {
                Assert.Equal(300, play.Server.World.Player.AccountStat.hunterPoints);
            }
        }
    }

    [Fact]
    public void ArenaBoardRanksArenaPoints()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetArenaLeaderboard");
            Assert.Equal(new[] { "1 Kaito 2100", "2 Mira 1600", "3 Valka 1500", "4 Lunacian 1200", "5 Drifter 1000", "6 Odin 900", "self: 4 Lunacian 1200" },
                Rows(screen, "ArenaLeaderboardController", "arenaPointsText"));
            lock (play.Server.World)
            {
                Assert.Equal(1200, play.Server.World.Player.ArenaProfile.arenaPoints);
            }
        }
    }

    // The lobby collects the player's dojo earnings on the way in, which adds dojo points (still fourth).
    [Fact]
    public void DojoBoardRanksDojoPoints()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetDojoLeaderboard");
            // own is read after the board opens, because the lobby's collection on the way in
            // changes dojoPoints.
            int own;
            lock (play.Server.World)
            {
                own = play.Server.World.Player.AccountStat.dojoPoints;
            }
            // The range 81 to 259 keeps the player strictly between Odin's 80 and Mira's 260,
            // which is what the fourth place asserted next depends on.
            Assert.InRange(own, 81, 259);
            Assert.Equal(new[] { "1 Valka 400", "2 Kaito 400", "3 Mira 260", "4 Lunacian " + own, "5 Odin 80", "self: 4 Lunacian " + own },
                Rows(screen, "DojoChallengeLeaderboardController", "dojoPointsText"));
        }
    }

    // The player has explored nothing: the board leaves them out, and their own row shows no rank.
    [Fact]
    public void WildExploreBoardRanksExplorePointsAndShowsAnUnrankedPlayerTheirOwnRow()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetWildExploreLeaderboard");
            // Only the three accounts with explore points are ranked. The self row reports "?" for
            // the rank and 0 points.
            Assert.Equal(new[] { "1 Kaito 700", "2 Mira 350", "3 Odin 120", "self: ? Lunacian 0" },
                Rows(screen, "WildExploreLeaderboardController", "explorePointsText"));
            lock (play.Server.World)
            {
                Assert.Equal(0, play.Server.World.Player.AccountStat.explorePoints);
            }
        }
    }

    // Each ranked account's share of the season's pool (by valor), and the gem and item rewards of the first three ranks.
    [Fact]
    public void ValorBoardShowsTheRewardsOfEachRank()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetValorLeaderboard");
            Assert.Equal(new[] { "1 Kaito 420", "2 Mira 260", "3 Lunacian 150", "4 Odin 90", "self: 3 Lunacian 150" },
                Rows(screen, "ValorLeaderboardController", "valorText"));
            // rewardText is each account's share of the total reward of 1000, weighted by valor.
            // Total valor is 420+260+150+90 = 920, so Kaito gets 1000*420/920 = 456.52 and
            // Lunacian gets 1000*150/920 = 163.04, both shown to two decimals.
            Assert.Equal(new[] { "1 Kaito 456.52", "2 Mira 282.61", "3 Lunacian 163.04", "4 Odin 97.83", "self: 3 Lunacian 163.04" },
                Rows(screen, "ValorLeaderboardController", "rewardText"));
            // Only the first three ranks carry a gem reward. Odin's row has no gemRewardText node,
            // which Text reports as "-".
            Assert.Equal(new[] { "1 Kaito 100", "2 Mira 50", "3 Lunacian 25", "4 Odin -", "self: 3 Lunacian 25" },
                Rows(screen, "ValorLeaderboardController", "gemRewardText"));
            // The self row also shows an item quantity of 1 for the player's rank 3.
            Assert.Contains("ValorLeaderboardController/leaderboardRoot/selfNode/itemQuantityText: 1\n", screen);
            Assert.Contains("ValorLeaderboardController/leaderboardRoot/totalRewardText: 1000\n", screen);
            lock (play.Server.World)
            {
                Assert.Equal(150, play.Server.World.Player.AccountStat.seasonValor);
            }
        }
    }

    // The airdrop ranks how many Honor Cores (the airdrop item) each account holds.
    [Fact]
    public void AirdropBoardRanksTheAirdropItemsHeld()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string screen = Open(play, "InitiateGetAirdropLeaderboard");
            // The airdrop board reuses the valor board's node names: valorText holds the count of
            // airdrop items held.
            Assert.Equal(new[] { "1 Kaito 5", "2 Lunacian 3", "3 Odin 1", "self: 2 Lunacian 3" },
                Rows(screen, "AirdropLeaderboardController", "valorText"));
            // The same weighted split, over a pool of 500 and 5+3+1 = 9 items held: 500*5/9 =
            // 277.78, 500*3/9 = 166.67 and 500/9 = 55.56.
            Assert.Equal(new[] { "1 Kaito 277.78", "2 Lunacian 166.67", "3 Odin 55.56", "self: 2 Lunacian 166.67" },
                Rows(screen, "AirdropLeaderboardController", "rewardText"));
            Assert.Contains("AirdropLeaderboardController/leaderboardRoot/selfNode/gemRewardText: 20\n", screen);
            Assert.Contains("AirdropLeaderboardController/leaderboardRoot/totalRewardText: 500\n", screen);
            // Opening the airdrop board must not also put the valor board's nodes on screen.
            Assert.DoesNotContain("Lobby/ValorLeaderboardController/", screen);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                // The item type is read from the formula factors, so the count follows whichever
                // type is configured as the airdrop item.
                string airdrop = world.FormulaFactors.GetStringValue(FormulaFactorConstants.AIRDROP_ITEM_TYPE);
                int held = 0;
                foreach (AccountItemObj item in world.Player.accountItems)
                {
                    // Quantities are summed over every stack of that type the player holds; the
                    // total must equal the 3 shown on the board.
                    held += world.ItemBase(item.GetItemBaseId()).type == airdrop ? item.quantity : 0;
                }
                Assert.Equal(3, held);
                // Removing the stacks changes only the server's world. The client keeps showing 3
                // until the refresh below reloads the account.
                world.Player.accountItems.RemoveAll(item => world.ItemBase(item.GetItemBaseId()).type == airdrop);
            }

            // Holding none (after a refresh), the player is off the board: the own row shows no rank and none held, not the valor.
            play.Do("press AxieLobbyController.RefreshAccountAndSyncLobby");
            play.Do("wait");
            screen = Open(play, "InitiateGetAirdropLeaderboard");
            // After the refresh the player's row leaves the board, and Odin moves up to rank 2.
            Assert.Equal(new[] { "1 Kaito 5", "2 Odin 1", "self: ? Lunacian 0" }, Rows(screen, "AirdropLeaderboardController", "valorText"));

            // Closed, the board takes its own row and total with it.
            play.Do("press AirdropLeaderboardController.HideLeaderboard");
            play.Do("wait");
            // The trailing slash checks that no node at all remains under the controller,
            // including selfNode and totalRewardText.
            Assert.DoesNotContain("AirdropLeaderboardController/", play.Do("screen"));
        }
    }

    // A ranked arena battle, fought on auto-battle and lost, then the history: the challenge's stake and the defeat.
    [Fact]
    public void ArenaHistoryShowsARankedBattlePlayedEarlier()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press ArenaModeSelectController.InitiateBattle");
            Assert.Contains("scene Battle", play.Do("wait"));
            play.Do("press AxieBattleController.ToggleAutoBattle");
            // Polls in steps of 50 frames, at most 200 times, until the defeat panel shows. The
            // loop itself asserts nothing; the history checks later fail if the battle never
            // ended.
            for (int i = 0; i < 200 && !play.Do("screen").Contains("/arenaDefeatPanel\n"); i++)
            {
                play.Do("frames 50");
            }
            play.Do("wait");
            play.Do("press AxieBattleController.BackToLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));

            string screen = OpenHistory(play);
            string node = "Lobby/ArenaHistoryController/arenaHistoryPanel/arenaHistoryContentRoot/arenaHistoryNodePrefab(Clone)";
            // The history entries can appear after the first screen, so the test waits up to five
            // more times for the first entry's actionText.
            for (int i = 0; i < 5 && !screen.Contains(node + "#1/actionText"); i++)
            {
                play.Do("wait");
                screen = play.Do("screen");
            }
            // Entry #1 is the defeat and entry #2 the challenge. The player's 1200 arena points
            // minus the stake of 10 leave a final 1190.
            Assert.Equal("Defeated By", Text(screen, node + "#1/actionText"));
            Assert.Equal("Lunacian", Text(screen, node + "#1/offPlayerNameText"));
            Assert.Equal("Valka", Text(screen, node + "#1/defPlayerNameText"));
            Assert.Equal("1190", Text(screen, node + "#1/finalPointText"));
            Assert.Equal("Challenged", Text(screen, node + "#2/actionText"));
            Assert.Equal("-10", Text(screen, node + "#2/pointLossText"));
            // Only the date part of timestampText is compared, in local time and in the dd/MM/yyyy
            // form.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), Text(screen, node + "#2/timestampText").Split(' ')[0]);
            // No third clone exists, so this battle produced exactly two history entries.
            Assert.DoesNotContain(node + "#3", screen);
            Assert.Contains(node + "#1/defPlayerAxie1Mixer: axie 5001 Valka's Beast", screen);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                // The init audits already carry the after-battle points, 1190 for the attacker and
                // 1510 for the defender, so the stake moves at the challenge's start. The result
                // audits that follow keep the same values.
                Assert.Equal(new[] { "acct-player ArenaAttackInit 1190", "acct-raider ArenaDefendInit 1510", "acct-player ArenaAttackDefeat 1190", "acct-raider ArenaDefendVictory 1510" },
                    world.ArenaHistory.ConvertAll(audit => audit.arenaPointAuditAccountWalletId + " " + audit.type + " " + audit.toPoint));
                Assert.Equal(1190, world.Player.ArenaProfile.arenaPoints);
            }
        }
    }

    // Fifty hunters ahead of the player fill the board; the player's own row still shows their rank.
    [Fact]
    public void APlayerBelowTheBoardSeesTheirRankInTheirOwnRow()
    {
        using (Play play = new Play())
        {
            lock (play.Server.World)
            {
                // Fifty accounts with hunterPoints 1000 to 1049, all above the player's 300, are
                // added before SignIn so they are in the world when the board is requested.
                for (int i = 0; i < 50; i++)
                {
                    AccountWalletObj hunter = new AccountWalletObj { id = "acct-hunter-" + i, nickname = "Hunter" + i, AccountStat = new AccountStatObj { hunterPoints = 1000 + i } };
                    hunter.accountAxies = new List<Axie>();
                    play.Server.World.Accounts.Add(hunter);
                }
            }
            play.SignIn();
            List<string> rows = Rows(Open(play, "InitiateGetHunterLeaderboard"), "HunterLeaderboardController", "hunterPointsText");
            // Figures of 1000 or more are shown with a thousands separator. Hunter49's 1049 is the
            // highest, so it takes the top row.
            Assert.Equal("1 Hunter49 1,049", rows[0]);
            // Rows 0 to 49 are the fifty hunters, so the board's rows hold exactly them.
            Assert.Equal("50 Hunter0 1,000", rows[49]);
            // The 50 hunters plus Valka (900), Kaito (900) and Mira (650) make 53 accounts ahead
            // of the player, so the self row shows rank 54.
            Assert.Equal("self: 54 Lunacian 300", rows[rows.Count - 1]);
            // Odin's 200 puts him below the player, beyond the board's rows, so his name appears
            // nowhere.
            Assert.DoesNotContain("Odin", string.Join("\n", rows));
        }
    }

    // A board the server does not answer (after the game's retries) sends the player back to the login.
    [Fact]
    public void ABoardWithoutAnAnswerReturnsToLogin()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            // Disposing the server before the press leaves the valor board's request unanswered.
            play.Server.Dispose();
            play.Do("press AxieLobbyController.InitiateGetValorLeaderboard");
            Assert.Contains("scene MainMenu", play.Do("wait"));
        }
    }

    // The arena history on an expired session: the game renews the session with its account token and asks again.
    [Fact]
    public void ArenaHistoryRenewsAnExpiredSession()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            // The client's current session id, read before it is expired on the server.
            string expired = AxieSessionHelper.GetSessionId();
            lock (play.Server.World)
            {
                // Setting the expiry to the world's current time is enough for the server to treat
                // the session as expired.
                play.Server.World.Sessions[expired].expiryDate = play.Server.World.Now;
            }
            string screen = OpenHistory(play);
            Assert.Contains("scene Lobby", screen);
            Assert.Contains("Lobby/ArenaHistoryController/arenaHistoryPanel\n", screen);
            // A new session id on the client shows that the session was renewed rather than
            // reused.
            Assert.NotEqual(expired, AxieSessionHelper.GetSessionId());
            lock (play.Server.World)
            {
                // The renewed session must be live on the server with status 1.
                Assert.Equal(1, play.Server.World.LiveSession(AxieSessionHelper.GetSessionId()).status);
            }
        }
    }
}
