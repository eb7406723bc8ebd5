/*
 * Holds one gym ownership session: its status, pending earnings, dojo points and honor cores, its
 * date range and last collection, and the gym and wallet.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GymOwnerSessionObj
{
    public string id;
    public string status;
    public int pendingEarning;
    public int pendingDojoPoint;
    public int pendingHonorCore;
    public long startDate;
    public long endDate;
    public long lastCollectionDate;

    public GymObj Gym;
    public AccountWalletObj AccountWallet;

}
