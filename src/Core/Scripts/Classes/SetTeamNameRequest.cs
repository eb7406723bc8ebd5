/*
 * Request body for renaming a team setup: the constructor fills the wallet id, the setup id and
 * the new name under data.
 */
using System;
using UnityEngine;

[Serializable]
public class SetTeamNameRequest
{
    public SetTeamNameRequestData data;
}

[Serializable]
public class SetTeamNameRequestData
{
    public string accountWalletId;
    public string teamSetupId;
    public string teamName;

    public SetTeamNameRequestData(string accountWalletId, string teamSetupId, string teamName)
    {
        this.accountWalletId = accountWalletId;
        this.teamSetupId = teamSetupId;
        this.teamName = teamName;
    }
}
