/*
 * Serializable records linking an account wallet to a profile icon, with a list wrapper.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AccountProfileIconObj
{
    public string id;
    public string accountWalletID;
    public string profileIconId;
    public long timestamp;
}

[Serializable]
public class AccountProfileIconObjList
{
    public List<AccountProfileIconObj> items;
}
