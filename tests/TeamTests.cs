// The team jobs of the Lobby: edit and save the current team, create, switch, rename, delete and reorder teams, the arena
// defence team, and taking an equipped item off its teams.
using Xunit;

/// <summary>
/// Drives team editing as a player would, through Play commands, and checks the screen dump and the
/// server's team record. ServerTeam turns one team into a single string, so one Equal or StartsWith
/// covers name, slot and id lists. OpenEditTeam and OpenTeamList sign in first; after a Logout,
/// OpenEditTeam is called again to reload from the server. Refusal tests change World under its
/// lock after the client has loaded, so the client still offers the action and the server's message
/// reaches the error panel.
/// </summary>
public class TeamTests
{
    // The lobby's team button: the current team in the edit screen.
    static void OpenEditTeam(Play play)
    {
        // Signs in on every call, which is why tests can use this method after Logout to rebuild
        // the screen from the server's state.
        play.SignIn();
        play.Do("press EditTeamController.LoadCurrentEditAxiesAndDisplayUI");
    }

    // The team list from the edit screen's change-team button.
    static string OpenTeamList(Play play)
    {
        // The list opens from the edit screen's change-team button, and the returned dump carries
        // the list title with its count and limit.
        OpenEditTeam(play);
        play.Do("press EditTeamController.InitiateChangeTeamPanel");
        return play.Do("screen");
    }

    // What the server holds for one of the player's teams: its name, slot, axies and equipment, or "none".
    static string ServerTeam(Play play, string teamId)
    {
        World world = play.Server.World;
        lock (world)
        {
            // Lookup and string building happen under one lock, so the fields come from one
            // consistent state of the team.
            TeamSetupObj team = world.Team(world.Player, teamId);
            // The number after # is the team's active value, which reorder changes. Tests compare
            // with StartsWith on a prefix such as "Main Team #1 " when only the name and slot
            // matter.
            return team == null ? "none" : team.teamName + " #" + team.active + " " + team.axieIds + " primal " + team.primalCoreIds + " meta " + team.metaIds
                + " mana " + team.manaCoreIds + " configs " + team.configs + " skills " + team.skills;
        }
    }

    static string DefaultTeamId(Play play)
    {
        lock (play.Server.World)
        {
            // Read under the lock because new team ids are created by the server and can only be
            // learned from the World.
            return play.Server.World.Player.accountWalletDefaultTeamId;
        }
    }

    /// <summary>
    /// Node addresses the n-th team in the list when "#n" is appended. Slot is indexed as "[i]" for
    /// the three team slots of the edit screen.
    /// </summary>
    const string Node = "TeamSelectController/teamSelectRoot/teamSelectContentRoot/teamSelectNodePrefab(Clone)";
    const string Slot = "EditTeamController/editTeamRoot/axieSelectedControllers";

