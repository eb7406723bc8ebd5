/// <summary>
/// Serializable account wallet data with profile fields, currency counts and per-account limits,
/// all held as public fields with no logic.
/// </summary>
[System.Serializable]
public class AccountWalletMiniObj
{
	public string id;
	public string userId;
	public string nickname;
	public string username;
	public string roninAddress;
	public int shardAmount;
	public int gemAmount;
	public string profileIconId;
	public string profileAxieId;
	public int enlistLimit;
	public int teamLimit;
	public int energyLimit;
	public int addScoutSlots;
	public int scoutingLimit;
	public int listLimit;
	/// <summary>
	/// The default team is stored only as an id string; no team object is kept in this class.
	/// </summary>
	public string accountWalletDefaultTeamId;
}
