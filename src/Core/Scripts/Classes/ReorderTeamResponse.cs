/*
 * Reply to a team reorder, with a result code, a message and two team setups, teamSetup and
 * swapTeamSetup.
 */
using System;
using UnityEngine;

[Serializable]
public class ReorderTeamResponse
{
    public string resultCode;
    public string resultMessage;
    public ReorderTeamResponseData data;
}

[Serializable]
public class ReorderTeamResponseData
{
    public TeamSetupObj teamSetup;
    public TeamSetupObj swapTeamSetup;
}
