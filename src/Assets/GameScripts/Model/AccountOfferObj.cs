/*
 * Serializable records of purchases per account offer, plus a list type that finds the record for
 * an offer base id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AccountOfferObj 
{
    public string id;
    public string offerBaseId;
    public int purchasedQuantity;
    public long lastPurchasedDate;
    
}
[System.Serializable]
public class AccountOfferObjList
{
    public  List<AccountOfferObj > items;
    /// <summary>
    /// Linear scan that returns the first match, or null when the list is null or nothing matches.
    /// </summary>
    public AccountOfferObj GetAccountOfferByOfferBaseId(string offerBaseId)
    {
        if(items!=null)
        {
            foreach(AccountOfferObj accountOfferObj in items)
            {
                if(accountOfferObj.offerBaseId.Equals(offerBaseId))
                {
                    return accountOfferObj;
                }
            }
        }
        return null;
    }
}
