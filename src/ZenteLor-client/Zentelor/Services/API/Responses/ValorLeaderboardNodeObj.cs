using System;
using UnityEngine;

/*
Generic serializable node used for leaderboards that use valor points to rank
*/
[Serializable]
public class ValorLeaderboardNodeObj {
	public string id;
	public int rank;
	public string nickname;
	public int valorPoints;
	/// <summary>
	/// Floats keep only about seven significant digits.
	/// </summary>
	public float rate;
	public float reward;
	public float totalReward;
	public string profileIconId;
	public string itemKey;
	public int itemQuantity;
	public int gemReward;
}

[Serializable]
public class ValorLeaderboardNodeObjList
{
    public ValorLeaderboardNodeObj[] items;
}

[Serializable]
public class ValorLeaderboardNodeObjListWrapper
{
    /// <summary>
    /// This field name must match the JSON key that wraps the node list.
    /// </summary>
    public ValorLeaderboardNodeObjList listAccountWallets;
}
