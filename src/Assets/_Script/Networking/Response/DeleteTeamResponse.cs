/*
 * Serializable response shape with a result code and message, plus the deleted team setup id and a
 * team setup list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DeleteTeamResponse
{
    public string resultCode;
    public string resultMessage;
    public DeleteTeamResponseData data;
}

[Serializable]
public class DeleteTeamResponseData{
    public string deletedTeamSetupId;
    public List<TeamSetupObj> teams;
}
