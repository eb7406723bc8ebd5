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
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press AxieLobbyController.InitiateSparArena");
            play.Do("wait");
            var ui = UnityEngine.Object.FindObjectOfType<AxieBattleUIController>();
            foreach (var f in typeof(AxieBattleUIController).GetFields())
                if (f.FieldType == typeof(GameObject) && (f.Name.EndsWith("Panel") || f.Name.EndsWith("Root") || f.Name.Contains("Button")))
                {
                    var go = (GameObject)f.GetValue(ui);
                    if (go != null) output.WriteLine(f.Name + " -> " + GameStart.GameHost.PathOf(go) + " active " + go.activeSelf);
                }
        }
    }
}
