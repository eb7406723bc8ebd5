/*
 * Holds a result code and message with general leaderboard nodes in a list wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetLeaderboardResponse
{
    public string resultCode;
    public string resultMessage;
    public LeaderboardNodeObjListWrapper data;
}
