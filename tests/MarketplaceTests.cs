// The marketplace jobs (Lobby scene): browsing auctions, bidding, collecting bids, listing items and the seller's listings,
// against the seeded seller Mira (acct-rival-2) and bidder Kaito (acct-rival-1).
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the lobby's marketplace as a player would, through Play commands that press controller
/// methods and read back the screen dump, and checks both the rendered text and the server's World.
/// Each test starts a fresh Play through SignedIn, which can change the World before the client's
/// first load. Refusal tests change World under its lock while a popup is already open and then
/// submit through Confirm, so the server's own checks produce the error panel text while the client
/// still offers the action. Checks on World content are also made inside that lock.
/// </summary>
public class MarketplaceTests
{
    /// <summary>
    /// Path prefixes into the screen dump for cloned list nodes. Tests append "#n" to address the
    /// n-th clone, as in Auction + "#2/priceText". Error is put in front of expected server
    /// messages, so a match shows the text sits in the error panel and not somewhere else on
    /// screen.
    /// </summary>
    const string Auction = "auctionContentRoot/marketplaceAuctionItemNodePrefab(Clone)";
    const string BidNode = "bidContentRoot/marketplaceItemBidNodePrefab(Clone)";
    const string Listing = "marketplaceListingItemContentRoot/marketplaceListingItemNodePrefab(Clone)";
    const string Error = "errorPanel/errorText: ";

    /// <summary>
    /// setUp runs against the server World before sign-in, so the client's first load already
    /// reflects the change, such as a lowered listing limit or an equipped core. After sign-in the
    /// obtained panel's close is pressed, so each test begins with that panel dismissed.
    /// </summary>
    static Play SignedIn(System.Action<World> setUp = null)
    {
        Play play = new Play();
        if (setUp != null)
        {
            // The lock is held only while setUp edits the World; SignIn runs after it is released.
            lock (play.Server.World)
            {
                setUp(play.Server.World);
            }
        }
        play.SignIn();
        play.Do("press ObtainedController.CloseObtainedPanel");
        return play;
    }

    /// <summary>
    /// Presses, waits, and only then takes the screen dump, so assertions see the result of
    /// whatever request the press started and not the screen as it was before the reply.
    /// </summary>
    static string Press(Play play, string button)
    {
        play.Do("press " + button);
        play.Do("wait");
        return play.Do("screen");
    }

    // The confirmation popup's YES after a button that asks first.
    static string Confirm(Play play, string button)
    {
        // Any error panel is hidden first, so a message left by an earlier refusal cannot satisfy
        // the next Contains check on the returned screen.
        play.Do("press AxieLobbyController.HideErrorPanel");
        play.Do("press " + button);
        // YES goes through Press, so the returned dump is taken after the server's answer has been
        // shown.
        return Press(play, "ConfirmationController.ConfirmYes");
    }

    /// <summary>
    /// Uses UnityEngine.Object's lookup, which returns the first active loaded object of type T.
    /// Tests use it to read a button group's interactable flag directly, because the screen dump
    /// shows only labels.
    /// </summary>
    static T Find<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    [Fact]
    public void BrowseShowsEveryAuctionAndFiltersByType()
    {
        using (Play play = SignedIn())
        {
            // The buy screen lists every seeded auction in a fixed order, so the node indices
            // below name specific listings.
            string screen = Press(play, "MarketplaceModeSelectController.DisplayMarketplaceBuy");
            Assert.Contains(Auction + "#1/itemNameText: Frost Mana", screen);
            Assert.Contains(Auction + "#1/sellerText: Seller: Mira", screen);
            Assert.Contains(Auction + "#1/bidStatusText: [No Bids]", screen);
            Assert.Contains(Auction + "#1/priceText: 100", screen);
            Assert.Contains(Auction + "#1/timerRoot/timerText: 22h 59m", screen);
            // With bids the price asked is the latest bid and one step.
            Assert.Contains(Auction + "#2/bidStatusText: [Latest Bid: 120 Gem by Kaito]", screen);
            // The asked 220 is the latest bid of 120 plus a step of 100, the same figure auction
            // #1 asks when it has no bids.
            Assert.Contains(Auction + "#2/priceText: 220", screen);
            // An ended auction shows no timer.
            Assert.Contains(Auction + "#3/itemNameText: Guard Crystal", screen);
            // An ended auction has no timerRoot at all, so the check is on the path prefix rather
            // than on any timer text.
            Assert.DoesNotContain(Auction + "#3/timerRoot", screen);
            // Auction #5 is the player's own listing and carries the player's own name as seller;
            // the own-item refusal test addresses it by this index.
            Assert.Contains(Auction + "#5/sellerText: Seller: Lunacian", screen);

            // The Auction prefix is dropped here because filtering rebuilds the list and renumbers
            // its clones.
            screen = Press(play, "MarketplaceBuyController.SelectFilterIndex 3");
            Assert.Contains("/itemNameText: Frost Mana", screen);
            Assert.DoesNotContain("/itemNameText: Tide Core", screen);
        }
    }

