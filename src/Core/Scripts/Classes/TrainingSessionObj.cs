/*
 * Training session record linking an axie, part and trainer with experience rewards and a shard
 * cost.
 */
using System;
using UnityEngine;

[Serializable]
public class TrainingSessionObj
{
    public string id;
    public string axieId;
    public string partId;
    public string trainerAxieId;
    public int expReward;
    public int bonusExpReward;
    public int shardCost;
    public string trainingSessionAccountWalletId;
    public string trainingSessionGymId;
}
