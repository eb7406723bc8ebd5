/*
 * Wraps the hunter leaderboard rows as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class HunterLeaderboardNodeObjList
{
    public HunterLeaderboardNodeObj[] items;
}
