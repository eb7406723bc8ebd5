/*
 * Holds the hunter leaderboard rows under the listAccountWallets field.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class HunterLeaderboardNodeObjListWrapper
{
    public HunterLeaderboardNodeObjList listAccountWallets;
}
