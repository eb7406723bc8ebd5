// Stand-in for the game's server: the marketplace (auctions paid in Rainbow Gems): browsing, listing and relisting items,
// bidding with held gems, the bid histories, and collecting sales, returns, won items and the gems of lost bids.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class GameServer
{
    // Listing statuses: 1 (MarketplaceItemStatus.ONGOING) until the seller collects the sale or the unsold item.
    const int ListingOngoing = 1;
    const int ListingSold = 2;
    const int ListingReturned = 3;

    // Bid statuses as MarketplaceBidNodeController shows them: leading (won once ended), outbid (lost), collected.
    const int BidLeading = 1;
    const int BidOutbid = 2;
    const int BidCollected = 3;

    // The auction list (listType 1): every listing not yet collected by its seller, ended ones included (shown closed).
    [Service("GET", "GET_ITEMS_BY_LIST_TYPE_SERVICE_NAME")]
    object GetItemsByListType(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<GetMarketplaceItemsResponse>(Codes.SessionExpired, "Session expired");
        }
        int listType;
        int.TryParse(request["listType"], out listType);
        return MarketItems(listing => listing.item.listType == listType);
    }

    [Service("GET", "GET_ITEMS_BY_TYPE_SERVICE_NAME")]
    object GetItemsByType(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<GetMarketplaceItemsResponse>(Codes.SessionExpired, "Session expired");
        }
        string itemType = request["itemType"];
        return MarketItems(listing => listing.item.itemType == itemType);
    }

    [Service("GET", "GET_ITEMS_BY_BASE_SERVICE_NAME")]
    object GetItemsByBase(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<GetMarketplaceItemsResponse>(Codes.SessionExpired, "Session expired");
        }
        string itemBaseId = request["itemBaseId"];
        return MarketItems(listing => listing.item.itemBaseId == itemBaseId);
    }

    // The account's own listings that are still to be collected (running, sold or expired).
    [Service("GET", "GET_ITEMS_BY_ACCOUNT_SERVICE_NAME")]
    object GetItemsByAccount(Request request)
    {
        AccountWalletObj account;
        GetMarketplaceItemsResponse refused = Refuse<GetMarketplaceItemsResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        return MarketItems(listing => listing.sellerId == account.id);
    }

    // Every bid the account placed, newest first, with the listing it is on.
    [Service("GET", "GET_BIDS_BY_ACCOUNT_SERVICE_NAME")]
    object GetBidsByAccount(Request request)
    {
        AccountWalletObj account;
        GetMarketplaceItemBidsResponse refused = Refuse<GetMarketplaceItemBidsResponse>(request, request["accountWalletId"], out account);
        if (refused != null)
        {
            return refused;
        }
        List<MarketplaceItemBidObj> bids = new List<MarketplaceItemBidObj>();
        foreach (World.MarketListing listing in World.MarketListings)
        {
            foreach (World.MarketBid bid in listing.bids)
            {
                if (bid.accountWalletId == account.id)
                {
                    bids.Add(MarketBid(listing, bid));
                }
            }
        }
        bids.Sort((a, b) => b.timestamp.CompareTo(a.timestamp));

        GetMarketplaceItemBidsResponse response = Result<GetMarketplaceItemBidsResponse>(Codes.Success, "Success");
        response.data = bids;
        return response;
    }

    // The bid history of one listing, oldest first, and the listing as it stands now.
    [Service("GET", "GET_BIDS_BY_ITEM_SERVICE_NAME")]
    object GetBidsByItem(Request request)
    {
        if (LiveSession(request) == null)
        {
            return Result<GetMarketplaceItemBidsResponse>(Codes.SessionExpired, "Session expired");
        }
        World.MarketListing listing = World.FindMarketListing(request["marketplaceItemId"]);
        if (listing == null)
        {
            return Result<GetMarketplaceItemBidsResponse>(Codes.Rejected, "This item is no longer on the marketplace");
        }
        List<MarketplaceItemBidObj> bids = new List<MarketplaceItemBidObj>();
        foreach (World.MarketBid bid in listing.bids)
        {
            bids.Add(MarketBid(listing, bid));
        }

        GetMarketplaceItemBidsResponse response = Result<GetMarketplaceItemBidsResponse>(Codes.Success, "Success");
        response.data = bids;
        response.marketplaceItem = MarketItem(listing);
        return response;
    }

    // Puts the available quantity of an item up for auction at a starting price of at least the item base's basePrice.
    [Service("POST", "LIST_ITEM_SERVICE_NAME")]
    object ListItem(Request request)
    {
        ListItemRequest body = request.Read<ListItemRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Failed, "Bad request");
        }
        AccountWalletObj account;
        GenericMarketplaceItemResponse refused = Refuse<GenericMarketplaceItemResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }

        AccountItemObj item = AccountItem(account, body.data.accountItemId);
        if (item == null || item.ItemBase == null)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "Item not found");
        }
        if (account.listLimit <= 0)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "You have no marketplace listing slots");
        }
        if (World.MarketListingCount(account.id) >= account.listLimit)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "You have reached your listing limit");
        }
        if (item.ItemBase.listable <= 0)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "This item cannot be listed");
        }
        if (item.quantityOnSale > 0)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "This item is already on sale");
        }
        if (IsEquipped(account, item.id))
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "Unequip this item before listing it");
        }
        if ((item.ItemBase.type.Contains(ItemBaseType.PrimalCore.ToString()) || item.ItemBase.type == ItemBaseType.ManaCore.ToString()) && ItemGrade(item) > 0)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "Reset this core before listing it");
        }
        if (body.data.quantity <= 0 || body.data.quantity > item.GetAvailableQuantity())
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "Not enough items to list");
        }
        if (body.data.price < item.ItemBase.basePrice)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "The price cannot be below " + item.ItemBase.basePrice + " Rainbow Gems");
        }

        item.quantityOnSale += body.data.quantity;
        World.MarketListing listing = World.NewMarketListing(account, item, body.data.quantity, body.data.price, World.Now);

        GenericMarketplaceItemResponse response = Result<GenericMarketplaceItemResponse>(Codes.Success, "Success");
        response.data = new GenericMarketplaceItemResponseData();
        response.data.marketplaceItem = MarketItem(listing);
        return response;
    }

    // Starts an expired auction that had no bids again, at the same price.
    [Service("POST", "RELIST_ITEM_SERVICE_NAME")]
    object RelistItem(Request request)
    {
        World.MarketListing listing;
        AccountWalletObj account;
        GenericMarketplaceItemResponse refused = RefuseSellerCollect<GenericMarketplaceItemResponse>(request, out account, out listing);
        if (refused != null)
        {
            return refused;
        }
        if (listing.bids.Count > 0)
        {
            return Result<GenericMarketplaceItemResponse>(Codes.Rejected, "This item was sold and cannot be relisted");
        }

        listing.item.createdDate = World.Now;
        listing.item.endDate = World.Now + World.MarketAuctionLifetimeMs;

        GenericMarketplaceItemResponse response = Result<GenericMarketplaceItemResponse>(Codes.Success, "Success");
        response.data = new GenericMarketplaceItemResponseData();
        response.data.marketplaceItem = MarketItem(listing);
        return response;
    }

    // A bid holds its gems: they leave the bidder now and come back only through COLLECT_BID_RETURN once outbid.
    [Service("POST", "BID_ITEM_SERVICE_NAME")]
    object BidItem(Request request)
    {
        BidItemRequest body = request.Read<BidItemRequest>();
        if (body == null || body.data == null)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Failed, "Bad request");
        }
        AccountWalletObj account;
        GenericMarketplaceItemBidResponse refused = Refuse<GenericMarketplaceItemBidResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }

        World.MarketListing listing = World.FindMarketListing(body.data.marketplaceItemId);
        if (listing == null || listing.item.status != ListingOngoing)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "This item is no longer on the marketplace");
        }
        if (World.Now >= listing.item.endDate)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "This auction has ended");
        }
        if (listing.sellerId == account.id)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "You cannot bid on your own item");
        }
        World.MarketBid latest = listing.LatestBid;
        if (latest != null && latest.accountWalletId == account.id)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "You already have the highest bid");
        }
        if (latest != null && body.data.price <= latest.price)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "Your bid must be above the latest bid of " + latest.price + " Rainbow Gems");
        }
        if (latest == null && body.data.price < listing.item.price)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "Your bid must be at least " + listing.item.price + " Rainbow Gems");
        }
        if (body.data.price > account.gemAmount)
        {
            return Result<GenericMarketplaceItemBidResponse>(Codes.Rejected, "Not enough Rainbow Gems");
        }

        account.gemAmount -= body.data.price;
        if (latest != null)
        {
            latest.status = BidOutbid;
        }
        World.MarketBid bid = new World.MarketBid();
        bid.id = World.NewId("bid");
        bid.price = body.data.price;
        bid.status = BidLeading;
        bid.timestamp = World.Now;
        bid.accountWalletId = account.id;
        listing.bids.Add(bid);

        GenericMarketplaceItemBidResponse response = Result<GenericMarketplaceItemBidResponse>(Codes.Success, "Success");
        response.data = new GenericMarketplaceItemBidResponseData();
        response.data.marketplaceItemBid = MarketBid(listing, bid);
        return response;
    }

    // The seller of an ended auction with bids collects the winning bid's gems; the item leaves the seller's inventory.
    [Service("POST", "COLLECT_ITEM_SALES_SERVICE_NAME")]
    object CollectItemSales(Request request)
    {
        World.MarketListing listing;
        AccountWalletObj account;
        GenericItemResponse refused = RefuseSellerCollect<GenericItemResponse>(request, out account, out listing);
        if (refused != null)
        {
            return refused;
        }
        World.MarketBid winning = listing.LatestBid;
        if (winning == null)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This item received no bids");
        }

        HandOver(listing);
        account.gemAmount += winning.price;
        listing.item.status = ListingSold;

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        response.data.gemObtained = winning.price;
        return response;
    }

    // The seller of an ended auction without bids takes the item back off sale.
    [Service("POST", "COLLECT_ITEM_RETURN_SERVICE_NAME")]
    object CollectItemReturn(Request request)
    {
        World.MarketListing listing;
        AccountWalletObj account;
        GenericItemResponse refused = RefuseSellerCollect<GenericItemResponse>(request, out account, out listing);
        if (refused != null)
        {
            return refused;
        }
        if (listing.bids.Count > 0)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This item was sold; collect the sale instead");
        }

        AccountItemObj item = AccountItem(account, listing.accountItemId);
        if (item != null)
        {
            item.quantityOnSale = Math.Max(0, item.quantityOnSale - listing.item.quantity);
        }
        listing.item.status = ListingReturned;

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        response.data.obtainedItems = new List<AccountItemObj>();
        if (item != null)
        {
            response.data.obtainedItems.Add(CopyAccountItem(item, listing.item.quantity));
        }
        return response;
    }

    // The winner of an ended auction collects the item.
    [Service("POST", "COLLECT_BID_SALES_SERVICE_NAME")]
    object CollectBidSales(Request request)
    {
        World.MarketListing listing;
        World.MarketBid bid;
        AccountWalletObj account;
        GenericItemResponse refused = RefuseBidCollect(request, out account, out listing, out bid);
        if (refused != null)
        {
            return refused;
        }
        if (bid.status != BidLeading)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This bid did not win");
        }
        if (World.Now < listing.item.endDate)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This auction has not ended yet");
        }

        HandOver(listing);
        AccountItemObj obtained = GiveListedItem(account, listing);
        bid.status = BidCollected;

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        response.data.obtainedItems = new List<AccountItemObj> { obtained };
        return response;
    }

    // An outbid (or lost) bid's held gems go back to the bidder.
    [Service("POST", "COLLECT_BID_RETURN_SERVICE_NAME")]
    object CollectBidReturn(Request request)
    {
        World.MarketListing listing;
        World.MarketBid bid;
        AccountWalletObj account;
        GenericItemResponse refused = RefuseBidCollect(request, out account, out listing, out bid);
        if (refused != null)
        {
            return refused;
        }
        if (bid.status != BidOutbid)
        {
            return Result<GenericItemResponse>(Codes.Rejected, World.Now >= listing.item.endDate ? "This bid won; collect the item instead" : "This bid is still leading");
        }

        account.gemAmount += bid.price;
        bid.status = BidCollected;

        GenericItemResponse response = Result<GenericItemResponse>(Codes.Success, "Success");
        response.data = new GenericItemResponseData();
        response.data.gemObtained = bid.price;
        return response;
    }

    GetMarketplaceItemsResponse MarketItems(Predicate<World.MarketListing> match)
    {
        List<MarketplaceItemObj> items = new List<MarketplaceItemObj>();
        foreach (World.MarketListing listing in World.MarketListings)
        {
            if (listing.item.status == ListingOngoing && match(listing))
            {
                items.Add(MarketItem(listing));
            }
        }
        items.Sort((a, b) => b.createdDate.CompareTo(a.createdDate));

        GetMarketplaceItemsResponse response = Result<GetMarketplaceItemsResponse>(Codes.Success, "Success");
        response.data = items;
        return response;
    }

    // Null when the request's account is the seller of a listing that has ended and is still to be collected.
    T RefuseSellerCollect<T>(Request request, out AccountWalletObj account, out World.MarketListing listing) where T : new()
    {
        listing = null;
        GenericMarketplaceItemRequest body = request.Read<GenericMarketplaceItemRequest>();
        if (body == null || body.data == null)
        {
            account = null;
            return Result<T>(Codes.Failed, "Bad request");
        }
        T refused = Refuse<T>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        listing = World.FindMarketListing(body.data.marketplaceItemId);
        if (listing == null || listing.sellerId != account.id)
        {
            return Result<T>(Codes.Rejected, "Listing not found");
        }
        if (listing.item.status != ListingOngoing)
        {
            return Result<T>(Codes.Rejected, "This listing was already collected");
        }
        if (World.Now < listing.item.endDate)
        {
            return Result<T>(Codes.Rejected, "This auction has not ended yet");
        }
        return default(T);
    }

    // Null when the request's account placed the bid and has not collected it yet.
    GenericItemResponse RefuseBidCollect(Request request, out AccountWalletObj account, out World.MarketListing listing, out World.MarketBid bid)
    {
        listing = null;
        bid = null;
        GenericMarketplaceItemBidRequest body = request.Read<GenericMarketplaceItemBidRequest>();
        if (body == null || body.data == null)
        {
            account = null;
            return Result<GenericItemResponse>(Codes.Failed, "Bad request");
        }
        GenericItemResponse refused = Refuse<GenericItemResponse>(request, body.data.accountWalletId, out account);
        if (refused != null)
        {
            return refused;
        }
        listing = World.FindMarketListingOfBid(body.data.marketplaceItemBidId, out bid);
        if (listing == null || bid.accountWalletId != account.id)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "Bid not found");
        }
        if (bid.status == BidCollected)
        {
            return Result<GenericItemResponse>(Codes.Rejected, "This bid was already collected");
        }
        return null;
    }

    // The sold quantity leaves the seller's item (once, whichever of seller and winner collects first).
    void HandOver(World.MarketListing listing)
    {
        if (listing.handedOver)
        {
            return;
        }
        listing.handedOver = true;
        AccountWalletObj seller = World.Account(listing.sellerId);
        AccountItemObj item = seller != null ? AccountItem(seller, listing.accountItemId) : null;
        if (item == null)
        {
            return;
        }
        item.quantity -= listing.item.quantity;
        item.quantityOnSale = Math.Max(0, item.quantityOnSale - listing.item.quantity);
        if (item.quantity <= 0)
        {
            seller.accountItems.Remove(item);
        }
    }

    // The listed item into the winner's inventory: onto the stack for plain items, as a new item when it has metadata.
    // Returns what was obtained (the item with the obtained quantity).
    AccountItemObj GiveListedItem(AccountWalletObj account, World.MarketListing listing)
    {
        AccountItemObj listed = listing.item.AccountItem;
        int quantity = listing.item.quantity;
        if (listed.ItemMetadatas == null || listed.ItemMetadatas.items == null || listed.ItemMetadatas.items.Count == 0)
        {
            return CopyAccountItem(World.AddItem(account, listing.item.ItemBase, quantity), quantity);
        }
        AccountItemObj item = CopyAccountItem(listed, quantity);
        item.id = World.NewId("item");
        World.Resolve(account, item);
        account.accountItems.Add(item);
        return CopyAccountItem(item, quantity);
    }

    // A listing as the game reads it: seller, bid count and latest bid filled in.
    MarketplaceItemObj MarketItem(World.MarketListing listing)
    {
        MarketplaceItemObj item = JsonUtility.FromJson<MarketplaceItemObj>(JsonUtility.ToJson(listing.item));
        item.ItemBase = listing.item.ItemBase;
        item.AccountItem = listing.item.AccountItem;
        item.AccountWallet = MarketAccount(listing.sellerId);
        item.bidCount = listing.bids.Count;
        World.MarketBid latest = listing.LatestBid;
        if (latest != null)
        {
            item.latestBid = new MarketplaceItemBidMiniObj { id = latest.id, price = latest.price, status = latest.status, timestamp = latest.timestamp, accountWalletId = latest.accountWalletId, AccountWallet = MarketAccount(latest.accountWalletId) };
        }
        return item;
    }

    MarketplaceItemBidObj MarketBid(World.MarketListing listing, World.MarketBid bid)
    {
        MarketplaceItemObj item = MarketItem(listing);
        MarketplaceItemBidObj answer = new MarketplaceItemBidObj();
        answer.id = bid.id;
        answer.price = bid.price;
        answer.status = bid.status;
        answer.timestamp = bid.timestamp;
        answer.accountWalletId = bid.accountWalletId;
        answer.AccountWallet = MarketAccount(bid.accountWalletId);
        answer.MarketplaceItem = new MarketplaceItemMiniObj
        {
            id = item.id,
            itemBaseId = item.itemBaseId,
            createdDate = item.createdDate,
            endDate = item.endDate,
            bidCount = item.bidCount,
            quantity = item.quantity,
            price = item.price,
            status = item.status,
            itemType = item.itemType,
            listType = item.listType,
            ItemBase = item.ItemBase,
            AccountItem = item.AccountItem,
            AccountWallet = item.AccountWallet,
            latestBid = item.latestBid
        };
        return answer;
    }

    // Another account as a seller or bidder: who it is, not its wallet.
    AccountWalletMiniObj MarketAccount(string accountWalletId)
    {
        AccountWalletObj account = World.Account(accountWalletId);
        if (account == null)
        {
            return new AccountWalletMiniObj { id = accountWalletId };
        }
        return new AccountWalletMiniObj { id = account.id, userId = account.userId, nickname = account.nickname, username = account.username, roninAddress = account.roninAddress, profileIconId = account.profileIconId, profileAxieId = account.profileAxieId };
    }

    static AccountItemObj AccountItem(AccountWalletObj account, string accountItemId)
    {
        foreach (AccountItemObj item in account.accountItems)
        {
            if (item.id == accountItemId)
            {
                return item;
            }
        }
        return null;
    }

    static AccountItemObj CopyAccountItem(AccountItemObj item, int quantity)
    {
        AccountItemObj copy = JsonUtility.FromJson<AccountItemObj>(JsonUtility.ToJson(item));
        copy.ItemBase = item.ItemBase;
        copy.quantity = quantity;
        copy.quantityOnSale = 0;
        return copy;
    }

    // Whether one of the account's teams carries the item as a primal core, meta crystal or mana core.
    static bool IsEquipped(AccountWalletObj account, string accountItemId)
    {
        foreach (TeamSetupObj team in account.accountTeams)
        {
            foreach (string slots in new[] { team.primalCoreIds, team.metaIds, team.manaCoreIds })
            {
                if (slots != null && Array.IndexOf(slots.Split(','), accountItemId) >= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // A core's grade as the sell screen reads it: the Grade metadata's factor, else its value.
    static int ItemGrade(AccountItemObj item)
    {
        AccountItemMetadataObj grade = item.ItemMetadatas != null ? item.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString()) : null;
        if (grade == null)
        {
            return 0;
        }
        int value = Mathf.RoundToInt(grade.factor);
        if (value <= 0 && !string.IsNullOrEmpty(grade.value))
        {
            int.TryParse(grade.value, out value);
        }
        return value;
    }
}

public sealed partial class World
{
    // An auction runs this long from its listing (or relisting).
    public const long MarketAuctionLifetimeMs = 24L * 60 * 60 * 1000;

    // A listing in the seed: an item of the seller's (its quantityOnSale already set there), with times relative to the start.
    [Serializable]
    public sealed class SeedMarketListing
    {
        public string id;
        public string accountWalletId;
        public string accountItemId;
        public int quantity;
        public int price;
        public int startedMinutesAgo;
        // Negative for an auction that has already ended.
        public int endsInMinutes;
        public int status;
    }

    [Serializable]
    public sealed class SeedMarketBid
    {
        public string id;
        public string marketplaceItemId;
        public string accountWalletId;
        public int price;
        public int status;
        public int minutesAgo;
    }

    [Serializable]
    public sealed class SeedMarketplace
    {
        public List<SeedMarketListing> listings;
        // In the order they were placed.
        public List<SeedMarketBid> bids;
    }

    public sealed partial class Seed
    {
        public SeedMarketplace marketplace;
    }

    public sealed class MarketListing
    {
        // id, itemBaseId, dates, quantity, price, status, itemType, listType, ItemBase and a copy of the listed item.
        public MarketplaceItemObj item;
        public string sellerId;
        // The seller's item the listing holds on sale.
        public string accountItemId;
        // Whether the sold quantity has left the seller's item.
        public bool handedOver;
        // Oldest first; the last one is the latest.
        public readonly List<MarketBid> bids = new List<MarketBid>();

        public MarketBid LatestBid
        {
            get { return bids.Count > 0 ? bids[bids.Count - 1] : null; }
        }
    }

    public sealed class MarketBid
    {
        public string id;
        public int price;
        public int status;
        public long timestamp;
        public string accountWalletId;
    }

    List<MarketListing> marketListings;

    // Every listing, built from the seed on first use.
    public List<MarketListing> MarketListings
    {
        get
        {
            if (marketListings == null)
            {
                marketListings = new List<MarketListing>();
                LoadMarketplace(SeedData.marketplace);
            }
            return marketListings;
        }
    }

    void LoadMarketplace(SeedMarketplace seed)
    {
        if (seed == null)
        {
            return;
        }
        foreach (SeedMarketListing seeded in seed.listings)
        {
            AccountWalletObj seller = Account(seeded.accountWalletId);
            AccountItemObj item = null;
            foreach (AccountItemObj owned in seller.accountItems)
            {
                if (owned.id == seeded.accountItemId)
                {
                    item = owned;
                }
            }
            MarketListing listing = NewMarketListing(seller, item, seeded.quantity, seeded.price, Now - seeded.startedMinutesAgo * 60000L);
            listing.item.id = seeded.id;
            listing.item.endDate = Now + seeded.endsInMinutes * 60000L;
            listing.item.status = seeded.status;
        }
        foreach (SeedMarketBid seeded in seed.bids)
        {
            FindMarketListing(seeded.marketplaceItemId).bids.Add(new MarketBid { id = seeded.id, price = seeded.price, status = seeded.status, timestamp = Now - seeded.minutesAgo * 60000L, accountWalletId = seeded.accountWalletId });
        }
    }

    // A new auction (listType 1) of a quantity of the seller's item, running for a day from the start.
    public MarketListing NewMarketListing(AccountWalletObj seller, AccountItemObj accountItem, int quantity, int price, long start)
    {
        AccountItemObj listed = JsonUtility.FromJson<AccountItemObj>(JsonUtility.ToJson(accountItem));
        listed.ItemBase = accountItem.ItemBase;
        listed.quantity = quantity;
        listed.quantityOnSale = 0;

        MarketListing listing = new MarketListing();
        listing.sellerId = seller.id;
        listing.accountItemId = accountItem.id;
        listing.item = new MarketplaceItemObj();
        listing.item.id = NewId("listing");
        listing.item.itemBaseId = accountItem.GetItemBaseId();
        listing.item.createdDate = start;
        listing.item.endDate = start + MarketAuctionLifetimeMs;
        listing.item.quantity = quantity;
        listing.item.price = price;
        listing.item.status = (int)MarketplaceItemStatus.ONGOING;
        listing.item.itemType = accountItem.ItemBase.type;
        listing.item.listType = 1;
        listing.item.ItemBase = accountItem.ItemBase;
        listing.item.AccountItem = listed;
        MarketListings.Add(listing);
        return listing;
    }

    public MarketListing FindMarketListing(string marketplaceItemId)
    {
        foreach (MarketListing listing in MarketListings)
        {
            if (listing.item.id == marketplaceItemId)
            {
                return listing;
            }
        }
        return null;
    }

    public MarketListing FindMarketListingOfBid(string marketplaceItemBidId, out MarketBid bid)
    {
        foreach (MarketListing listing in MarketListings)
        {
            foreach (MarketBid placed in listing.bids)
            {
                if (placed.id == marketplaceItemBidId)
                {
                    bid = placed;
                    return listing;
                }
            }
        }
        bid = null;
        return null;
    }

    // The account's listings that still hold a listing slot (not yet collected).
    public int MarketListingCount(string accountWalletId)
    {
        int count = 0;
        foreach (MarketListing listing in MarketListings)
        {
            if (listing.sellerId == accountWalletId && listing.item.status == (int)MarketplaceItemStatus.ONGOING)
            {
                count++;
            }
        }
        return count;
    }
}
