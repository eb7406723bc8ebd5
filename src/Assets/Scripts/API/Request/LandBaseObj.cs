/*
 * Fixed definition of a land: key, name, rank, rate, grid counts, images, premium flag,
 * availability dates and drop rates.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class LandBaseObj
{
    public string id;
    public string key;
    public string name;
    public int rank;
    public int rate;
    public int xCount;
    public int yCount;
    public string imageUrl;
    public string iconUrl;
    public bool premium;
    public long startDate;
    public long endDate;

    public LandDropRateObjList landDropRates;

}
