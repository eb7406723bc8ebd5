/*
 * Serializable payload that wraps, under a data field, the account wallet id and team setup id
 * passed to its constructor.
 */
using System;

[Serializable]
public class DeleteTeamRequest
{
    public DeleteTeamRequestData data;
}

[Serializable]
public class DeleteTeamRequestData{
    public string accountWalletId;
    public string teamSetupId;

    public DeleteTeamRequestData (string accountWalletId, string teamSetupId)
    {
        this.accountWalletId = accountWalletId;
        this.teamSetupId = teamSetupId;
    }
}