    [Fact]
    public void EditAndSaveTheCurrentTeam()
    {
        using (Play play = new Play())
        {
            OpenEditTeam(play);
            // Brutus out of the first slot, back in the list; the Bird class filter, then the level 9 filter, leave Zephyr alone there.
            play.Do("press AxieSelectedController#1.RemoveSelectedAxie");
            // The removed unit returns to the selection list.
            Assert.Contains("rootObject/axieName: Brutus", play.Do("screen"));
            play.Do("press EditTeamController.PrevClassFilter");
            // Two steps back reach the Bird class, and the two forward steps below return to the
            // unfiltered list.
            play.Do("press EditTeamController.PrevClassFilter");
            string birds = play.Do("screen");
            Assert.Contains("classFilterText: Bird", birds);
            Assert.Contains("rootObject/axieName: Zephyr", birds);
            Assert.DoesNotContain("rootObject/axieName: Brutus", birds);
            play.Do("press EditTeamController.NextClassFilter");
            play.Do("press EditTeamController.NextClassFilter");
            Assert.Contains("rootObject/axieName: Brutus", play.Do("screen"));
            // Nine presses reach the level 9 filter, where unit 1004 is fourth in the list.
            for (int i = 0; i < 9; i++)
            {
                play.Do("press EditTeamController.NextLevelFilter");
            }
            string list = play.Do("screen");
            Assert.Contains("levelFilterText: 9", list);
            Assert.Contains("axieSelectionPrefab(Clone)#4/rootObject/axieName: Zephyr", list);
            Assert.DoesNotContain("rootObject/axieName: Brutus", list);
            // The selected unit goes into the slot that was freed.
            play.Do("press AxieSelectionController#4.SelectCharacter");

            // Zephyr's equipment: AI priorities, a primal core, a mana rune and a skill of its first part at level 2.
            play.Do("press AxieSelectedController#1.ViewEquipment");
            play.Do("press AxieEquipmentController.NextMoonPriority");
            play.Do("press AxieEquipmentController.PrevSkillPriority");
            play.Do("press AxieEquipmentController.OpenPrimalCoreSelection");
            play.Do("press PrimalCoreSelectNodeController#1.SelectPrimalCore");
            play.Do("press PrimalCoreSelectController.ClosePrimalCoreSelect");
            play.Do("press AxieEquipmentController.OpenManaCoreSelection");
            play.Do("press ManaCoreSelectNodeController#1.Equip");
            play.Do("press ManaCoreSelectController.CloseManaCoreSelect");
            // Opens the skills of part 0. Level 2 is chosen before the first skill, so the part's
            // level shows Lv 2.
            play.Do("press AxieEquipmentController.DisplaySkillSelect 0");
            play.Do("press SkillSelectController.SelectLevel 2");
            play.Do("press SkillSelectNodeController#1.SelectSkill");
            play.Do("press SkillSelectController.CloseSkillSelect");
            string equipment = play.Do("screen");
            Assert.Contains("moonPriorityText: High", equipment);
            Assert.Contains("skillPriorityText: Never", equipment);
            Assert.Contains("partLevelTexts[0]: Lv 2", equipment);
            play.Do("press AxieEquipmentController.CloseAxieEquipmentPanel");
            // Marina's meta crystal.
            play.Do("press AxieSelectedController#2.ViewEquipment");
            play.Do("press AxieEquipmentController.OpenMetaSelection");
            play.Do("press MetaSelectNodeController#1.SelectMeta");
            play.Do("press MetaSelectController.CloseMetaSelect");
            play.Do("press AxieEquipmentController.CloseAxieEquipmentPanel");

            // The save is sent to the server, and the wait lets its reply update the lobby before
            // the dump.
            play.Do("press EditTeamController.SaveCurrentEditTeam");
            play.Do("wait");
            string saved = play.Do("screen");
            Assert.DoesNotContain("errorPanel", saved);
            Assert.Contains("AxieLobbyController/axieMixers[0]: axie 1004 Zephyr", saved);
            Assert.Contains(Slot + "[0]/manaCoreEffectRoots[0]/manaCoreFactorTexts[0]: 10 Mana: +5% Damage", saved);
            // The server record shows 1004 first, Blaze Core as slot one's primal core, the meta
            // crystal in the second slot's position and the mana rune in the first. Slots with
            // nothing equipped hold null or empty entries.
            Assert.Equal("Main Team #1 1004,1002,1003 primal item-player-blaze,, meta null,item-player-swift, mana item-player-ember,null,null"
                + " configs 3:2:2:2:0,2:2:2:2:1,2:2:2:2:1 skills 12:00:00:00:00:00,00:00:00:00:00:00,00:00:00:00:00:00", ServerTeam(play, "team-player-1"));

            // A fresh load shows the saved team.
            play.Do("press AxieSettingController.Logout");
            play.Do("wait");
            OpenEditTeam(play);
            string reloaded = play.Do("screen");
            Assert.Contains("AxieLobbyController/axieMixers[0]: axie 1004 Zephyr", reloaded);
            Assert.Contains(Slot + "[0]/manaCoreEffectRoots[0]/manaCoreFactorTexts[0]: 10 Mana: +5% Damage", reloaded);

            // The mana rune taken off again: its effect leaves the slot.
            play.Do("press AxieSelectedController#1.ViewEquipment");
            play.Do("press AxieEquipmentController.OpenManaCoreSelection");
            play.Do("press ManaCoreSelectNodeController#1.Remove");
            play.Do("press ManaCoreSelectController.CloseManaCoreSelect");
            // No mana core effect text is left anywhere in the dump.
            Assert.DoesNotContain("manaCoreFactorTexts", play.Do("screen"));
        }
    }

