/*
 * Describes the fixed settings of one gym level: shard, challenge and exp values, earn and point
 * rates, lock values, and limits on base level, part level, spirit grade and primal grade, plus
 * whether primal enchants are allowed.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GymBaseObj
{
    public string id;
    public int level;
    public string name;
    public int shardCost;
    public int expReward;
    public int bonusExpReward;
    public int shardEarnRate;
    public int dojoPointRate;
    public int honorCoreRate;
    public int challengeCost;
    public int challengeLock;
    public int occupyLock;
    public int repeatLock;
    public int maxBaseLevel;
    public int maxPartLevel;
    public int maxSpiritGrade;
    public bool allowPrimalEnchant;
    public int maxPrimalGrade;

}
