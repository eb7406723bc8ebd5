/*
 * Reply whose payload sits under response rather than data, next to resultCode and resultMessage.
 */
using System;

[Serializable]
public class GetAccountItemsResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public GetAccountItemsResponse response;
}
