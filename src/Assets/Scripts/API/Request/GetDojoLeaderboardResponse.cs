/*
 * Holds a result code and message with the dojo leaderboard nodes in a list wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetDojoLeaderboardResponse
{
    public string resultCode;
    public string resultMessage;
    public DojoLeaderboardNodeObjListWrapper data;
}
