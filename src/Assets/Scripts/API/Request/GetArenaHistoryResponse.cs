/*
 * Holds a result code and message with the arena point audit entries as a plain list.
 */
using System.Collections.Generic;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GetArenaHistoryResponse
{
    public string resultCode;
    public string resultMessage;
    public List<ArenaPointAuditObj> data;
}
