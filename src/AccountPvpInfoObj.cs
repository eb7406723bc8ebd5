/// <summary>
/// Serializable holder of one string field, versusApexGraphUrl.
/// </summary>
[System.Serializable]
public class AccountPvpInfoObj
{
	public string versusApexGraphUrl;
}
