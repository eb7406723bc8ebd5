/*
 * One drop entry of a land base: its rate, drop type, item name and quantity.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class LandDropRateObj
{
    public string id;
    public string landbaseID;
    public int rate;
    public string dropType;
    public int itemQuantity;
    public string itemName;
}
