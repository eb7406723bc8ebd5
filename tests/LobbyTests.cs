// The lobby and the account: each job a new player does in the Lobby scene, through the start and the server stand-in.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Play inside a using block, so it starts from a fresh world and the game
/// and server are disposed when the test ends. The fixed balances asserted throughout, such as 300
/// gems and 25300 shards once the lobby has loaded, rely on that fresh start.
/// </summary>
public class LobbyTests
{
    // The scene's object of a type (what the player sees but the screen does not print: buttons, images).
    static T Scene<T>() where T : UnityEngine.Object
    {
        // Unity returns an active object of the type, or null when none is loaded. With several
        // nodes of one type, such as quest or shop nodes, the tests do not control which one comes
        // back.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    // The player's account as the server holds it, changed under the world's lock (before sign-in: how the account was left).
    static void Account(Play play, Action<AccountWalletObj> change)
    {
        // The server answers requests while the test runs. Locking the same World object keeps a
        // change from landing halfway through a request that reads the account.
        lock (play.Server.World)
        {
            change(play.Server.World.Player);
        }
    }

    /// <summary>
    /// This is the reading counterpart of Account. The selector runs inside the lock, so the value
    /// it returns reflects one consistent state of the account.
    /// </summary>
    static T Read<T>(Play play, Func<AccountWalletObj, T> read)
    {
        lock (play.Server.World)
        {
            return read(play.Server.World.Player);
        }
    }

    /// <summary>
    /// Find takes the first account item whose base id matches. A missing item counts as 0, so
    /// tests can compare quantities before and after a purchase or claim without handling null.
    /// </summary>
    static int Items(AccountWalletObj account, string itemBaseId)
    {
        AccountItemObj item = account.accountItems.Find(i => i.GetItemBaseId() == itemBaseId);
        return item != null ? item.quantity : 0;
    }

    // A button: the press, then the frames until its requests are answered and the panels have moved.
    static string Press(Play play, string target)
    {
        // The press output is returned, not the wait's. Callers check it for the object the press
        // resolved to, or for "threw", to prove that the handler itself did not fail.
        string pressed = play.Do("press " + target);
        // Without this wait, the screen or account could be read before the request finished, and
        // asserts on gems or panels would see old values.
        play.Do("wait");
        return pressed;
    }

    // Signs in and closes the dojo earnings the lobby collects on entry.
    static void EnterLobby(Play play)
    {
        // Sign-in must land in the Lobby scene. Otherwise the close press below, and every test
        // built on EnterLobby, would act on the wrong scene.
        Assert.Contains("scene Lobby", play.SignIn());
        Press(play, "ObtainedController.CloseObtainedPanel");
    }

    [Fact]
    public void LobbyLoadsTheAccountUnlocksFeaturesByStageAndRefreshes()
    {
        using (Play play = new Play())
        {
            // Stage 5 is set before sign-in, so the first lobby load sees it. At stage 5,
            // inventory and blessing are unlocked, but shop and forge are not.
            Account(play, a => a.AccountStat.latestStageCleared = 5);
            EnterLobby(play);
            string lobby = play.Do("screen");
            Assert.Contains("playerName: Lunacian", lobby);
            Assert.Contains("roninAddress: ronin:7a1c3e5f9b2d4a6c8e0f1a3b5c7d9e1f2a4b6c8d", lobby);
            Assert.Contains("energyCount: 20/20", lobby);
            Assert.Contains("badgeCount: 25", lobby);
            Assert.Contains("gemCount: 300", lobby);
            Assert.Contains("axieMixers[2]: axie 1003 Thorn", lobby);
            AxieLobbyController controller = Scene<AxieLobbyController>();
            Assert.True(controller.inventoryButton.activeSelf);
            Assert.True(controller.blessingButtonRoot.activeSelf);
            Assert.False(controller.shopButton.activeSelf);
            Assert.False(controller.forgeButton.activeSelf);

            // The account changed elsewhere: a refresh shows it, a reload downloads the base data again.
            Account(play, a => { a.gemAmount = 450; a.AccountStat.latestStageCleared = 10; });
            // A refresh shows the new gem amount of 450 but leaves the shop locked even at stage
            // 10. Feature unlocks are evaluated only when the lobby loads, as the reload below
            // shows.
            Press(play, "AxieLobbyController.RefreshAccountAndSyncLobby");
            Assert.Contains("gemCount: 450", play.Do("screen"));
            Assert.False(Scene<AxieLobbyController>().shopButton.activeSelf);

            // The reload reruns the lobby load: the stage-10 account now unlocks both shop and
            // forge, and the gems stay at 450.
            Press(play, "AxieLobbyController.ReloadLobby");
            Assert.Contains("scene Lobby", play.Do("wait"));
            Assert.Contains("gemCount: 450", play.Do("screen"));
            Assert.True(Scene<AxieLobbyController>().shopButton.activeSelf);
            Assert.True(Scene<AxieLobbyController>().forgeButton.activeSelf);

            // The settings gate: under maintenance the lobby does not load and sends the player back.
            lock (play.Server.World)
            {
                // The setting is looked up by name and its value is stored as the string "1".
                play.Server.World.ClientSettings.items.Find(setting => setting.name == "MAINTENANCE").value = "1";
            }
            Press(play, "AxieLobbyController.ReloadLobby");
            // With maintenance on, the reload ends in MainMenu instead of Lobby.
            Assert.Contains("scene MainMenu", play.Do("wait"));
        }
    }

    // A streak of 5 broken three days ago starts again at day 1; a blessing on the next day goes on to day 2.
    [Fact]
    public void BlessingPaysShardsAndAnItemThenCoolsDown()
    {
        using (Play play = new Play())
        {
            // Milliseconds per day, 24 × 60 × 60 × 1000. The blessing dates are compared with
            // World.Now in milliseconds.
            const long Day = 86400000L;
            // The last blessing was three days ago and the next one was due two days ago. The
            // blessing is therefore available, but the streak of 5 is broken and counting starts
            // again at 1, as blessingCountText shows below.
            Account(play, a => a.blessingStatus = new AtiaBlessingStatusObj
            {
                streak = 5, currentlyActivated = true, lastBlessingDate = play.Server.World.Now - 3 * Day, nextBlessingDate = play.Server.World.Now - 2 * Day
            });
            EnterLobby(play);
            // Balances are read after entering the lobby, so any dojo earnings already collected
            // do not skew the before-and-after difference.
            int shards = Read(play, a => a.shardAmount);
            int packs = Read(play, a => Items(a, "item-energy-pack"));
            Press(play, "AxieLobbyController.InitiateReceiveBlessing");
            string obtained = play.Do("screen");
            // The obtained panel lists 200 as the first reward and 1 as the second. The account
            // checks below tie these to shards and an energy pack.
            Assert.Contains("itemRoot[0]/itemQuantityText[0]: 200", obtained);
            Assert.Contains("itemRoot[1]/itemQuantityText[1]: 1", obtained);
            Assert.Contains("shardCount: " + (shards + 200), obtained);
            Assert.Contains("blessingCountText: 1", obtained);
            Assert.Equal(shards + 200, Read(play, a => a.shardAmount));
            Assert.Equal(packs + 1, Read(play, a => Items(a, "item-energy-pack")));

            // Until the daily reset the button counts down and is off; the server refuses a second blessing.
            AxieLobbyController controller = Scene<AxieLobbyController>();
            Assert.False(controller.blessingButtonGroup.interactable);
            // The regex asks only for a digit after the label, so any countdown value passes as
            // long as it is numeric.
            Assert.Matches("blessingButtonText: \\d", play.Do("screen"));
            // Press calls the handler even though the button group is not interactable, so the
            // server's own refusal is what gets tested.
            Press(play, "AxieLobbyController.InitiateReceiveBlessing");
            Assert.Contains("errorText: Atia's Blessing is not ready yet.", play.Do("screen"));
            Assert.Equal(shards + 200, Read(play, a => a.shardAmount));

            Account(play, a =>
            {
                // Moving the last blessing back a day and making the next due 1 ms ago makes today
                // look like the day after yesterday's blessing. The streak therefore continues to
                // day 2.
                a.blessingStatus.lastBlessingDate -= Day;
                a.blessingStatus.nextBlessingDate = play.Server.World.Now - 1;
            });
            // The refresh pulls the edited blessing status into the client before the second
            // press.
            Press(play, "AxieLobbyController.RefreshAccountAndSyncLobby");
            Press(play, "AxieLobbyController.InitiateReceiveBlessing");
            Assert.Contains("blessingCountText: 2", play.Do("screen"));
            // 450 − 200 means the day-2 blessing paid 250 shards, 50 more than day 1.
            Assert.Equal(shards + 450, Read(play, a => a.shardAmount));
        }
    }

    [Fact]
    public void DojoEarningsAreCollectedWhenTheLobbyLoadsOnlyWhenDue()
    {
        using (Play play = new Play())
        {
            // Honor cores are read before SignIn because entering the lobby is what collects them.
            int cores = Read(play, a => Items(a, "item-honor-core"));
            Assert.Contains("scene Lobby", play.SignIn());
            string lobby = play.Do("screen");
            // SignIn is used here instead of EnterLobby, which would close this panel before the
            // screen could be checked.
            Assert.Contains("obtainedTitleText: Dojo Earning Collected", lobby);
            Assert.Contains("itemQuantityText[0]: 300", lobby);
            // 25300 is the shard balance after collection. The later tests start from it.
            Assert.Contains("shardCount: 25300", lobby);
            Assert.Equal(25300, Read(play, a => a.shardAmount));
            // The collection also sets dojo points to 130 and adds one honor core.
            Assert.Equal(130, Read(play, a => a.AccountStat.dojoPoints));
            Assert.Equal(cores + 1, Read(play, a => Items(a, "item-honor-core")));

            // Loading the lobby again within the collection delay collects nothing.
            Press(play, "ObtainedController.CloseObtainedPanel");
            // The reload happens right after the collection, so the delay has not passed. No
            // earnings panel appears and shards stay at 25300.
            Press(play, "AxieLobbyController.ReloadLobby");
            Assert.DoesNotContain("Dojo Earning Collected", play.Do("screen"));
            Assert.Equal(25300, Read(play, a => a.shardAmount));
        }
    }

    [Fact]
    public void ProfileIconIsPickedForANewPlayerAndChangedFromTheSelect()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            // No saved icon: the lobby picks a global one and saves it.
            string picked = Read(play, a => a.profileIconId);
            // Whichever of the four global icons was picked, it is already saved on the server
            // account, which is what this read shows.
            Assert.Contains(picked, new[] { "icon-beast", "icon-aquatic", "icon-plant", "icon-bird" });
            // The lobby image's texture name matches the icon id, so the client shows the saved
            // icon.
            Assert.Equal(picked, Scene<AxieLobbyController>().profileImage.sprite.texture.name);

            Press(play, "ProfileController.DisplayProfileSelect");
            Assert.Contains("ProfileController/profileSelectRoot", play.Do("screen"));
            // The index is looked up by id rather than hard-coded, so the test does not depend on
            // the list's order. FindIndex returns −1 if the icon is absent.
            int champion = Scene<ProfileController>().profileIconList.FindIndex(icon => icon.profileIconId == "icon-champion");
            // SelectProfileIndex only marks the choice. Nothing reaches the server until
            // SaveProfileIcon.
            Press(play, "ProfileController.SelectProfileIndex " + champion);
            Press(play, "ProfileController.SaveProfileIcon");
            // Saving closes the select panel and writes the id to both the server account and the
            // lobby image.
            Assert.DoesNotContain("profileSelectRoot", play.Do("screen"));
            Assert.Equal("icon-champion", Read(play, a => a.profileIconId));
            Assert.Equal("icon-champion", Scene<AxieLobbyController>().profileImage.sprite.texture.name);
        }
    }

    [Fact]
    public void MailboxListsCollectsOneAndAllAndRemoves()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            Press(play, "MailboxController.DisplayMailboxPanel");
            string mailbox = play.Do("screen");
            // The alarm counts 2 mails to collect, while three nodes are listed. At least one
            // listed mail is therefore not counted.
            Assert.Contains("mailboxAlarmText: 2", mailbox);
            Assert.Contains("mailboxNodePrefab(Clone)#1/subjectText: Welcome, Lunacian", mailbox);
            Assert.Contains("mailboxNodePrefab(Clone)#2/subjectText: Dojo report", mailbox);
            Assert.Contains("mailboxNodePrefab(Clone)#3/subjectText: Launch thanks", mailbox);
            // The fourth mail is not listed at all.
            Assert.DoesNotContain("New Year gift", mailbox);

            // Node numbers follow the on-screen order, so #1 is the "Welcome, Lunacian" mail.
            Press(play, "MailboxNodeController#1.CollectMail");
            string collected = play.Do("screen");
            Assert.Contains("itemQuantityText[0]: 1000", collected);
            // The collected mail raises gems from 300 to 320 and drops the alarm from 2 to 1.
            Assert.Contains("gemCount: 320", collected);
            Assert.Contains("mailboxAlarmText: 1", collected);

            Press(play, "ObtainedController.CloseObtainedPanel");
            // Claim-all takes the one remaining claimable mail, which pays Primal Dust, and the
            // alarm disappears once nothing is left.
            Press(play, "MailboxController.ClaimAllMail");
            string all = play.Do("screen");
            Assert.Contains("itemNameText: Primal Dust", all);
            Assert.DoesNotContain("mailboxAlarmText", all);
            Assert.Equal(600, Read(play, a => Items(a, "item-primal-dust")));

            Press(play, "ObtainedController.CloseObtainedPanel");
            // Node #3 is "Launch thanks", whose server id is mail-player-4. Node numbers and mail
            // ids do not line up.
            Press(play, "MailboxNodeController#3.RemoveMail");
            Assert.DoesNotContain("Launch thanks", play.Do("screen"));
            Assert.Null(Read(play, a => a.accountMails.Find(m => m.id == "mail-player-4")));
        }
    }

    [Fact]
    public void MailThatExpiredOrWasCollectedMeanwhileIsRefused()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            Press(play, "MailboxController.DisplayMailboxPanel");
            // While the mailbox is open, the first mail is collected on another device and the second one expires.
            Account(play, a => a.accountMails.Find(m => m.id == "mail-player-1").collected = 1);
            Account(play, a => a.accountMails.Find(m => m.id == "mail-player-2").expiryDate = play.Server.World.Now - 1);
            // Node #1 stands for mail-player-1 and node #2 for mail-player-2, matching the two
            // edits above.
            Press(play, "MailboxNodeController#1.CollectMail");
            Assert.Contains("errorText: This mail has already been collected.", play.Do("screen"));
            // The error panel is hidden before the next press so each error text is checked on its
            // own.
            Press(play, "AxieLobbyController.HideErrorPanel");
            Press(play, "MailboxNodeController#2.CollectMail");
            Assert.Contains("errorText: This mail has expired.", play.Do("screen"));
            Press(play, "AxieLobbyController.HideErrorPanel");

            // Claim-all finds nothing left: no error, the mailbox is loaded again and shows no claimable mail.
            Press(play, "MailboxController.ClaimAllMail");
            string screen = play.Do("screen");
            // Claim-all with nothing claimable shows no error panel. The mailbox is reloaded and
            // no longer lists the expired "Dojo report".
            Assert.DoesNotContain("errorPanel", screen);
            Assert.DoesNotContain("Dojo report", screen);
            Assert.DoesNotContain("mailboxAlarmText", screen);
            // Shards stay at the post-entry 25300 and Primal Dust at 500, so neither refused mail
            // paid anything.
            Assert.Equal(25300, Read(play, a => a.shardAmount));
            Assert.Equal(500, Read(play, a => Items(a, "item-primal-dust")));
        }
    }

    [Fact]
    public void QuestsShowProgressAndClaimOneAndAll()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            // The notification counts the claimable quests across filters: the daily one claimed
            // first and the achievement that claim-all takes.
            Assert.Contains("questNotificationText: 2", play.Do("screen"));
            Press(play, "QuestController.DisplayQuestPanel");
            string daily = play.Do("screen");
            Assert.Contains("questNodePrefab(Clone)#1/questTitleText: Win 3 wild hunts", daily);
            Assert.Contains("questNodePrefab(Clone)#1/progressText: 3/3", daily);
            // Scene returns one quest node. Its claim button is visible because 3/3 meets the
            // goal.
            Assert.True(Scene<QuestNodeController>().claimButtonRoot.activeSelf);

            Press(play, "QuestNodeController#1.ClaimQuest");
            string claimed = play.Do("screen");
            Assert.Contains("obtainedNodePrefab(Clone)#1/itemQuantityText: 300", claimed);
            Assert.Contains("questNotificationText: 1", claimed);
            // The daily quest pays 300 shards, 25300 → 25600, plus 50 season points.
            Assert.Equal(25600, Read(play, a => a.shardAmount));
            Assert.Equal(50, Read(play, a => a.AccountStat.seasonPoint));

            // Claim all takes the achievement (stage 5), and the next one (stage 10) is met too.
            Press(play, "ObtainedController.CloseObtainedPanel");
            Press(play, "QuestController.ClaimAllQuests");
            // Filter index 3 lists achievements. After claim-all, the stage-10 achievement is
            // first, so the stage-5 one was claimed.
            Press(play, "QuestController.SelectFilterIndex 3");
            string achievements = play.Do("screen");
            // Gems go from 300 to 310, so the stage-5 achievement pays 10 gems.
            Assert.Contains("gemCount: 310", achievements);
            Assert.Contains("questNodePrefab(Clone)#1/questTitleText: Clear stage 10", achievements);
            // The sequence claim count for the stage achievements is now 1, meaning one step of
            // the chain has been taken.
            Assert.Equal(1, Read(play, a => a.AccountQuestClaim.GetSequenceClaimByType("WildHuntStageCleared")));
        }
    }

    [Fact]
    public void DailyLoginClaimsTodaysReward()
    {
        using (Play play = new Play())
        {
            // The player logged in on the two days before: today is day 3 of the streak.
            long yesterday = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - World.AccountDayMs;
            // Streak 2 with a login yesterday makes today day 3 once the lobby load records the
            // login.
            Account(play, a => { a.AccountStat.lastLoginDate = yesterday; a.AccountStat.dailyLoginStreak = 2; });
            EnterLobby(play);
            Assert.Contains("dailyLoginNotificationText: 1", play.Do("screen"));
            Press(play, "DailyLoginController.DisplayDailyLoginPanel");
            DailyLoginNodeController[] days = Scene<DailyLoginController>().dailyLoginNodeControllers;
            // The array is zero-based: days[1] is day 2 and already claimed, days[2] is today, and
            // days[3] is tomorrow and not yet claimable.
            Assert.True(days[1].claimedRoot.activeSelf);
            Assert.True(days[2].rootButton.interactable);
            Assert.False(days[3].rootButton.interactable);

            // Node #3 is today's reward, the one at days[2].
            Press(play, "DailyLoginNodeController#3.ClaimQuest");
            string screen = play.Do("screen");
            Assert.Contains("itemQuantityText: 1500", screen);
            Assert.DoesNotContain("dailyLoginNotificationText", screen);
            Assert.True(Scene<DailyLoginController>().dailyLoginNodeControllers[2].claimedRoot.activeSelf);
            // Day 3 pays 1500 shards on top of the 25300 balance. The DailyLoginStreak claim count
            // becomes 3.
            Assert.Equal(25300 + 1500, Read(play, a => a.shardAmount));
            Assert.Equal(3, Read(play, a => a.AccountQuestClaim.GetSequenceClaimByType("DailyLoginStreak")));
        }
    }

    [Fact]
    public void ClaimsThePlayerHasNotEarnedAreRefused()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            // A weekly quest not yet met.
            Press(play, "QuestController.DisplayQuestPanel");
            // Filter index 1 lists weekly quests. The first one shown stands at 0/20.
            Press(play, "QuestController.SelectFilterIndex 1");
            Assert.Contains("progressText: 0/20", play.Do("screen"));
            Assert.False(Scene<QuestNodeController>().claimButtonRoot.activeSelf);
            // The claim button is hidden, but Press calls ClaimQuest directly, so the server-side
            // check produces the error.
            Press(play, "QuestNodeController.ClaimQuest");
            Assert.Contains("errorText: This quest is not completed yet.", play.Do("screen"));
            Press(play, "QuestController.HideQuestPanel");

            // Tomorrow's login reward, and today's twice.
            Press(play, "DailyLoginController.DisplayDailyLoginPanel");
            // Without a streak, node #2 is tomorrow and node #1 is today. Claiming out of order is
            // refused before the double claim is tried.
            Press(play, "DailyLoginNodeController#2.ClaimQuest");
            Assert.Contains("errorText: Claim the earlier rewards first.", play.Do("screen"));
            // The first press of node #1 pays out; the second is refused as already claimed.
            Press(play, "DailyLoginNodeController#1.ClaimQuest");
            Press(play, "DailyLoginNodeController#1.ClaimQuest");
            Assert.Contains("errorText: This quest has already been claimed.", play.Do("screen"));
            Press(play, "DailyLoginController.HideDailyLoginPanel");

            // The premium season track without the pass.
            Press(play, "SeasonRewardController.DisplaySeasonRewardPanel");
            Assert.False(Scene<SeasonRewardController>().premiumSeasonRewardNodeControllers[0].claimButtonRoot.activeSelf);
            // SeasonRewardNodeController#1 is the first premium node, the same one whose claim
            // button was checked as hidden.
            Press(play, "SeasonRewardNodeController#1.ClaimQuest");
            Assert.Contains("errorText: The season pass is required for this reward.", play.Do("screen"));
            // Only the day-1 login reward of 500 shards was paid. Every refused claim left shards
            // and the 300 gems untouched.
            Assert.Equal(25300 + 500, Read(play, a => a.shardAmount));
            Assert.Equal(300, Read(play, a => a.gemAmount));
        }
    }

    [Fact]
    public void SeasonRewardsClaimOneAndAllAndThePassOpensThePremiumTrack()
    {
        using (Play play = new Play())
        {
            // The 800 gems cover the 500-gem pass, leaving the remainder for the premium rewards
            // check.
            Account(play, a => a.gemAmount = 800);
            EnterLobby(play);
            // Three free season rewards are claimable at 40 of 250 experience.
            Assert.Contains("seasonRewardNotificationText: 3", play.Do("screen"));
            Press(play, "SeasonRewardController.DisplaySeasonRewardPanel");
            Assert.Contains("seasonLevelExpText: 40/250", play.Do("screen"));
            // The press output shows that controller #6 resolves to the first free reward node.
            // The numbering runs through the premium nodes first.
            Assert.Contains("freeRewardNodePrefab(Clone)#1", Press(play, "SeasonRewardNodeController#6.ClaimQuest"));
            // A second wait lets the obtained panel and the notification settle after this claim.
            play.Do("wait");
            string one = play.Do("screen");
            Assert.Contains("itemNameText: Primal Dust", one);
            Assert.Contains("seasonRewardNotificationText: 2", one);

            Press(play, "ObtainedController.CloseObtainedPanel");
            Press(play, "SeasonRewardController.ClaimAllSeasonQuests");
            Assert.DoesNotContain("seasonRewardNotificationText", play.Do("screen"));
            // The three free rewards together pay 3000 shards on top of the 25300 balance, and the
            // SeasonLevel claim count reaches 3.
            Assert.Equal(25300 + 3000, Read(play, a => a.shardAmount));
            Assert.Equal(3, Read(play, a => a.AccountQuestClaim.GetSequenceClaimByType("SeasonLevel")));

            // Buying the pass goes to the shop's offer; then the premium rewards can be claimed.
            Press(play, "ObtainedController.CloseObtainedPanel");
            Press(play, "SeasonRewardController.DisplayPurchaseSeasonPass");
            string offer = play.Do("screen");
            Assert.Contains("popupPurchasePanel/itemNameText: Season Pass", offer);
            Assert.Contains("popupPurchasePanel/itemPriceText: 500", offer);
            // The pass is bought through the shop's purchase flow. The server then sets
            // seasonPassEnabled to 1.
            Press(play, "ShopController.PurchaseOffer");
            Assert.Equal(1, Read(play, a => a.AccountStat.seasonPassEnabled));
            // With the pass enabled, three premium rewards become claimable and the notification
            // returns to 3.
            Assert.Contains("seasonRewardNotificationText: 3", play.Do("screen"));
            Press(play, "ObtainedController.CloseObtainedPanel");
            Press(play, "SeasonRewardController.ClaimAllSeasonQuests");
            // 800 − 500 for the pass plus 30 from the premium rewards leaves 330 gems.
            Assert.Equal(800 - 500 + 30, Read(play, a => a.gemAmount));
            Assert.Equal(3, Read(play, a => a.AccountQuestClaim.GetSequenceClaimByType("PremiumSeasonLevel")));
        }
    }

    [Fact]
    public void EventQuestsClaimAndGuideTheWayStepByStep()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            Assert.Contains("progressionQuestAlarmText: 2", play.Do("screen"));
            Press(play, "AxieLobbyController.OpenProgressionQuestFromProgressEvent");
            string quests = play.Do("screen");
            Assert.Contains("EventQuestNode#2/Text_Title: Log in twice", quests);
            // Quest 3 is short of its goal at 10/12, so its claim button is not active.
            Assert.Contains("EventQuestNode#3/Text_Progress: 10/12", quests);
            const string node = "Lobby/EventQuestController/eventQuestPanel/contentRoot/EventQuestNode#";
            // Clicking goes through the UI by object path, unlike Press. An inactive button is
            // reported as "no active object" rather than being invoked.
            Assert.Contains("no active object", play.Do("click " + node + "3/Button_Claim"));

            // Clicks are not followed by a wait, so one is run explicitly before reading the
            // screen.
            play.Do("click " + node + "2/Button_Claim");
            play.Do("wait");
            string claimed = play.Do("screen");
            Assert.Contains("itemNameText: Energy Pack", claimed);
            Assert.Contains("progressionQuestAlarmText: 1", claimed);
            lock (play.Server.World)
            {
                // Claims are stored on the server under a key joining the account and the quest
                // id. The set is read under the world lock like the account.
                Assert.Contains("acct-player/gq-2", play.Server.World.ClaimedProgressionQuests);
            }

            // The unmet quest's Go: the lobby's wild hunt button first, then the stage select's battle button.
            Press(play, "ObtainedController.CloseObtainedPanel");
            // Go closes the quest panel and starts guidance. Two frames give the overlay time to
            // appear.
            play.Do("click " + node + "3/Button_Go");
            play.Do("frames 2");
            QuestGuidanceController guidance = Scene<QuestGuidanceController>();
            Assert.DoesNotContain("eventQuestPanel", play.Do("screen"));
            Assert.True(guidance.overlayRoot.gameObject.activeSelf);
            // The overlay stays on through the wild hunt button and the stage select, and goes off
            // only after the battle button is clicked.
            play.Do("click Lobby/AxieLobbyController/wildHuntButton");
            Press(play, "AxieStageSelectController.DisplayStageSelect");
            play.Do("frames 5");
            Assert.True(guidance.overlayRoot.gameObject.activeSelf);
            play.Do("click Lobby/AxieStageSelectController/battleButtonCanvasGroup");
            play.Do("frames 2");
            Assert.False(guidance.overlayRoot.gameObject.activeSelf);
        }
    }

    [Fact]
    public void ShopBuysAnOfferInTheChosenQuantity()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            int packs = Read(play, a => Items(a, "item-energy-pack"));
            Press(play, "ShopController.DisplayShopPanel");
            Press(play, "ShopController.SelectFilterIndex 1");
            // Filter index 1 lists the energy pack first, at 0 of its daily limit of 5.
            Assert.Contains("shopNodePrefab(Clone)#1/dailyLimitText: Daily 0/5", play.Do("screen"));
            Press(play, "ShopNodeController#1.SelectOffer");
            // Quantity starts at 1, so two adds and one minus leave 2. At 20 gems each the price
            // shows 40.
            Press(play, "ShopController.AddQuantity");
            Press(play, "ShopController.AddQuantity");
            Press(play, "ShopController.MinusQuantity");
            string popup = play.Do("screen");
            Assert.Contains("popupPurchasePanel/itemQuantityText: 2", popup);
            Assert.Contains("popupPurchasePanel/itemPriceText: 40", popup);

            Press(play, "ShopController.PurchaseOffer");
            string bought = play.Do("screen");
            // Gems fall from 300 to 260 and two packs are added.
            Assert.Contains("gemCount: 260", bought);
            Assert.Contains("obtainedNodePrefab(Clone)/itemQuantityText: 2", bought);
            Assert.Contains("dailyLimitText: Daily 2/5", bought);
            // Energy is already full, so the game offers to consume a pack right away. The test
            // leaves the prompt open.
            Assert.Contains("confirmationPanel/popupText: Cannot go beyond Energy Cap.<br>Consume one now?", bought);
            Assert.Equal(260, Read(play, a => a.gemAmount));
            Assert.Equal(packs + 2, Read(play, a => Items(a, "item-energy-pack")));
        }
    }

    [Fact]
    public void ShopKeepsTheBuyButtonOffForTooLittleCurrencyAnOwnedOfferOrAReachedLimit()
    {
        using (Play play = new Play())
        {
            Account(play, a => a.gemAmount = 250);
            EnterLobby(play);
            Press(play, "ShopController.DisplayShopPanel");
            ShopController shop = Scene<ShopController>();
            // An icon: one at most, and owned once bought.
            Press(play, "ShopNodeController#2.SelectOffer");
            Assert.Contains("popupPurchasePanel/itemNameText: Season Star", play.Do("screen"));
            Assert.True(shop.purchaseButtonGroup.interactable);
            Assert.False(shop.addQuantityButtonGroup.interactable);
            // The icon costs 200 gems, 250 → 50. Bought once, it shows as Owned in node #7 and is
            // added to the account's profile icons.
            Press(play, "ShopController.PurchaseOffer");
            Press(play, "ObtainedController.CloseObtainedPanel");
            Assert.Contains("shopNodePrefab(Clone)#7/itemPriceText: Owned", play.Do("screen"));
            Assert.True(Read(play, a => a.accountProfileIcons.Exists(i => i.profileIconId == "icon-season")));

            // Too little left for the season pass (500 gems).
            Press(play, "ShopNodeController#1.SelectOffer");
            Assert.Contains("popupPurchasePanel/itemNameText: Season Pass", play.Do("screen"));
            Assert.False(shop.purchaseButtonGroup.interactable);
            // The button group is off for the 500-gem pass with 50 gems, but Press still calls the
            // handler, so the server's "Not enough gems." refusal is tested.
            Press(play, "ShopController.PurchaseOffer");
            Assert.Contains("errorText: Not enough gems.", play.Do("screen"));
            Press(play, "AxieLobbyController.HideErrorPanel");
            Press(play, "ShopNodeController#2.SelectOffer");
            Assert.False(shop.purchaseButtonGroup.interactable);
            // A second purchase of the owned icon is refused, and the gems stay at 50.
            Press(play, "ShopController.PurchaseOffer");
            Assert.Contains("errorText: You already own this.", play.Do("screen"));
            Press(play, "AxieLobbyController.HideErrorPanel");
            Assert.Equal(50, Read(play, a => a.gemAmount));

            // The energy pack's daily limit of 5.
            Press(play, "ShopController.HidePopup");
            // Gems are topped up on the server, and the refresh below carries them to the client
            // before the next selection.
            Account(play, a => a.gemAmount = 1000);
            Press(play, "AxieLobbyController.RefreshAccountAndSyncLobby");
            Press(play, "ShopController.SelectFilterIndex 1");
            Press(play, "ShopNodeController#1.SelectOffer");
            // Starting from 1, five adds would reach 6. The screen shows 5, so quantity is capped
            // at the daily limit.
            for (int i = 0; i < 5; i++)
            {
                Press(play, "ShopController.AddQuantity");
            }
            Assert.Contains("popupPurchasePanel/itemQuantityText: 5", play.Do("screen"));
            Press(play, "ShopController.PurchaseOffer");
            // The purchase brings up the energy-cap confirmation before the obtained panel, so
            // both are closed in that order.
            Press(play, "ConfirmationController.CloseConfirmationPanel");
            Press(play, "ObtainedController.CloseObtainedPanel");
            Assert.Contains("dailyLimitText: Daily 5/5", play.Do("screen"));
            // At 5/5 the offer's node button is off. Press below still calls the handlers so the
            // server's limit check is reached.
            Assert.False(Scene<ShopNodeController>().rootButton.interactable);
            Press(play, "ShopNodeController#1.SelectOffer");
            Press(play, "ShopController.PurchaseOffer");
            Assert.Contains("errorText: Daily limit reached for this offer.", play.Do("screen"));
            // Five packs at 20 gems cost 100, and the refused sixth purchase took nothing.
            Assert.Equal(1000 - 100, Read(play, a => a.gemAmount));
        }
    }

    [Fact]
    public void BuyGemsAndTheWeeklyFreebieGoThroughTheWebStore()
    {
        using (Play play = new Play())
        {
            EnterLobby(play);
            Assert.Contains("freebieButton/freebieButtonText: Freebie", play.Do("screen"));
            // The session id is read before the presses so the URL and the server session can be
            // matched against it.
            string sid = AxieSessionHelper.GetSessionId();

            Press(play, "AxieLobbyController.BuyGem");
            // The opened store URL carries the session id and a handoff code. The regex allows any
            // code of word characters.
            Assert.Matches("urls opened:\\n  http://localhost:8088/store\\?from=ingame&sid=" + sid + "&handoffCode=\\w+", play.Do("screen"));
            // "follow" loads the last opened URL. The store page shows the same 300 gems as the
            // game.
            Assert.Contains("Gems: 300", play.Do("follow"));

            // The freebie: the store page with a fresh handoff; the player claims it there and comes back to the game.
            Press(play, "AxieLobbyController.OpenWeeklyFreebieStore");
            // An empty match would mean no store URL was opened, which the next assert catches.
            string storeUrl = Regex.Match(play.Do("screen"), "http://localhost:8088/store\\?\\S+").Value;
            Assert.NotEmpty(storeUrl);
            // Losing focus stands for the player switching to the browser. Regaining it below is
            // what makes the game reload the account.
            Press(play, "EngineHost.BroadcastApplicationFocus false");
            using (HttpClient browser = new HttpClient())
            {
                string store = browser.GetStringAsync(storeUrl).Result;
                // The claim link is taken from the page's HTML, where & is escaped as &amp;, so it
                // is unescaped before the request.
                string claim = Regex.Match(store, "href=\"(/store/claim-freebie[^\"]+)\"").Groups[1].Value.Replace("&amp;", "&");
                Assert.Contains("Claimed 50 gems", browser.GetStringAsync("http://localhost:8088" + claim).Result);
            }
            Press(play, "EngineHost.BroadcastApplicationFocus true");
            string back = play.Do("screen");
            // Back in focus, the game shows 350 gems, 300 + 50, and hides the freebie button.
            Assert.Contains("gemCount: 350", back);
            Assert.DoesNotContain("freebieButtonText", back);

            // A session ended elsewhere: the store is not opened, the player signs in again.
            lock (play.Server.World)
            {
                // Status 0 on the server marks the session ended while the client still holds its
                // id.
                play.Server.World.FindSession(sid).status = 0;
            }
            Press(play, "AxieLobbyController.BuyGem");
            // With the session ended, BuyGem returns to MainMenu instead of opening a store page.
            Assert.Contains("scene MainMenu", play.Do("wait"));
            Assert.DoesNotContain("/store?", play.Do("screen"));
        }
    }

    [Fact]
    public void NoticeBoardRateUsPromptAndEnlistPortal()
    {
        using (Play play = new Play())
        {
            // A player on a streak who hunted a lot today is asked to rate the game.
            long today = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Today's login, a streak of 3 and 5 wild hunts together make the lobby show the vote
            // prompt.
            Account(play, a => { a.AccountStat.lastLoginDate = today; a.AccountStat.dailyLoginStreak = 3; a.AccountStat.dailyWildHuntCount = 5; });
            EnterLobby(play);
            Assert.Contains("AxieLobbyController/voteUsPanel", play.Do("screen"));
            Press(play, "AxieLobbyController.VoteNow");
            string voted = play.Do("screen");
            Assert.DoesNotContain("voteUsPanel", voted);
            Assert.Contains("https://hub.skymavis.com/games/axie-quest", voted);
            // Voting stores 1 under vote_us_clicked in PlayerPrefs.
            Assert.Equal(1, PlayerPrefs.GetInt("vote_us_clicked"));

            Press(play, "NoticeBoardController.DisplayNoticeBoardPanel");
            string news = play.Do("screen");
            // The counter shows the current entry and the total, 1 of 2.
            Assert.Contains("newsCountText: [1/2]", news);
            Assert.Contains("dateText: Date: 2025-01-01", news);
            Press(play, "NoticeBoardController.NextNews");
            Assert.Contains("newsDescText: Dojo earnings are now collected when you enter the lobby.", play.Do("screen"));
            // On the last entry the next button is off.
            Assert.False(Scene<NoticeBoardController>().nextButton.interactable);
            Press(play, "NoticeBoardController.PrevNews");
            // PrevNews returns to the first entry, so the link opened is the first entry's.
            Press(play, "NoticeBoardController.OpenLink");
            Assert.Contains("https://www.game-news.example/season-1", play.Do("screen"));

            Press(play, "AxieLobbyController.OpenEnlistAxie");
            // Opening the enlist portal also leaves the lobby for MainMenu.
            Assert.Contains("scene MainMenu", play.Do("wait"));
            Assert.Contains("https://www.enlist-portal.example/", play.Do("screen"));
        }

        // With no news the board opens on its empty page.
        using (Play play = new Play())
        {
            lock (play.Server.World)
            {
                // An empty array, not null, is the no-news case tested here.
                play.Server.World.Base.newsEntriesByTypeAndSequence.items = new NewsEntryObj[0];
            }
            EnterLobby(play);
            // The "threw" check on the press output shows that the handler itself did not fail on
            // the empty list.
            Assert.DoesNotContain("threw", Press(play, "NoticeBoardController.DisplayNoticeBoardPanel"));
            Assert.Contains("noticeBoardPanel/noNewsPanel", play.Do("screen"));
        }
    }
}
