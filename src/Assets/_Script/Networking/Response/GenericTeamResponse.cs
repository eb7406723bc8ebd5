/*
 * Serializable response carrying a result code and message with a team setup as data;
 * GenericTeamResponseData holds obtained items.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GenericTeamResponse
{
    public string resultCode;
    public string resultMessage;

    public TeamSetupObj data;
}

[Serializable]
public class GenericTeamResponseData{
    public List <AccountItemObj> obtainedItems;
}
