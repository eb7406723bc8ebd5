/*
 * Serializable season entry with start and end stored as long values, and an int active flag, plus
 * a list wrapper.
 */
using System;
using UnityEngine;

[Serializable]
public class SeasonEntryObj
{
    public string id;
    public string seasonName;
    public long startDate;
    public long endDate;
    public string infoImageUrl;
    public string type;
    public int active;
}

[Serializable]
public class SeasonEntryObjList
{
    public SeasonEntryObj[] items;
}
