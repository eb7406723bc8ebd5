/*
 * Serializable response nesting the account item list under data.listAccountItems, beside a result
 * code and message.
 */
using System;

[Serializable]
public class GetAccountItemsResponse
{
    public string resultCode;
    public string resultMessage;
    public GetAccountItemsResponseData data;
}

[Serializable]
public class GetAccountItemsResponseData{
    public AccountItemObjList listAccountItems;
}
