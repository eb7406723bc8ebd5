/*
 * Audit entry for a shard change, giving action, type and quantity.
 */
using System;
using UnityEngine;

[Serializable]
public class ShardAuditObj
{
    public string action;
    public int quantity;
    public string type;
}
