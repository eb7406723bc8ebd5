/*
 * Starter axie record giving the stage at which it unlocks and the axie itself, plus a list
 * wrapper.
 */
using System;
using UnityEngine;

[Serializable]
public class StarterAxieObj
{
    public string id;
    public string starterAxieAxieCacheId;

    public int stageUnlock;
    public Axie axie; 
}

[Serializable]
public class StarterAxieObjList
{
    public StarterAxieObj[] items;
}
