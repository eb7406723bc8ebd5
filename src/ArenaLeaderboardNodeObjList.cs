/// <summary>
/// Serializable array of arena leaderboard nodes, plus a wrapper nesting it under
/// listAccountWallets.
/// </summary>
[System.Serializable]
public class ArenaLeaderboardNodeObjList
{
	public ArenaLeaderboardNodeObj[] items;
}

[System.Serializable]
public class ArenaLeaderboardNodeObjListWrapper
{
	public ArenaLeaderboardNodeObjList listAccountWallets;
}
