using Xunit;
public class TeamScratch
{
    [Fact]
    public void ScratchPath()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            string s = "";
            foreach (Axie a in AxieSessionHelper.GetAxieList()) s += a.id + " " + a.axieBase.axieClass + "\n";
            s += string.Join(",", AxieDatabaseHelper.GetClassFilters());
            System.IO.File.WriteAllText("/tmp/j8/actual.txt", s);
        }
    }
}
