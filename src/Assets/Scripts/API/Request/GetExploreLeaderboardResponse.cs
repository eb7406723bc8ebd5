/*
 * Holds a result code and message with the wild explore leaderboard nodes in a list wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetExploreLeaderboardResponse
{
    public string resultCode;
    public string resultMessage;
    public WildExploreLeaderboardNodeObjListWrapper data;
}
