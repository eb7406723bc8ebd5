/*
 * Serializable definition of a quest: its position, text, category, the count in required and the
 * rewards it grants, plus a wrapper holding many under items.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestBaseObj
{
    public string id;
    public int sequence;
    public int index;
    public string type;
    public string title;
    public string description;
    public string category;
    public int rewardShard;
    public int rewardGem;
    public int rewardSeasonPoint;
    public int rewardValor;
    public string rewardProfileIconId;
    public string rewardItemName;
    public int rewardItemQuantity;
    public int required;
}

[Serializable]
public class QuestBaseObjList
{
    public QuestBaseObj[] items;
}
