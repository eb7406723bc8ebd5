/*
 * Serializable session record with status, start and expiry as longs, and client device details.
 */
using System;
using UnityEngine;

[Serializable]
public class Session
{
    public string id;
    public int status;
    public long startDate;
    public long expiryDate;
    public string accountWalletID;
    public string userAgent;
    public string clientType;    
    public string deviceModel;
    public string platformOS;
}
