/*
 * Drives the arena armory panel. It loads the arena defense team's axies into mixer slots, shows
 * their team details, and enables the spar button only when both the default team and the arena
 * defense team are valid. Renaming a team and changing the defense team both go through the team
 * selection popup, whose callbacks send API requests. Each request is guarded by an inline-request
 * key on the lobby controller, so a repeat while one is pending returns early. Each response
 * handler ends that key on both success and failure.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;

public class ArenaArmoryController : MonoBehaviour {
    /// <summary>
    /// Each key passed to TryBeginInlineRequest is released by EndInlineRequest in the matching
    /// response handler; a missed release would block later requests under that key.
    /// </summary>
    private const string ArenaArmoryTeamNameRequestKey = "arena-armory.team-name";
    private const string ArenaArmoryDefTeamRequestKey = "arena-armory.def-team";

    public GameObject arenaArmoryRoot;
    public AxieMixerController[] axieMixers;
    public CanvasGroup sparButtonGroup;
    public TextMeshProUGUI teamName;

    public List <Axie> axieList;
    public AxieTeamDetailsController teamDetailsController;
    public TeamSelectController teamSelectController;
    public AxieLobbyController axieLobbyController;
    public void InitializeArenaArmory()
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        axieList = AxieSessionHelper.GetArenaDefTeamAxies();
        // Indexes axieMixers by the axie count, so axieMixers needs at least as many entries as
        // the defense team has axies or this throws; mixers past that count keep whatever axie
        // they held before.
        for (int i = 0; i < axieList.Count; i++)
        {
            axieMixers[i].axie = axieList[i];
            axieMixers[i].InitiateMix();
        }
        RefreshTeam();
        RefreshSparButton();
    }
    public void RefreshTeam ()
    {
        teamDetailsController.PopulateTeamDetails(axieList);
    }
    public void RefreshSparButton()
    {
        TeamSetupObj team = AxieSessionHelper.GetDefaultTeam();
        TeamSetupObj arenaDefTeam = AxieSessionHelper.GetArenaDefTeam();
        // For example, a valid default team but an invalid arena defense team still takes this
        // branch, showing the button at half alpha and not clickable.
        if (!team.isValid || !arenaDefTeam.isValid)
        {
            sparButtonGroup.alpha = 0.5f;
            sparButtonGroup.interactable = false;
        } else
        {
            sparButtonGroup.alpha = 1f;
            sparButtonGroup.interactable = true;
        }
    }
    public void DisplayArenaArmory()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(arenaArmoryRoot);
    }
    public void CloseArenaArmory()
    {
        HideArenaArmory();
    }
    public void HideArenaArmory()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Hide(arenaArmoryRoot);
    }
    public void ChangeTeam ()
    {
        // Selecting a team routes to HandleChangeTeamSelected and renaming routes to
        // HandleSetTeamName.
        teamSelectController.DisplayTeamSelectionPopup(HandleChangeTeamSelected, null, HandleSetTeamName, AxieSessionHelper.GetArenaDefTeam(), true);
    }
    public void HandleSetTeamName(int teamIndex, string teamName)
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        List<TeamSetupObj> teamList = AxieSessionHelper.GetTeamList();
        TeamSetupObj team = teamList[teamIndex];
        // The rename is applied to the session's team and stored with SetUpdatedTeam before the
        // request guard, so an early return below still leaves the local name changed.
        team.teamName = teamName;
        string userId = accountWallet.id;
        AxieSessionHelper.SetUpdatedTeam(team);
        if (!axieLobbyController.TryBeginInlineRequest(ArenaArmoryTeamNameRequestKey))
        {
            return;
        }
        SetTeamNameRequest request = new SetTeamNameRequest();
            SetTeamNameRequestData requestData = new SetTeamNameRequestData(userId, team.id, team.teamName);
        request.data = requestData;
        APIHelper.SetTeamName(request, CheckSetTeamNameAndReload);
    }
    public void CheckSetTeamNameAndReload()
    {
        // A resultCode of "0" means success; a null response is handled as a failure with a
        // fallback message.
        if (APIHelper.instance.setTeamNameResponse != null && APIHelper.instance.setTeamNameResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyTeamUpdated(AxieSessionHelper.GetUpdatedTeam());
            // Reopens the selection popup so it reflects the new name.
            ChangeTeam();
            axieLobbyController.RefreshUi(LobbyUiScope.Team);
            axieLobbyController.EndInlineRequest(ArenaArmoryTeamNameRequestKey);
        } else
        {
            axieLobbyController.EndInlineRequest(ArenaArmoryTeamNameRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.setTeamNameResponse?.resultMessage ?? "Request failed.");
        }
    }
    public void HandleChangeTeamSelected ()
    {
        TeamSetupObj selectedTeam = AxieSessionHelper.GetSelectedTeam();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        string userId = accountWallet.id;
        if (!axieLobbyController.TryBeginInlineRequest(ArenaArmoryDefTeamRequestKey))
        {
            return;
        }
        SetTeamRequest request = new SetTeamRequest();
        SetTeamRequestData requestData = new SetTeamRequestData(userId, selectedTeam.id);
        request.data = requestData;
        APIHelper.SetArenaDefTeam(request, CheckSetArenaDefTeamAndSetArenaDefTeam);
    }
    public void CheckSetArenaDefTeamAndSetArenaDefTeam ()
    {

        if (APIHelper.instance.setArenaDefTeamResponse != null && APIHelper.instance.setArenaDefTeamResponse.resultCode.Equals("0"))
        {
            // The selected team is read again when the response arrives, not captured when the
            // request was sent.
            TeamSetupObj selectedTeam = AxieSessionHelper.GetSelectedTeam();
            AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
            // Only the local arena profile is updated, and only after the server reports success.
            accountWallet.ArenaProfile.arenaProfileDefTeamId = selectedTeam.id;
            axieLobbyController.RefreshUi(LobbyUiScope.Team);
            axieLobbyController.EndInlineRequest(ArenaArmoryDefTeamRequestKey);
        }
        else
        {
            axieLobbyController.EndInlineRequest(ArenaArmoryDefTeamRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.setArenaDefTeamResponse?.resultMessage ?? "Request failed.");
        }
    }
}
