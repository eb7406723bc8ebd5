/*
 * Request body for creating a team: the single data field holds the wallet id and six further
 * values. Every one of these, including the plural id fields, is a plain string, so it is sent
 * exactly as the caller formatted it.
 */
using System;

[Serializable]
public class CreateTeamRequest
{
    public CreateTeamRequestData data;
}

[Serializable]
public class CreateTeamRequestData
{
    public string accountWalletId;
    public string axieIds;
    public string primalCoreIds;
    public string metaIds;
    public string manaCoreIds;
    public string configs;
    public string skills;

    /// <summary>
    /// Copies the seven arguments into the fields of the same name; nothing is checked, so null or
    /// empty arguments stay as they are.
    /// </summary>
    public CreateTeamRequestData(string accountWalletId, string axieIds, string primalCoreIds, string metaIds, string manaCoreIds, string configs, string skills)
    {
        this.accountWalletId = accountWalletId;
        this.axieIds = axieIds;
        this.primalCoreIds = primalCoreIds;
        this.metaIds = metaIds;
        this.manaCoreIds = manaCoreIds;
        this.configs = configs;
        this.skills = skills;
    }
}
