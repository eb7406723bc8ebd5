/*
 * Drives the panel where a player picks axies to enlist, up to the wallet's enlist limit, from a
 * paged and filterable list fetched from the server. InitializeEnlistAxie builds the class and
 * part pickers and fetches the enlisted ids. Its callback stores them in AxieSessionHelper, resets
 * the edit list there, then requests one page of brief axie data and creates a selection card for
 * each axie. Picker arrows change only the selected indexes; the current indexes sent to the
 * server change only in FilterAxies, SetAxieListIndex or ResetFilter. Saving posts the edit list,
 * reloads the account wallet into the session, then refetches the enlisted ids and the page. Each
 * server step is a callback that reads its response from APIHelper.instance and shows the error
 * panel on failure.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System;
using DarkTonic.MasterAudio;

public class EnlistAxieController : MonoBehaviour
{
    public AxieCraftLabController axieCraftLabController;
    public ConfirmationController confirmationController;
    public GameObject axieCraftSelectionPrefab;
    public GameObject enlistAxiePanel;
    public TextMeshProUGUI selectionCountText;
    public TextMeshProUGUI pageCountText;
    public TextMeshProUGUI classText;
    public TextMeshProUGUI partText;
    public CanvasGroup updateButtonGroup;
    public CanvasGroup filterButtonGroup;
    /// <summary>
    /// Number of axies asked for per request; the "from" offset is pageIndex * pageSize, so page 2
    /// with size 10 starts at 20.
    /// </summary>
    public int pageSize = 10;
    public int pageIndex = 0;
    /// <summary>
    /// 0 shows the owned list and 1 the delegated list; GetAxieBriefList sends axieListTabIndex ==
    /// 1 as a flag, and RefreshTabs shows the matching focus objects.
    /// </summary>
    public int axieListTabIndex = 0;
    /// <summary>
    /// Total count from the last successful brief list response; it drives the range text and
    /// whether a next page exists.
    /// </summary>
    public int total = 0;

    public AxieCraftDetailsController axieCraftDetailsController;

    public GameObject prevPageButton;
    public GameObject nextPageButton;
    public CanvasGroup prevPageCanvasGroup;
    public CanvasGroup nextPageCanvasGroup;

    public GameObject prevClassButton;
    public GameObject nextClassButton;

    public GameObject prevPartButton;
    public GameObject nextPartButton;

    public GameObject axieCraftSelectionRootPanel;

    /// <summary>
    /// Cards for the current page, in the same order as currentAxieList, so a card's index
    /// addresses both lists.
    /// </summary>
    public List<AxieCraftSelectionController> axieCraftSelectionControllers;

    public List<Axie> currentAxieList;
    /// <summary>
    /// Index 0 is treated as no class filter.
    /// </summary>
    public List<string> classSelections;
    /// <summary>
    /// Index 0 is a local "All Parts" entry with no part id, so only indexes above 0 send a part
    /// filter.
    /// </summary>
    public List<PartBase> partSelections;
    /// <summary>
    /// The selected indexes are what the pickers show, and the curr indexes are the filters used by
    /// the last request; the filter button is enabled only while the two pairs differ.
    /// </summary>
    public int selectedClassIndex;
    public int selectedPartIndex;
    public int currClassIndex;
    public int currPartIndex;

    public GameObject ownedFocus;
    public GameObject ownedInactive;
    public GameObject delegatedFocus;
    public GameObject delegatedInactive;

    /// <summary>
    /// The picker lists must be built before the Refresh calls below, because RefreshClassText and
    /// RefreshPartText index into them.
    /// </summary>
    public void InitializeEnlistAxie()
    {
        // Class Selections
        classSelections = AxieDatabaseHelper.GetClassFilters().ToList();
        // Part Selections
        partSelections = new List<PartBase>();
        // Prepended so that part index 0 means no part filter; only its name is set.
        PartBase allPartsBase = new PartBase();
        allPartsBase.partName = "All Parts";
        partSelections.Add(allPartsBase);
        foreach (PartBase partBase in AxieDatabaseHelper.GetOriginalPartBaseList())
        {
            partSelections.Add(partBase);
        }

        // Set tab to owned by default
        axieListTabIndex = 0;
        // Set current class index to 0 (All Classes), and current part index to 0 (All Parts)
        currClassIndex = 0;
        currPartIndex = 0;
        // Set selected indexes to the current
        selectedClassIndex = currClassIndex;
        selectedPartIndex = currPartIndex;

        // Refresh class button and class text
        RefreshClassText();
        RefreshClassButton();
        // Refresh part button and part text
        RefreshPartText();
        RefreshPartButton();
        // Refresh filter button
        RefreshFilterButton();
        // Refresh tabs
        RefreshTabs();

        // Display getting axies
        axieCraftLabController.DisplayConnecting();
        // The brief list is requested only after this call succeeds, from
        // CheckGetEnlistedAxiesAndGetAxieBriefList.
        APIHelper.GetEnlistedAxieList(AxieSessionHelper.GetAccountWallet().id, CheckGetEnlistedAxiesAndGetAxieBriefList);
    }

    /// <summary>
    /// Also the final step after saving. On resultCode "0" it stores the ids and resets the edit
    /// list before loading the page. Otherwise it shows the server message, or a fixed text when
    /// the response is null.
    /// </summary>
    public void CheckGetEnlistedAxiesAndGetAxieBriefList()
    {
        if(APIHelper.instance.getEnlistedAxieListResponse != null && APIHelper.instance.getEnlistedAxieListResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.SetEnlistedAxies(APIHelper.instance.getEnlistedAxieListResponse.data);
            AxieSessionHelper.ResetEditEnlistedAxieIds();
            // Get AxieBriefList
            GetAxieBriefList();
        }
        else
        {
            // Display error message
            axieCraftLabController.DisplayErrorPanel(APIHelper.instance.getEnlistedAxieListResponse?.resultMessage ?? "Unable to get enlisted axies", false);
        }
    }

    /// <summary>
    /// Old cards are destroyed first, and the new list must exist before CheckGetAxieBriefList adds
    /// cards to it.
    /// </summary>
    public void GetAxieBriefList()
    {
        // Remove selection controllers
        RemoveSelectionControllers();
        axieCraftSelectionControllers = new List<AxieCraftSelectionController>();
        // Display getting axies
        axieCraftLabController.DisplayConnecting();
        // Page calculation for "from" param
        int from = pageIndex * pageSize;
        int size = pageSize;
        // Index 0 sends an empty string, meaning no filter, for both class and part.
        string classFilter = currClassIndex > 0 ? classSelections[currClassIndex] : "";
        string partFilter = currPartIndex > 0 ? partSelections[currPartIndex].partId : "";
        APIHelper.GetAxieBriefList(AxieSessionHelper.GetAccountWallet().id, from, size, classFilter, partFilter, axieListTabIndex == 1, CheckGetAxieBriefList);
    }

    public void CheckGetAxieBriefList()
    {
        if(APIHelper.instance.getAxieBriefListResponse != null && APIHelper.instance.getAxieBriefListResponse.resultCode.Equals("0"))
        {
            currentAxieList = APIHelper.instance.getAxieBriefListResponse.GetAxieList();
            // An empty page creates no cards, but the panel is still shown and the counts and
            // buttons are still updated.
            if(currentAxieList != null && currentAxieList.Count > 0)
            {
                LoadSelectionAxies();
            }
            DisplayEnlistAxie();
            // total must be set before RefreshPageCount and RefreshPageButton, which both read it.
            total = APIHelper.instance.getAxieBriefListResponse.total;
            RefreshPageCount();
            RefreshPageButton();
            RefreshSelectionCount();
            RefreshUpdateButton();
            axieCraftLabController.HideConnecting();
        }
        else
        {
            // Display error message
            axieCraftLabController.DisplayErrorPanel(APIHelper.instance.getAxieBriefListResponse?.resultMessage ?? "Unable to get axies", false);
        }
    }

    /// <summary>
    /// Switching tab clears both filter pairs and returns to the first page before fetching.
    /// </summary>
    public void SetAxieListIndex(int index)
    {
        axieListTabIndex = index;
        RefreshTabs();
        // Reset filters, pageIndex and get Axies
        currClassIndex = 0;
        selectedClassIndex = 0;
        currPartIndex = 0;
        selectedPartIndex = 0;
        pageIndex = 0;
        GetAxieBriefList();
        RefreshFilterButton();
        RefreshClassText();
        RefreshPartText();
        RefreshClassButton();
        RefreshPartButton();
    }

    public void RefreshTabs()
    {
        if (axieListTabIndex == 1)
        {
            ownedFocus.SetActive(false);
            ownedInactive.SetActive(true);
            delegatedFocus.SetActive(true);
            delegatedInactive.SetActive(false);
        }
        else
        {
            ownedFocus.SetActive(true);
            ownedInactive.SetActive(false);
            delegatedFocus.SetActive(false);
            delegatedInactive.SetActive(true);
        }
    }

    public void RefreshClassButton()
    {
        // Prev Class Button
        if (selectedClassIndex <= 0)
        {
            prevClassButton.SetActive(true);
        }
        else
        {
            prevClassButton.SetActive(true);
        }

        // Next Class Button
        if (selectedClassIndex >= classSelections.Count - 1)
        {
            nextClassButton.SetActive(true);
        }
        else
        {
            nextClassButton.SetActive(true);
        }
    }

    public void RefreshPartButton()
    {
        // Prev Part Button
        if (selectedPartIndex <= 0)
        {
            prevPartButton.SetActive(true);
        }
        else
        {
            prevPartButton.SetActive(true);
        }

        // Next Part Button
        if (selectedPartIndex >= partSelections.Count - 1)
        {
            nextPartButton.SetActive(true);
        }
        else
        {
            nextPartButton.SetActive(true);
        }
    }

    /// <summary>
    /// from is the 1-based position of the first item on the page. Example: pageIndex 1, pageSize
    /// 10 and total 20 give from 11. The previous button shows, and 11 + 10 &lt; 21 is false, so
    /// the next button is hidden.
    /// </summary>
    public void RefreshPageButton()
    {
        // Determine if is prev page
        int from = pageIndex * pageSize + 1;
        if (from <= 1)
        {
            prevPageButton.SetActive(false);
            prevPageCanvasGroup.interactable = false;
        }
        else
        {
            prevPageButton.SetActive(true);
            prevPageCanvasGroup.interactable = true;
        }

        // Determine if is next page
        if (from + pageSize < total + 1)
        {
            nextPageButton.SetActive(true);
            nextPageCanvasGroup.interactable = true;
        }
        else
        {
            nextPageButton.SetActive(false);
            nextPageCanvasGroup.interactable = false;
        }
    }

    /// <summary>
    /// Enabled only when a picker differs from the applied filters; otherwise the button is dimmed
    /// to half alpha and made non-interactive.
    /// </summary>
    public void RefreshFilterButton()
    {
        if (currClassIndex != selectedClassIndex || currPartIndex != selectedPartIndex)
        {
            filterButtonGroup.alpha = 1f;
            filterButtonGroup.interactable = true;
        }
        else
        {
            filterButtonGroup.alpha = 0.5f;
            filterButtonGroup.interactable = false;
        }
    }

    public void RefreshClassText()
    {
        string currentClass = classSelections[selectedClassIndex];
        classText.text = currentClass;
    }

    public void RefreshPartText()
    {
        PartBase partBase = partSelections[selectedPartIndex];
        partText.text = partBase.partName;
    }

    /// <summary>
    /// Shows a 1-based range. With pageIndex 2, pageSize 10 and total 25, from is 21, and 31 &gt;
    /// 26 clips toCount to 25, giving "21-25 of 25". With total 0 the text is "1-0 of 0".
    /// </summary>
    public void RefreshPageCount()
    {
        int from = pageIndex * pageSize + 1;
        int toCount = from + pageSize > total + 1 ? total : from + pageSize - 1;
        pageCountText.text = from.ToString() + "-" + toCount.ToString() + " of " + total.ToString();
    }

    /// <summary>
    /// index is the one a card received in LoadSelectionAxies.
    /// </summary>
    public void OpenAxieDetailByIndex(int index)
    {
        axieCraftDetailsController.InitializeAxie(currentAxieList[index]);
        axieCraftDetailsController.DisplayAxieCraftDetailsPanel();
    }

    public void DisplayEnlistAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        enlistAxiePanel.SetActive(true);
    }

    /// <summary>
    /// Asks for confirmation only when AxieSessionHelper reports the edit list as changed;
    /// CloseEnlistAxie is then the confirm callback.
    /// </summary>
    public void InitiateCloseEnlistAxiePanel()
    {
        if (AxieSessionHelper.IsEnlistAxieIdsEdited())
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            confirmationController.GetConfirmation("DISCARD CHANGES?", CloseEnlistAxie);
        }
        else
        {
            CloseEnlistAxie();
        }
    }

    public void CloseEnlistAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideEnlistAxie();
    }

    public void HideEnlistAxie()
    {
        enlistAxiePanel.SetActive(false);
    }

    /// <summary>
    /// Wraps around: with 5 entries, index 4 moves to 0. Only the picker changes, and nothing is
    /// requested until FilterAxies.
    /// </summary>
    public void NextClass()
    {
        int currIndex = selectedClassIndex + 1;
        if (currIndex >= classSelections.Count)
        {
            currIndex = 0;
        }
        selectedClassIndex = currIndex;
        RefreshClassText();
        RefreshClassButton();
        RefreshFilterButton();
    }

    /// <summary>
    /// Wraps from 0 to the last entry.
    /// </summary>
    public void PrevClass()
    {
        int currIndex = selectedClassIndex - 1;
        if (currIndex < 0)
        {
            currIndex = classSelections.Count - 1;
        }
        selectedClassIndex = currIndex;
        RefreshClassText();
        RefreshClassButton();
        RefreshFilterButton();
    }

    /// <summary>
    /// Wraps to 0 past the last entry, and changes only the picker.
    /// </summary>
    public void NextPart()
    {
        int currIndex = selectedPartIndex + 1;
        if (currIndex >= partSelections.Count)
        {
            currIndex = 0;
        }
        selectedPartIndex = currIndex;
        RefreshPartText();
        RefreshPartButton();
        RefreshFilterButton();
    }

    /// <summary>
    /// Wraps from 0 to the last entry.
    /// </summary>
    public void PrevPart()
    {
        int currIndex = selectedPartIndex - 1;
        if (currIndex < 0)
        {
            currIndex = partSelections.Count - 1;
        }
        selectedPartIndex = currIndex;
        RefreshPartText();
        RefreshPartButton();
        RefreshFilterButton();
    }

    /// <summary>
    /// Page and filter controls stop responding until the response arrives. On success
    /// RefreshPageButton restores the page buttons, while the filter group waits for the next
    /// RefreshFilterButton call. pageIndex advances only if another page exists, but the list is
    /// refetched either way.
    /// </summary>
    public void NextPage()
    {
        // Disable move to next button
        prevPageCanvasGroup.interactable = false;
        nextPageCanvasGroup.interactable = false;
        filterButtonGroup.interactable = false;
        // Determine if have more items
        int from = pageIndex * pageSize + 1;
        if (from + pageSize < total + 1)
        {
            pageIndex = pageIndex + 1;
        }
        GetAxieBriefList();
    }

    /// <summary>
    /// Stops at page 0 but still refetches.
    /// </summary>
    public void PrevPage()
    {
        // Disable move to next button
        prevPageCanvasGroup.interactable = false;
        nextPageCanvasGroup.interactable = false;
        filterButtonGroup.interactable = false;
        // Determine if have more items
        if (pageIndex > 0)
        {
            pageIndex = pageIndex - 1;
        }
        GetAxieBriefList();
    }

    /// <summary>
    /// Copies the picker indexes into the applied ones and restarts at page 0. RefreshFilterButton
    /// then dims the button, because the two pairs now match.
    /// </summary>
    public void FilterAxies()
    {
        // Disable move to next button
        prevPageCanvasGroup.interactable = false;
        nextPageCanvasGroup.interactable = false;
        filterButtonGroup.interactable = false;
        // Only call if current index not equal to selected index
        if (currClassIndex != selectedClassIndex || currPartIndex != selectedPartIndex)
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            currClassIndex = selectedClassIndex;
            currPartIndex = selectedPartIndex;
            pageIndex = 0;
            GetAxieBriefList();
            RefreshFilterButton();
            RefreshClassText();
            RefreshPartText();
            RefreshClassButton();
            RefreshPartButton();
        }
    }

    /// <summary>
    /// Does nothing when the applied filters are already the defaults, even if a picker was moved.
    /// </summary>
    public void ResetFilter()
    {
        // Only call if current is diff from setting defaults
        if (currClassIndex != 0 || currPartIndex != 0)
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            currClassIndex = 0;
            selectedClassIndex = 0;
            currPartIndex = 0;
            selectedPartIndex = 0;
            pageIndex = 0;
            GetAxieBriefList();
            RefreshFilterButton();
            RefreshClassText();
            RefreshPartText();
            RefreshClassButton();
            RefreshPartButton();
        }
    }

    /// <summary>
    /// Adds the axie only while the edit list is below the wallet's enlistLimit, and marks the card
    /// only if AxieSessionHelper accepted the id. The counts and update button are refreshed in
    /// every case.
    /// </summary>
    public void EnlistAxie(int axieIndex)
    {
        if(AxieSessionHelper.GetEditEnlistedAxieIds().Count < AxieSessionHelper.GetAccountWallet().enlistLimit)
        {
            string axieId = currentAxieList[axieIndex].id;
            bool addedSuccessfully = AxieSessionHelper.AddAxieIdToEditEnlistedAxieIds(axieId);
            if (addedSuccessfully)
            {
                axieCraftSelectionControllers[axieIndex].SetSelected(true);
            }
        }
        RefreshSelectionCount();
        RefreshUpdateButton();
    }

    /// <summary>
    /// The card is deselected only if the helper reports that the id was removed.
    /// </summary>
    public void DelistAxie(int axieIndex)
    {
        if(AxieSessionHelper.GetEditEnlistedAxieIds().Count > 0)
        {
            string axieId = currentAxieList[axieIndex].id;
            bool removedSuccessfully = AxieSessionHelper.RemoveAxieIdFromEditEnlistedAxieIds(axieId);
            if (removedSuccessfully)
            {
                axieCraftSelectionControllers[axieIndex].SetSelected(false);
            }
        }
        RefreshSelectionCount();
        RefreshUpdateButton();
    }

    /// <summary>
    /// Saving is offered only when AxieSessionHelper reports the edit list as changed.
    /// </summary>
    public void RefreshUpdateButton()
    {
        if (AxieSessionHelper.IsEnlistAxieIdsEdited())
        {
            updateButtonGroup.alpha = 1f;
            updateButtonGroup.interactable = true;
        }
        else
        {
            updateButtonGroup.alpha = 0.5f;
            updateButtonGroup.interactable = false;
        }
    }

    /// <summary>
    /// Shows the edit list size against the limit, for example "3 out of 5".
    /// </summary>
    public void RefreshSelectionCount()
    {
        int used = AxieSessionHelper.GetEditEnlistedAxieIds().Count;
        int capacity = AxieSessionHelper.GetAccountWallet().enlistLimit;
        selectionCountText.text = used.ToString() + " out of " + capacity.ToString();
    }

    /// <summary>
    /// Each card gets its list index and a reference back to this controller. Its selected state
    /// comes from the edit list, which GetAxieBriefList leaves untouched, so picks stay marked
    /// across pages and filters.
    /// </summary>
    public void LoadSelectionAxies()
    {
        for (int i = 0; i < currentAxieList.Count; i++)
        {
            // Instantiated at the root panel's position and rotation, and parented to it.
            GameObject go = Instantiate(axieCraftSelectionPrefab, axieCraftSelectionRootPanel.transform.position, axieCraftSelectionRootPanel.transform.rotation, axieCraftSelectionRootPanel.transform);
            AxieCraftSelectionController controller = go.GetComponent<AxieCraftSelectionController>();
            Axie axie = currentAxieList[i];
            bool isSelected = AxieSessionHelper.GetEditEnlistedAxieIds().Contains(axie.id);
            controller.SetAxie(axie, i, isSelected);
            controller.enlistAxieController = this;
            axieCraftSelectionControllers.Add(controller);
        }
    }

    /// <summary>
    /// Destroys each card's GameObject and drops the list; GetAxieBriefList assigns a new list
    /// right after.
    /// </summary>
    public void RemoveSelectionControllers()
    {
        foreach (AxieCraftSelectionController controller in axieCraftSelectionControllers)
        {
            Destroy(controller.gameObject);
        }
        axieCraftSelectionControllers = null;
    }

    /// <summary>
    /// An empty selection needs confirmation before saving; any other change saves straight away.
    /// </summary>
    public void InitiateUpdateEnlistAxie()
    {
        // Only proceed if there is a change
        if (AxieSessionHelper.IsEnlistAxieIdsEdited())
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            if (AxieSessionHelper.GetEditEnlistedAxieIds().Count <= 0)
            {
                confirmationController.GetConfirmation("NO AXIES SELECTED, PROCEED?", UpdateEnlistAxie);
            }
            else
            {
                UpdateEnlistAxie();
            }
        }
    }

    /// <summary>
    /// Sends the whole edit list for the wallet, and CheckUpdateEnlistAxie handles the result.
    /// </summary>
    public void UpdateEnlistAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        List<string> axieIds = AxieSessionHelper.GetEditEnlistedAxieIds();
        UpdateEnlistAxieRequestData updateEnlistAxieRequestData = new UpdateEnlistAxieRequestData(AxieSessionHelper.GetAccountWallet().id, axieIds);
        UpdateEnlistAxieRequest request = new UpdateEnlistAxieRequest();
        request.data = updateEnlistAxieRequestData;
        axieCraftLabController.DisplayConnecting();
        APIHelper.UpdateEnlistAxie(request, CheckUpdateEnlistAxie);
    }

    /// <summary>
    /// On success it reloads the wallet instead of updating the page directly.
    /// </summary>
    public void CheckUpdateEnlistAxie()
    {
        if(APIHelper.instance.updateEnlistAxieResponse != null && APIHelper.instance.updateEnlistAxieResponse.resultCode.Equals("0"))
        {
            // Refresh Account Wallet
            APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, true, CheckRefreshAccountWalletAfterUpdateEnlistAxie);
        }
        else
        {
            // Display error message
            axieCraftLabController.DisplayErrorPanel(APIHelper.instance.updateEnlistAxieResponse?.resultMessage ?? "Unable to update enlisted axies", false);
        }
    }

    /// <summary>
    /// Copies the refreshed wallet and its items, axies, teams, icons and mails into the session.
    /// It then refetches the enlisted ids, which resets the edit list and reloads the current page.
    /// Each link of the response is null-checked, and a missing message falls back to a fixed text.
    /// </summary>
    public void CheckRefreshAccountWalletAfterUpdateEnlistAxie()
    {
        GetAccountWalletResponseWrapper accountWalletResponse = APIHelper.instance.getAccountWalletResponseWrapper;
        if (accountWalletResponse != null && accountWalletResponse.resultCode != null && accountWalletResponse.resultCode.Equals("0") &&
            accountWalletResponse.response != null && accountWalletResponse.response.data != null && accountWalletResponse.response.data.getAccountWallet != null)
        {
            AccountWalletObj accountWallet = accountWalletResponse.response.data.getAccountWallet;
            AxieSessionHelper.SetAccountWallet(accountWallet);
            AxieSessionHelper.SetAccountItemsList(accountWallet.accountItems);
            AxieSessionHelper.SetAxieList(APIHelper.GetAxieListFromAccount(accountWallet.accountAxies));
            AxieSessionHelper.SetTeamList(accountWallet.accountTeams);
            AxieSessionHelper.SetAccountProfileIconList(accountWallet.accountProfileIcons);
            AxieSessionHelper.SetAccountMails(accountWallet.accountMails);

            // Refresh Enlisted Axies and Axie Brief List
            APIHelper.GetEnlistedAxieList(accountWallet.id, CheckGetEnlistedAxiesAndGetAxieBriefList);
        }
        else
        {
            // Display error message
            string resultMessage = "Unable to refresh account";
            if (accountWalletResponse != null && accountWalletResponse.resultMessage != null)
            {
                resultMessage = accountWalletResponse.resultMessage;
            }
            axieCraftLabController.DisplayErrorPanel(resultMessage, false);
        }
    }
}
