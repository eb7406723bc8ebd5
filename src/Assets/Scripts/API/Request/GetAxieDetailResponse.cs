/*
 * Carries one axie with a result code and message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAxieDetailResponse
{
    public string resultCode;
    public string resultMessage;
    public Axie data;

    /// <summary>
    /// Wraps the single axie in a one-element list only to reuse the list-based FetchDatabase, then
    /// returns the axie itself.
    /// </summary>
    public Axie GetAxie()
    {
        List<Axie> axie = new List<Axie>();
        axie.Add(this.data);

        AxieDatabaseHelper.FetchDatabase(axie);

        return this.data;
    }
}
