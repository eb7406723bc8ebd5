using System;

/*
Generic serializable node used for leaderboards that use explore points to rank
*/
[Serializable]
public class WildExploreLeaderboardNodeObj {
	public string id;
	public int rank;
	public string nickname;
	public int explorePoints;
	public string profileIconId;
	public string profileAxieId;
	public Axie profileCachedAxie;
}

[Serializable]
public class WildExploreLeaderboardNodeObjList
{
    public WildExploreLeaderboardNodeObj[] items;
}

[Serializable]
public class WildExploreLeaderboardNodeObjListWrapper
{
    public WildExploreLeaderboardNodeObjList listAccountWallets;
}
