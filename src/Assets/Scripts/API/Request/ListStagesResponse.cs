/*
 * Holds a result code and message with a response whose data wraps the stage list.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ListStagesResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public ListStagesResponse response;
}

[Serializable]
public class ListStagesResponse
{
    public AxieStageBaseObjListWrapper data;
}
