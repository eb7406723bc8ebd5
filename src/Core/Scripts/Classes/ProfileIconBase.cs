/*
 * Serializable record for one profile icon, with a wrapper that holds a batch of them under items.
 */
using System;
using UnityEngine;

[Serializable]
public class ProfileIconBaseObj
{
    public string id;
    public string createdAt;
    public string profileIconId;
    public string imageUrl;
    public int global;
    public string name;
    public int rank;
}

[Serializable]
public class ProfileIconBaseObjList
{
    public ProfileIconBaseObj[] items;
}
