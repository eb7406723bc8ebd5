/*
 * Wraps the leaderboard rows as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class LeaderboardNodeObjList
{
    public LeaderboardNodeObj[] items;
}