    [Fact]
    public void ConfirmStaysOffWithAnEmptySlotAndRevertUndoesUnsavedChanges()
    {
        using (Play play = new Play())
        {
            // A click on a hidden button answers "no active object", so these checks tell whether
            // confirm and revert are shown.
            const string Confirm = "click EditTeamController/editTeamRoot/confirmButton";
            const string Revert = "click EditTeamController/editTeamRoot/revertButton";
            OpenEditTeam(play);
            // With nothing changed, both buttons are hidden.
            Assert.Contains("no active object", play.Do(Confirm));
            Assert.Contains("no active object", play.Do(Revert));

            play.Do("press AxieSelectedController#1.RemoveSelectedAxie");
            Assert.Contains(Slot + "[0]/axieEmptyPanel", play.Do("screen"));
            Assert.Contains("no active object", play.Do(Confirm));
            // An empty slot keeps confirm hidden, while revert appears because the team now
            // differs from the saved one.
            Assert.DoesNotContain("no active object", play.Do(Revert));

            play.Do("press AxieSelectionController#4.SelectCharacter");
            Assert.DoesNotContain("no active object", play.Do(Confirm));

            // Revert restores the saved team in the client only. The server record is unchanged,
            // and both buttons hide again.
            play.Do("press EditTeamController.LoadRevertAxiesAsCurrentEditAxies");
            string reverted = play.Do("screen");
            Assert.Contains(Slot + "[0]/axieRootPanel/axieName: Brutus", reverted);
            Assert.Contains("axieSelectionPrefab(Clone)#4/rootObject/axieName: Zephyr", reverted);
            Assert.Contains("no active object", play.Do(Confirm));
            Assert.Contains("no active object", play.Do(Revert));
            Assert.StartsWith("Main Team #1 1001,1002,1003 ", ServerTeam(play, "team-player-1"));

            // A team saved with its first slot empty keeps the others in their own slots.
            lock (play.Server.World)
            {
                // The stored ids are edited directly with "null" in the first position, and
                // logging out and back in loads that record.
                play.Server.World.Team(play.Server.World.Player, "team-player-1").axieIds = "null,1002,1003";
            }
            play.Do("press AxieSettingController.Logout");
            play.Do("wait");
            OpenEditTeam(play);
            string emptyFirst = play.Do("screen");
            Assert.Contains(Slot + "[0]/axieEmptyPanel", emptyFirst);
            Assert.Contains(Slot + "[1]/axieRootPanel/axieName: Marina", emptyFirst);
        }
    }

    [Fact]
    public void CreateATeamThatBecomesTheDefault()
    {
        using (Play play = new Play())
        {
            Assert.Contains("teamSelectTitle: YOUR TEAMS (2/5)", OpenTeamList(play));
            // A new team opens with all three slots empty.
            play.Do("press TeamCreateController.CreateTeam");
            string empty = play.Do("screen");
            Assert.Contains(Slot + "[0]/axieEmptyPanel", empty);
            Assert.Contains(Slot + "[2]/axieEmptyPanel", empty);
            play.Do("press AxieSelectionController#4.SelectCharacter");
            play.Do("press AxieSelectionController#3.SelectCharacter");
            // Selections fill the slots in order, so picks 4, 3 and 2 give 1004,1003,1002.
            play.Do("press AxieSelectionController#2.SelectCharacter");
            play.Do("press EditTeamController.SaveCurrentEditTeam");
            play.Do("wait");

            string lobby = play.Do("screen");
            Assert.Contains("AxieLobbyController/axieMixers[0]: axie 1004 Zephyr", lobby);
            Assert.Contains("AxieLobbyController/axieMixers[2]: axie 1002 Marina", lobby);
            // The new team becomes the default, and its id is read from the server. It is named
            // Team 3 and placed in slot 3.
            string teamId = DefaultTeamId(play);
            Assert.StartsWith("Team 3 #3 1004,1003,1002 ", ServerTeam(play, teamId));

            play.Do("press EditTeamController.InitiateChangeTeamPanel");
            string list = play.Do("screen");
            Assert.Contains("teamSelectTitle: YOUR TEAMS (3/5)", list);
            Assert.Contains(Node + "#3/teamName: Team 3", list);
        }
    }

