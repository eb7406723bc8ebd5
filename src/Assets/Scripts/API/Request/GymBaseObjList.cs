/*
 * Wraps the gym base definitions as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GymBaseObjList
{
    public GymBaseObj[] items;
}
