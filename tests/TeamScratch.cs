using UnityEngine;
using Xunit;
public class TeamScratch
{
    [Fact]
    public void ScratchPath()
    {
        using (Play play = new Play())
        {
            string a = play.Do("press LoginController.SignInSSO");
            string b = play.Do("wait");
            string c = play.Do("follow");
            string d = play.Do("wait");
            System.IO.File.WriteAllText("/tmp/j8/actual.txt", a + "\n---\n" + b + "\n---\n" + c + "\n---\n" + d);
        }
    }
}
