/*
 * Serializable leaderboard entries, each holding rank, nickname, dojo points and profile icon and
 * axie ids, with two wrappers that nest them as listAccountWallets.items.
 */
using System;
using UnityEngine;

[Serializable]
public class DojoLeaderboardNodeObj
{
    public string id;
    public int rank;
    public string nickname;
    public int dojoPoints;
    public string profileIconId;
    public string profileAxieId;

    public Axie profileCachedAxie;
}

[Serializable]
public class DojoLeaderboardNodeObjList {
    public DojoLeaderboardNodeObj[] items;
}

[Serializable]
public class DojoLeaderboardNodeObjListWrapper {
    public DojoLeaderboardNodeObjList listAccountWallets;
}
