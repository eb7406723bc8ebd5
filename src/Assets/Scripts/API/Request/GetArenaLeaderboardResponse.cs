/*
 * Holds a result code and message with the arena leaderboard nodes inside a list wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetArenaLeaderboardResponse
{
    public string resultCode;
    public string resultMessage;
    public ArenaLeaderboardNodeObjListWrapper data;
}
