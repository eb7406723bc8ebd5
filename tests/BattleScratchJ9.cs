using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BattleScratchJ9
{
    readonly ITestOutputHelper output;
    public BattleScratchJ9(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Explore()
    {
        for (int run = 0; run < 3; run++)
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            play.Do("press AxieStageNodeController#10.SelectStage");
            play.Do("press AxieStageSelectController.InitiateBattle");
            play.Do("wait");
            play.Do("press AxieBattleController.ToggleAutoBattle");
            var field = typeof(AxieBattleController).GetField("eventQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            AxieBattleController c = UnityEngine.Object.FindObjectOfType<AxieBattleController>();
            int h1 = -1, h2 = -1, s1 = -1;
            for (int i = 0; i < 3000 && c != null && !c.isEnded; i++)
            {
                var q = (System.Collections.Generic.LinkedList<BattleEvent>)field.GetValue(c);
                var bs = c.battleState;
                if (bs.player1.currentHealth != h1 || bs.player2.currentHealth != h2 || bs.player1.currentShield != s1)
                {
                    string head = q.Count > 0 ? q.First.Value.GetType().Name : "";
                    string extra = "";
                    if (q.Count > 0 && q.First.Value is DamageEvent d) extra = " dmg " + d.actionResult.attackDamage + " crit " + d.actionResult.isCritical;
                    output.WriteLine(i + " hp " + bs.player1.currentHealth + "/" + bs.player1.currentShield + " vs " + bs.player2.currentHealth + "/" + bs.player2.currentShield + " cur " + (bs.currentAxie != null && bs.currentAxie.axie != null ? bs.currentAxie.axie.name : "") + " head " + head + extra + " dmgmod " + bs.damageModifier);
                    h1 = bs.player1.currentHealth; h2 = bs.player2.currentHealth; s1 = bs.player1.currentShield;
                }
                string before = string.Join(",", System.Linq.Enumerable.Select(q, e => e.GetType().Name + ":" + e.status + (e is DamageEvent de ? "(" + de.actionResult.attackDamage + ")" : "") + (e is SkillCastEvent se ? "(" + se.axieState.axie.name + ")" : "")));
                int hb = bs.player1.currentHealth;
                string r = play.Do("frames 1");
                if (bs.player1.currentHealth != hb || bs.player1.currentShield != s1) output.WriteLine("BEFORE " + before.Substring(0, Math.Min(600, before.Length)));
                if (r.Contains("!")) output.WriteLine(r);
            }
            output.WriteLine("ended " + (c != null ? c.isEnded.ToString() : "null") + " hp " + c.battleState.player1.currentHealth);
            output.WriteLine(play.Do("screen"));
            output.WriteLine("=====");
        }
    }
}
