/*
 * Holds the leaderboard rows under the listAccountWallets field.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class LeaderboardNodeObjListWrapper
{
    public LeaderboardNodeObjList listAccountWallets;
}
