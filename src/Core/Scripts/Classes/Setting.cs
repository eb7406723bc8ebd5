/*
 * Name/value settings, with a list that looks up a value by name and returns it as a string,
 * float, int or long.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class Setting
{
    public string id;
    public string name;
    public string value;
}

[Serializable]
public class SettingList
{
    public List<Setting> items;

    /// <summary>
    /// Scans linearly with exact, case-sensitive names and skips null entries. The first match
    /// wins. Returns null when the list is null or the name is absent.
    /// </summary>
    public string GetStringValue(string name)
    {
        if (items == null) return null;
        foreach (Setting item in items)
        {
            if (item != null && item.name != null && item.name.Equals(name))
            {
                return item.value;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns -999 when the list is null, the name is absent or no matching value parses. A match
    /// whose value fails to parse is passed over, so among duplicates a later parsable entry can be
    /// returned.
    /// </summary>
    public float GetFloatValue(string name)
    {
        if (items == null) return -999f;
        foreach (Setting item in items)
        {
            float data;
            if (item != null && item.name != null && item.name.Equals(name) && float.TryParse(item.value, out data))
            {
                return data;
            }
        }
        return -999f;
    }

    /// <summary>
    /// Same lookup with int parsing: a value such as "2.5" fails int.TryParse and is skipped.
    /// </summary>
    public int GetIntValue(string name)
    {
        if (items == null) return -999;
        foreach (Setting item in items)
        {
            int data;
            if (item != null && item.name != null && item.name.Equals(name) && int.TryParse(item.value, out data))
            {
                return data;
            }
        }
        return -999;
    }

    public long GetLongValue(string name)
    {
        if (items == null) return -999L;
        foreach (Setting item in items)
        {
            long data;
            if (item != null && item.name != null && item.name.Equals(name) && long.TryParse(item.value, out data))
            {
                return data;
            }
        }
        return -999L;
    }
}
