/*
 * Holds a result code, message and gym list, and returns the gyms either as a copied list or after
 * that copy is passed to AxieDatabaseHelper.FetchDatabase.
 */
using System.Collections.Generic;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GetGymListResponse
{
    public string resultCode;
    public string resultMessage;
    public List<GymObj> data;

    public List<GymObj> GetGymList()
    {
        var gyms = GetRawGymList();

        AxieDatabaseHelper.FetchDatabase(gyms);

        return gyms;
    }

    /// <summary>
    /// Throws when data is null instead of returning an empty list.
    /// </summary>
    public List<GymObj> GetRawGymList()
    {
        List<GymObj> gyms = new List<GymObj>();

        foreach (var gym in this.data)
        {
            gyms.Add(gym);
        }

        return gyms;
    }
}
