using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BattleTests
{
    readonly ITestOutputHelper output;
    public BattleTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Explore()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#3.SelectStage");
            play.Do("press AxieStageSelectController.InitiateBattle");
            output.WriteLine(play.Do("wait"));
            var field = typeof(AxieBattleController).GetField("eventQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            AxieBattleController c = UnityEngine.Object.FindObjectOfType<AxieBattleController>();
            string last = "";
            bool tapped = false;
            for (int i = 0; i < 3000; i++)
            {
                var q = (System.Collections.Generic.LinkedList<BattleEvent>)field.GetValue(c);
                string now = string.Join(",", System.Linq.Enumerable.Select(q, e => e.GetType().Name + ":" + e.status));
                if (now.Length > 200) now = now.Substring(0, 200);
                if (now != last || i == 0) output.WriteLine(i + " " + now + " cur=" + (c.battleState.currentPlayer ? c.battleState.currentPlayer.name : "null") + " hp " + c.battleState.player1.currentHealth + "/" + c.battleState.player2.currentHealth + " act " + c.battleState.player1.inputController.isActive + c.battleState.player2.inputController.isActive);
                last = now;
                if (c.battleState.player1.inputController.isActive && !tapped)
                {
                    BoardState b = c.battleState.board;
                    foreach (GemState g in b.gems)
                    {
                        int x = g.gemObject.xPos, y = g.gemObject.yPos;
                        if (x < 5 && b.CheckValidMove(x, y, x + 1, y))
                        {
                            output.WriteLine(play.Do("tap " + x + " " + y));
                            output.WriteLine(play.Do("tap " + (x + 1) + " " + y));
                            tapped = true;
                            break;
                        }
                    }
                    if (tapped) { output.WriteLine(play.Do("press AxieBattleController.ToggleAutoBattle")); }
                }
                string r = play.Do("frames 1");
                if (r.Contains("!")) output.WriteLine(r);
                if (c == null) break;
            }
            output.WriteLine(play.Do("screen"));
        }
    }
}
