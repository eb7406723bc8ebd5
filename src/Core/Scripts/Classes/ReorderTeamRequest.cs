/*
 * Request body for reordering teams. It wraps, under a data field, the wallet id, the team setup
 * id and the swap team setup id.
 */
using System;
using UnityEngine;

[Serializable]
public class ReorderTeamRequest
{
    public ReorderTeamRequestData data;
}

[Serializable]
public class ReorderTeamRequestData
{
    public string accountWalletId;
    public string teamSetupId;
    public string swapTeamSetupId;

    public ReorderTeamRequestData(string accountWalletId, string teamSetupId, string swapTeamSetupId)
    {
        this.accountWalletId = accountWalletId;
        this.teamSetupId = teamSetupId;
        this.swapTeamSetupId = swapTeamSetupId;
    }
}
