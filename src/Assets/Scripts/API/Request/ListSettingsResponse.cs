/*
 * Reply shape whose data carries two setting lists, listClientSettings and listFormulaFactors,
 * next to a result code and message.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ListSettingsResponse
{
    public string resultCode;
    public string resultMessage;
    public ListSettingsResponseData data;
}

[Serializable]
public class ListSettingsResponseData
{
    public SettingList listClientSettings;
    public SettingList listFormulaFactors;
}
