/// <summary>
/// Serializable leaderboard row with rank, name, points, tier and profile ids.
/// </summary>
[System.Serializable]
public class ArenaLeaderboardNodeObj
{
	public string id;
	public int rank;
	public string nickname;
	public int arenaPoints;
	public int tier;
	public string profileAxieId;
	public string profileIconId;
	/// <summary>
	/// Holds an Axie object directly, alongside the profile id strings above.
	/// </summary>
	public Axie profileCachedAxie;
}
