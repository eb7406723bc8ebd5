/*
 * Serializable request body that nests one team setup's details under a single data field.
 */
using System;

[Serializable]
public class UpdateTeamRequest
{
    public UpdateTeamRequestData data;
}

[Serializable]
public class UpdateTeamRequestData
{
    public string accountWalletId;
    public string teamSetupId;
    public string axieIds;
    public string primalCoreIds;
    public string metaIds;
    public string manaCoreIds;
    public string configs;
    public string skills;

    /// <summary>
    /// Assigns all eight fields in parameter order, and even the id collections are single strings,
    /// unlike the enlist request's list, so several ids must already be combined into one string.
    /// </summary>
    public UpdateTeamRequestData(string accountWalletId, string teamSetupId, string axieIds, string primalCoreIds, string metaIds, string manaCoreIds, string configs, string skills)
    {
        this.accountWalletId = accountWalletId;
        this.teamSetupId = teamSetupId;
        this.axieIds = axieIds;
        this.primalCoreIds = primalCoreIds;
        this.metaIds = metaIds;
        this.manaCoreIds = manaCoreIds;
        this.configs = configs;
        this.skills = skills;
    }
}
