// Names of the client settings (listSettings -> listClientSettings) read through SettingList.
public static class ClientSettingConstants
{
    /// <summary>
    /// Each value is the same text as its constant's name. Renaming a constant does not change the
    /// setting name it reads; only editing the string does.
    /// </summary>
    public const string TRACKER = "TRACKER";
    public const string SSO_CLIENT = "SSO_CLIENT";
    public const string AUTH_URL = "AUTH_URL";
    public const string BASE_VERSION = "BASE_VERSION";
    public const string MIN_VERSION = "MIN_VERSION";
    public const string MAINTENANCE = "MAINTENANCE";
    public const string MAINTENANCE_MSG = "MAINTENANCE_MSG";
    public const string EVENT_START = "EVENT_START";
    public const string EVENT_END = "EVENT_END";
}
