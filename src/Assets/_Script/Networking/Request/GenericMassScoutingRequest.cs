/*
 * Request body like the single scouting request, but it carries a list of scoutSessionIds under
 * data.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GenericMassScoutingRequest
{
    public GenericMassScoutingRequestData data;
}

[Serializable]
public class GenericMassScoutingRequestData
{
    public string accountWalletId;
    public List<string> scoutSessionIds;

    /// <summary>
    /// Stores the caller's list reference rather than a copy, so later changes to that list show up
    /// in this request.
    /// </summary>
    public GenericMassScoutingRequestData (string accountWalletId, List<string> scoutSessionIds) {
        this.accountWalletId = accountWalletId;
        this.scoutSessionIds = scoutSessionIds;
    }
}
