/*
 * Runs the team-editing screen. It builds one roster card per owned axie and keeps the team slots
 * in step with the session's current edit team: slot changes are written back as axie ids, with
 * the literal "null" for an empty slot. The roster is filtered by slot use, class, level and
 * starter status, and the confirm, revert, cancel and change-team buttons follow the filled-slot
 * count, the create flag and the dirty state. Saving sends a create or update request. A create
 * success then chains into a set-default request, and the response handlers merge server and local
 * team data before the slots are reloaded. Each server request is gated by a key on the lobby
 * controller. The final callback of each chain ends that key on both its success and failure
 * branches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class EditTeamController : MonoBehaviour
{
    /// <summary>
    /// Request keys for the lobby controller. A method returns early when TryBeginInlineRequest
    /// refuses its key, and the matching callback calls EndInlineRequest with the same key.
    /// </summary>
    private const string TeamDefaultRequestKey = "team.default";
    private const string TeamNameRequestKey = "team.name";
    private const string TeamSaveRequestKey = "team.save";

    /// <summary>
    /// While teamInputLock is non-null, LoadCurrentEditAxiesAndDisplayUI ignores further opens.
    /// lockedTeamCanvasGroup and teamWasInteractable record which group was disabled and its
    /// earlier interactable value, so ReleaseTeamInputLock can restore it.
    /// </summary>
    private Coroutine teamInputLock;
    private CanvasGroup lockedTeamCanvasGroup;
    private bool teamWasInteractable;
    public GameObject axieSelectionPrefab;

    public AxieLobbyController axieLobbyController;
    public AxieDetailsController axieDetailsController;
    public AxieEquipmentController axieEquipmentController;
    public TeamSelectController teamSelectController;
    public ConfirmationController confirmationController;

    /// <summary>
    /// Slot i of axieSelectedControllers is team slot i. axieSelectionControllers holds the roster
    /// cards, and the code indexes it by a card's or slot's axieIndex, which LoadSelectionAxies
    /// passes as the card's list position.
    /// </summary>
    public List<AxieSelectedController> axieSelectedControllers;
    public GameObject axieSelectionRootPanel;
    public List<AxieSelectionController> axieSelectionControllers;

    /// <summary>
    /// filteredAxieList is rebuilt by RefreshAxieSelectionList. It holds the axies of the visible
    /// cards in card order, which the detail-browsing methods use for membership and order.
    /// </summary>
    public List<Axie> axieList;
    public List<Axie> filteredAxieList;
    public Button confirmButton;
    public Button revertButton;
    public Button backButton;
    public GameObject confirmButtonRoot;
    public GameObject revertButtonRoot;
    public GameObject cancelButtonRoot;
    public GameObject changeTeamButtonRoot;
    public GameObject backButtonRoot;
    public GameObject editTeamRoot;
    public GameObject axieDetailRoot;
    public TextMeshProUGUI countText;

    public TextMeshProUGUI classFilterText;
    /// <summary>
    /// Index 0 means no class filter: RefreshAxieSelectionList compares classes only when the index
    /// is above 0. The labels are loaded in Start.
    /// </summary>
    public int classFilterIndex = 0;
    public string[] classFilters;

    public TextMeshProUGUI levelFilterText;
    /// <summary>
    /// Index 0 means no level filter. Every other entry must be an integer string, because
    /// RefreshAxieSelectionList parses it with int.Parse.
    /// </summary>
    public int levelFilterIndex = 0;
    public string[] levelFilters;

    /// <summary>
    /// isCreate selects the create request instead of update in SaveCurrentEditTeam, and the
    /// cancel-instead-of-revert layout in CheckSlots. pendingCreatedTeam carries the merged new
    /// team from the create callback to the set-default callback.
    /// </summary>
    public bool isCreate = false;
    public TeamSetupObj pendingCreatedTeam;

    public AxieTeamDetailsController teamDetailsController;

    /// <summary>
    /// Builds a fresh TeamSetupObj field by field, and a null source yields a default-constructed
    /// object. manaCoreIds is the one field passed through NormalizeThreeSlotCsv; every other field
    /// is assigned as it stands.
    /// </summary>
    private TeamSetupObj CloneTeamSetup(TeamSetupObj source)
    {
        TeamSetupObj clone = new TeamSetupObj();
        if (source == null)
        {
            return clone;
        }

        clone.id = source.id;
        clone.teamName = source.teamName;
        clone.axie1State = source.axie1State;
        clone.axie2State = source.axie2State;
        clone.axie3State = source.axie3State;
        clone.axieIds = source.axieIds;
        clone.primalCoreIds = source.primalCoreIds;
        clone.metaIds = source.metaIds;
        clone.manaCoreIds = AxieSessionHelper.NormalizeThreeSlotCsv(source.manaCoreIds);
        clone.configs = source.configs;
        clone.skills = source.skills;
        clone.active = source.active;
        clone.isValid = source.isValid;
        return clone;
    }

    /// <summary>
    /// Overlays only the meaningful fields of source onto target: non-empty strings, non-null axie
    /// states and an active value above 0. Sparse data therefore keeps what target already had. Two
    /// fields break this rule. manaCoreIds is always replaced by the normalized source value, even
    /// when that value is empty. isValid can only switch on. Example: target teamName "A" and
    /// isValid true, with source teamName "" and isValid false, leaves teamName "A" and isValid
    /// true.
    /// </summary>
    private void ApplyTeamSnapshot(TeamSetupObj target, TeamSetupObj source)
    {
        if (target == null || source == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(source.id))
        {
            target.id = source.id;
        }
        if (!string.IsNullOrEmpty(source.teamName))
        {
            target.teamName = source.teamName;
        }
        if (source.axie1State != null)
        {
            target.axie1State = source.axie1State;
        }
        if (source.axie2State != null)
        {
            target.axie2State = source.axie2State;
        }
        if (source.axie3State != null)
        {
            target.axie3State = source.axie3State;
        }
        if (!string.IsNullOrEmpty(source.axieIds))
        {
            target.axieIds = source.axieIds;
        }
        if (!string.IsNullOrEmpty(source.primalCoreIds))
        {
            target.primalCoreIds = source.primalCoreIds;
        }
        if (!string.IsNullOrEmpty(source.metaIds))
        {
            target.metaIds = source.metaIds;
        }
        target.manaCoreIds = AxieSessionHelper.NormalizeThreeSlotCsv(source.manaCoreIds);
        if (!string.IsNullOrEmpty(source.configs))
        {
            target.configs = source.configs;
        }
        if (!string.IsNullOrEmpty(source.skills))
        {
            target.skills = source.skills;
        }
        if (source.active > 0)
        {
            target.active = source.active;
        }
        target.isValid = target.isValid || source.isValid;
    }

    /// <summary>
    /// Produces the team to store after a save. The id comes from the server if it sent one,
    /// otherwise from the local team. The session's stored team with that id is the base, the
    /// server data is laid over it, then the local data, so non-empty local fields win over the
    /// server's and the server's win over stored ones. Example: stored skills "s0", server skills
    /// "" and local skills "s1" end as "s1". If localTeam is null, the server's manaCoreIds
    /// survive; otherwise the local value replaces them.
    /// </summary>
    private TeamSetupObj BuildSavedTeamSetup(TeamSetupObj localTeam, TeamSetupObj serverTeam)
    {
        string teamId = null;
        if (serverTeam != null && !string.IsNullOrEmpty(serverTeam.id))
        {
            teamId = serverTeam.id;
        }
        else if (localTeam != null)
        {
            teamId = localTeam.id;
        }

        // With no id, CloneTeamSetup(null) gives an empty object, so the merge starts from
        // defaults.
        TeamSetupObj merged = CloneTeamSetup(!string.IsNullOrEmpty(teamId) ? AxieSessionHelper.GetTeamById(teamId) : null);
        ApplyTeamSnapshot(merged, serverTeam);
        ApplyTeamSnapshot(merged, localTeam);
        // The local snapshot applied last overwrites id whenever its id is non-empty, so the
        // server's id is written again here.
        if (serverTeam != null && !string.IsNullOrEmpty(serverTeam.id))
        {
            merged.id = serverTeam.id;
        }
        return merged;
    }

    /// <summary>
    /// Resets the edit team to the default team, which also clears isCreate, so index refers to a
    /// slot of the default team when the detail panel opens.
    /// </summary>
    public void FromLobbyDisplayAxieDetail(int index)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LoadDefaultAxiesAsCurrentEditAxies();
        OpenAxieDetailSelectedByIndex(index);
    }

    /// <summary>
    /// index is a slot index into GetSelectedAxieStates, which has a null entry for every empty
    /// slot.
    /// </summary>
    public void OpenAxieDetailSelectedByIndex(int index)
    {
        axieDetailsController.InitiateAxieUIList(GetSelectedAxieStates(), index, false);
        axieDetailsController.DisplayAxieDetailsPanel();
    }

    public void DisplayEditTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(editTeamRoot);
    }

    public void CloseEditTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideEditTeam();
    }

    /// <summary>
    /// The input lock is released first so the canvas group's interactable flag is restored before
    /// hiding. With unsaved changes, only the slots and card marks are cleared here; the session
    /// edit team is left as is. The refresh then shows the unmarked cards again.
    /// </summary>
    public void HideEditTeam()
    {
        ReleaseTeamInputLock();
        LobbyUiTransitionUtility.Hide(editTeamRoot);

        if (AxieSessionHelper.IsCurrentEditTeamDirty())
        {
            RemoveAllSelectedAxies();
        }

        RefreshAxieSelectionList();
    }

    /// <summary>
    /// Asks every roster card and every slot to redraw its axie.
    /// </summary>
    public void RefreshAxieCards()
    {
        foreach(AxieSelectionController axieSelectionController in axieSelectionControllers)
        {
            axieSelectionController.RefreshAxie();
        }

        foreach(AxieSelectedController axieSelectedController in axieSelectedControllers)
        {
            axieSelectedController.RefreshAxie();
        }
    }

    /// <summary>
    /// Instantiates one card per session axie under the root panel and gives each its axie, its
    /// position i as index, an unselected state and a reference back to this controller. The
    /// methods that index axieSelectionControllers need this to have run. Example: 12 axies produce
    /// 12 cards and the text "12 Axies".
    /// </summary>
    public void LoadSelectionAxies()
    {
        axieList = AxieSessionHelper.GetAxieList();
        axieSelectionControllers = new List<AxieSelectionController>();

        for (int i = 0; i < axieList.Count; i++)
        {
            GameObject axieObj = GameObject.Instantiate(axieSelectionPrefab, axieSelectionRootPanel.transform.position, axieSelectionRootPanel.transform.rotation, axieSelectionRootPanel.transform);
            AxieSelectionController axieController = axieObj.GetComponent<AxieSelectionController>();

            axieController.SetAxie(axieList[i], i);
            axieController.SetSelected(false);
            axieController.editTeamController = this;
            axieSelectionControllers.Add(axieController);
        }

        countText.text = axieList.Count.ToString() + " Axies";
    }


    /// <summary>
    /// Every per-slot CSV gets three "null" entries, one per slot. No id is set.
    /// HandleCreateTeamSelected sets isCreate before calling this.
    /// </summary>
    public void LoadCreateNewTeamAsCurrentEditAxies()
    {
        AxieSessionHelper.SetCurrentEditTeam(new TeamSetupObj() { axieIds = "null,null,null", primalCoreIds = "null,null,null", metaIds = "null,null,null", manaCoreIds = "null,null,null", configs = "null,null,null", skills = "null,null,null" });
        LoadCurrentEditTeamAxies();
    }

    public void LoadDefaultAxiesAsCurrentEditAxies()
    {
        isCreate = false;
        AxieSessionHelper.SetCurrentEditTeam(AxieSessionHelper.GetDefaultTeam());
        LoadCurrentEditTeamAxies();
    }

    /// <summary>
    /// Makes the session's revert snapshot the edit team again and reloads the slots from it.
    /// </summary>
    public void LoadRevertAxiesAsCurrentEditAxies()
    {
        AxieSessionHelper.SetCurrentEditTeam(AxieSessionHelper.GetRevertEditTeam());
        LoadCurrentEditTeamAxies();
    }

    /// <summary>
    /// Clears all slots, then fills slot i from the i-th axie of the edit team, but only when a
    /// roster card has that axie's id. A null or unknown axie, or a slot past the end of the list,
    /// stays empty. The slot contents are then written back to the session, so unmatched entries
    /// become "null". Example: edit axies [A, null, Z] with Z not in the roster gives slots A,
    /// empty, empty, with ids A, "null", "null". When the list is null, the slots stay cleared and
    /// the session is not touched.
    /// </summary>
    public void LoadCurrentEditTeamAxies()
    {
        RemoveAllSelectedAxies();

        List<Axie> axieList = AxieSessionHelper.GetCurrentEditTeamAxies();

        if (axieList != null)
        {
            for (int i = 0; i < axieSelectedControllers.Count; i++)
            {
                AxieSelectedController axieController = axieSelectedControllers[i];

                if (i < axieList.Count)
                {
                    Axie axie = axieList[i];
                    int axieIndex = GetAxieIndex(axie);

                    if (axieIndex > -1)
                    {
                        axieController.SetSelection(axie, axieIndex);
                        axieSelectionControllers[axieIndex].SetSelected(true);
                    }
                    else
                    {
                        axieController.RemoveSelection();
                    }
                }
                else
                {
                    axieController.RemoveSelection();
                }

                // slotIndex is assigned to every slot on every load, and RemoveAxie uses it for
                // the session resets.
                axieController.slotIndex = i;
                axieController.editTeamController = this;
            }

            MergeAxiesIntoCurrentEditTeam();
        }

        CheckSlots();
        RefreshAxieSelectionList();
        RefreshTeam();
        ReloadPrimalCoreEffects();
        ReloadManaCoreEffects();
    }

    /// <summary>
    /// Writes each slot's axie id, or "null" for an empty slot, into the session edit team at the
    /// same slot index.
    /// </summary>
    public void MergeAxiesIntoCurrentEditTeam()
    {
        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            AxieSelectedController axieController = axieSelectedControllers[i];
            string axieId = "null";

            if (axieController.selected)
            {
                axieId = axieController.axieRef.id;
            }

            AxieSessionHelper.SetCurrentEditTeamAxie(i, axieId);
        }
    }

    /// <summary>
    /// Empties each slot and unmarks the card at the slot's axieIndex, so the cards and slots agree
    /// again. The session edit team is not changed.
    /// </summary>
    public void RemoveAllSelectedAxies()
    {
        foreach (AxieSelectedController axieController in axieSelectedControllers)
        {
            axieController.RemoveSelection();
            axieSelectionControllers[axieController.axieIndex].SetSelected(false);
        }
    }

    /// <summary>
    /// Returns the state of the first card whose axie id matches, or null when no card has that id.
    /// </summary>
    AxieState GetAxieState(Axie axie)
    {
        foreach (AxieSelectionController axieController in axieSelectionControllers)
        {
            if (axieController.axieRef.id.Equals(axie.id))
            {
                return axieController.axieStateRef;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns -1 for a null axie or an id that no card holds. LoadCurrentEditTeamAxies treats -1
    /// as an empty slot.
    /// </summary>
    int GetAxieIndex(Axie axie)
    {
        if (axie != null)
        {
            foreach (AxieSelectionController axieController in axieSelectionControllers)
            {
                if (axieController.axieRef.id.Equals(axie.id))
                {
                    return axieController.axieIndex;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Refreshes the team details panel and the button and selectability states after a skill
    /// change.
    /// </summary>
    public void ReloadTeamSkills()
    {
        RefreshTeam();
        CheckSlots();
    }

    /// <summary>
    /// Meta list entry i is pushed to slot i, then the team panel and buttons are refreshed.
    /// </summary>
    public void ReloadMetaEffects()
    {
        List<MetaObj> metaList = AxieSessionHelper.GetCurrentEditTeamMetas();

        for (int i = 0; i < metaList.Count; i++)
        {
            axieSelectedControllers[i].SetMeta(metaList[i]);
        }

        RefreshTeam();
        CheckSlots();
    }

    /// <summary>
    /// Primal core entry i is pushed to slot i. The buttons are rechecked, but the team panel is
    /// not refreshed here.
    /// </summary>
    public void ReloadPrimalCoreEffects()
    {
        List<PrimalCoreObj> primalCoreList = AxieSessionHelper.GetCurrentEditTeamPrimalCores();

        for (int i = 0; i < primalCoreList.Count; i++)
        {
            axieSelectedControllers[i].SetPrimalCore(primalCoreList[i]);
        }

        CheckSlots();
    }

    /// <summary>
    /// Mana core entry i is pushed to slot i, following the same pattern as the primal cores.
    /// </summary>
    public void ReloadManaCoreEffects()
    {
        List<ManaCoreObj> manaCoreList = AxieSessionHelper.GetCurrentEditTeamManaCores();

        for (int i = 0; i < manaCoreList.Count; i++)
        {
            axieSelectedControllers[i].SetManaCore(manaCoreList[i]);
        }

        CheckSlots();
    }

    /// <summary>
    /// Opens the screen on the default team and keeps it non-interactable for one real-time second.
    /// A call made during that second does nothing.
    /// </summary>
    public void LoadCurrentEditAxiesAndDisplayUI()
    {
        if (teamInputLock != null)
        {
            return;
        }

        LoadDefaultAxiesAsCurrentEditAxies();
        DisplayEditTeam();
        teamInputLock = StartCoroutine(LockTeamInput());
    }

    /// <summary>
    /// Requires a CanvasGroup on editTeamRoot. The wait uses WaitForSecondsRealtime, so a time
    /// scale of 0 does not stretch it.
    /// </summary>
    IEnumerator LockTeamInput()
    {
        lockedTeamCanvasGroup = editTeamRoot.GetComponent<CanvasGroup>();

        teamWasInteractable = lockedTeamCanvasGroup.interactable;
        lockedTeamCanvasGroup.interactable = false;

        yield return new WaitForSecondsRealtime(1f);
        // teamInputLock is cleared first so ReleaseTeamInputLock does not call StopCoroutine on
        // the coroutine that is running it, and only restores the canvas group.
        teamInputLock = null;
        ReleaseTeamInputLock();
    }

    /// <summary>
    /// Does nothing when no lock is active. Otherwise it stops a pending lock and puts back the
    /// interactable value saved when the lock began.
    /// </summary>
    void ReleaseTeamInputLock()
    {
        if (teamInputLock != null)
        {
            StopCoroutine(teamInputLock);
            teamInputLock = null;
        }

        if (lockedTeamCanvasGroup != null)
        {
            lockedTeamCanvasGroup.interactable = teamWasInteractable;
            lockedTeamCanvasGroup = null;
        }
    }

    /// <summary>
    /// If the object is deactivated mid-lock, the coroutine stops before its release step. That
    /// would leave the group non-interactable and teamInputLock set, blocking every later open, so
    /// the lock is released here.
    /// </summary>
    private void OnDisable()
    {
        ReleaseTeamInputLock();
    }

    /// <summary>
    /// The class and level filters step cyclically through their labels. Example: with 4 labels,
    /// index 3 plus 1 wraps to 0, and index 0 minus 1 wraps to 3. Each step updates the label and
    /// reruns the roster filter.
    /// </summary>
    public void NextClassFilter()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        classFilterIndex++;
        if (classFilterIndex >= classFilters.Length)
        {
            classFilterIndex = 0;
        }

        classFilterText.text = classFilters[classFilterIndex];
        RefreshAxieSelectionList();
    }

    public void PrevClassFilter()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        classFilterIndex--;
        if (classFilterIndex < 0)
        {
            classFilterIndex = classFilters.Length - 1;
        }

        classFilterText.text = classFilters[classFilterIndex];
        RefreshAxieSelectionList();
    }

    public void NextLevelFilter()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        levelFilterIndex++;
        if (levelFilterIndex >= levelFilters.Length)
        {
            levelFilterIndex = 0;
        }

        levelFilterText.text = levelFilters[levelFilterIndex];
        RefreshAxieSelectionList();
    }

    public void PrevLevelFilter()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        levelFilterIndex--;
        if (levelFilterIndex < 0)
        {
            levelFilterIndex = levelFilters.Length - 1;
        }

        levelFilterText.text = levelFilters[levelFilterIndex];
        RefreshAxieSelectionList();
    }

    /// <summary>
    /// A card stays visible only when it is not in a slot, its class matches the class filter, its
    /// level equals the level filter, and it is not a starter axie while starter display is off.
    /// The class test compares upper-cased strings, so the label "Beast" matches an axie whose
    /// class enum name is Beast. Visible axies are collected into filteredAxieList in card order.
    /// </summary>
    public void RefreshAxieSelectionList()
    {
        AxieDatabaseHelper.GetStarterAxies(); // get refreshed starter axies
        bool showStarterAxies = AxieSessionHelper.GetShowStarterAxies();

        filteredAxieList = new List<Axie>();

        foreach (AxieSelectionController axieSelectionController in axieSelectionControllers)
        {
            bool isActive = true;

            Axie axie = axieSelectionController.axieRef;

            //if selected, hide it
            if (axieSelectionController.selected)
            {
                isActive = false;
            }

            if (isActive)
            {
                //filter by class
                if (classFilterIndex > 0)
                {
                    string filterClass = classFilters[classFilterIndex].ToUpper();
                    string axieClass = axie.axieBase.axieClass.ToString().ToUpper();
                    if (!filterClass.Equals(axieClass))
                    {
                        isActive = false;
                    }
                }
            }
            
            if (isActive)
            {
                //filter by level
                if (levelFilterIndex > 0)
                {
                    // A level label that is not an integer string makes int.Parse throw
                    // FormatException.
                    int filterLevel = int.Parse(levelFilters[levelFilterIndex]);
                    int axieLevel = axie.level;
                    if (!filterLevel.Equals(axieLevel))
                    {
                        isActive = false;
                    }
                }
            }

            bool isStarterAxie = AxieDatabaseHelper.IsStarterAxie(axieSelectionController.axieRef.id);

            if (isActive)
            {
                if (isStarterAxie)
                {
                    if (!showStarterAxies)
                    {
                        isActive = false;
                    }
                }
            }

            //remove the axies that are filtered out
            if (isActive)
            {
                filteredAxieList.Add(axie);
                axieSelectionController.SetActive(true);
            }
            else
            {
                axieSelectionController.SetActive(false);
            }
        }
    }

    //called from ui, setdirty to true
    public void SelectAxie(Axie axie, int axieIndex, bool setDirty)
    {
        int slotIndex = 0;

        foreach (AxieSelectedController axieController in axieSelectedControllers)
        {
            if (!axieController.selected)
            {
                axieController.SetSelection(axie, axieIndex);
                axieSelectionControllers[axieIndex].SetSelected(true);
                break;
            }

            slotIndex++;
        }

        // Calls with setDirty false change only the slots, not the session edit team.
        if (setDirty)
        {
            AxieSessionHelper.SetCurrentEditTeamAxie(slotIndex, axie.id);
        }

        CheckSlots();
        RefreshAxieSelectionList();
        ReloadPrimalCoreEffects();
        ReloadManaCoreEffects();
        RefreshTeam();
    }

    /// <summary>
    /// Finds the slot whose axie Equals the given one, empties it, unmarks its card, and resets
    /// that slot's skill, meta and mana core entries in the session. With setDirty, the slot
    /// counter's position is set to "null" in the session team.
    /// </summary>
    public void RemoveAxie(Axie axie, bool setDirty)
    {
        int slotIndex = 0;

        foreach (AxieSelectedController axieController in axieSelectedControllers)
        {
            if (axieController.selected && axieController.GetAxie().Equals(axie))
            {
                axieController.RemoveSelection();
                axieSelectionControllers[axieController.axieIndex].SetSelected(false);
                AxieSessionHelper.ResetCurrentEditTeamSkill(axieController.slotIndex);
                AxieSessionHelper.ResetCurrentEditTeamMeta(axieController.slotIndex);
                AxieSessionHelper.ResetCurrentEditTeamManaCore(axieController.slotIndex);
                break;
            }

            slotIndex++;
        }

        if (setDirty)
        {
            AxieSessionHelper.SetCurrentEditTeamAxie(slotIndex, "null");
        }

        CheckSlots();
        RefreshAxieSelectionList();
        RefreshTeam();
    }

    /// <summary>
    /// With three or more filled slots, the cards become unselectable and confirm shows only when
    /// the team is dirty. With fewer, the cards are selectable and confirm is hidden. Create mode
    /// shows cancel and hides revert and change-team. Edit mode shows change-team, and shows revert
    /// only when dirty. Example: two filled slots with changes in edit mode hide confirm and show
    /// revert.
    /// </summary>
    public void CheckSlots()
    {
        int selectedCount = 0;

        foreach (AxieSelectedController axieController in axieSelectedControllers)
        {
            if (axieController.selected)
            {
                selectedCount++;
            }
        }

        //there are 3 filled in
        if (selectedCount >= 3)
        {
            foreach (AxieSelectionController axieController in axieSelectionControllers)
            {
                axieController.SetSelectable(false);
            }

            if (AxieSessionHelper.IsCurrentEditTeamDirty())
            {
                confirmButton.gameObject.SetActive(true);
            }
            else
            {
                confirmButton.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (AxieSelectionController axieController in axieSelectionControllers)
            {
                axieController.SetSelectable(true);
            }

            confirmButton.gameObject.SetActive(false);
        }

        if (isCreate)
        {
            cancelButtonRoot.gameObject.SetActive(true);
            revertButton.gameObject.SetActive(false);
            changeTeamButtonRoot.gameObject.SetActive(false);
        }
        else
        {
            changeTeamButtonRoot.gameObject.SetActive(true);
            cancelButtonRoot.gameObject.SetActive(false);

            if (AxieSessionHelper.IsCurrentEditTeamDirty())
            {
                revertButton.gameObject.SetActive(true);
            }
            else
            {
                revertButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Needs at least three slots, all filled. An empty slot gives a null entry, and reading its id
    /// throws NullReferenceException.
    /// </summary>
    public string[] GetSelectedAxieIds()
    {
        List<Axie> selectedAxieList = GetSelectedAxies();
        string[] idArray = new string[3];

        for(int i = 0; i < 3; i++)
        {
            idArray[i] = selectedAxieList[i].id;
        }

        return idArray;
    }

    public void RefreshTeam()
    {
        teamDetailsController.PopulateTeamDetails(GetSelectedAxies());
    }

    //same index with selected axie controllers
    public List<Axie> GetSelectedAxies()
    {
        List<Axie> axies = new List<Axie>();


        foreach (AxieSelectedController axieController in axieSelectedControllers)
        {
            if (axieController.selected)
            {
                axies.Add(axieController.GetAxie());
            }
            else
            {
                axies.Add(null);
            }
        }

        return axies;
    }

    /// <summary>
    /// Walks the slots in order, skipping null or empty ones, and returns the first non-null
    /// equipment target. It returns null if there is none.
    /// </summary>
    public RectTransform GetGuidanceFirstSelectedEquipmentTarget()
    {
        if (axieSelectedControllers == null)
        {
            return null;
        }

        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            AxieSelectedController axieController = axieSelectedControllers[i];
            if (axieController == null || !axieController.selected)
            {
                continue;
            }

            RectTransform target = axieController.GetGuidanceEquipmentTarget();
            if (target != null)
            {
                return target;
            }
        }

        return null;
    }

    /// <summary>
    /// Works like the method above, but a slot counts only if HasGuidanceEquippableMeta reports a
    /// meta that could still be equipped on it.
    /// </summary>
    public RectTransform GetGuidanceFirstSelectedEquipmentTargetWithCompatibleMeta()
    {
        if (axieSelectedControllers == null)
        {
            return null;
        }

        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            AxieSelectedController axieController = axieSelectedControllers[i];
            if (axieController == null || !axieController.selected)
            {
                continue;
            }

            Axie axie = axieController.GetAxie();
            if (HasGuidanceEquippableMeta(axie, axieController.slotIndex))
            {
                RectTransform target = axieController.GetGuidanceEquipmentTarget();
                if (target != null)
                {
                    return target;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// True when the axie has a meta type and the account owns a compatible meta that is not on
    /// sale and is not already assigned to any slot of the edit team. Example: the team holds m1,
    /// and the account has compatible m1 and m2 with m2 not on sale, so m2 makes this true.
    /// </summary>
    private bool HasGuidanceEquippableMeta(Axie axie, int slotIndex)
    {
        if (axie == null || string.IsNullOrEmpty(MetaHelper.GetMetaTypeForAxie(axie)))
        {
            return false;
        }

        List<MetaObj> metaList = AxieSessionHelper.GetMetaList();
        if (metaList == null || metaList.Count <= 0)
        {
            return false;
        }

        List<string> teamMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        // currentMetaId is null when the id list is missing or slotIndex is out of its range.
        string currentMetaId = teamMetaIds != null && slotIndex >= 0 && slotIndex < teamMetaIds.Count
            ? teamMetaIds[slotIndex]
            : null;

        for (int i = 0; i < metaList.Count; i++)
        {
            MetaObj meta = metaList[i];
            if (meta == null || meta.accountItemObj == null || !MetaHelper.IsMetaCompatibleWithAxie(meta, axie))
            {
                continue;
            }

            string metaId = meta.accountItemObj.id;
            if (!meta.accountItemObj.IsOnSale() && !string.Equals(metaId, currentMetaId) && (teamMetaIds == null || !teamMetaIds.Contains(metaId)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Prefers the confirm root, then the button itself. Each is used only while active in the
    /// hierarchy, so an inactive parent also makes it fall through to null.
    /// </summary>
    public RectTransform GetGuidanceConfirmTarget()
    {
        if (confirmButtonRoot != null && confirmButtonRoot.activeInHierarchy)
        {
            return confirmButtonRoot.GetComponent<RectTransform>();
        }

        if (confirmButton != null && confirmButton.gameObject.activeInHierarchy)
        {
            return confirmButton.GetComponent<RectTransform>();
        }

        return null;
    }

    /// <summary>
    /// The equipment panel receives one state per slot, with nulls for empty slots, and starts at
    /// this axie's slot. The start is -1 if the axie is not in a slot.
    /// </summary>
    public void OpenAxieEquipment(AxieState axieState)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        List<AxieState> filteredList = GetSelectedAxieStates();
        axieEquipmentController.InitiateAxieUIList(filteredList, GetSelectedCharsIndex(axieState.axie));
        axieEquipmentController.DisplayAxieEquipmentPanel();
    }

    /// <summary>
    /// Scans every card, so the last card with a matching id wins. With no match, the panel gets a
    /// list holding one null entry.
    /// </summary>
    public void OpenAxieDetailSingle(string axieId)
    {
        AxieState axieState = null;

        foreach (AxieSelectionController axieSelectionController in axieSelectionControllers)
        {
            if (axieSelectionController.axieRef.id.Equals(axieId))
            {
                axieState = axieSelectionController.axieStateRef;
            }
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        List<AxieState> axieStateList = new List<AxieState>();

        axieStateList.Add(axieState);

        axieDetailsController.InitiateAxieUIList(axieStateList, 0, false);
        axieDetailsController.DisplayAxieDetailsPanel();
    }

    public void OpenAxieDetailSingle(AxieState axieState)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        List<AxieState> axieStateList = new List<AxieState>();

        axieStateList.Add(axieState);
        axieDetailsController.InitiateAxieUIList(axieStateList, 0, false);
        axieDetailsController.DisplayAxieDetailsPanel();
    }

    /// <summary>
    /// Before showing details, writes this slot's saved skill choice onto each part. Each token
    /// comes from the session edit team by slot and part index, and its level index is resolved
    /// against the part and the axie. index is -1 when the axie is not in a slot.
    /// </summary>
    public void OpenAxieDetailSelected(AxieState axieState)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int index = GetSelectedCharsIndex(axieState.axie);

        Axie currentAxie = axieState.axie;

        for(int i = 0; i < currentAxie.parts.Length; i++)
        {
            Part currentPart = currentAxie.parts[i];
            SkillSelectionToken skillSelection = SkillSelectionCodec.Decode(AxieSessionHelper.GetCurrentEditTeamSkillBySlotAndPartIndex(index, i));
            int resolvedLevelIndex = SkillSelectionCodec.ResolveLevelIndex(skillSelection.levelIndex, currentPart, currentAxie);
            currentPart.SetSkillSelection(skillSelection.skillIndex, resolvedLevelIndex);
        }

        axieDetailsController.InitiateAxieUIList(GetSelectedAxieStates(), index, false);
        axieDetailsController.DisplayAxieDetailsPanel();
    }

    /// <summary>
    /// Browses only the visible cards. The start index comes from the filtered controller list,
    /// which is built from the same card order and filteredAxieList as the state list, so the
    /// positions line up.
    /// </summary>
    public void OpenAxieDetailSelection(AxieState axieState, bool isSelectable)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        axieDetailsController.InitiateAxieUIList(GetFilteredAxieStates(), GetFilteredAxieIndex(axieState.axie), isSelectable);
        axieDetailsController.DisplayAxieDetailsPanel();
    }

    //can contain null axieState
    public List<AxieState> GetSelectedAxieStates()
    {
        List<AxieState> axieStateList = new List<AxieState>();

        foreach (AxieSelectedController axieController in axieSelectedControllers)
        {
            if (axieController.selected)
            {
                axieStateList.Add(axieController.GetAxieState());
            }
            else
            {
                axieStateList.Add(null);
            }
        }

        return axieStateList;
    }

    /// <summary>
    /// Matches by id against the slots and returns the slot index, or -1 when no slot holds the
    /// axie.
    /// </summary>
    public int GetSelectedCharsIndex(Axie axie)
    {
        List<Axie> selectedAxieList = GetSelectedAxies();

        for(int i = 0; i < selectedAxieList.Count; i++)
        {
            if (selectedAxieList[i] != null && selectedAxieList[i].id.Equals(axie.id))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Keeps card order and tests membership in filteredAxieList with List.Contains, which uses the
    /// axies' Equals.
    /// </summary>
    public List<AxieState> GetFilteredAxieStates()
    {
        List<AxieState> axieStateList = new List<AxieState>();

        foreach (AxieSelectionController axieController in axieSelectionControllers)
        {
            if (filteredAxieList.Contains(axieController.axieRef))
            {
                axieStateList.Add(axieController.axieStateRef);
            }
        }

        return axieStateList;
    }

    int GetFilteredAxieIndex(Axie axie)
    {
        List<AxieSelectionController> filteredAxieControllers = GetFilteredAxieSelectionControllers();

        for (int i = 0; i < filteredAxieControllers.Count; i++)
        {
            if (filteredAxieControllers[i].axieRef.id.Equals(axie.id))
            {
                return i;
            }
        }

        return -1;
    }

    public List<AxieSelectionController> GetFilteredAxieSelectionControllers()
    {
        List<AxieSelectionController> axieSelectionList = new List<AxieSelectionController>();

        foreach (AxieSelectionController axieController in axieSelectionControllers)
        {
            if (filteredAxieList.Contains(axieController.axieRef))
            {
                axieSelectionList.Add(axieController);
            }
        }

        return axieSelectionList;
    }

    /// <summary>
    /// The filter cycling methods and RefreshAxieSelectionList index these arrays, so they read the
    /// labels loaded here.
    /// </summary>
    void Start()
    {
        classFilters = AxieDatabaseHelper.GetClassFilters();
        levelFilters = AxieDatabaseHelper.GetLevelFilters();
    }

    /// <summary>
    /// Opens the team popup with three handlers: picking a team calls HandleChangeTeamSelected,
    /// creating calls HandleCreateTeamSelected, and renaming calls HandleSetTeamName. The current
    /// default team is passed along.
    /// </summary>
    public void ChangeTeam()
    {
        teamSelectController.DisplayTeamSelectionPopup(new UnityEngine.Events.UnityAction(HandleChangeTeamSelected), new UnityEngine.Events.UnityAction(HandleCreateTeamSelected), new UnityEngine.Events.UnityAction<int, string>(HandleSetTeamName), AxieSessionHelper.GetDefaultTeam(), false);
    }

    //discard first before change
    public void DiscardChangesAndChangeTeam()
    {
        LoadRevertAxiesAsCurrentEditAxies();
        ChangeTeam();
    }

    /// <summary>
    /// Does nothing when the session has no selected team or the default-team key is busy.
    /// Otherwise it asks the server to make the selected team the default. isCreate is cleared
    /// right away, before the response arrives.
    /// </summary>
    public void HandleChangeTeamSelected()
    {
        TeamSetupObj currentSetDefault = AxieSessionHelper.GetSelectedTeam();

        if (currentSetDefault == null ||
            !axieLobbyController.TryBeginInlineRequest(TeamDefaultRequestKey, null))
        {
            return;
        }

        string walletId = AxieSessionHelper.GetAccountWallet().id;

        SetTeamRequest request = new SetTeamRequest();
        SetTeamRequestData data = new SetTeamRequestData(walletId, currentSetDefault.id);

        request.data = data;
        APIHelper.SetDefaultTeam(request, new UnityEngine.Events.UnityAction(CheckSetDefaultTeamAndSetCurrentEditTeam));

        isCreate = false;
    }

    /// <summary>
    /// The new name is written to the session team list and stored as the updated team before the
    /// request key is checked, so the local rename is in place even when the request is not sent.
    /// </summary>
    public void HandleSetTeamName(int teamIndex, string teamName)
    {
        TeamSetupObj team = AxieSessionHelper.GetTeamList()[teamIndex];
        team.teamName = teamName;
        string walletId = AxieSessionHelper.GetAccountWallet().id;
        AxieSessionHelper.SetUpdatedTeam(team);

        if (!axieLobbyController.TryBeginInlineRequest(TeamNameRequestKey, null))
        {
            return;
        }
        
        SetTeamNameRequest request = new SetTeamNameRequest();
        SetTeamNameRequestData data = new SetTeamNameRequestData(walletId, team.id, team.teamName);

        request.data = data;
        APIHelper.SetTeamName(request, new UnityEngine.Events.UnityAction(CheckSetTeamNameAndReload));
    }

    /// <summary>
    /// A resultCode of "0" means success. The updated team is applied, and it replaces the edit
    /// team only when both have the same id. The popup is reopened so it lists the new name, then
    /// the team UI refreshes and the key ends. On failure the key ends and the server message,
    /// which is null if there is no response, is shown.
    /// </summary>
    public void CheckSetTeamNameAndReload()
    {
        if (APIHelper.instance.setTeamNameResponse != null && APIHelper.instance.setTeamNameResponse.resultCode.Equals("0"))
        {
            TeamSetupObj updatedTeam = AxieSessionHelper.GetUpdatedTeam();
            LobbyMutationHelper.ApplyTeamUpdated(updatedTeam);

            TeamSetupObj currentEditTeam = AxieSessionHelper.GetCurrentEditTeam();
            if (currentEditTeam != null && updatedTeam != null && currentEditTeam.id.Equals(updatedTeam.id))
            {
                AxieSessionHelper.SetCurrentEditTeam(updatedTeam);
            }

            ChangeTeam();
            axieLobbyController.RefreshUi(LobbyUiScope.Team, false);
            axieLobbyController.EndInlineRequest(TeamNameRequestKey);
        }
        else
        {
            axieLobbyController.EndInlineRequest(TeamNameRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.setTeamNameResponse?.resultMessage, false);
        }
    }

    /// <summary>
    /// On success, the selected team becomes the default and the edit team, then the slots are
    /// reloaded from the session's default team through LoadDefaultAxiesAsCurrentEditAxies. The key
    /// is ended on both branches.
    /// </summary>
    public void CheckSetDefaultTeamAndSetCurrentEditTeam()
    {
        if (APIHelper.instance.setDefaultTeamResponse != null && APIHelper.instance.setDefaultTeamResponse.resultCode.Equals("0"))
        {
            TeamSetupObj team = AxieSessionHelper.GetSelectedTeam();
            LobbyMutationHelper.ApplyDefaultTeamChanged(team.id);
            AxieSessionHelper.SetCurrentEditTeam(team);
            
            axieLobbyController.RefreshUi(LobbyUiScope.Team, false);
            LoadDefaultAxiesAsCurrentEditAxies();
            axieLobbyController.EndInlineRequest(TeamDefaultRequestKey);
        }
        else
        {
            axieLobbyController.EndInlineRequest(TeamDefaultRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.setDefaultTeamResponse?.resultMessage, false);
        }
    }

    /// <summary>
    /// Switches to create mode and loads an empty three-slot team into the editor.
    /// </summary>
    public void HandleCreateTeamSelected()
    {
        isCreate = true;
        LoadCreateNewTeamAsCurrentEditAxies();
    }

    /// <summary>
    /// The confirm root is put into a busy state showing "...", and revert and back are added once
    /// each to the disabled-while-busy list before the idle state is captured. This happens before
    /// TryBeginInlineRequest because the busy target is passed to it. The slots are then written
    /// into the session team, and either a create request without a team id or an update request
    /// with the id is sent.
    /// </summary>
    public void SaveCurrentEditTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(confirmButtonRoot, "...");
        if (busyTarget != null)
        {
            if (busyTarget.disableWhileBusy == null)
            {
                busyTarget.disableWhileBusy = new List<Selectable>();
            }
            if (revertButton != null && !busyTarget.disableWhileBusy.Contains(revertButton))
                busyTarget.disableWhileBusy.Add(revertButton);
            if (backButton != null && !busyTarget.disableWhileBusy.Contains(backButton))
                busyTarget.disableWhileBusy.Add(backButton);
            busyTarget.CaptureCurrentIdleState(true, true, true);
        }

        if (!axieLobbyController.TryBeginInlineRequest(TeamSaveRequestKey, busyTarget))
        {
            return;
        }
        // Clears any team left over from an earlier create, so only the team from this save
        // reaches the set-default callback.
        pendingCreatedTeam = null;

        MergeAxiesIntoCurrentEditTeam();

        string walletId = AxieSessionHelper.GetAccountWallet().id;
        TeamSetupObj team = AxieSessionHelper.GetCurrentEditTeam();

        if (isCreate)
        {
            CreateTeamRequest request = new CreateTeamRequest();
            CreateTeamRequestData data = new CreateTeamRequestData(walletId, team.axieIds, team.primalCoreIds, team.metaIds, team.manaCoreIds, team.configs, team.skills);

            request.data = data;
            APIHelper.CreateTeam(request, new UnityEngine.Events.UnityAction(CheckCreateResultAndSetDefaultTeam));
        }
        else
        {
            UpdateTeamRequest request = new UpdateTeamRequest();
            UpdateTeamRequestData data = new UpdateTeamRequestData(walletId, team.id, team.axieIds, team.primalCoreIds, team.metaIds, team.manaCoreIds, team.configs, team.skills);

            request.data = data;
            APIHelper.UpdateTeam(request, new UnityEngine.Events.UnityAction(CheckUpdateResultAndReload));
        }
    }

    /// <summary>
    /// On success, the local edit team and the server's returned team are merged by
    /// BuildSavedTeamSetup. The merged team is applied together with the edit team's id from before
    /// the merge, becomes the edit team, and the slots reload from the default team. Several lobby
    /// scopes are refreshed. The key ends on both branches.
    /// </summary>
    public void CheckUpdateResultAndReload()
    {
        if (APIHelper.instance.updateTeamResponse != null && APIHelper.instance.updateTeamResponse.resultCode.Equals("0"))
        {
            TeamSetupObj currentEditTeam = AxieSessionHelper.GetCurrentEditTeam();
            string currentTeamId = currentEditTeam != null ? currentEditTeam.id : null;
            TeamSetupObj mergedTeam = BuildSavedTeamSetup(currentEditTeam, APIHelper.instance.updateTeamResponse.data);
            LobbyMutationHelper.ApplyTeamUpdated(mergedTeam, currentTeamId);

            if (mergedTeam != null)
            {
                AxieSessionHelper.SetCurrentEditTeam(mergedTeam);
                LoadDefaultAxiesAsCurrentEditAxies();
            }

            axieLobbyController.RefreshUi(LobbyUiScope.Team | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
            axieLobbyController.EndInlineRequest(TeamSaveRequestKey);
        }
        else
        {
            axieLobbyController.EndInlineRequest(TeamSaveRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.updateTeamResponse?.resultMessage, false);
        }
    }

    /// <summary>
    /// On success, the merged new team is kept in pendingCreatedTeam and applied, then a
    /// set-default request for its id is sent. The key is left open here and is ended by
    /// CheckSetDefaultTeamAndRefreshAccount. On failure it ends here and the error is shown.
    /// </summary>
    public void CheckCreateResultAndSetDefaultTeam()
    {
        if (APIHelper.instance.createTeamResponse != null && APIHelper.instance.createTeamResponse.resultCode.Equals("0"))
        {
            TeamSetupObj createdTeam = BuildSavedTeamSetup(AxieSessionHelper.GetCurrentEditTeam(), APIHelper.instance.createTeamResponse.data);
            pendingCreatedTeam = createdTeam;
            LobbyMutationHelper.ApplyTeamUpdated(createdTeam);

            string walletId = AxieSessionHelper.GetAccountWallet().id;

            SetTeamRequest request = new SetTeamRequest();
            SetTeamRequestData data = new SetTeamRequestData(walletId, createdTeam.id);

            request.data = data;
            isCreate = false;
            APIHelper.SetDefaultTeam(request, new UnityEngine.Events.UnityAction(CheckSetDefaultTeamAndRefreshAccount));
        }
        else
        {
            axieLobbyController.EndInlineRequest(TeamSaveRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.createTeamResponse?.resultMessage, false);
        }
    }

    /// <summary>
    /// The new team's id is used when pendingCreatedTeam is set, otherwise the edit team's id.
    /// pendingCreatedTeam is cleared on both branches, so a later save starts without it.
    /// </summary>
    public void CheckSetDefaultTeamAndRefreshAccount()
    {
        if (APIHelper.instance.setDefaultTeamResponse != null && APIHelper.instance.setDefaultTeamResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyDefaultTeamChanged(pendingCreatedTeam != null ? pendingCreatedTeam.id : AxieSessionHelper.GetCurrentEditTeam().id);
            if (pendingCreatedTeam != null)
            {
                AxieSessionHelper.SetCurrentEditTeam(pendingCreatedTeam);
                LoadDefaultAxiesAsCurrentEditAxies();
            }

            axieLobbyController.RefreshUi(LobbyUiScope.Team | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
            pendingCreatedTeam = null;
            axieLobbyController.EndInlineRequest(TeamSaveRequestKey);
        }
        else
        {
            pendingCreatedTeam = null;
            axieLobbyController.EndInlineRequest(TeamSaveRequestKey);
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.setDefaultTeamResponse?.resultMessage, false);
        }
    }

    /// <summary>
    /// With unsaved changes, the user is asked first, and confirming reverts before the popup
    /// opens. Without changes, the popup opens directly and without a click sound.
    /// </summary>
    public void InitiateChangeTeamPanel()
    {
        if (AxieSessionHelper.IsCurrentEditTeamDirty())
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            confirmationController.GetConfirmation("DISCARD CHANGES?", new UnityEngine.Events.UnityAction(DiscardChangesAndChangeTeam));
        }
        else
        {
            ChangeTeam();
        }
    }

    /// <summary>
    /// With unsaved changes, closing waits for confirmation. CloseEditTeam plays its own click, so
    /// the unchanged path still makes a sound.
    /// </summary>
    public void InitiateCloseEditTeamPanel()
    {
        if (AxieSessionHelper.IsCurrentEditTeamDirty())
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            confirmationController.GetConfirmation("DISCARD CHANGES?", new UnityEngine.Events.UnityAction(CloseEditTeam));
        }
        else
        {
            CloseEditTeam();
        }
    }
}
