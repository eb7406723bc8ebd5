/*
 * Wraps a land's drop rate entries as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class LandDropRateObjList
{
    public LandDropRateObj[] items;
}
