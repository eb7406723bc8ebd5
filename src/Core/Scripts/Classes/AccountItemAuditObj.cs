/*
 * Serializable pairing of a quantity with an AccountItemObj.
 */
using System;

[Serializable]
public class AccountItemAuditObj
{
    public int quantity;
    public AccountItemObj AccountItem;
}
