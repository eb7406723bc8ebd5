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
            lock (play.Server.World)
            {
                play.Server.World.Player.accountTeams.Find(t => t.id == "team-player-1").axieIds = "1001,1002,9999";
            }
            output.WriteLine(play.SignIn());
            output.WriteLine(play.Do("press AxieStageSelectController.DisplayStageSelect"));
            output.WriteLine(play.Do("press AxieStageNodeController#3.SelectStage"));
            output.WriteLine(play.Do("press AxieStageSelectController.InitiateBattle"));
            output.WriteLine(play.Do("wait"));
            output.WriteLine(play.Do("screen"));
        }
    }
}
