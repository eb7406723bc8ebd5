/*
 * Wraps the item base definitions as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class ItemBaseObjList
{
    public ItemBaseObj[] items;
}
