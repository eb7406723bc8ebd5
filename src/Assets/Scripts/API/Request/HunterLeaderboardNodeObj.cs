/*
 * One hunter leaderboard row: rank, nickname, hunter points, time of the last gain, and profile
 * icon and axie.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class HunterLeaderboardNodeObj
{
    public string id;
    public int rank;
    public string nickname;
    public int hunterPoints;
    public long lastHunterPointGainDate;
    public string profileIconId;
    public string profileAxieId;
    public Axie profileCachedAxie;

}