    [Fact]
    public void SwitchTheDefaultTeam()
    {
        using (Play play = new Play())
        {
            OpenTeamList(play);
            // Selecting team 2 makes it the default and redraws the lobby with its first unit.
            play.Do("press TeamSelectNodeController#2.SelectTeam");
            play.Do("wait");
            string lobby = play.Do("screen");
            Assert.Contains("AxieLobbyController/axieMixers[0]: axie 1004 Zephyr", lobby);
            Assert.Contains(Slot + "[0]/axieRootPanel/axieName: Zephyr", lobby);
            Assert.Equal("team-player-2", DefaultTeamId(play));
        }
    }

    [Fact]
    public void RenameATeamFromTheTeamListAndFromTheArenaArmory()
    {
        using (Play play = new Play())
        {
            OpenTeamList(play);
            play.Do("press TeamSelectNodeController#2.UpdateTeamName");
            // The name is typed into the popup's input field and confirmed. The wait lets the
            // server's reply reach the list before the check.
            play.Do("type InputTextController/inputTextPanel/inputField \"Night Crew\"");
            play.Do("press InputTextController.ConfirmYes");
            play.Do("wait");
            Assert.Contains(Node + "#2/teamName: Night Crew", play.Do("screen"));
            Assert.StartsWith("Night Crew #2 ", ServerTeam(play, "team-player-2"));

            play.Do("press TeamSelectController.CloseTeamSelect");
            play.Do("press ArenaArmoryController.DisplayArenaArmory");
            // The arena armory's change-team button opens the same team list, where rename works
            // as it does from the edit screen.
            play.Do("press ArenaArmoryController.ChangeTeam");
            play.Do("press TeamSelectNodeController#1.UpdateTeamName");
            play.Do("type InputTextController/inputTextPanel/inputField \"Iron Wall\"");
            play.Do("press InputTextController.ConfirmYes");
            play.Do("wait");
            Assert.Contains(Node + "#1/teamName: Iron Wall", play.Do("screen"));
            Assert.StartsWith("Iron Wall #1 ", ServerTeam(play, "team-player-1"));
        }
    }

    [Fact]
    public void DeleteATeamAfterConfirming()
    {
        using (Play play = new Play())
        {
            OpenTeamList(play);
            play.Do("press TeamSelectNodeController#2.DeleteTeam");
            // The popup names the team before anything is deleted, and the server record is
            // removed only after YES.
            Assert.Contains("popupText: Delete Bench Team?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            string list = play.Do("screen");
            Assert.Contains("teamSelectTitle: YOUR TEAMS (1/5)", list);
            Assert.DoesNotContain("Bench Team", list);
            Assert.Equal("none", ServerTeam(play, "team-player-2"));
        }
    }

    [Fact]
    public void ReorderTeamsAfterConfirming()
    {
        using (Play play = new Play())
        {
            OpenTeamList(play);
            // MoveTeamUp asks first. After YES, the two teams swap active values on the server.
            play.Do("press TeamSelectNodeController#2.MoveTeamUp");
            Assert.Contains("popupText: Reorder team?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            string list = play.Do("screen");
            Assert.Contains(Node + "#1/teamName: Bench Team", list);
            Assert.Contains(Node + "#2/teamName: Main Team", list);
            Assert.StartsWith("Bench Team #1 ", ServerTeam(play, "team-player-2"));
            Assert.StartsWith("Main Team #2 ", ServerTeam(play, "team-player-1"));
        }
    }

    [Fact]
    public void ChooseTheArenaDefenceTeam()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press ArenaArmoryController.DisplayArenaArmory");
            Assert.Contains("ArenaArmoryController/arenaArmoryRoot/axieMixers[0]: axie 1001 Brutus", play.Do("screen"));
            play.Do("press ArenaArmoryController.ChangeTeam");
            // Choosing a team here changes the arena profile's defence team and leaves the default
            // team as it is.
            play.Do("press TeamSelectNodeController#2.SelectTeam");
            play.Do("wait");
            Assert.Contains("ArenaArmoryController/arenaArmoryRoot/axieMixers[0]: axie 1004 Zephyr", play.Do("screen"));
            lock (play.Server.World)
            {
                Assert.Equal("team-player-2", play.Server.World.Player.ArenaProfile.arenaProfileDefTeamId);
            }
        }
    }

