/// <summary>
/// Plain serializable record of one quest on an account, with how far its sequence has been
/// claimed.
/// </summary>
[System.Serializable]
public class AccountQuestObj
{
	public string id;
	public string type;
	public int sequenceClaimed;
}
