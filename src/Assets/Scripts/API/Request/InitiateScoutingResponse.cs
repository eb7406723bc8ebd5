/*
 * Reply to a scouting start, holding a result code, a message and the new scout session.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateScoutingResponse
{
    public string resultCode;
    public string resultMessage;
    public InitiateScoutingResponseData data;
}

[Serializable]
public class InitiateScoutingResponseData
{
    public ScoutSessionObj scoutSession;
}