    [Fact]
    public void UnequipAnItemFromItsTeamsInTheInventory()
    {
        using (Play play = new Play())
        {
            const string Unequip = "click InventoryController/inventoryPanel/unequipButton";
            OpenEditTeam(play);
            play.Do("press AxieSelectedController#1.ViewEquipment");
            play.Do("press AxieEquipmentController.OpenPrimalCoreSelection");
            play.Do("press PrimalCoreSelectNodeController#1.SelectPrimalCore");
            // Blaze Core is equipped and saved first, so the inventory then sees it on a team.
            play.Do("press PrimalCoreSelectController.ClosePrimalCoreSelect");
            play.Do("press AxieEquipmentController.CloseAxieEquipmentPanel");
            play.Do("press EditTeamController.SaveCurrentEditTeam");
            play.Do("wait");
            Assert.Contains("primal item-player-blaze,, ", ServerTeam(play, "team-player-1"));
            play.Do("press EditTeamController.CloseEditTeam");

            play.Do("press InventoryController.DisplayInventoryPanel");
            play.Do("press InventoryController.SelectFilterIndex 4");
            play.Do("press InventoryNodeController#1.SelectItem");
            Assert.Contains("itemNameText: Blaze Core", play.Do("screen"));
            // The unequip button shows only while the item is on some team.
            Assert.DoesNotContain("no active object", play.Do(Unequip));
            play.Do("press InventoryController.AttemptRemoveEquip");
            Assert.Contains("popupText: Unequip this from all Teams?", play.Do("screen"));
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            string removed = play.Do("screen");
            Assert.Contains("obtainedTitleText: REMOVED FROM TEAMS", removed);
            Assert.Contains("obtainedNodePrefab(Clone)/itemNameText: Blaze Core", removed);
            // The primal core entry for slot one becomes null.
            Assert.Contains("primal null,, ", ServerTeam(play, "team-player-1"));

            // The item is free: no unequip button, and the edit screen offers it to equip again.
            play.Do("press ObtainedController.CloseObtainedPanel");
            play.Do("press InventoryNodeController#1.SelectItem");
            Assert.Contains("no active object", play.Do(Unequip));
            play.Do("press InventoryController.CloseInventoryPanel");
            play.Do("press EditTeamController.LoadCurrentEditAxiesAndDisplayUI");
            Assert.Contains(Slot + "[0]/primalCoreEffectRoots[0]/primalCoreFactorTexts[0]: 30%", play.Do("screen"));
        }
    }

    [Fact]
    public void DeleteIsRefusedForTheDefaultAndTheArenaTeams()
    {
        using (Play play = new Play())
        {
            OpenTeamList(play);
            // The client offers no delete for the default (and arena) team.
            Assert.Contains("no active object", play.Do("click " + Node + "#1/deleteButton"));
            Assert.DoesNotContain("no active object", play.Do("click " + Node + "#2/deleteButton"));
            // Pressing delete on the default team anyway opens no confirmation.
            play.Do("press TeamSelectNodeController#1.DeleteTeam");
            Assert.DoesNotContain("ConfirmationController/confirmationPanel", play.Do("screen"));

            // Changed on another device: the server refuses what the client still offers.
            World world = play.Server.World;
            lock (world)
            {
                // The default team is moved to team 2 on the server only, so the client still
                // offers delete for team 2 and the server refuses it.
                world.Player.accountWalletDefaultTeamId = "team-player-2";
            }
            play.Do("press TeamSelectNodeController#2.DeleteTeam");
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            Assert.Contains("errorText: You cannot delete your active team", play.Do("screen"));
            play.Do("press AxieLobbyController.HideErrorPanel");

            lock (world)
            {
                world.Player.accountWalletDefaultTeamId = "team-player-1";
                // Default restored but team 2 made the arena team; the server refuses again and
                // the team survives.
                world.Player.ArenaProfile.arenaProfileDefTeamId = "team-player-2";
            }
            play.Do("press TeamSelectNodeController#2.DeleteTeam");
            play.Do("press ConfirmationController.ConfirmYes");
            play.Do("wait");
            Assert.Contains("errorText: You cannot delete an arena team", play.Do("screen"));
            Assert.StartsWith("Bench Team #2 ", ServerTeam(play, "team-player-2"));
        }
    }

