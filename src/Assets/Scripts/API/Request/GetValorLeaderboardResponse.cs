/*
 * Holds a result code and message with the valor leaderboard nodes in a list wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetValorLeaderboardResponse
{
    public string resultCode;
    public string resultMessage;
    public ValorLeaderboardNodeObjListWrapper data;
}
