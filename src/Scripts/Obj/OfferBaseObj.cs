/*
 * Serializable shop offer: price and price type, quantity, category, type, daily limit, start and
 * end dates, linked item base, shard quantity and profile icon.
 */
using System;

[Serializable]
public class OfferBaseObj
{
    public string id;
    public int price;
    public int quantity;
    public string type;
    public string category;
    public string priceType;
    public int dailyLimit;
    public long startDate;
    public long endDate;
    public string offerBaseItemBaseId;
    public int shardQuantity;
    public string profileIconId;
}
