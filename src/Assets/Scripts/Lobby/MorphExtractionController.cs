/*
 * Shows an extraction card for the part selected in spiritMorph (by axieIndex and partIndex) and
 * runs the extraction request for it. Refresh resolves the matching morph scroll, counts usable
 * spirit scrolls and the shard balance, and enables the extract button only when every requirement
 * is met. An extraction goes through InitiateExtraction, which builds the request and asks for
 * confirmation, then Submit, which reserves the lobby's inline request slot under RequestKey and
 * calls the API, then OnResponse. The submitting and confirming flags block re-entry and keep the
 * button disabled between these steps, and Refresh is called after each state change.
 */
using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MorphExtractionController : MonoBehaviour {
    public SpiritMorphController spiritMorph;
    public GameObject card;
    public Image scrollFrameImage;
    public Image scrollImage;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI spiritScrollQuantityText;
    public TextMeshProUGUI shardOwnedText;
    public Button extractButton;
    public TextMeshProUGUI buttonText;
    public CanvasGroup buttonGroup;
    public Button infoButton;
    private const string RequestKey = "spirit-morph.mutation";
    private ExtractMorphPartRequest pending;
    private bool submitting;
    private bool confirming;
    private InlineBusyTarget busyTarget;
    private ItemBaseObj previewItem;
    private string previewScrollName;
    private string previewSkillName;
    private string unavailableReason;

    /// <summary>
    /// Returns the part at spiritMorph.partIndex on the axie at spiritMorph.axieIndex, or null when
    /// the lists are missing or either index is out of range; axie is already set once the axie
    /// index is valid, even if the part lookup then fails.
    /// </summary>
    private Part SelectedPart(out Axie axie) {
        axie = null;
        if (spiritMorph == null || spiritMorph.axieList == null || spiritMorph.axieIndex < 0 ||
            spiritMorph.axieIndex >= spiritMorph.axieList.Count) {
            return null;
        }

        axie = spiritMorph.axieList[spiritMorph.axieIndex];
        if (axie.parts == null || spiritMorph.partIndex < 0 || spiritMorph.partIndex >= axie.parts.Length) {
            return null;
        }

        return axie.parts[spiritMorph.partIndex];
    }

    public void Refresh() {
        if (card == null) {
            return;
        }

        var part = SelectedPart(out var axie);
        // The card is shown only when the selected part carries a morph part id; otherwise nothing
        // below runs.
        var visible = part != null && !String.IsNullOrWhiteSpace(part.morphPartId);
        card.SetActive(visible);
        if (!visible) {
            return;
        }

        var data = AxieDatabaseHelper.instance != null ? AxieDatabaseHelper.instance.database : null;
        var partBase = data != null ? AxieDatabaseHelper.GetPartBase(part.morphPartId) : null;
        previewScrollName =
            MorphExtractionHelper.ResolveScrollName(partBase, data != null ? data.scrollBaseObjList : null);
        previewItem = previewScrollName != null ? AxieDatabaseHelper.GetItemBaseByName(previewScrollName) : null;
        // A resolved item whose type is not MorphScroll is discarded, which later yields "Matching
        // scroll unavailable".
        if (previewItem != null && previewItem.type != ItemBaseType.MorphScroll.ToString()) {
            previewItem = null;
        }

        // Falls back to the raw morph part id when no part base is found.
        previewSkillName = partBase != null ? partBase.partName : part.morphPartId;
        if (itemNameText != null) {
            itemNameText.text = previewSkillName;
        }

        if (scrollImage != null) {
            scrollImage.enabled = previewItem != null;
            scrollImage.sprite = previewItem != null ? ResourceHelper.LoadItemSprite(previewItem.imageUrl) : null;
        }

        if (scrollFrameImage != null) {
            var rank = previewItem != null ? previewItem.rank : 0;
            // Rank 0 (no preview item) or a rank past the sprite list hides the frame; with 5 rank
            // sprites, rank 3 shows a frame and rank 6 does not.
            var frame = data != null && data.itemRankSpriteList != null && rank > 0 && rank <= data.itemRankSpriteList.Count
                ? AxieDatabaseHelper.GetItemRankSprite(rank)
                : null;
            scrollFrameImage.enabled = frame != null;
            scrollFrameImage.sprite = frame;
        }

        if (infoButton != null) {
            infoButton.interactable = true;
        }

        // Counts only scrolls not listed for sale, clamped per item: 3 owned with 1 on sale adds
        // 2, while 1 owned with 2 on sale adds 0 rather than -1.
        var scrolls = 0;
        if (AxieSessionHelper.instance != null) {
            foreach (var item in AxieSessionHelper.GetAccountItemsByType(ItemBaseType.SpiritScroll)) {
                scrolls += Mathf.Max(0, item.quantity - item.quantityOnSale);
            }
        }

        var wallet = AxieSessionHelper.instance != null ? AxieSessionHelper.GetAccountWallet() : null;
        var shards = wallet != null ? wallet.shardAmount : 0;
        if (spiritScrollQuantityText != null) {
            spiritScrollQuantityText.text = scrolls + "/1";
        }

        if (shardOwnedText != null) {
            shardOwnedText.text = shards.ToString();
        }

        // The checks are ordered, so only the first failing one is reported: missing scroll item,
        // then spirit scroll count, then shards. An empty string means ready.
        unavailableReason = previewItem == null
            ? "Matching scroll unavailable"
            : scrolls < 1
                ? "Requires 1 Spirit Scroll"
                : shards < MorphExtractionHelper.ShardCost
                    ? "Insufficient Shards"
                    : "";
        // A missing wallet disables the button without setting a reason, so the label can still
        // read EXTRACT.
        var available = !submitting &&
                        !confirming &&
                        wallet != null &&
                        String.IsNullOrEmpty(unavailableReason);
        if (extractButton != null) {
            extractButton.interactable = available;
        }

        // While submitting, the busy target owns the label and the group, so Refresh leaves them
        // alone.
        if (!submitting) {
            if (buttonText != null) {
                // Labels are chosen by comparing against the exact reason strings above, so
                // changing a reason text needs the matching change here.
                buttonText.text = unavailableReason == "Requires 1 Spirit Scroll"
                    ? "NEED SCROLL"
                    : unavailableReason == "Insufficient Shards"
                        ? "NEED SHARDS"
                        : !String.IsNullOrEmpty(unavailableReason)
                            ? "UNAVAILABLE"
                            : "EXTRACT";
            }

            if (buttonGroup != null) {
                buttonGroup.alpha = available ? 1f : 0.55f;
                buttonGroup.interactable = available;
                buttonGroup.blocksRaycasts = available;
            }
        }
    }

    public void ShowScrollInfo() {
        if (spiritMorph != null && spiritMorph.lobbyController != null &&
            spiritMorph.lobbyController.infoPanelController != null) {
            spiritMorph.lobbyController.infoPanelController.DisplayInfoPanel("MorphExtract.png");
        }
    }

    /// <summary>
    /// Refresh runs first so that the interactable check uses current scroll and shard counts. The
    /// code below relies on Refresh having enabled the button only when the part, the preview item
    /// and the wallet were all present.
    /// </summary>
    public void InitiateExtraction() {
        if (submitting || confirming) {
            return;
        }

        Refresh();
        if (extractButton == null || !extractButton.interactable) {
            return;
        }

        var part = SelectedPart(out var axie);
        // Snapshot of the selection at confirmation time; expectedMorphId records the morph id the
        // player saw.
        pending = new ExtractMorphPartRequest {
            data = new ExtractMorphPartRequestData {
                accountWalletId = AxieSessionHelper.GetAccountWallet().id,
                axieId = axie.id,
                sourcePartId = part.id,
                expectedMorphId = part.morphPartId
            }
        };
        // Keeps the button disabled and blocks another InitiateExtraction while the dialog is
        // open; Submit or CancelConfirmation clears it.
        confirming = true;
        spiritMorph.confirmationController.GetConfirmation("Confirm extraction?", Submit, CancelConfirmation);
    }

    private void CancelConfirmation() {
        confirming = false;
        pending = null;
        Refresh();
    }

    /// <summary>
    /// Runs as the confirmation callback; the guard ignores a repeat callback and one that arrives
    /// after a cancel has cleared pending.
    /// </summary>
    private void Submit() {
        if (submitting || pending == null) {
            return;
        }

        confirming = false;
        busyTarget = LobbyBusyButtonUtility.Prepare(buttonGroup, "...", buttonText);
        // If the lobby will not start an inline request under RequestKey, the request is dropped
        // and the card is redrawn; submitting is never set.
        if (!spiritMorph.lobbyController.TryBeginInlineRequest(RequestKey, busyTarget)) {
            pending = null;
            Refresh();
            return;
        }

        // Set only after the slot is taken, and released only in OnResponse.
        submitting = true;
        APIHelper.ExtractMorphPart(pending, OnResponse);
    }

    private void OnResponse(ExtractMorphPartResponse response) {
        pending = null;
        // Success needs resultCode "0" and non-null data.
        if (response != null && response.resultCode == "0" && response.data != null) {
            spiritMorph.obtainedController.SetObtainedList(response.data);
            spiritMorph.obtainedController.SetTitle("MORPH EXTRACTED");
            spiritMorph.obtainedController.DisplayObtainedPanel();
            // On success, submitting and the inline request stay held until the account refresh
            // completes, so the button stays busy until the reloaded axie data is in.
            spiritMorph.lobbyController.RefreshAccountAfterMorphExtraction(() => {
                submitting = false;
                spiritMorph.lobbyController.EndInlineRequest(RequestKey, null);
                spiritMorph.ReloadAxieFromSession();
                Refresh();
            });
        } else {
            submitting = false;
            spiritMorph.lobbyController.EndInlineRequest(RequestKey, null);
            // A generic message is used when there is no response object at all.
            spiritMorph.lobbyController.DisplayErrorPanel(response != null
                ? response.resultMessage
                : "Unable to confirm extraction. Refresh your account or log in again to see the result.", false);
            spiritMorph.lobbyController.RefreshAccountAndSyncLobby();
        }

        // Runs at once in both branches; after success submitting is still true, so the label and
        // group are not touched yet.
        Refresh();
    }
}
