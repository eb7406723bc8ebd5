/*
 * Builds and runs a popup for picking a team. It copies the session's team list, sorts it by each
 * team's active order and then by id, creates one node per team, adds a create node if there is
 * room, and shows the popup. Node clicks come back as list indexes into SelectTeam,
 * UpdateTeamName, ReorderTeam and DeleteTeam, which use the callbacks saved by the last
 * DisplayTeamSelectionPopup call. Reorder and delete take several steps. The team is stored in a
 * pending field, a confirmation dialog calls the matching Submit method, and that method sends an
 * API request under a lobby inline-request key. The Check method then reads the response stored on
 * APIHelper.instance, applies it, clears the pending fields and rebuilds the popup. Errors go to
 * the lobby error panel when a lobby controller can be reached, and to the log otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class TeamSelectController : MonoBehaviour
{
    /// <summary>
    /// The same key is passed to TryBeginInlineRequest and EndInlineRequest, so the lobby can
    /// release exactly the request that was started.
    /// </summary>
    private const string TeamReorderRequestKey = "team.reorder";
    private const string TeamDeleteRequestKey = "team.delete";
    public GameObject teamSelectRoot;
    public ScrollRect scrollRect;
    public GameObject teamSelectContentRoot;
    public EditTeamController editTeamController;
    public InputTextController changeNameController;
    public ConfirmationController confirmationController;
    public GameObject teamSelectNodePrefab;
    public GameObject teamSelectNewNodePrefab;

    public TextMeshProUGUI teamSelectTitle;
    /// <summary>
    /// Nodes created by the last display, which RemoveAllNodes destroys before the next build.
    /// </summary>
    public List<TeamSelectNodeController> teamSelectNodeControllers;
    public GameObject createNewTeamNode;

    /// <summary>
    /// Sorted copy of the session team list. Node indexes are positions in this list, not in the
    /// session list.
    /// </summary>
    public List<TeamSetupObj> teamList;
    public TeamSetupObj selectedTeam;

    public UnityAction callbackSelect;
    public UnityAction callbackCreate;
    public UnityAction<int, string> callbackUpdateName;
    /// <summary>
    /// Remembers the index between UpdateTeamName and the input dialog's return, because
    /// HandleUpdateTeamNameReturn only receives the new name.
    /// </summary>
    public int updateTeamIndex;
    public TeamSetupObj currentSelectedTeam;
    public bool disableInvalid;

    /// <summary>
    /// Teams held while a confirmation dialog is open, because the confirm callbacks take no
    /// arguments.
    /// </summary>
    public TeamSetupObj pendingReorderTeam;
    public TeamSetupObj pendingReorderSwapTeam;
    public TeamSetupObj pendingDeleteTeam;

    public void DisplayTeamSelectionPopup(UnityAction callbackSelect, UnityAction callbackCreate, UnityAction<int, string> callbackUpdateName, TeamSetupObj currentSelectedTeam, bool disableInvalid)
    {
        // Destroys the previous nodes first, so the rebuilds after delete or reorder don't stack
        // duplicate rows.
        RemoveAllNodes();

        this.teamList = GetOrderedTeamList(AxieSessionHelper.GetTeamList());
        this.currentSelectedTeam = currentSelectedTeam;
        this.disableInvalid = disableInvalid;

        int teamCount = this.teamList.Count;
        // This uses the wallet's raw teamLimit, so the title and the create node follow it
        // directly, unlike ResolveTeamLimit, which never returns less than 3.
        int teamSetupLimit = AxieSessionHelper.GetAccountWallet().teamLimit;

        teamSelectTitle.text = "YOUR TEAMS (" + teamCount + "/" + teamSetupLimit + ")";

        this.teamSelectNodeControllers = new List<TeamSelectNodeController>();

        for (int teamIndex = 0; teamIndex < this.teamList.Count; teamIndex++)
        {
            TeamSetupObj team = this.teamList[teamIndex];
            // CompareTeamOrder sorts null entries to the end, so skipping them here leaves every
            // real team's node index equal to its teamList position.
            if (team is not null)
            {
                GameObject teamSelectNode = Instantiate(teamSelectNodePrefab, teamSelectContentRoot.transform.position, teamSelectContentRoot.transform.rotation, teamSelectContentRoot.transform);
                TeamSelectNodeController teamSelectNodeController = teamSelectNode.GetComponent<TeamSelectNodeController>();

                // The selected team is matched by id rather than by reference, because after a
                // reload the current team is looked up again from the session.
                bool isSelectedTeam = currentSelectedTeam is not null && team is not null && string.Equals(currentSelectedTeam.id, team.id);
                teamSelectNodeController.SetTeam(this, team, teamIndex, isSelectedTeam, disableInvalid);

                teamSelectNodeControllers.Add(teamSelectNodeController);
                teamSelectNode.SetActive(true);
            }
        }

        // Create new team node
        if (teamCount < teamSetupLimit && callbackCreate is not null)
        {
            // The create node is built only when the list is under the limit and a create callback
            // was given. For example, 2 teams with a limit of 3 shows it. teamCount also counts
            // null entries.
            this.createNewTeamNode = Instantiate(teamSelectNewNodePrefab, teamSelectContentRoot.transform.position, teamSelectContentRoot.transform.rotation, teamSelectContentRoot.transform);
            this.createNewTeamNode.GetComponent<TeamCreateController>().Init(this);
            this.createNewTeamNode.SetActive(true);
        }
        else if (this.createNewTeamNode != null)
        {
            this.createNewTeamNode.SetActive(false);
        }

        // The callbacks are saved so the delete and reorder reload paths can rebuild the popup
        // with the same callbacks.
        this.callbackSelect = callbackSelect;
        this.callbackCreate = callbackCreate;
        this.callbackUpdateName = callbackUpdateName;

        DisplayTeamSelect();

        ForceScrollRectMin();
    }

    /// <summary>
    /// Forces a canvas and layout pass so the content size is current before scrolling. A
    /// verticalNormalizedPosition of 1 is the top of a vertical ScrollRect. The content object must
    /// carry a VerticalLayoutGroup and a ContentSizeFitter.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        scrollRect.verticalNormalizedPosition = 1.0f;
    }

    /// <summary>
    /// DestroyImmediate removes the old nodes at once rather than at the end of the frame, so the
    /// layout pass that follows the rebuild no longer counts them.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (teamSelectNodeControllers is not null)
        {
            foreach (TeamSelectNodeController teamSelectNodeController in teamSelectNodeControllers)
            {
                DestroyImmediate(teamSelectNodeController.gameObject);
            }
        }

        if (this.createNewTeamNode != null)
        {
            DestroyImmediate(this.createNewTeamNode);
        }
    }

    /// <summary>
    /// Saves the chosen team to the session, hides the popup and then invokes callbackSelect, which
    /// must have been supplied.
    /// </summary>
    public void SelectTeam(int teamIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AxieSessionHelper.SetSelectedTeam(teamList[teamIndex]);

        HideTeamSelect();

        this.callbackSelect();
    }

    public void UpdateTeamName(int updateTeamIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        this.updateTeamIndex = updateTeamIndex;

        TeamSetupObj teamSetup = teamList[this.updateTeamIndex];
        // A null name falls back to the active order, so a team with active 2 shows "Team 2".
        string currentTeamName = teamSetup.teamName is null ? "Team " + teamSetup.active : teamSetup.teamName;
        this.changeNameController.GetInputText(currentTeamName, HandleUpdateTeamNameReturn);
    }

    public void HandleUpdateTeamNameReturn(string targetTeamName)
    {
        // Only passes back the saved index and the new name. Applying the change is left to the
        // callback.
        this.callbackUpdateName(this.updateTeamIndex, targetTeamName);
    }

    /// <summary>
    /// True only when some other team holds the order slot next to this team's slot (see
    /// GetAdjacentTeam).
    /// </summary>
    public bool CanReorderTeam(int teamIndex, int direction)
    {
        if (teamList is null || teamIndex < 0 || teamIndex >= teamList.Count)
        {
            return false;
        }

        TeamSetupObj team = teamList[teamIndex];
        return GetAdjacentTeam(team, direction) is not null;
    }

    /// <summary>
    /// A team can be deleted only when the list holds more than one team, the index is in range,
    /// the team has an id and a positive order, and it is neither the wallet's default team nor the
    /// arena offence or defence team. A missing arena profile does not block deletion.
    /// </summary>
    public bool CanDeleteTeam(int teamIndex)
    {
        if (teamList is null || teamList.Count <= 1 || teamIndex < 0 || teamIndex >= teamList.Count)
        {
            return false;
        }

        TeamSetupObj team = teamList[teamIndex];
        if (team is null || string.IsNullOrEmpty(team.id) || team.active <= 0)
        {
            return false;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet is null || string.Equals(accountWallet.accountWalletDefaultTeamId, team.id))
        {
            return false;
        }

        ArenaProfileObj arenaProfile = accountWallet.ArenaProfile;
        return arenaProfile is null ||
               (!string.Equals(arenaProfile.arenaProfileOffTeamId, team.id) &&
                !string.Equals(arenaProfile.arenaProfileDefTeamId, team.id));
    }

    public void DeleteTeam(int teamIndex)
    {
        if (!CanDeleteTeam(teamIndex))
        {
            return;
        }

        // Stored before the dialog opens because SubmitDeleteTeam takes no arguments.
        this.pendingDeleteTeam = teamList[teamIndex];

        ConfirmationController confirmation = ResolveConfirmationController();
        if (confirmation == null)
        {
            this.pendingDeleteTeam = null;
            DisplayTeamError("Confirmation unavailable");
            return;
        }

        // Uses the team name, or "Team #" plus the active order when the name is null or empty.
        // For example, active 3 gives "Team #3".
        string teamLabel = !string.IsNullOrEmpty(this.pendingDeleteTeam.teamName)
            ? this.pendingDeleteTeam.teamName
            : "Team #" + this.pendingDeleteTeam.active;

        confirmation.GetConfirmation(
            "Delete " + teamLabel + "?\nAxies and equipment remain in your inventory.",
            SubmitDeleteTeam,
            null);
    }

    public void SubmitDeleteTeam()
    {
        if (this.pendingDeleteTeam is null)
        {
            return;
        }

        AxieLobbyController axieLobbyController = ResolveLobbyController();
        // If a lobby controller exists and refuses the key, nothing is sent and pendingDeleteTeam
        // stays set. Without a lobby controller there is no guard.
        if (axieLobbyController != null && !axieLobbyController.TryBeginInlineRequest(TeamDeleteRequestKey))
        {
            return;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet is null)
        {
            // Ends the inline request it just began, so the key is not left held on this early
            // return.
            if (axieLobbyController != null)
            {
                axieLobbyController.EndInlineRequest(TeamDeleteRequestKey);
            }

            this.pendingDeleteTeam = null;
            DisplayTeamError("Invalid account");
            return;
        }

        DeleteTeamRequest request = new DeleteTeamRequest
        {
            data = new DeleteTeamRequestData(accountWallet.id, this.pendingDeleteTeam.id)
        };

        // The callback receives no response. CheckDeleteTeamAndReload reads it from
        // APIHelper.instance.
        APIHelper.DeleteTeam(request, CheckDeleteTeamAndReload);
    }

    public void CheckDeleteTeamAndReload()
    {
        // The request key is released before the result is checked, so it is freed on success and
        // on failure alike.
        AxieLobbyController axieLobbyController = ResolveLobbyController();
        if (axieLobbyController != null)
        {
            axieLobbyController.EndInlineRequest(TeamDeleteRequestKey);
        }

        DeleteTeamResponse response = APIHelper.instance.deleteTeamResponse;
        string deletedTeamId = this.pendingDeleteTeam is null ? null : this.pendingDeleteTeam.id;

        // TryApplyTeamDeleted decides whether the delete succeeded and updates the session state,
        // which the rebuild below then reads.
        if (LobbyMutationHelper.TryApplyTeamDeleted(response, deletedTeamId))
        {
            if (axieLobbyController != null)
            {
                axieLobbyController.RefreshUi(LobbyUiScope.Team);
            }

            // The current team is looked up again by id, so the rebuilt popup compares against the
            // session's refreshed team objects.
            TeamSetupObj refreshedCurrentTeam =
                this.currentSelectedTeam is null ? null : AxieSessionHelper.GetTeamById(this.currentSelectedTeam.id);

            this.pendingDeleteTeam = null;
            DisplayTeamSelectionPopup(
                this.callbackSelect,
                this.callbackCreate,
                this.callbackUpdateName,
                refreshedCurrentTeam,
                this.disableInvalid);
            return;
        }

        // A null response gets a fixed message. Otherwise the server's resultMessage is shown.
        string resultMessage = response is null ? "Delete team failed" : response.resultMessage;
        this.pendingDeleteTeam = null;
        DisplayTeamError(resultMessage);
    }

    public void ReorderTeam(int teamIndex, int direction)
    {
        if (teamList is null || teamIndex < 0 || teamIndex >= teamList.Count)
        {
            return;
        }

        // Direction -1 moves a team up and +1 moves it down. For example, a team with active 2 and
        // direction -1 swaps with the team whose active is 1.
        TeamSetupObj selectedTeam = teamList[teamIndex];
        TeamSetupObj swapTeam = GetAdjacentTeam(selectedTeam, direction);
        if (selectedTeam is null || swapTeam is null)
        {
            return;
        }

        this.pendingReorderTeam = selectedTeam;
        this.pendingReorderSwapTeam = swapTeam;

        ConfirmationController confirmation = ResolveConfirmationController();
        if (confirmation == null)
        {
            DisplayTeamError("Confirmation unavailable");
            return;
        }

        // The cancel action is null, so cancelling leaves the pending pair as it is.
        confirmation.GetConfirmation("Reorder team?", SubmitReorderTeam, null);
    }

    public void SubmitReorderTeam()
    {
        if (this.pendingReorderTeam is null || this.pendingReorderSwapTeam is null)
        {
            return;
        }

        AxieLobbyController axieLobbyController = ResolveLobbyController();
        if (axieLobbyController != null && !axieLobbyController.TryBeginInlineRequest(TeamReorderRequestKey))
        {
            return;
        }

        ReorderTeamRequest request = new ReorderTeamRequest();
        // Sends the wallet id and both team ids. A successful response carries the updated setups
        // of both teams.
        ReorderTeamRequestData data = new ReorderTeamRequestData(
            AxieSessionHelper.GetAccountWallet().id,
            this.pendingReorderTeam.id,
            this.pendingReorderSwapTeam.id);
        request.data = data;

        APIHelper.ReorderTeam(request, CheckReorderTeamAndReload);
    }

    public void CheckReorderTeamAndReload()
    {
        AxieLobbyController axieLobbyController = ResolveLobbyController();
        if (axieLobbyController != null)
        {
            axieLobbyController.EndInlineRequest(TeamReorderRequestKey);
        }

        ReorderTeamResponse response = APIHelper.instance.reorderTeamResponse;

        // Success requires resultCode "0" and both returned setups. Anything else falls through to
        // the error branch.
        if (response is not null && response.resultCode is not null && response.resultCode.Equals("0") &&
            response.data is not null && response.data.teamSetup is not null && response.data.swapTeamSetup is not null)
        {
            LobbyMutationHelper.ApplyTeamReordered(response.data.teamSetup, response.data.swapTeamSetup);
            if (axieLobbyController != null)
            {
                axieLobbyController.RefreshUi(LobbyUiScope.Team);
            }

            TeamSetupObj refreshedCurrentTeam = this.currentSelectedTeam is null
                ? null
                : AxieSessionHelper.GetTeamById(this.currentSelectedTeam.id);

            // Rebuilds the popup from the reordered session list, so node indexes follow the new
            // order.
            this.DisplayTeamSelectionPopup(this.callbackSelect, this.callbackCreate, this.callbackUpdateName, refreshedCurrentTeam, this.disableInvalid);
            this.pendingReorderTeam = null;
            this.pendingReorderSwapTeam = null;
        }
        else
        {
            string resultMessage = response is null ? "Reorder team failed" : response.resultMessage;

            this.pendingReorderTeam = null;
            this.pendingReorderSwapTeam = null;
            DisplayTeamError(resultMessage);
        }
    }

    public void CreateTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Clears the session selection before callbackCreate runs, so creation starts with no team
        // selected.
        AxieSessionHelper.SetSelectedTeam(null);

        HideTeamSelect();

        this.callbackCreate();
    }

    /// <summary>
    /// Plays the click sound on every display, including the rebuilds after delete or reorder.
    /// </summary>
    public void DisplayTeamSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        this.teamSelectRoot.SetActive(true);
    }

    public void CloseTeamSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideTeamSelect();
    }

    /// <summary>
    /// Hides without a sound. SelectTeam and CreateTeam use it because they have already played the
    /// click.
    /// </summary>
    public void HideTeamSelect()
    {
        this.teamSelectRoot.SetActive(false);
    }

    /// <summary>
    /// Finds the neighbour by active order, not by list position. The target is active + direction
    /// and must lie between 1 and ResolveTeamLimit. For example, active 3 with direction +1 and a
    /// limit of 3 gives 4, which is out of range, so the result is null. A gap in the orders also
    /// gives null, and the id check stops a team from matching itself.
    /// </summary>
    private TeamSetupObj GetAdjacentTeam(TeamSetupObj team, int direction)
    {
        if (team is null || team.active <= 0 || direction == 0)
        {
            return null;
        }

        int targetOrder = team.active + direction;
        int maxTeamOrder = ResolveTeamLimit();
        if (targetOrder <= 0 || targetOrder > maxTeamOrder)
        {
            return null;
        }

        if (this.teamList is null)
        {
            return null;
        }

        foreach (TeamSetupObj candidate in this.teamList)
        {
            if (candidate is not null && candidate.active == targetOrder && !string.Equals(candidate.id, team.id))
            {
                return candidate;
            }
        }

        return null;
    }

    private int ResolveTeamLimit()
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        // A missing wallet or a limit below 3 still allows orders up to 3.
        return Mathf.Max(accountWallet is not null ? accountWallet.teamLimit : 0, 3);
    }

    private List<TeamSetupObj> GetOrderedTeamList(List<TeamSetupObj> source)
    {
        // Sorts a copy so the session's own list keeps its order.
        List<TeamSetupObj> orderedTeams = source is not null ? new List<TeamSetupObj>(source) : new List<TeamSetupObj>();
        orderedTeams.Sort(this.CompareTeamOrder);
        return orderedTeams;
    }

    /// <summary>
    /// Null entries sort last. Teams are ordered by active ascending, with ties broken by an
    /// ordinal comparison of ids. For example, two teams with active 1 and ids "b" and "a" order as
    /// "a", then "b".
    /// </summary>
    private int CompareTeamOrder(TeamSetupObj left, TeamSetupObj right)
    {
        if (left is null && right is null)
        {
            return 0;
        }

        if (left is null)
        {
            return 1;
        }

        if (right is null)
        {
            return -1;
        }

        int activeComparison = left.active.CompareTo(right.active);
        if (activeComparison != 0)
        {
            return activeComparison;
        }

        return string.Compare(left.id, right.id, System.StringComparison.Ordinal);
    }

    private ConfirmationController ResolveConfirmationController()
    {
        if (confirmationController != null)
        {
            return confirmationController;
        }

        // Falls back to the edit team controller's dialog when none is assigned directly.
        return editTeamController != null ? editTeamController.confirmationController : null;
    }

    private AxieLobbyController ResolveLobbyController()
    {
        return editTeamController != null ? editTeamController.axieLobbyController : null;
    }

    /// <summary>
    /// Shown on the lobby error panel when a lobby controller can be reached, otherwise written to
    /// the Unity log.
    /// </summary>
    private void DisplayTeamError(string message)
    {
        AxieLobbyController axieLobbyController = ResolveLobbyController();
        if (axieLobbyController != null)
        {
            axieLobbyController.DisplayErrorPanel(message);
        }
        else
        {
            Debug.LogError(message);
        }
    }
}
