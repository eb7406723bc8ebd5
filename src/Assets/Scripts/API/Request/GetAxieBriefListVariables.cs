/*
 * Holds the paging, sort, auction filter and owner variables for the axie brief list query.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAxieBriefListVariables
{
    public int from;
    public int size = 100;
    public string sort = "IdAsc";
    public string auctionType = "All";
    public string owner = "";

}
