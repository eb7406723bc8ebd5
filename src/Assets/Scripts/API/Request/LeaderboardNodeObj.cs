/*
 * One leaderboard row: rank, nickname, latest stage cleared, and profile icon and cached axie.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class LeaderboardNodeObj
{
    public string id;
    public int rank;
    public string nickname;
    public int latestStageCleared;
    public string profileIconId;
    public string profileAxieId;
    public Axie profileCachedAxie;

}
