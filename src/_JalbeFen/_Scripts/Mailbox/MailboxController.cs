/*
 * Runs the lobby mailbox panel: it builds one node per active, unexpired mail and drives a "Claim
 * All" button from the count of claimable mails. Single collect, single remove and collect-all
 * each open an inline request on the lobby controller and call APIHelper with a callback. Each
 * callback reads its response from APIHelper.instance, updates local lobby state, refreshes UI
 * scopes and ends the request under the key it began with. Single collect and remove share
 * pendingAccountMailRef for the mail in flight. Collect-all keeps its mail snapshot and reward
 * data across a second wallet request until FinalizeCollectAllMailRefresh clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class MailboxController : MonoBehaviour
{
    /// <summary>
    /// Request keys passed to TryBeginInlineRequest and EndInlineRequest; each flow must end with
    /// the same key it began with, on success and on failure.
    /// </summary>
    private const string CollectMailRequestKey = "mailbox.collect";
    private const string CollectAllMailRequestKey = "mailbox.collect-all";
    private const string RemoveMailRequestKey = "mailbox.remove";

    public AxieLobbyController lobbyController;
    public GameObject mailboxPanel;
    public ScrollRect scrollRect;
    public GameObject contentRoot;
    public ObtainedController obtainedController;
    public GameObject emptyMailboxNode;
    public GameObject claimAllButtonRoot;
    public TextMeshProUGUI claimAllButtonText;
    public GameObject mailboxNodePrefab;
    public List<MailboxNodeController> mailboxNodeControllers;
    public List<AccountMailObj> accountMailList;
    /// <summary>
    /// Set by both CollectMail and RemoveMail and read by their callbacks, so it always refers to
    /// the mail of the most recently started single request.
    /// </summary>
    public AccountMailObj pendingAccountMailRef;
    /// <summary>
    /// Collect-all state kept between the collect-all response and the wallet refresh callback;
    /// FinalizeCollectAllMailRefresh sets both back to null once it finishes.
    /// </summary>
    private GenericItemResponseData pendingCollectAllMailObtainedData;
    private List<AccountMailObj> pendingCollectAllMailRefs;
    /// <summary>
    /// An empty value means the label text has not been captured yet; CacheClaimAllButtonRefs fills
    /// it once from the button label, or with "Claim All" if the label is empty.
    /// </summary>
    public string claimAllDefaultText = string.Empty;

    private void CacheClaimAllButtonRefs()
    {
        if (claimAllButtonRoot == null)
        {
            return;
        }

        if (claimAllButtonText == null)
        {
            // The label is looked up first under the first Selectable in the root, then anywhere
            // under the root; both searches include inactive children, so a hidden button still
            // resolves.
            Selectable claimAllSelectable = claimAllButtonRoot.GetComponentInChildren<Selectable>(true);
            if (claimAllSelectable != null)
            {
                claimAllButtonText = claimAllSelectable.GetComponentInChildren<TextMeshProUGUI>(true);
            }

            if (claimAllButtonText == null)
            {
                claimAllButtonText = claimAllButtonRoot.GetComponentInChildren<TextMeshProUGUI>(true);
            }
        }

        if (claimAllButtonText != null && string.IsNullOrEmpty(claimAllDefaultText))
        {
            claimAllDefaultText = string.IsNullOrEmpty(claimAllButtonText.text) ? "Claim All" : claimAllButtonText.text;
        }

        ConfigureClaimAllButton();
    }

    private void ConfigureClaimAllButton()
    {
        if (claimAllButtonRoot == null)
        {
            return;
        }

        if (claimAllButtonText != null)
        {
            claimAllButtonText.text = string.IsNullOrEmpty(claimAllDefaultText) ? "Claim All" : claimAllDefaultText;
        }
    }

    /// <summary>
    /// Prepares the busy wrapper with "Claiming..." as its busy text and sets its busy alpha to
    /// 0.95 on every call, so each caller gets the same setting.
    /// </summary>
    private InlineBusyTarget EnsureClaimAllBusyTarget()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(claimAllButtonRoot, "Claiming...", claimAllButtonText);
        if (busyTarget != null)
        {
            busyTarget.busyAlpha = 0.95f;
        }
        return busyTarget;
    }

    public int GetUncollectedMailCount()
    {
        return GetClaimableMails().Count;
    }

    /// <summary>
    /// A mail is claimable only when active is 1, expiryDate is later than now and collected is 0.
    /// When the session wallet has a mail list, that list replaces accountMailList first, so counts
    /// follow the latest wallet data.
    /// </summary>
    private List<AccountMailObj> GetClaimableMails()
    {
        List<AccountMailObj> claimableMails = new List<AccountMailObj>();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();

        if (accountWallet != null && accountWallet.accountMails != null)
        {
            accountMailList = accountWallet.accountMails;
        }

        if (accountMailList != null)
        {
            // A mail whose expiryDate equals the current timestamp already counts as expired,
            // because the comparison is strict.
            long currentDateUnix = DateUtil.GetCurrentUnixTimestamp();

            foreach (AccountMailObj accountMail in accountMailList)
            {
                if (accountMail == null)
                {
                    continue;
                }

                if (accountMail.active == 1 && accountMail.expiryDate > currentDateUnix && accountMail.collected == 0)
                {
                    claimableMails.Add(accountMail);
                }
            }
        }

        return claimableMails;
    }

    private void RefreshClaimAllState()
    {
        SetClaimAllState(GetUncollectedMailCount() > 0);
    }

    /// <summary>
    /// With nothing to claim and no busy state, the button is hidden. While busy, the idle settings
    /// go only to the busy target and the method returns, so the "Claiming..." look is not
    /// overwritten. Otherwise alpha 1 or 0.8, interactability and the label are applied directly.
    /// </summary>
    private void SetClaimAllState(bool canClaim)
    {
        CacheClaimAllButtonRefs();

        if (claimAllButtonRoot == null)
        {
            return;
        }

        if (canClaim && !claimAllButtonRoot.activeSelf)
        {
            claimAllButtonRoot.SetActive(true);
        }

        // A CanvasGroup is added when missing so alpha, interactable and raycast blocking can be
        // set on the whole button at once.
        CanvasGroup claimAllButtonGroup = claimAllButtonRoot.GetComponent<CanvasGroup>();
        if (claimAllButtonGroup == null)
        {
            claimAllButtonGroup = claimAllButtonRoot.AddComponent<CanvasGroup>();
        }

        InlineBusyTarget busyTarget = EnsureClaimAllBusyTarget();
        // The button stays visible while a collect-all is in progress, even if no claimable mails
        // remain.
        if (!canClaim && (busyTarget == null || !busyTarget.isBusy))
        {
            claimAllButtonRoot.SetActive(false);
            return;
        }

        if (!claimAllButtonRoot.activeSelf)
        {
            claimAllButtonRoot.SetActive(true);
        }

        bool interactable = canClaim;
        float alpha = canClaim ? 1f : 0.8f;
        string text = string.IsNullOrEmpty(claimAllDefaultText) ? "Claim All" : claimAllDefaultText;
        Color? textColor = claimAllButtonText != null ? claimAllButtonText.color : (Color?)null;

        if (busyTarget != null)
        {
            // A fully transparent text colour seen while busy is passed as null, so it is not
            // stored as the idle text colour.
            if (busyTarget.isBusy && textColor.HasValue && textColor.Value.a <= 0f)
            {
                textColor = null;
            }
            busyTarget.SetIdleState(alpha, interactable, interactable, text, interactable, textColor);
            if (busyTarget.isBusy)
            {
                return;
            }
        }

        claimAllButtonGroup.alpha = alpha;
        claimAllButtonGroup.interactable = interactable;
        claimAllButtonGroup.blocksRaycasts = interactable;

        Selectable[] claimAllSelectables = claimAllButtonRoot.GetComponentsInChildren<Selectable>(true);
        foreach (Selectable selectable in claimAllSelectables)
        {
            if (selectable == null)
            {
                continue;
            }

            selectable.interactable = interactable;
        }

        if (claimAllButtonText != null)
        {
            claimAllButtonText.text = text;
        }

        if (busyTarget != null)
        {
            // Runs after the direct changes so the busy target takes the appearance that was just
            // applied as its idle state.
            busyTarget.CaptureCurrentIdleState(true, true, true);
        }
    }

    /// <summary>
    /// Destroys the node objects but leaves the list as is; InitiateMailboxUIList replaces the list
    /// right after calling this.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (mailboxNodeControllers != null)
        {
            foreach (MailboxNodeController controller in mailboxNodeControllers)
            {
                DestroyImmediate(controller.gameObject);
            }
        }
    }

    /// <summary>
    /// Nodes are created for every active, unexpired mail, including already collected ones, unlike
    /// the claimable filter. The empty-mailbox node is shown only when no node was created.
    /// </summary>
    public void InitiateMailboxUIList(List<AccountMailObj> accountMailList)
    {
        RemoveAllNodes();
        // A null list becomes an empty list, so the loop and later claimable checks work on an
        // empty mailbox.
        this.accountMailList = accountMailList ?? new List<AccountMailObj>();

        long currentDateUnix = DateUtil.GetCurrentUnixTimestamp();

        mailboxNodeControllers = new List<MailboxNodeController>();

        for (int i = 0; i < this.accountMailList.Count; i++)
        {
            AccountMailObj accountMail = this.accountMailList[i];

            if (accountMail == null)
            {
                continue;
            }

            if (accountMail.active == 1 && accountMail.expiryDate > currentDateUnix)
            {
                MailboxNodeController mailboxNodeController = Instantiate(mailboxNodePrefab, contentRoot.transform.position, contentRoot.transform.rotation, contentRoot.transform).GetComponent<MailboxNodeController>();
                mailboxNodeController.SetAccountMail(this, accountMail);
                mailboxNodeControllers.Add(mailboxNodeController);
            }
        }

        if (mailboxNodeControllers.Count > 0)
        {
            emptyMailboxNode.SetActive(false);
        }
        else
        {
            emptyMailboxNode.SetActive(true);
        }
        RefreshClaimAllState();
    }

    public void DisplayMailboxPanel()
    {
        // If the mailbox scope was marked dirty, the lobby controller refreshes it before the
        // panel is shown, so the panel does not open with outdated nodes.
        if (lobbyController.HasDirtyScope(LobbyUiScope.Mailbox))
        {
            lobbyController.RefreshUi(LobbyUiScope.Mailbox, true);
        }
        LobbyUiTransitionUtility.Show(mailboxPanel);
        RefreshClaimAllState();
    }

    public void CloseMailboxPanel()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
        HideMailboxPanel();
    }
    
    public void HideMailboxPanel()
    {
        LobbyUiTransitionUtility.Hide(mailboxPanel);
    }

    /// <summary>
    /// A null mail only plays the click sound. If TryBeginInlineRequest returns false, nothing is
    /// sent and pendingAccountMailRef keeps its earlier value.
    /// </summary>
    public void CollectMail(AccountMailObj accountMail, InlineBusyTarget busyTarget = null)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        if (accountMail != null)
        {
            if (!lobbyController.TryBeginInlineRequest(CollectMailRequestKey, busyTarget))
            {
                return;
            }

            pendingAccountMailRef = accountMail;

            string accountWalletId = AxieSessionHelper.GetAccountWallet().id;
            string accountMailId = accountMail.id;
            APIHelper.CollectMail(accountWalletId, accountMailId, new UnityAction(CheckCollectMailResponseAndDisplayObtainedResult));
        }
    }
    
    /// <summary>
    /// The claimable list is recomputed here rather than taken from the UI. With none, only the
    /// button state is refreshed. With no wallet id, it returns before any sound or request.
    /// </summary>
    public void ClaimAllMail()
    {
        List<AccountMailObj> claimableMails = GetClaimableMails();
        if (claimableMails.Count <= 0)
        {
            RefreshClaimAllState();
            return;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet == null || string.IsNullOrEmpty(accountWallet.id))
        {
            return;
        }

        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
        CacheClaimAllButtonRefs();
        InlineBusyTarget busyTarget = EnsureClaimAllBusyTarget();
        if (!lobbyController.TryBeginInlineRequest(CollectAllMailRequestKey, busyTarget))
        {
            return;
        }

        // This snapshot lets the fallback path in FinalizeCollectAllMailRefresh mark exactly these
        // mails collected; reward data is cleared so data from an earlier run cannot be shown.
        pendingCollectAllMailRefs = claimableMails;
        pendingCollectAllMailObtainedData = null;
        APIHelper.CollectAllMail(accountWallet.id, new UnityAction(CheckCollectAllMailResponseAndDisplayObtainedResult));
    }

    public void RemoveMail(AccountMailObj accountMail, InlineBusyTarget busyTarget = null)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        if (accountMail != null) {
            if (!lobbyController.TryBeginInlineRequest(RemoveMailRequestKey, busyTarget))
            {
                return;
            }

            pendingAccountMailRef = accountMail;

            string accountWalletId = AxieSessionHelper.GetAccountWallet().id;
            string accountMailId = accountMail.id;
            APIHelper.RemoveMail(accountWalletId, accountMailId, new UnityAction(CheckRemoveMailResponseAndReloadLobby));
        }
    }

    public void CheckCollectMailResponseAndDisplayObtainedResult()
    {
        // Result code "0" is handled as success. The local mutation and UI refresh come before
        // EndInlineRequest, and the rewards panel is built only after that.
        if (APIHelper.instance.collectMailResponse != null && APIHelper.instance.collectMailResponse.resultCode.Equals("0"))
        {
            GenericItemResponseData data = APIHelper.instance.collectMailResponse.data;
            LobbyMutationHelper.ApplyMailCollected(pendingAccountMailRef, data);

            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Mailbox, false);
            lobbyController.EndInlineRequest(CollectMailRequestKey);

            // A success without reward data shows no rewards panel and only updates the claim-all
            // button.
            if (data == null)
            {
                RefreshClaimAllState();
                return;
            }

            obtainedController.ResetObtainedList();

            // Counts shard and gem tiles (0 to 2); these take slots from the three shown on the
            // rewards panel.
            int activeCurrencyObtained = 0;
            if (data.shardObtained > 0)
            {
                obtainedController.SetShardObtained(data.shardObtained);
                activeCurrencyObtained += 1;
            }
            if (data.gemObtained > 0)
            {
                obtainedController.SetGemObtained(data.gemObtained);
                activeCurrencyObtained += 1;
            }

            List<AccountItemObj> accountItemList = data.obtainedItems;
            if (accountItemList != null && accountItemList.Count > 0)
            {
                // Worked example: with shards only, active is 1, so slots is 2 and cap is 1. Two
                // items: item 0 shows, item 1 fills the last slot. Three items: item 0 shows, then
                // a "+2" tile (3 - 1). With no currency and four items, two show and then "+2".
                int itemSlotCount = 3 - activeCurrencyObtained;
                int itemCap = 2 - activeCurrencyObtained;

                for (int i = 0; i < accountItemList.Count; i++)
                {
                    if ((i < itemCap) || ((accountItemList.Count == itemSlotCount) && (i == itemCap)))
                    {
                        ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseById(accountItemList[i].accountItemItemBaseId);

                        // Primal core items use the equipment display with no quantity; all other
                        // items show their quantity.
                        if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()))
                        {
                            obtainedController.SetEquipObtained(itemBase, "");
                        }
                        else
                        {
                            obtainedController.SetItemsObtained(itemBase, accountItemList[i].quantity);
                        }
                    }
                    else
                    {
                        int additionalCount = accountItemList.Count - itemCap;
                        obtainedController.SetAdditionalObtained(additionalCount);
                        break;
                    }
                }
            }

            obtainedController.DisplayObtainedPanel();
        }
        else
        {
            // On failure the request is ended before the error panel opens. The server message is
            // used when present, otherwise a generic message.
            lobbyController.EndInlineRequest(CollectMailRequestKey);
            string errorMessage = APIHelper.instance.collectMailResponse != null && !string.IsNullOrEmpty(APIHelper.instance.collectMailResponse.resultMessage)
                ? APIHelper.instance.collectMailResponse.resultMessage
                : "Something went wrong.";
            lobbyController.DisplayErrorPanel(errorMessage);
        }
    }

    public void CheckCollectAllMailResponseAndDisplayObtainedResult()
    {
        // Code "0" keeps the reward data for the rewards panel. Code "2" still refreshes the
        // wallet but with no reward data, so no rewards panel appears. Any other result ends the
        // request, restores the button and shows an error.
        GenericItemResponse response = APIHelper.instance.collectAllMailResponse;
        if (response != null && response.resultCode != null && response.resultCode.Equals("0"))
        {
            pendingCollectAllMailObtainedData = response.data;
            RefreshAccountAfterCollectAllMail();
        }
        else if (response != null && response.resultCode != null && response.resultCode.Equals("2"))
        {
            pendingCollectAllMailObtainedData = null;
            RefreshAccountAfterCollectAllMail();
        }
        else
        {
            lobbyController.EndInlineRequest(CollectAllMailRequestKey);
            RefreshClaimAllState();
            string errorMessage = response != null && !string.IsNullOrEmpty(response.resultMessage)
                ? response.resultMessage
                : "Something went wrong.";
            lobbyController.DisplayErrorPanel(errorMessage);
        }
    }

    /// <summary>
    /// Fetches the full wallet again so the lobby can take server state after collect-all. Without
    /// a wallet id it goes straight to FinalizeCollectAllMailRefresh.
    /// </summary>
    private void RefreshAccountAfterCollectAllMail()
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet == null || string.IsNullOrEmpty(accountWallet.id))
        {
            FinalizeCollectAllMailRefresh();
            return;
        }

        APIHelper.GetAccountWallet(accountWallet.id, true, new UnityAction(FinalizeCollectAllMailRefresh));
    }

    private void FinalizeCollectAllMailRefresh()
    {
        // Success requires result code "0" and a non-null wallet payload at every level of the
        // response wrapper.
        bool walletRefreshSucceeded =
            APIHelper.instance.getAccountWalletResponseWrapper != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.resultCode != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.resultCode.Equals("0") &&
            APIHelper.instance.getAccountWalletResponseWrapper.response != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.response.data != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.response.data.getAccountWallet != null;

        // On success the fetched wallet replaces lobby state through the lobby controller.
        // Otherwise the stored rewards and the mail snapshot are applied locally, and the UI is
        // refreshed only when a session wallet exists.
        if (walletRefreshSucceeded)
        {
            lobbyController.SetAccountWalletFullDataAndSyncLobbySilently();
        }
        else
        {
            if (pendingCollectAllMailObtainedData != null)
            {
                LobbyMutationHelper.ApplyGenericItemResponse(pendingCollectAllMailObtainedData);
            }

            LobbyMutationHelper.ApplyClaimableMailsCollected(pendingCollectAllMailRefs);
            if (AxieSessionHelper.GetAccountWallet() != null)
            {
                lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Mailbox, false);
            }
        }

        // Ending the request before RefreshClaimAllState lets the busy state clear, so the button
        // is hidden or set up from the updated claimable count.
        lobbyController.EndInlineRequest(CollectAllMailRequestKey);
        RefreshClaimAllState();

        if (HasObtainedRewards(pendingCollectAllMailObtainedData))
        {
            obtainedController.SetObtainedList(pendingCollectAllMailObtainedData);
            obtainedController.DisplayObtainedPanel();
        }

        pendingCollectAllMailObtainedData = null;
        pendingCollectAllMailRefs = null;
    }

    /// <summary>
    /// True when any counter is positive or the item or profile icon list has entries; null data
    /// counts as no rewards.
    /// </summary>
    private bool HasObtainedRewards(GenericItemResponseData data)
    {
        if (data == null ||
            (data.shardObtained <= 0 &&
            data.gemObtained <= 0 &&
            data.energyObtained <= 0 &&
            data.seasonPointsObtained <= 0 &&
            data.valorObtained <= 0 &&
            data.exploreObtained <= 0 &&
            data.axpObtained <= 0 &&
            data.dojoPointsObtained <= 0 &&
            (data.obtainedItems == null || data.obtainedItems.Count <= 0) &&
            (data.profileIconsObtained == null || data.profileIconsObtained.Count <= 0)))
        {
            return false;
        }

        return true;
    }

    public void CheckRemoveMailResponseAndReloadLobby()
    {
        // Removal refreshes only the header and mailbox scopes, since removing a mail grants
        // nothing. Failure ends the request first and then shows the server message or a generic
        // one.
        if (APIHelper.instance.removeMailResponse != null && APIHelper.instance.removeMailResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyMailRemoved(pendingAccountMailRef);

            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Mailbox, false);
            lobbyController.EndInlineRequest(RemoveMailRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(RemoveMailRequestKey);
            string errorMessage = APIHelper.instance.removeMailResponse != null && !string.IsNullOrEmpty(APIHelper.instance.removeMailResponse.resultMessage)
                ? APIHelper.instance.removeMailResponse.resultMessage
                : "Something went wrong.";
            lobbyController.DisplayErrorPanel(errorMessage);
        }
    }
}
