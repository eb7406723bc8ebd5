/*
 * Holds a result code and message with the hunter leaderboard nodes in a list wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetHunterLeaderboardResponse
{
    public string resultCode;
    public string resultMessage;
    public HunterLeaderboardNodeObjListWrapper data;
}
