/*
 * Reply shape whose data holds a scout session object alongside a result code and message.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateExploreResponse
{
    public string resultCode;
    public string resultMessage;
    public InitiateExploreResponseData data;
}

[Serializable]
public class InitiateExploreResponseData
{
    public ScoutSessionObj scoutSession;
}