    [Fact]
    public void ReorderIsRefusedOutsideTheTeamSlots()
    {
        using (Play play = new Play())
        {
            OpenTeamList(play);
            // The top team cannot move up and the bottom team cannot move down. Neither press asks
            // for confirmation, and the server slots stay as they were.
            play.Do("press TeamSelectNodeController#1.MoveTeamUp");
            play.Do("press TeamSelectNodeController#2.MoveTeamDown");
            string list = play.Do("screen");
            Assert.DoesNotContain("ConfirmationController/confirmationPanel", list);
            Assert.Contains(Node + "#1/teamName: Main Team", list);
            Assert.StartsWith("Main Team #1 ", ServerTeam(play, "team-player-1"));
            Assert.StartsWith("Bench Team #2 ", ServerTeam(play, "team-player-2"));
        }
    }

    [Fact]
    public void ServerRefusalsShowInTheErrorPanel()
    {
        using (Play play = new Play())
        {
            World world = play.Server.World;
            OpenTeamList(play);
            // An empty name.
            play.Do("press TeamSelectNodeController#2.UpdateTeamName");
            // An empty name is sent, and the server refuses it, leaving the old name.
            play.Do("type InputTextController/inputTextPanel/inputField \"\"");
            play.Do("press InputTextController.ConfirmYes");
            play.Do("wait");
            Assert.Contains("errorText: Team name cannot be empty", play.Do("screen"));
            Assert.StartsWith("Bench Team #2 ", ServerTeam(play, "team-player-2"));
            play.Do("press AxieLobbyController.HideErrorPanel");

            // A new team beyond the limit, lowered on the server since the lobby loaded.
            lock (world)
            {
                // Limit 2 equals the teams already held, while the client still shows the limit it
                // loaded earlier, so the save reaches the server and is refused with the limit in
                // the message.
                world.Player.teamLimit = 2;
            }
            play.Do("press EditTeamController.InitiateChangeTeamPanel");
            play.Do("press TeamCreateController.CreateTeam");
            play.Do("press AxieSelectionController#4.SelectCharacter");
            play.Do("press AxieSelectionController#3.SelectCharacter");
            play.Do("press AxieSelectionController#2.SelectCharacter");
            play.Do("press EditTeamController.SaveCurrentEditTeam");
            play.Do("wait");
            Assert.Contains("errorText: Team limit reached (2)", play.Do("screen"));
            play.Do("press AxieLobbyController.HideErrorPanel");

            // A defence team whose axie has left the account.
            lock (world)
            {
                // Unit 1004 leaves the account, so team 2, which holds it, no longer has three
                // units and cannot defend.
                world.Player.accountAxies.RemoveAll(axie => axie.id == "1004");
            }
            play.Do("press ArenaArmoryController.DisplayArenaArmory");
            play.Do("press ArenaArmoryController.ChangeTeam");
            play.Do("press TeamSelectNodeController#2.SelectTeam");
            play.Do("wait");
            Assert.Contains("errorText: This team cannot defend: it needs three axies", play.Do("screen"));
            lock (world)
            {
                // The refused creation added no team, and the defence team is still team 1.
                Assert.Equal(2, world.Player.accountTeams.Count);
                Assert.Equal("team-player-1", world.Player.ArenaProfile.arenaProfileDefTeamId);
            }
        }
    }
}
