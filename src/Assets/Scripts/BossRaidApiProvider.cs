/// <summary>
/// Holds the IBossRaidApi in use: an APIHelperBossRaidApi made on first read, unless tests set
/// another.
/// </summary>
public static class BossRaidApiProvider
{
    static IBossRaidApi current;

    public static IBossRaidApi Current
    {
        get
        {
            if (current == null)
            {
                current = new APIHelperBossRaidApi();
            }
            return current;
        }
    }

    // null puts back the APIHelper-backed implementation.
    public static void SetForTests(IBossRaidApi api)
    {
        current = api;
    }
}
