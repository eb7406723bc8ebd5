/*
 * Unpacks the results of an axie brief list query into a fresh list and can hand that list to
 * AxieDatabaseHelper.FetchDatabase before returning it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAxieBriefListResponse
{

    public AxieListWrapper data;

    /// <summary>
    /// Returns the same list instance that FetchDatabase received, so any changes it makes to that
    /// list are visible to the caller.
    /// </summary>
    public List<Axie> GetAxieList()
    {
        var axies = GetRawAxieList();

        AxieDatabaseHelper.FetchDatabase(axies);

        return axies;
    }

    /// <summary>
    /// Throws if data, data.axies or its results is null, because the loop dereferences each one
    /// without a check.
    /// </summary>
    public List<Axie> GetRawAxieList()
    {
        List<Axie> axies = new List<Axie>();

        foreach (var axie in this.data.axies.results)
        {   
            axies.Add(axie);
        }

        return axies;
    }
}

[Serializable]
public class GetAxieBriefListResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public GetAxieBriefListResponse response;
}