    [Fact]
    public void BidRaisesTheLatestBidAndHoldsTheGems()
    {
        using (Play play = SignedIn())
        {
            Press(play, "MarketplaceModeSelectController.DisplayMarketplaceBuy");
            // Node #2 is the auction that already has a 120 bid.
            string screen = Press(play, "MarketplaceAuctionItemNodeController#2.DisplayBidScreen");
            Assert.Contains("mainPopup/priceText: 220", screen);
            Assert.Contains("Kaito placed a bid", screen);
            // Not down to the latest bid, not up past the 300 gems held.
            play.Do("press MarketplaceAuctionItemBidController.MinusPrice");
            // Both presses leave 220: one step down would reach the 120 latest bid, and one step
            // up would ask 320 of the 300 gems held.
            play.Do("press MarketplaceAuctionItemBidController.AddPrice");
            Assert.Contains("mainPopup/priceText: 220", play.Do("screen"));

            screen = Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem");
            Assert.Contains("obtainedTitleText: BID PLACED", screen);
            Assert.Contains("220 GEMS", screen);
            // The gems are held as soon as the bid is placed: 300 − 220 = 80.
            Assert.Contains("gemCount: 80", screen);
            Assert.Contains(Auction + "#2/bidStatusText: [Latest Bid: 220 Gem by Lunacian]", screen);
            // The player now leads this auction, so the bid button is greyed.
            Assert.False(Find<MarketplaceAuctionItemBidController>().bidButtonGroup.interactable);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Equal(80, world.Account("acct-player").gemAmount);
                World.MarketListing tide = world.FindMarketListing("mkt-rival-2-tide");
                Assert.Equal("acct-player", tide.LatestBid.accountWalletId);
                Assert.Equal(220, tide.LatestBid.price);
                // Status 2 is the value the outbid earlier bid is given; the later outbid test
                // writes the same value by hand to outbid the player.
                Assert.Equal(2, tide.bids.Find(b => b.id == "bid-rival-1-tide").status);
            }
        }
    }

    // What changed while the popup was open, and what its greyed-out button stands for, is refused by the server.
    [Fact]
    public void BidsAreRefusedOverGemsAtOrBelowTheLatestOnEndedOwnOrLeadingAuctions()
    {
        using (Play play = SignedIn())
        {
            Press(play, "MarketplaceModeSelectController.DisplayMarketplaceBuy");
            // Node #1 is the auction with no bids, asking 100.
            Press(play, "MarketplaceAuctionItemNodeController#1.DisplayBidScreen");
            lock (play.Server.World)
            {
                // Gems are lowered to 50 after the popup has opened, below its 100 ask, so only
                // the server's check can refuse the bid.
                play.Server.World.Account("acct-player").gemAmount = 50;
            }
            Assert.Contains(Error + "Not enough Rainbow Gems", Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem"));

            Press(play, "MarketplaceAuctionItemNodeController#1.DisplayBidScreen");
            lock (play.Server.World)
            {
                play.Server.World.Account("acct-player").gemAmount = 300;
                // The inserted rival bid equals the 100 the open popup still asks, so the player's
                // bid is at the latest bid, not above it.
                play.Server.World.FindMarketListing("mkt-rival-2-frost").bids.Add(new World.MarketBid { id = "bid-kaito-frost", price = 100, status = 1, timestamp = play.Server.World.Now, accountWalletId = "acct-rival-1" });
            }
            Assert.Contains(Error + "Your bid must be above the latest bid of 100 Rainbow Gems", Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem"));

            Press(play, "MarketplaceAuctionItemNodeController#1.DisplayBidScreen");
            lock (play.Server.World)
            {
                // The end date is set to a time before Now, so the auction has closed while the
                // popup was open.
                play.Server.World.FindMarketListing("mkt-rival-2-frost").item.endDate = play.Server.World.Now - 1000;
            }
            Assert.Contains(Error + "This auction has ended", Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem"));

            Press(play, "MarketplaceAuctionItemNodeController#2.DisplayBidScreen");
            // This bid succeeds at 220 and takes 300 − 220 = 80 gems; it is the only bid in this
            // test that holds gems.
            Assert.Contains("BID PLACED", Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem"));
            Assert.False(Find<MarketplaceAuctionItemBidController>().bidButtonGroup.interactable);
            // The greyed button is pressed anyway through Confirm, so the request reaches the
            // server, which refuses the leading bidder.
            Assert.Contains(Error + "You already have the highest bid", Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem"));

            // The player's own expired guard crystal, running again.
            lock (play.Server.World)
            {
                // The end date moves past Now, so the player's own listing runs again.
                // InitializeAuctionList then reloads the list so node #5 shows it as live.
                play.Server.World.FindMarketListing("mkt-player-guard").item.endDate = play.Server.World.Now + 3600000;
            }
            Press(play, "MarketplaceBuyController.InitializeAuctionList");
            string screen = Press(play, "MarketplaceAuctionItemNodeController#5.DisplayBidScreen");
            Assert.Contains("mainPopup/sellerText: Seller: Lunacian", screen);
            Assert.False(Find<MarketplaceAuctionItemBidController>().bidButtonGroup.interactable);
            Assert.Contains(Error + "You cannot bid on your own item", Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem"));
            lock (play.Server.World)
            {
                // Still 80: none of the refused bids took gems, and the player's own listing
                // gained no bid.
                Assert.Equal(80, play.Server.World.Account("acct-player").gemAmount);
                Assert.Empty(play.Server.World.FindMarketListing("mkt-player-guard").bids);
            }
        }
    }

    [Fact]
    public void CollectingALostBidReturnsItsGemsAndAWonBidItsItem()
    {
        using (Play play = SignedIn())
        {
            Press(play, "MarketplaceModeSelectController.DisplayMarketplaceBuy");
            string screen = Press(play, "MarketplaceBuyController.InitializeBidsList");
            // The seeded data gives the player a lost bid on Tide Core and a won bid on Guard
            // Crystal.
            Assert.Contains(BidNode + "#1/itemNameText: Tide Core", screen);
            Assert.Contains(BidNode + "#1/bidStatusText: Bid Lost", screen);
            Assert.Contains(BidNode + "#2/itemNameText: Guard Crystal", screen);
            Assert.Contains(BidNode + "#2/bidStatusText: Bid Won", screen);

            screen = Press(play, "MarketplaceBidNodeController#1.CollectBid");
            Assert.Contains("obtainedNodePrefab(Clone)/itemQuantityText: 110", screen);
            // The lost 110 bid is returned: 300 + 110 = 410.
            Assert.Contains("gemCount: 410", screen);
            Assert.Contains(BidNode + "#1/bidStatusText: Collected", screen);

            // The obtained panel from the first collection is closed before the second press.
            play.Do("press ObtainedController.CloseObtainedPanel");
            screen = Press(play, "MarketplaceBidNodeController#2.CollectBid");
            Assert.Contains("obtainedNodePrefab(Clone)/itemNameText: Guard Crystal", screen);
            Assert.Contains(BidNode + "#2/bidStatusText: Collected", screen);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                AccountWalletObj player = world.Account("acct-player");
                Assert.Equal(410, player.gemAmount);
                // Two copies: the Guard Crystal the player already owned plus the one won. The
                // seller's copy is removed, and the won bid's status becomes 3.
                Assert.Equal(2, player.accountItems.FindAll(i => i.accountItemItemBaseId == "item-guard-crystal").Count);
                Assert.DoesNotContain(world.Account("acct-rival-2").accountItems, i => i.id == "item-acct-rival-2-guard");
                Assert.Equal(3, world.FindMarketListing("mkt-rival-2-guard").bids[0].status);
            }
        }
    }

    // A leading bid cannot be collected before the end; once outbid, its gems come back at once.
    [Fact]
    public void ALeadingBidWaitsAndAnOutbidOneReturnsItsGems()
    {
        using (Play play = SignedIn())
        {
            Press(play, "MarketplaceModeSelectController.DisplayMarketplaceBuy");
            Press(play, "MarketplaceAuctionItemNodeController#1.DisplayBidScreen");
            // A bid at the 100 ask on auction #1, leaving 300 − 100 = 200.
            Confirm(play, "MarketplaceAuctionItemBidController.AttemptBidItem");
            play.Do("press ObtainedController.CloseObtainedPanel");

            string screen = Press(play, "MarketplaceBuyController.InitializeBidsList");
            Assert.Contains(BidNode + "#1/itemNameText: Frost Mana", screen);
            Assert.Contains(BidNode + "#1/bidStatusText: Bid Leading", screen);
            // A leading bid cannot be collected. Its button is greyed, and pressing it anyway
            // opens no obtained panel.
            Assert.False(Find<MarketplaceBidNodeController>().collectButtonGroup.interactable);
            screen = Press(play, "MarketplaceBidNodeController#1.CollectBid");
            Assert.DoesNotContain("obtainedTitleText", screen);

            lock (play.Server.World)
            {
                World world = play.Server.World;
                Assert.Equal(200, world.Account("acct-player").gemAmount);
                World.MarketListing frost = world.FindMarketListing("mkt-rival-2-frost");
                // The outbid is made by hand: the player's bid gets status 2 and a higher rival
                // bid is appended. This works because LatestBid is the player's bid at this point.
                frost.LatestBid.status = 2;
                frost.bids.Add(new World.MarketBid { id = "bid-kaito-frost", price = 200, status = 1, timestamp = world.Now, accountWalletId = "acct-rival-1" });
            }
            // The list is reloaded so the client reads the changed bid state.
            screen = Press(play, "MarketplaceBuyController.InitializeBidsList");
            Assert.Contains(BidNode + "#1/bidStatusText: Bid Lost", screen);
            screen = Press(play, "MarketplaceBidNodeController#1.CollectBid");
            Assert.Contains("obtainedNodePrefab(Clone)/itemQuantityText: 100", screen);
            // The 100 comes back: 200 + 100 = 300.
            Assert.Contains("gemCount: 300", screen);
            lock (play.Server.World)
            {
                Assert.Equal(300, play.Server.World.Account("acct-player").gemAmount);
            }
        }
    }

    [Fact]
    public void ListingAnItemPutsItUpForAuctionAtTheChosenPrice()
    {
        using (Play play = SignedIn())
        {
            string screen = Press(play, "MarketplaceModeSelectController.DisplayMarketplaceSell");
            // Two of five listings are already used by the seeded sold and expired listings.
            Assert.Contains("maxListingText: 2/5", screen);
            play.Do("press MarketplaceSellController.SelectFilterIndex 1");
            play.Do("press MarketplaceSellItemNodeController#1.SelectItem");
            Assert.Contains("itemNameText: Blaze Core", play.Do("screen"));
            // Not below the base price of 100.
            play.Do("press MarketplaceSellController.MinusPrice");
            // 100 is the floor, so MinusPrice leaves it unchanged; one AddPrice adds a step,
            // giving 200.
            Assert.Contains("priceText: 100", play.Do("screen"));
            play.Do("press MarketplaceSellController.AddPrice");
            screen = play.Do("screen");
            Assert.Contains("priceText: 200", screen);
            Assert.Contains("sellButtonText: LIST", screen);

            screen = Confirm(play, "MarketplaceSellController.AttemptListItem");
            Assert.Contains("obtainedTitleText: LISTED", screen);
            Assert.Contains("equipNameText[0]: Blaze Core", screen);
            Assert.Contains("maxListingText: 3/5", screen);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                // The new listing is looked up by its account item id, because its own id is not
                // known to the test.
                World.MarketListing listed = world.MarketListings.Find(l => l.accountItemId == "item-player-blaze");
                Assert.NotNull(listed);
                Assert.Equal(200, listed.item.price);
                Assert.Equal(1, listed.item.quantity);
                Assert.True(listed.item.endDate > world.Now);
                // Listing puts the single item on sale, so its quantityOnSale becomes 1.
                Assert.Equal(1, world.Account("acct-player").accountItems.Find(i => i.id == "item-player-blaze").quantityOnSale);
            }
        }
    }

    /// <summary>
    /// The label shows which rule blocks listing, and the group's interactable flag shows that the
    /// button cannot be used.
    /// </summary>
    static void AssertSellButton(Play play, string label)
    {
        Assert.Contains("sellButton/sellButtonText: " + label, play.Do("screen"));
        Assert.False(Find<MarketplaceSellController>().sellButtonGroup.interactable);
    }

    [Fact]
    public void ListingIsRefusedAsTheButtonsSay()
    {
        using (Play play = SignedIn(world =>
        {
            // Limit 2 with the two seeded listings makes the first item show MAXED LISTING. Blaze
            // Core is equipped as a primal core in the first team, which later gives it the
            // unequip button.
            world.Account("acct-player").listLimit = 2;
            world.Account("acct-player").accountTeams[0].primalCoreIds = "item-player-blaze,,";
        }))
        {
            Press(play, "MarketplaceModeSelectController.DisplayMarketplaceSell");
            play.Do("press MarketplaceSellController.SelectFilterIndex 3");
            play.Do("press MarketplaceSellItemNodeController#1.SelectItem");
            AssertSellButton(play, "MAXED LISTING");

            // Taking the expired guard crystal back frees a listing.
            Press(play, "MarketplaceSellController.InitializeListing");
            // Collecting expired listing #2 frees one slot: 2 − 1 = 1 of 2.
            string screen = Press(play, "MarketplaceListingItemNodeController#2.CollectItem");
            Assert.Contains("maxListingText: 1/2", screen);
            play.Do("press ObtainedController.CloseObtainedPanel");
            // The sell screen is reinitialized after the collection, so the item list and the
            // limit shown are reloaded.
            Press(play, "MarketplaceSellController.InitializeMarketplaceSell");

            play.Do("press MarketplaceSellController.SelectFilterIndex 3");
            play.Do("press MarketplaceSellItemNodeController#1.SelectItem");
            Assert.Contains("itemNameText: Ember Mana", play.Do("screen"));
            AssertSellButton(play, "NEEDS RESET");
            play.Do("press MarketplaceSellController.SelectFilterIndex 1");
            play.Do("press MarketplaceSellItemNodeController#2.SelectItem");
            Assert.Contains("itemNameText: Tide Core", play.Do("screen"));
            // Tide Core's listing is sold but not yet collected, so the item still counts as on
            // sale.
            AssertSellButton(play, "ON SALE");
            play.Do("press MarketplaceSellController.SelectFilterIndex 1");
            play.Do("press MarketplaceSellItemNodeController#1.SelectItem");
            Assert.Contains("itemNameText: Blaze Core", play.Do("screen"));
            Assert.True(Find<MarketplaceSellController>().unequipButton.activeSelf);
            // An equipped item offers unequip in place of the sell button.
            Assert.False(Find<MarketplaceSellController>().sellButton.activeSelf);

            // The limit lowered elsewhere while the screen still offers LIST.
            play.Do("press MarketplaceSellController.SelectFilterIndex 5");
            play.Do("press MarketplaceSellItemNodeController#1.SelectItem");
            Assert.Contains("sellButtonText: LIST", play.Do("screen"));
            lock (play.Server.World)
            {
                // With the sold listing still counted, a limit of 1 is reached, although the
                // screen loaded under limit 2 still offers LIST.
                play.Server.World.Account("acct-player").listLimit = 1;
            }
            Assert.Contains(Error + "You have reached your listing limit", Confirm(play, "MarketplaceSellController.AttemptListItem"));

            lock (play.Server.World)
            {
                World world = play.Server.World;
                world.Account("acct-player").listLimit = 0;
                // Collecting the expired listing set its status to 3 and cleared the item's
                // quantityOnSale, and the refused item was never listed.
                Assert.Equal(3, world.FindMarketListing("mkt-player-guard").item.status);
                Assert.Equal(0, world.Account("acct-player").accountItems.Find(i => i.id == "item-player-guard").quantityOnSale);
                Assert.DoesNotContain(world.MarketListings, l => l.accountItemId == "item-player-swift");
            }
            play.Do("press AxieLobbyController.HideErrorPanel");
            // Listing limit 0 takes effect on the client only after the account is reloaded, and
            // it then shows as N/A and NO LISTING.
            Press(play, "AxieLobbyController.RefreshAccountAndReloadLobby");
            screen = Press(play, "MarketplaceModeSelectController.DisplayMarketplaceSell");
            Assert.Contains("maxListingText: N/A", screen);
            play.Do("press MarketplaceSellController.SelectFilterIndex 5");
            play.Do("press MarketplaceSellItemNodeController#1.SelectItem");
            AssertSellButton(play, "NO LISTING");
        }
    }

    [Fact]
    public void YourListingsShowTheirBidsCollectTheSaleAndRelistTheExpired()
    {
        using (Play play = SignedIn())
        {
            Press(play, "MarketplaceModeSelectController.DisplayMarketplaceSell");
            // The seeded player listings: Tide Core sold with one bid, Guard Crystal expired.
            string screen = Press(play, "MarketplaceSellController.InitializeListing");
            Assert.Contains(Listing + "#1/itemNameText: Tide Core", screen);
            Assert.Contains(Listing + "#1/statusRoot/statusText: Sold", screen);
            Assert.Contains(Listing + "#1/viewBidsText: BIDS (1)", screen);
            Assert.Contains(Listing + "#2/itemNameText: Guard Crystal", screen);
            Assert.Contains(Listing + "#2/statusRoot/statusText: Expired", screen);

            screen = Press(play, "MarketplaceListingItemNodeController#1.ViewBids");
            // The bid history's first entry is the auction start; the bid follows it.
            Assert.Contains("bidHistoryNodePrefab(Clone)#1/descText: Lunacian started auction", screen);
            Assert.Contains("bidHistoryNodePrefab(Clone)#2/descText: Mira placed a bid", screen);
            Assert.Contains("bidHistoryNodePrefab(Clone)#2/priceText: 110", screen);
            play.Do("press MarketplaceBidHistoryController.ClosePopup");

            screen = Press(play, "MarketplaceListingItemNodeController#1.CollectItem");
            Assert.Contains("obtainedNodePrefab(Clone)/itemQuantityText: 110", screen);
            // Collecting the sale adds its 110 gems (300 + 110 = 410) and drops the sold listing,
            // leaving 1 of 5.
            Assert.Contains("gemCount: 410", screen);
            Assert.Contains("maxListingText: 1/5", screen);
            Assert.DoesNotContain("itemNameText: Tide Core", screen);
            play.Do("press ObtainedController.CloseObtainedPanel");

            // With Tide Core gone, node #1 is now the expired Guard Crystal listing.
            screen = Confirm(play, "MarketplaceListingItemNodeController#1.RelistItem");
            Assert.Contains("obtainedTitleText: LISTED", screen);
            Assert.Contains("/timerRoot/timerText: 23h 59m", screen);
            Assert.Contains("/viewBidsText: NO BIDS", screen);
            lock (play.Server.World)
            {
                World world = play.Server.World;
                AccountWalletObj player = world.Account("acct-player");
                Assert.Equal(410, player.gemAmount);
                Assert.DoesNotContain(player.accountItems, i => i.id == "item-player-tide");
                // After collection the sold item leaves the player, the sold listing has status 2,
                // and the relisted listing ends after Now.
                Assert.Equal(2, world.FindMarketListing("mkt-player-tide").item.status);
                Assert.True(world.FindMarketListing("mkt-player-guard").item.endDate > world.Now);
            }
        }
    }
}
