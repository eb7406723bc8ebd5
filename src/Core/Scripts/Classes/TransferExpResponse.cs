/*
 * Response to an experience transfer, with a result code and message plus both axies' updated data
 * and any items obtained.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TransferExpResponse
{
    public string resultCode;
    public string resultMessage;
    public TransferExpResponseData data;
}

[Serializable]
public class TransferExpResponseData
{
    public AxieExtDataObj fromAxieExtData;
    public AxieExtDataObj toAxieExtData;
    public List<AccountItemObj> obtainedItems;
}
