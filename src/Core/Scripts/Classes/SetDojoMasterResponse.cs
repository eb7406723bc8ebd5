/*
 * Response to setting a dojo master, with a result code, a message and a data field holding the
 * gym.
 */
using System;
using UnityEngine;

[Serializable]
public class SetDojoMasterResponse
{
    public string resultCode;

    public string resultMessage;
    public SetDojoMasterResponseData data;
}

[Serializable]
public class SetDojoMasterResponseData
{
    public GymObj gymObj;
}
