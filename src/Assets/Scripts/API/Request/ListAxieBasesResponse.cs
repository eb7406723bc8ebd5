/*
 * Holds a result code and message with a response whose data wraps the axie base list.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ListAxieBasesResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public ListAxieBasesResponse response;
}

[Serializable]
public class ListAxieBasesResponse
{
    public AxieBaseListObjWrapper data;
}
