/*
 * Holds a plain axie list and returns it either raw or after passing it through
 * AxieDatabaseHelper.FetchDatabase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAxieListResponseData
{
    public List<Axie> data;

    public List<Axie> GetAxieList()
    {
        var axies = GetRawAxieList();

        AxieDatabaseHelper.FetchDatabase(axies);

        return axies;
    }

    /// <summary>
    /// Copies into a new list, and a null data list makes the loop throw.
    /// </summary>
    public List<Axie> GetRawAxieList()
    {
        List<Axie> axies = new List<Axie>();

        foreach (var axie in this.data)
        {
            axies.Add(axie);
        }

        return axies;
    }
}
