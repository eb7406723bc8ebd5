/*
 * Request body that names a team setup for a wallet; the constructor fills both ids, wrapped under
 * data.
 */
using System;
using UnityEngine;

[Serializable]
public class SetTeamRequest
{
    public SetTeamRequestData data;
}

[Serializable]
public class SetTeamRequestData
{
    public string accountWalletId;
    public string teamSetupId;

    public SetTeamRequestData(string accountWalletId, string teamSetupId)
    {
        this.accountWalletId = accountWalletId;
        this.teamSetupId = teamSetupId;
    }
}
