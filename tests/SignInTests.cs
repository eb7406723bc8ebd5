using Xunit;

public class SignInTests
{
    [Fact]
    public void StoreLoginReachesTheLobbyAndLogsOut()
    {
        using (Play play = new Play())
        {
            Assert.Contains("scene Lobby", play.SignIn());
            string lobby = play.Do("screen");
            Assert.Contains("playerName: Lunacian", lobby);
            Assert.Contains("gemCount: 300", lobby);
            Assert.Contains("axieMixers[0]: axie 1001 Brutus", lobby);

            play.Do("press AxieSettingController.Logout");
            Assert.Contains("scene MainMenu", play.Do("wait"));
        }
    }
}
