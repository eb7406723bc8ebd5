// Information, settings, diagnostics and the Craft Lab: axie details, the skill index, info images, favourites, the settings
// popup, network diagnostics with the debug panel, and the Craft Lab tool (search, simulator, enlisting).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GameStart;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InfoTests
{
    /// <summary>
    /// The screen dump lists each shown node as its path, a colon and its value. These prefixes let
    /// each assertion name one node under the panel it checks, for example Details + "axieName:
    /// Brutus".
    /// </summary>
    const string Details = "AxieDetailsController/axieDetailsPanel/";
    const string Craft = "CraftLab/AxieCraftDetailsController/";
    const string Enlist = "CraftLab/EnlistAxieController/";
    /// <summary>
    /// The prefix ends in "#", so a 1-based row number and a slash select one cloned row: CraftNode
    /// + "5/axieName: Rocco" is the fifth row. When a filter leaves a single row, the assertions
    /// use the clone's path without a number.
    /// </summary>
    const string CraftNode = Enlist + "axieCraftSelectionRootPanel/axieCraftSelectionPrefab(Clone)#";
    // The stage select's group of the favourite stages (its stageStart).
    const int FavouriteStages = -1;

    static T Scene<T>() where T : UnityEngine.Object
    {
        // Unity's FindObjectOfType returns null when no such object is loaded. Callers read fields
        // straight off the result, so a missing controller fails the test with a
        // NullReferenceException rather than an assertion message.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    // The player's account as the server holds it, changed under the world's lock.
    static void Account(Play play, Action<AccountWalletObj> change)
    {
        // Account and Read lock the same World instance. A change or a read therefore cannot
        // interleave with other code that locks it. C# locks are reentrant, so a Read nested
        // inside an Account callback on the same thread does not deadlock.
        lock (play.Server.World)
        {
            change(play.Server.World.Player);
        }
    }

    static T Read<T>(Play play, Func<World, T> read)
    {
        lock (play.Server.World)
        {
            // The selector runs inside the lock. Only its result leaves it, which is why the tests
            // return ids, levels, strings or a single found item rather than whole lists.
            return read(play.Server.World);
        }
    }

    // The ids of the player's enlisted axies and of those left in the Ronin wallet, as the server holds them.
    static string Axies(Play play)
    {
        // The text has the enlisted ids in list order, then " | ", then the wallet ids. With
        // nothing enlisted the left side is empty, giving " | 1005,1006,1001,1002,1003,1004",
        // which keeps the leading space.
        return Read(play, w => string.Join(",", w.Player.accountAxies.ConvertAll(a => a.id)) + " | " + string.Join(",", w.WalletAxiesOf(w.Player.id).ConvertAll(a => a.id)));
    }

    // Signs in and closes the dojo earnings the lobby collects on entry.
    static void Enter(Play play)
    {
        // SignIn returns the resulting screen text. The assertion stops the test at once if
        // sign-in ended anywhere but the lobby, before any lobby button is pressed.
        Assert.Contains("scene Lobby", play.SignIn());
        play.Do("press ObtainedController.CloseObtainedPanel");
    }

    // The server's request lines from now on.
    static StringWriter ServerLog(Play play)
    {
        // Only requests logged after this call are captured, so tests attach it right before the
        // step they check. Writes go through TextWriter.Synchronized so concurrent log lines do
        // not interleave. The caller reads the plain StringWriter with ToString.
        StringWriter log = new StringWriter();
        play.Server.Log = TextWriter.Synchronized(log);
        return log;
    }

    // The game started again on the same PlayerPrefs, as a player opening it the next day.
    static GameHost Restart()
    {
        // Parsing no arguments gives the default options. Pointing PlayerPrefsPath at the current
        // run's file means values stored in this run, such as favourites, settings and LOCALHOST,
        // are read back. The new host is driven through its own Execute calls, not through
        // play.Do.
        HostOptions options = HostOptions.Parse(new string[0]);
        options.PlayerPrefsPath = PlayerPrefs.FilePath;
        options.Fast = true;
        return GameHost.Boot(options);
    }

    // A copy of one of the player's axies under another id (more axies for the Craft Lab's pages).
    static Axie CopyOf(Axie axie, string id)
    {
        // The JsonUtility round trip builds a separate object from the serialized fields, so
        // changing id and name leaves the source axie untouched. For example, CopyOf(fern, "307")
        // is listed as "Copy 307".
        Axie copy = JsonUtility.FromJson<Axie>(JsonUtility.ToJson(axie));
        copy.id = id;
        copy.name = "Copy " + id;
        return copy;
    }

    // Frames while work runs on other threads (the diagnostics' TLS probe), until the screen shows the text.
    static string ScreenOnceItShows(GameHost game, string text)
    {
        // Each round sleeps 100 ms of real time and advances one frame. It gives up after 30
        // seconds and returns what it has, so the caller's assertions report what never appeared.
        Stopwatch clock = Stopwatch.StartNew();
        string screen = game.Execute("screen");
        while (!screen.Contains(text) && clock.Elapsed.TotalSeconds < 30)
        {
            Thread.Sleep(100);
            game.Execute("wait 1");
            // Screens are appended, not replaced. Text shown in any frame counts, and a
            // DoesNotContain on the result checks every frame seen.
            screen += game.Execute("screen");
        }
        return screen;
    }

    // Presses the button of the scene's node that matches (a list's node found by what it shows).
    static string PressNode<T>(GameHost game, Predicate<T> which, string method) where T : UnityEngine.Object
    {
        // FindIndex is 0-based and the press command numbers nodes from 1, hence the +1. This
        // relies on the command's "#n" numbering following the order FindObjectsOfType returns.
        int index = Array.FindIndex(UnityEngine.Object.FindObjectsOfType<T>(), which);
        return game.Execute("press " + typeof(T).Name + "#" + (index + 1) + "." + method);
    }

    // The player scrolls the primal forge's list from the top until the core shows, and selects it.
    static void SelectPrimal(Play play, string accountItemId)
    {
        // The null check skips list nodes that are not bound to an item.
        Predicate<PrimalForgeNodeController> shown = node => node.accountItemRef != null && node.accountItemRef.id == accountItemId;
        ScrollRect list = Scene<PrimalForgeController>().scrollRect;
        // In a ScrollRect a vertical position of 1 is the top. The loop walks down in steps of
        // 0.05, about twenty positions. It stops as soon as a node bound to the item exists in the
        // scene.
        for (float position = 1f; position >= 0f && Array.FindIndex(UnityEngine.Object.FindObjectsOfType<PrimalForgeNodeController>(), shown) < 0; position -= 0.05f)
        {
            list.verticalNormalizedPosition = position;
            // One frame lets the list react to the new position before the next search.
            play.Do("frames 1");
        }
        PressNode(play.Host, shown, "SelectPrimal");
    }

    // ---- 1. Axie details ----

    [Fact]
    public void AxieDetailsWalkTheTeamWithSkillsStatsAndEquipment()
    {
        using (Play play = new Play())
        {
            // The first mana slot of team 0 holds the ember rune and the other two are empty.
            // Brutus opens first in the details, and the equipment view later shows Ember Mana for
            // him.
            Account(play, a => a.accountTeams[0].manaCoreIds = "item-player-ember,,");
            Enter(play);
            // A click on the lobby's first axie.
            play.Do("press EditTeamController.FromLobbyDisplayAxieDetail 0");
            string brutus = play.Do("screen");
            Assert.Contains(Details + "axieName: Brutus", brutus);
            Assert.Contains(Details + "axieLevel: 12", brutus);
            Assert.Contains(Details + "axieLevelExpText: 0/1200", brutus);
            Assert.Contains(Details + "axieAxpText: 0/1000", brutus);
            Assert.Contains(Details + "partNames[0]: Sharp Fangs", brutus);
            Assert.Contains(Details + "partLevels[0]: Lv 3", brutus);
            Assert.Contains(Details + "skillDesc[0]: Deal 56% Damage", brutus);
            // Final stats: Tuft Ears' passive adds 2 speed to the base 41.
            Assert.Contains(Details + "axieSpeed: 43", brutus);
            Assert.Contains(Details + "axieMixer: axie 1001 Brutus", brutus);
            // Stat view mode 1 shows the base speed of 41, without the +2 from the ears passive.
            play.Do("press AxieDetailsController.SetStatViewMode 1");
            Assert.Contains(Details + "axieSpeed: 41", play.Do("screen"));

            // Next and previous go round the team.
            play.Do("press AxieDetailsController.NextChar");
            Assert.Contains(Details + "axieName: Marina", play.Do("screen"));
            play.Do("press AxieDetailsController.PrevChar");
            play.Do("press AxieDetailsController.PrevChar");
            Assert.Contains(Details + "axieName: Thorn", play.Do("screen"));
            // With skill view 1 on Thorn, slot 4 shows the speed passive while slot 0 reads None.
            play.Do("press AxieDetailsController.SetSkillView 1");
            string passive = play.Do("screen");
            Assert.Contains(Details + "skillDesc[4]: Increase 2 Speed", passive);
            Assert.Contains(Details + "skillDesc[0]: None", passive);

            // The equipment view: Brutus' mana rune.
            play.Do("press AxieDetailsController.NextChar");
            play.Do("press AxieDetailsController.SetDetailsView 1");
            play.Do("press AxieDetailsController.SetEquipmentView 1");
            string equipment = play.Do("screen");
            Assert.Contains(Details + "equipmentView/manaCoreDetailNode/nameText: Ember Mana", equipment);
            Assert.Contains(Details + "equipmentView/manaCoreDetailNode/effectTexts[0]: +5%", equipment);
            // The level comes from the server's copy. Browsing the details leaves it at 12.
            Assert.Equal(12, Read(play, w => w.Player.accountAxies.Find(a => a.id == "1001").level));
        }
    }

    // ---- 2. Skill index ----

    [Fact]
    public void SkillIndexFiltersByClassTypeStageEffectAndName()
    {
        using (Play play = new Play())
        {
            Enter(play);
            // The lobby must show the index button before the index is opened. Opening takes two
            // presses, Initiate then Display, in that order.
            Assert.True(Scene<AxieLobbyController>().skillIndexButton.activeSelf);
            play.Do("press SkillIndexController.InitiateSkillIndex");
            play.Do("press SkillIndexController.DisplaySkillIndex");
            string index = play.Do("screen");
            // Unfiltered, the counter's total equals the number of part bases the server holds, so
            // the expected text is [1/N] for that N.
            int parts = Read(play, w => w.Base.listPartBases.items.Length);
            Assert.True(Scene<SkillIndexController>().skillIndexRoot.activeSelf);
            Assert.Contains("skillCountText: [1/" + parts + "]", index);
            Assert.Contains("skillNameText: Sharp Fangs", index);
            Assert.Contains("skillActiveDescText: Deal 40% Damage", index);

            // One step of each filter from its starting value gives class Plant and part type
            // Mouth. Exactly one part matches, Leaf Chomp, hence [1/1].
            play.Do("press SkillIndexController.NextClassFilter");
            play.Do("press SkillIndexController.NextTypeFilter");
            string plantMouth = play.Do("screen");
            Assert.Contains("classFilterText: Plant", plantMouth);
            Assert.Contains("partTypeFilterText: Mouth", plantMouth);
            Assert.Contains("skillNameText: Leaf Chomp", plantMouth);
            Assert.Contains("skillCountText: [1/1]", plantMouth);

            // No part has a second stage: that filter empties the list.
            play.Do("press SkillIndexController.PrevStageFilter");
            string second = play.Do("screen");
            // Prev from the stage filter's starting value lands on Stage 2. The Plant and Mouth
            // filters still apply here because no reset has run yet. An empty result shows neither
            // a name nor a counter.
            Assert.Contains("stageFilterText: Stage 2", second);
            Assert.DoesNotContain("skillNameText", second);
            Assert.DoesNotContain("skillCountText", second);

            // Passive speed skills: one ears part per class.
            play.Do("press SkillIndexController.ResetFilters");
            // After a reset, two Next presses move the passive filter to IncSpeed. It matches four
            // parts, the first being Tuft Ears, the same passive that gave Brutus +2 speed.
            for (int i = 0; i < 2; i++)
            {
                play.Do("press SkillIndexController.NextPassiveFilter");
            }
            string speed = play.Do("screen");
            Assert.Contains("passiveFilterText: IncSpeed", speed);
            Assert.Contains("skillNameText: Tuft Ears", speed);
            Assert.Contains("skillCountText: [1/4]", speed);

            play.Do("press SkillIndexController.ResetFilters");
            // The upper-case "FANG" still finds "Sharp Fangs". The value-changed handler is
            // pressed after typing so the filter runs on the typed text.
            play.Do("type filterNameInput FANG");
            play.Do("press SkillIndexController.FilterNameValueChanged");
            // At level 3 the same skill reads 56% instead of 40% at level 1, matching the Lv 3
            // part on Brutus' details.
            play.Do("press SkillIndexController.SelectLevel 3");
            string fangs = play.Do("screen");
            Assert.Contains("skillCountText: [1/1]", fangs);
            Assert.Contains("skillLevelText: Lv 3", fangs);
            Assert.Contains("skillActiveDescText: Deal 56% Damage", fangs);

            play.Do("press SkillIndexController.CloseSkillIndex");
            Assert.False(Scene<SkillIndexController>().skillIndexRoot.activeSelf);
        }
    }

    // ---- 3. Info images ----

    [Fact]
    public void InfoPanelShowsTheImageDownloadedFromTheResourceServer()
    {
        using (Play play = new Play())
        {
            Enter(play);
            // The log is attached after sign-in, so it holds only the image request.
            StringWriter log = ServerLog(play);
            play.Do("press SeasonInfoController.DisplaySeasonInfoImage");
            // Before the wait the popup is already open with the busy label, so the image arrives
            // after the press returns.
            string loading = play.Do("screen");
            Assert.Contains("InfoPanelController/infoPanelPopup", loading);
            Assert.Contains("busyLabel: Working...", loading);
            play.Do("wait");
            InfoPanelController info = Scene<InfoPanelController>();
            Assert.True(info.infoImage.enabled);
            // The downloaded image is one pixel wide. The check shows that the sprite comes from
            // the served file.
            Assert.Equal(1, info.infoImage.sprite.texture.width);
            Assert.DoesNotContain("busyLabel", play.Do("screen"));
            Assert.Contains("GET /resources/season-1.png -> 200", log.ToString());

            play.Do("press InfoPanelController.CloseInfoPanel");
            // Ten frames let the popup finish closing. Closing also disables the image component.
            play.Do("frames 10");
            Assert.DoesNotContain("infoPanelPopup", play.Do("screen"));
            Assert.False(info.infoImage.enabled);
        }
    }

    // ---- 4. Favourites ----

    [Fact]
    public void FavouritesAreKeptAcrossRunsAndBlockSalvage()
    {
        using (Play play = new Play())
        {
            Enter(play);
            // Stages 3 and 1 as favourites: the favourites group lists them alone.
            play.Do("press AxieStageSelectController.DisplayStageSelect");
            // Stage nodes #3 and #1 are each selected and toggled, so the group should list
            // exactly stages 1 and 3.
            play.Do("press AxieStageNodeController#3.SelectStage");
            play.Do("press AxieStageSelectController.ToggleFavouriteSelectedStage");
            play.Do("press AxieStageNodeController#1.SelectStage");
            play.Do("press AxieStageSelectController.ToggleFavouriteSelectedStage");
            // FavouriteStages (-1) picks the favourites group by its stageStart instead of by
            // position.
            PressNode<AxieStageGroupNodeController>(play.Host, node => node.stageStart == FavouriteStages, "SelectStageGroup");
            string favourites = play.Do("screen");
            Assert.Contains("stageNodePrefab(Clone)#1/activeStageRoot/activeStageText: 1", favourites);
            Assert.Contains("stageNodePrefab(Clone)#3/activeStageRoot/activeStageText: 3", favourites);
            Assert.DoesNotContain("stageNodePrefab(Clone)#2/", favourites);

            // A favourite primal core and mana rune cannot be salvaged.
            play.Do("press ForgeModeSelectController.DisplayPrimalForge");
            play.Do("press PrimalForgeNodeController#1.SelectPrimal");
            play.Do("press PrimalForgeController.ToggleFavouriteSelectedPrimal");
            Assert.True(Scene<PrimalForgeController>().starOnRoot.activeSelf);
            play.Do("press PrimalForgeController.InitiateSalvageItem");
            // Five frames let the refusal message show before it is read.
            play.Do("frames 5");
            Assert.Contains("messageText: Favourited primal cores cannot be salvaged.", play.Do("screen"));
            play.Do("press AxieLobbyController.HideMessagePanel");
            play.Do("press PrimalForgeController.CloseForgePanel");
            play.Do("press ForgeModeSelectController.DisplayManaForge");
            play.Do("press ManaForgeNodeController#1.Select");
            play.Do("press ManaForgeController.ToggleFavouriteSelectedMana");
            play.Do("press ManaForgeController.SalvageItem");
            play.Do("wait");
            Assert.Contains("messageText: Favourited mana runes cannot be salvaged.", play.Do("screen"));
            // Both items are still on the server, so neither salvage press removed anything.
            Assert.NotNull(Read(play, w => w.Player.accountItems.Find(i => i.id == "item-player-blaze")));
            Assert.NotNull(Read(play, w => w.Player.accountItems.Find(i => i.id == "item-player-ember")));
            // A favourite meta crystal.
            play.Do("press AxieLobbyController.HideMessagePanel");
            play.Do("press ForgeModeSelectController.DisplayMetaForge");
            // The meta node is found by the item it shows rather than by its row.
            PressNode<MetaForgeNodeController>(play.Host, node => node.accountItemRef != null && node.accountItemRef.id == "item-player-swift", "SelectMeta");
            play.Do("press ForgeController.ToggleFavouriteSelectedMeta");
            Assert.True(Scene<ForgeController>().starOnRoot.activeSelf);

            // The next run shows the same favourites.
            GameHost game = Restart();
            game.Execute("press LoginController.Continue");
            Assert.Contains("scene Lobby", game.Execute("wait"));
            game.Execute("press ObtainedController.CloseObtainedPanel");
            game.Execute("press ForgeModeSelectController.DisplayPrimalForge");
            Assert.True(Scene<PrimalForgeNodeController>().favouriteIconRoot.activeSelf);
            game.Execute("press ForgeModeSelectController.DisplayMetaForge");
            Assert.True(Array.Find(UnityEngine.Object.FindObjectsOfType<MetaForgeNodeController>(), node => node.accountItemRef != null && node.accountItemRef.id == "item-player-swift").favouriteIconRoot.activeSelf);
            game.Execute("press AxieStageSelectController.DisplayStageSelect");
            PressNode<AxieStageGroupNodeController>(game, node => node.stageStart == FavouriteStages, "SelectStageGroup");
            // The favourites group again holds no second stage node, so the stored stage
            // favourites survived the restart.
            Assert.DoesNotContain("stageNodePrefab(Clone)#2/", game.Execute("screen"));
        }
    }

    [Fact]
    public void FavouritesStopAtTheirMaximumCount()
    {
        using (Play play = new Play())
        {
            // Twenty-one primal cores, twenty of them favourites already.
            string[] ids = new string[21];
            // Twenty-one copies of the blaze core get ids item-player-core-10 to
            // item-player-core-30 (i=0 gives 10, i=20 gives 30). The ids array is filled inside
            // the callback, so it is complete before the pref line is built.
            Account(play, a =>
            {
                AccountItemObj blaze = a.accountItems.Find(i => i.id == "item-player-blaze");
                for (int i = 0; i < ids.Length; i++)
                {
                    AccountItemObj core = JsonUtility.FromJson<AccountItemObj>(JsonUtility.ToJson(blaze));
                    core.id = ids[i] = "item-player-core-" + (i + 10);
                    a.accountItems.Add(core);
                }
            });
            // string.Join with start 0 and count 20 stores only the first twenty ids, exactly the
            // limit.
            play.Do("pref PRIMAL_CORE_FAVOURITES_acct-player " + string.Join(",", ids, 0, 20));
            Enter(play);
            play.Do("press ForgeModeSelectController.DisplayPrimalForge");
            // The last core, further down the list.
            SelectPrimal(play, ids[20]);
            play.Do("press PrimalForgeController.ToggleFavouriteSelectedPrimal");
            play.Do("frames 5");
            // The refusal shows the message, leaves the star off and keeps the stored list without
            // the 21st id.
            Assert.Contains("messageText: You can only favourite up to 20 primal cores.", play.Do("screen"));
            Assert.False(Scene<PrimalForgeController>().starOnRoot.activeSelf);
            Assert.DoesNotContain(ids[20], PlayerPrefs.GetString("PRIMAL_CORE_FAVOURITES_acct-player"));

            // Taking one off leaves room for another.
            play.Do("press AxieLobbyController.HideMessagePanel");
            // Unfavouriting the first core brings the count to 19, so the 21st core fits and the
            // count is back at 20.
            SelectPrimal(play, ids[0]);
            play.Do("press PrimalForgeController.ToggleFavouriteSelectedPrimal");
            SelectPrimal(play, ids[20]);
            play.Do("press PrimalForgeController.ToggleFavouriteSelectedPrimal");
            Assert.True(Scene<PrimalForgeController>().starOnRoot.activeSelf);
            string kept = PlayerPrefs.GetString("PRIMAL_CORE_FAVOURITES_acct-player");
            // Splitting on commas compares whole ids instead of substrings of the stored text.
            Assert.Contains(ids[20], kept.Split(','));
            Assert.DoesNotContain(ids[0], kept.Split(','));
        }
    }

    // ---- 5. Settings ----

    [Fact]
    public void SettingsTogglesApplyAndAreKeptAcrossRuns()
    {
        using (Play play = new Play())
        {
            // The first stage's starter axies join the account beside its four own axies.
            Account(play, a => a.accountAxies.Add(Read(play, w => w.Base.listStarterAxies.items[0].axie)));
            Enter(play);
            play.Do("press EditTeamController.LoadCurrentEditAxiesAndDisplayUI");
            Assert.Contains("rootObject/axieName: Buba", play.Do("screen"));
            play.Do("press EditTeamController.CloseEditTeam");
            play.Do("press AxieSettingController.OpenSettingsPopup");
            Assert.True(Scene<AxieSettingController>().settingRootObject.activeSelf);
            // The starter toggle is usable here because the account has four own axies besides the
            // starter. The next test removes two of them to see it locked.
            Assert.True(Scene<AxieSettingController>().starterAxieToggleGroup.interactable);
            TipsController tips = Scene<TipsController>();
            Assert.True(tips.tipsObjects[0].activeSelf);

            // Starters hidden, fast battles, no tips.
            play.Do("press AxieSettingButtonController#1.ToggleValue");
            play.Do("press AxieSettingButtonController#2.ToggleValue");
            play.Do("press AxieSettingButtonController#3.ToggleValue");
            play.Do("press AxieSettingController.CloseSettingsPopup");
            // Fast battles show up as the static SHORT_BATTLE_EVENT_DURATION becoming 0.25.
            Assert.Equal(0.25f, TimerConstants.SHORT_BATTLE_EVENT_DURATION);
            Assert.False(tips.tipsObjects[0].activeSelf);
            play.Do("press EditTeamController.LoadCurrentEditAxiesAndDisplayUI");
            string team = play.Do("screen");
            Assert.Contains("rootObject/axieName: Zephyr", team);
            Assert.DoesNotContain("rootObject/axieName: Buba", team);

            // The safe area insets the lobby.
            play.Do("press AxieLobbyController.SetSafeArea");
            // SetSafeArea insets the lobby's safe-area rect by 100 on the left (offsetMin x).
            // SetNoSafeArea returns it to zero.
            Assert.Equal(new Vector2(100, 0), Scene<AxieLobbyController>().safeArea.offsetMin);
            play.Do("press AxieLobbyController.SetNoSafeArea");
            Assert.Equal(Vector2.zero, Scene<AxieLobbyController>().safeArea.offsetMin);

            // The next run starts with the same settings.
            TimerConstants.UpdateSpeed(false);
            GameHost game = Restart();
            game.Execute("press LoginController.Continue");
            Assert.Contains("scene Lobby", game.Execute("wait"));
            Assert.Equal(0.25f, TimerConstants.SHORT_BATTLE_EVENT_DURATION);
            Assert.False(Scene<TipsController>().tipsObjects[0].activeSelf);
            game.Execute("press ObtainedController.CloseObtainedPanel");
            game.Execute("press AxieSettingController.OpenSettingsPopup");
            AxieSettingButtonController[] toggles = Scene<AxieSettingController>().settingButtonControllers.ToArray();
            // After the restart the starter toggle is off, matching the hidden starters, and the
            // fast-battle and tips toggles are on.
            Assert.False(toggles[0].isOn);
            Assert.True(toggles[1].isOn);
            Assert.True(toggles[2].isOn);
            game.Execute("press EditTeamController.LoadCurrentEditAxiesAndDisplayUI");
            Assert.DoesNotContain("rootObject/axieName: Buba", game.Execute("screen"));
            // The static timing is reset again so later tests in the same process run at normal
            // battle speed.
            TimerConstants.UpdateSpeed(false);
        }
    }

    [Fact]
    public void StarterAxiesStayShownWithoutThreeOtherAxies()
    {
        using (Play play = new Play())
        {
            // Two own axies and a starter: the toggle is off limits, and a stored "hide" is not obeyed.
            Account(play, a =>
            {
                // The account keeps axies 1001 and 1002, every team gets "1001,1002,null", and the
                // starter is added: two own axies plus one starter.
                a.accountAxies.RemoveAll(axie => axie.id == "1003" || axie.id == "1004");
                a.accountTeams.ForEach(team => team.axieIds = "1001,1002,null");
                a.accountAxies.Add(Read(play, w => w.Base.listStarterAxies.items[0].axie));
            });
            // The stored value 0 asks for starters to be hidden. After entry the toggle is locked,
            // Buba still shows and the pref reads 1, so the stored choice was replaced.
            play.Do("pref STARTERAXIE 0");
            Enter(play);
            play.Do("press AxieSettingController.OpenSettingsPopup");
            Assert.False(Scene<AxieSettingController>().starterAxieToggleGroup.interactable);
            play.Do("press AxieSettingController.CloseSettingsPopup");
            play.Do("press EditTeamController.LoadCurrentEditAxiesAndDisplayUI");
            Assert.Contains("rootObject/axieName: Buba", play.Do("screen"));
            Assert.Equal(1, PlayerPrefs.GetInt("STARTERAXIE"));
        }
    }

    // ---- 6. Network diagnostics ----

    [Fact]
    public void DiagnosticsReportTheHeartbeatInTheDebugPanel()
    {
        using (Play play = new Play())
        {
            // The log belongs to this Play's server. The restarted game's heartbeat request
            // appears in it, so the game reaches the same server.
            StringWriter log = ServerLog(play);
            // The game reads LOCALHOST as it starts.
            GameHost game = Restart();
            game.Execute("press ResolveDNSController.RunDiagnostics");
            game.Execute("wait");
            // After the wait, five more frames let the debug panel show the report.
            game.Execute("frames 5");
            string screen = game.Execute("screen");
            Assert.Contains("DebugController/root", screen);
            // The doubled backslash makes the expected text a literal backslash and n, the form
            // line breaks take in the screen dump.
            Assert.Contains("=== Network Diagnostics ===\\nResult: Success\\nHTTP: 200\\n", screen);
            Assert.Contains("Skipped because the current endpoint is localhost/http.", screen);
            Assert.Contains("--- DNS over HTTPS (A records) ---\\nSkipped because the current endpoint is localhost.", screen);
            Assert.Contains("GET /game-services/check-heartbeat -> 200", log.ToString());

            game.Execute("press DebugController.HideDebugPanel");
            game.Execute("frames 5");
            Assert.DoesNotContain("DebugController/root", game.Execute("screen"));
        }
    }

    [Fact]
    public void DiagnosticsOfTheProductionHostFailHonestlyWithoutTheInternet()
    {
        using (Play play = new Play())
        {
            // LOCALHOST 0 makes the restarted game use the production endpoint.
            play.Do("pref LOCALHOST 0");
            GameHost game = Restart();
            game.Execute("press ResolveDNSController.RunDiagnostics");
            // The DNS over HTTPS heading comes after the TLS probe section, so polling until it
            // shows waits for the probe that runs on other threads.
            string screen = ScreenOnceItShows(game, "DNS over HTTPS");
            Assert.Contains("Result: ConnectionError\\nHTTP: 0\\nError: ", screen);
            Assert.Contains("--- TLS Probe (SslStream) ---\\n[TLS] EX: ", screen);
            Assert.DoesNotContain("Resolved:", screen);
        }
    }

    // ---- 7. The Craft Lab ----

    [Fact]
    public void CraftLabSearchesAnAxieSimulatesItAndEnlists()
    {
        // The arguments start the game in the CraftLab scene.
        using (Play play = new Play("--scene", "CraftLab"))
        {
            // The tool needs a signed-in player: it sends him to the login first.
            Assert.Contains("scene MainMenu", play.Do("screen"));
            play.SignIn();
            string lab = play.Do("screen");
            Assert.Contains("CraftLab/SkillIndexController/skillCountText: [1/24]", lab);

            // The typed id is searched when Craft is pressed, and the wait lets the server's
            // answer fill the panel.
            play.Do("type axieIdInput 1004");
            play.Do("press AxieSearchController.Craft");
            play.Do("wait");
            string zephyr = play.Do("screen");
            Assert.Contains(Craft + "axieCraftDetailsPanel", zephyr);
            Assert.Contains(Craft + "axieName: Zephyr", zephyr);
            Assert.Contains(Craft + "axieId: #1004", zephyr);
            Assert.Contains(Craft + "axieLevel: 40", zephyr);
            Assert.Contains(Craft + "partLevels[0]: Lv 7", zephyr);
            // Lowering the base level, raising the spirit grade and lowering part 0 change only
            // the panel: 40 to 39, grade 1, Lv 7 to Lv 6.
            play.Do("press AxieCraftDetailsController.PrevBaseLevel");
            play.Do("press AxieCraftDetailsController.NextSpiritGrade");
            play.Do("press AxieCraftDetailsController.PrevPartLevel 0");
            string simulated = play.Do("screen");
            Assert.Contains(Craft + "axieLevel: 39", simulated);
            Assert.Contains(Craft + "axieSpiritGrade: 1", simulated);
            Assert.Contains(Craft + "partLevels[0]: Lv 6", simulated);
            // The server still holds level 9 for axie 1004, so the simulator stores nothing.
            Assert.Equal(9, Read(play, w => w.Player.accountAxies.Find(a => a.id == "1004").level));

            // Brutus back to the wallet, Rocco enlisted.
            play.Do("press EnlistAxieController.InitializeEnlistAxie");
            play.Do("wait");
            string list = play.Do("screen");
            // The account starts with four enlisted axies under a limit of 10, and six axies are
            // listed: four enlisted and two in the wallet.
            Assert.Contains(Enlist + "selectionCountText: 4 out of 10", list);
            Assert.Contains(Enlist + "pageCountText: 1-6 of 6", list);
            Assert.Contains(CraftNode + "1/axieName: Brutus", list);
            Assert.Contains(CraftNode + "5/axieName: Rocco", list);
            // Pressing row 1 drops Brutus (1001) and row 5 adds Rocco (1005), so the count stays
            // at 4.
            play.Do("press AxieCraftSelectionController#1.SelectAxie");
            play.Do("press AxieCraftSelectionController#5.SelectAxie");
            play.Do("press EnlistAxieController.InitiateUpdateEnlistAxie");
            play.Do("wait");
            string updated = play.Do("screen");
            Assert.Contains(Enlist + "selectionCountText: 4 out of 10", updated);
            Assert.Contains(CraftNode + "4/axieName: Rocco", updated);
            // Rocco joins the enlisted ids and Brutus goes to the end of the wallet.
            Assert.Equal("1002,1003,1004,1005 | 1006,1001", Axies(play));
        }
    }

    [Fact]
    public void CraftLabRefusesAnEmptyIdAndReportsAnUnknownOne()
    {
        using (Play play = new Play("--scene", "CraftLab"))
        {
            play.SignIn();
            StringWriter log = ServerLog(play);
            // With the id field empty, no detail request reaches the server and no panel opens.
            play.Do("press AxieSearchController.Craft");
            play.Do("wait");
            Assert.DoesNotContain("get-axie-detail", log.ToString());
            Assert.DoesNotContain("axieCraftDetailsPanel", play.Do("screen"));

            play.Do("type axieIdInput 9999");
            play.Do("press AxieSearchController.Craft");
            play.Do("wait");
            string unknown = play.Do("screen");
            // An id the server does not know opens the lab's error panel instead of the details.
            Assert.Contains("CraftLab/AxieCraftLabController/errorPanel", unknown);
            Assert.Contains("errorText: Axie not found", unknown);
            Assert.DoesNotContain("axieCraftDetailsPanel", unknown);
        }
    }

    [Fact]
    public void EnlistListPagesAndFiltersByClassAndPart()
    {
        using (Play play = new Play("--scene", "CraftLab"))
        {
            // Eight more wallet axies: fourteen in all.
            lock (play.Server.World)
            {
                World world = play.Server.World;
                Axie fern = world.WalletAxiesOf(world.Player.id).Find(a => a.id == "1006");
                for (int i = 0; i < 8; i++)
                {
                    world.WalletAxiesOf(world.Player.id).Add(CopyOf(fern, "30" + i));
                }
            }
            play.SignIn();
            play.Do("press EnlistAxieController.InitializeEnlistAxie");
            play.Do("wait");
            // Pages hold ten rows: page one is 1-10 and page two is 11-14. Page two's fourth row
            // is the last copy added, with no fifth row and no next button.
            Assert.Contains(Enlist + "pageCountText: 1-10 of 14", play.Do("screen"));
            play.Do("press EnlistAxieController.NextPage");
            play.Do("wait");
            string second = play.Do("screen");
            Assert.Contains(Enlist + "pageCountText: 11-14 of 14", second);
            Assert.Contains(CraftNode + "4/axieName: Copy 307", second);
            Assert.DoesNotContain(CraftNode + "5/", second);
            Assert.False(Scene<EnlistAxieController>().nextPageButton.activeSelf);
            play.Do("press EnlistAxieController.PrevPage");
            play.Do("wait");
            Assert.Contains(Enlist + "pageCountText: 1-10 of 14", play.Do("screen"));

            // Aquatic axies: Marina alone; then Bird axies with the Peck Beak part: Zephyr alone.
            EnlistAxieController enlist = Scene<EnlistAxieController>();
            int aquatic = enlist.classSelections.IndexOf("Aquatic");
            // NextClass is pressed as many times as Aquatic's index, so the class filter starts at
            // index 0.
            for (int i = 0; i < aquatic; i++)
            {
                play.Do("press EnlistAxieController.NextClass");
            }
            play.Do("press EnlistAxieController.FilterAxies");
            play.Do("wait");
            string marina = play.Do("screen");
            Assert.Contains(Enlist + "classText: Aquatic", marina);
            Assert.Contains(Enlist + "pageCountText: 1-1 of 1", marina);
            Assert.Contains(Enlist + "axieCraftSelectionRootPanel/axieCraftSelectionPrefab(Clone)/axieName: Marina", marina);
            int bird = enlist.classSelections.IndexOf("Bird");
            int beak = enlist.partSelections.FindIndex(p => p.partName == "Peck Beak");
            // This loop continues from Aquatic, so it reaches Bird only when Bird comes later in
            // classSelections. The part filter is then stepped from index 0 to Peck Beak's index.
            for (int i = aquatic; i < bird; i++)
            {
                play.Do("press EnlistAxieController.NextClass");
            }
            for (int i = 0; i < beak; i++)
            {
                play.Do("press EnlistAxieController.NextPart");
            }
            play.Do("press EnlistAxieController.FilterAxies");
            play.Do("wait");
            string zephyr = play.Do("screen");
            Assert.Contains(Enlist + "partText: Peck Beak", zephyr);
            Assert.Contains(Enlist + "pageCountText: 1-1 of 1", zephyr);
            Assert.Contains(Enlist + "axieCraftSelectionRootPanel/axieCraftSelectionPrefab(Clone)/axieName: Zephyr", zephyr);

            // Nothing is delegated to the player.
            play.Do("press EnlistAxieController.SetAxieListIndex 1");
            play.Do("wait");
            Assert.Contains(Enlist + "pageCountText: 1-0 of 0", play.Do("screen"));
        }
    }

    [Fact]
    public void EnlistStaysWithinTheLimitAndConfirmsAnEmptyTeamOfAxies()
    {
        using (Play play = new Play("--scene", "CraftLab"))
        {
            // A limit of 4 equals the number already enlisted, so selecting Rocco (row 5) is
            // refused and the update button is not interactable.
            Account(play, a => a.enlistLimit = 4);
            play.SignIn();
            play.Do("press EnlistAxieController.InitializeEnlistAxie");
            play.Do("wait");
            // Four enlisted already: Rocco does not join.
            play.Do("press AxieCraftSelectionController#5.SelectAxie");
            Assert.Contains(Enlist + "selectionCountText: 4 out of 4", play.Do("screen"));
            Assert.False(Scene<EnlistAxieController>().updateButtonGroup.interactable);

            // The server's limit went down meanwhile: it refuses a list over it.
            Account(play, a => a.enlistLimit = 3);
            play.Do("press AxieCraftSelectionController#1.SelectAxie");
            play.Do("press AxieCraftSelectionController#5.SelectAxie");
            play.Do("press EnlistAxieController.InitiateUpdateEnlistAxie");
            play.Do("wait");
            Assert.Contains("errorText: You can enlist up to 3 axies.", play.Do("screen"));
            Assert.Equal("1001,1002,1003,1004 | 1005,1006", Axies(play));

            // None selected: the player confirms, and every axie goes back to the wallet.
            play.Do("press AxieCraftLabController.HideErrorPanel");
            // Row 1 was already deselected above. Pressing rows 2 to 5 deselects axies 1002 to
            // 1004 and Rocco, leaving 0 selected.
            for (int i = 2; i <= 5; i++)
            {
                play.Do("press AxieCraftSelectionController#" + i + ".SelectAxie");
            }
            Assert.Contains(Enlist + "selectionCountText: 0 out of 4", play.Do("screen"));
            play.Do("press EnlistAxieController.InitiateUpdateEnlistAxie");
            // An empty selection first asks for confirmation, and the server lists stay unchanged
            // until Yes is pressed.
            Assert.Contains("popupText: NO AXIES SELECTED, PROCEED?", play.Do("screen"));
            Assert.Equal("1001,1002,1003,1004 | 1005,1006", Axies(play));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            // All four axies go back to the wallet after 1005 and 1006, the enlist count drops to
            // 0, and the screen now shows the server's limit of 3.
            Assert.Equal(" | 1005,1006,1001,1002,1003,1004", Axies(play));
            Assert.Equal(0, Read(play, w => w.Player.AccountStat.enlistAxieCount));
            Assert.Contains(Enlist + "selectionCountText: 0 out of 3", play.Do("screen"));
        }
    }
}
