/*
 * Server reply to receiving a blessing, carrying a result code and message, a shard audit and a
 * list of item audit entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ReceiveBlessingResponse
{
    public string resultCode;

    public string resultMessage;

    public ReceiveBlessingResponseData data;
}

[Serializable]
public class ReceiveBlessingResponseData
{
    public ShardAuditObj shardAudit;
    public List<AccountItemAuditObj> accountItemAuditList;
}
