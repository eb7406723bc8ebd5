/*
 * Runs a screen where the player picks a source axie and a target axie from the session's list,
 * picks a crystal item, and sends a request that moves experience between the two. Each change of
 * selection goes through RefreshRequiredTransCrystal, which picks a default crystal and redraws
 * the crystal, the spirit stone line and the button. RefreshTransfusionPanel redraws both axie
 * cards as well. TransferExp copies the current selection into the pending fields before the API
 * call, and the response callback uses that copy to update local item counts and build the level
 * summary, then clears it. InitiateTranfusion must run first, since the refresh, cycling and
 * transfer methods read the lists and selections it sets.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransfusionController : MonoBehaviour
{
    /// <summary>
    /// TryBeginInlineRequest in TransferExp and both EndInlineRequest calls in the callback use
    /// this key, so the request that begins is the one that ends.
    /// </summary>
    private const string TransfusionRequestKey = "transfusion.transfer";
    private const string DefaultTransfuseButtonLabel = "Transfuse";

    public GameObject transfusionPanel;
    public EditTeamController editTeamController;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public AxieTransitionController transitionController;
    public Image fromAxieImage;
    public AxieMixerController fromAxieMixer;
    public Image fromAxieClassImage;
    public Image fromAxieBorderImage;
    public TextMeshProUGUI fromAxieLevelText;
    public TextMeshProUGUI fromAxieNameText;
    public TextMeshProUGUI fromAxieSpiritGradeText;
    public GameObject fromAxieTransfuseEffect;

    public Image toAxieImage;
    public AxieMixerController toAxieMixer;
    public Image toAxieClassImage;
    public Image toAxieBorderImage;
    public TextMeshProUGUI toAxieLevelText;
    public TextMeshProUGUI toAxieNameText;
    public TextMeshProUGUI toAxieSpiritGradeText;
    public GameObject toAxieTransfuseEffect;

    public Image transCrystalImage;
    public Image transCrystalBorderImage;
    public TextMeshProUGUI transCrystalCountText;
    public CanvasGroup transfuseButtonGroup;
    public TextMeshProUGUI transfuseButtonText;
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;
    public GameObject spiritStonePanel;
    public TextMeshProUGUI spiritStoneText;

    /// <summary>
    /// The selection indices point into this list. Once there are two or more entries, the cycling
    /// methods keep the from and to indices apart. With a single entry both stay 0.
    /// </summary>
    public List<Axie> axieList;
    public int selectedFromAxieIndex;
    public int selectedToAxieIndex = 1;
    public Axie selectedFromAxie;
    public Axie selectedToAxie;

    /// <summary>
    /// Set from the database list of TransCrystal item bases. The index below is picked by
    /// RefreshRequiredTransCrystal and can then be changed by the player with
    /// Next/PrevTransCrystal.
    /// </summary>
    public List<ItemBaseObj> transCrystalList;
    public int selectedTransCrystalIndex;

    /// <summary>
    /// A copy of the selection taken when the request is sent. The callback reports the levels,
    /// crystal and spirit stone change as they were at that moment, even if the player changes the
    /// selection while waiting.
    /// </summary>
    private Axie pendingFromAxie;
    private Axie pendingToAxie;
    private ItemBaseObj pendingTransCrystal;
    private int pendingSpiritStoneDelta;
    private int pendingFromAxieLevel;
    private int pendingToAxieLevel;

    /// <summary>
    /// Prepares the busy wrapper around the transfuse button with "..." as its busy label and sets
    /// its busy alpha to 0.6 on every call. The result can be null, and every caller checks for
    /// that.
    /// </summary>
    private InlineBusyTarget EnsureTransfuseBusyTarget()
    {
        var target = LobbyBusyButtonUtility.Prepare(transfuseButtonGroup, "...", transfuseButtonText);
        if (target != null)
        {
            target.busyAlpha = 0.6f;
        }

        return target;
    }

    private void ApplyTransfuseButtonState(string label, bool interactable, float alpha)
    {
        var target = EnsureTransfuseBusyTarget();
        var labelColor = transfuseButtonText != null ? transfuseButtonText.color : default;
        // While the target reports busy, the label, alpha and interactable flags go to
        // SetIdleState and the method returns without touching the text or the canvas group
        // directly.
        if (target != null && target.isBusy)
        {
            target.SetIdleState(alpha, interactable, interactable, label, interactable);
            return;
        }

        if (transfuseButtonText != null)
        {
            transfuseButtonText.text = label;
        }

        if (transfuseButtonGroup != null)
        {
            transfuseButtonGroup.alpha = alpha;
            transfuseButtonGroup.interactable = interactable;
            // Raycasts are blocked only when the button is interactable, so a disabled button also
            // lets clicks pass through.
            transfuseButtonGroup.blocksRaycasts = interactable;
        }

        // Records the state just applied as the target's idle state.
        if (target != null)
        {
            target.CaptureCurrentIdleState();
        }
    }

    public void InitiateAndDisplayTranfusion()
    {
        // The lists and selections are filled before the panel is shown.
        InitiateTranfusion();
        DisplayTransfusion();
    }

    public void InitiateTranfusion()
    {
        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }

        //Init Default Selected Axie
        selectedFromAxieIndex = 0;
        // An empty list makes this index throw, so at least one axie is needed.
        selectedFromAxie = axieList[selectedFromAxieIndex];
        // With exactly one axie both indices are 0, so the same axie sits on both sides.
        selectedToAxieIndex = axieList.Count > 1 ? 1 : 0;
        selectedToAxie = axieList[selectedToAxieIndex];

        //Init Trans Cristal
        transCrystalList = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.TransCrystal);
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    public void DisplayFromAxieDetail()
    {
        editTeamController.OpenAxieDetailSingle(selectedFromAxie.id);
    }

    public void DisplayToAxieDetail()
    {
        editTeamController.OpenAxieDetailSingle(selectedToAxie.id);
    }

    /// <summary>
    /// Picks the default crystal. The required level is the higher of the two axie levels, and if
    /// either axie has a spirit grade above 0 the crystal must also reach GetMaxLevel. Among
    /// qualifying crystals in list order, the first one the player owns wins. If none is owned, the
    /// last qualifying crystal is kept. Example: crystal levels 10, 20, 30, 40 with owned counts 0,
    /// 0, 2, 1 and a required level of 15 give index 1, then index 2 (owned), then a break at 40,
    /// so the result is 2. If no crystal qualifies, the previous index stays.
    /// </summary>
    public void RefreshRequiredTransCrystal()
    {
        int fromAxieLevel = selectedFromAxie.level;
        int toAxieLevel = selectedToAxie.level;
        int level = fromAxieLevel >= toAxieLevel ? fromAxieLevel : toAxieLevel;
        bool specialUnlock = selectedFromAxie.spiritGrade > 0 || selectedToAxie.spiritGrade > 0;
        int maxSpecialLevel = AxieDatabaseHelper.GetMaxLevel();
        bool selectedOwnedCrystal = false;

        int i = 0;
        foreach (ItemBaseObj transCrystal in transCrystalList)
        {
            int transCrystalLevel = (int) transCrystal.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Level).factor;
            int quantity = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(transCrystal.id);
            if (transCrystalLevel >= level)
            {
                if (!specialUnlock || transCrystalLevel >= maxSpecialLevel)
                {
                    if (quantity > 0)
                    {
                        // A second qualifying crystal after an owned one ends the search, whether
                        // or not it is owned.
                        if (selectedOwnedCrystal)
                        {
                            break;
                        }
                        selectedTransCrystalIndex = i;
                        selectedOwnedCrystal = true;
                    }
                    else
                    {
                        if (selectedOwnedCrystal)
                        {
                            break;
                        }
                        // An unowned match overwrites any earlier unowned match, so the last one
                        // wins until an owned crystal is found.
                        selectedTransCrystalIndex = i;
                    }
                }
            }

            i++;
        }

        RefreshManageTransfusePanel();
    }

    /// <summary>
    /// Draws the selected crystal's sprite, its rank border and one stat row per metadata entry.
    /// The stat arrays must be at least as long as the metadata array.
    /// </summary>
    public void RefreshCrystalInfo()
    {
        var transCrystal = transCrystalList[selectedTransCrystalIndex];
        transCrystalImage.sprite = ResourceHelper.LoadItemSprite(transCrystal.imageUrl);
        transCrystalBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(transCrystal.rank);

        // Every row is hidden first so that rows from a crystal with more entries do not stay
        // visible.
        for (int i = 0; i < statRoots.Length; i++)
        {
            statRoots[i].SetActive(false);
        }

        var metadatas = transCrystal.metadatas.items;
        for (int i = 0; i < metadatas.Length; i++)
        {
            var metadata = metadatas[i];
            statImages[i].sprite = ResourceHelper.LoadStatSprite(metadata.imageUrl);
            statNameTexts[i].text = metadata.name;
            statValueTexts[i].text = metadata.value;
            statRoots[i].SetActive(true);
        }
    }

    public void RefreshTransfusionPanel()
    {
        RefreshFromAxieInfo();
        RefreshToAxieInfo();
        RefreshManageTransfusePanel();
    }

    public void RefreshFromAxieInfo()
    {
        fromAxieMixer.axie = selectedFromAxie;
        fromAxieMixer.InitiateMix();
        fromAxieBorderImage.color = selectedFromAxie.axieBase.baseColor;
        fromAxieClassImage.sprite = selectedFromAxie.axieBase.classSprite;
        fromAxieNameText.text = selectedFromAxie.name;
        fromAxieLevelText.text = selectedFromAxie.level.ToString();
        fromAxieSpiritGradeText.text = selectedFromAxie.spiritGrade.ToString();
    }

    public void RefreshToAxieInfo()
    {
        toAxieMixer.axie = selectedToAxie;
        toAxieMixer.InitiateMix();
        toAxieBorderImage.color = selectedToAxie.axieBase.baseColor;
        toAxieClassImage.sprite = selectedToAxie.axieBase.classSprite;
        toAxieNameText.text = selectedToAxie.name;
        toAxieLevelText.text = selectedToAxie.level.ToString();
        toAxieSpiritGradeText.text = selectedToAxie.spiritGrade.ToString();
    }

    /// <summary>
    /// Redraws the crystal details and count, then the spirit stone line, then the button. The
    /// button is enabled only when the selected crystal is owned and the spirit stones are enough.
    /// </summary>
    public void RefreshManageTransfusePanel()
    {
        RefreshCrystalInfo();
        var transCrystal = transCrystalList[selectedTransCrystalIndex];
        var transCrystalQuantity = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(transCrystal.id);
        transCrystalCountText.text = transCrystalQuantity.ToString();

        var fromSpiritGrade = selectedFromAxie.spiritGrade;
        var toSpiritGrade = selectedToAxie.spiritGrade;
        var fromTier = selectedFromAxie.tier;
        var toTier = selectedToAxie.tier;
        var insufficientSpiritStone = false;

        // Spirit stones matter only if either axie has a grade above 0. The database delta is a
        // cost when positive and a refund when negative.
        if (fromSpiritGrade > 0 || toSpiritGrade > 0)
        {
            var deltaSpiritStone = AxieDatabaseHelper.GetDeltaSpiritStone(fromSpiritGrade, toSpiritGrade, fromTier, toTier);
            if (deltaSpiritStone > 0)
            {
                var spiritStoneQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.SpiritStone);
                // Shown as owned/needed. For example, 2 owned against a delta of 3 shows "2/3" and
                // disables the button.
                spiritStoneText.text = spiritStoneQuantity + "/" + deltaSpiritStone;
                if (spiritStoneQuantity < deltaSpiritStone)
                {
                    insufficientSpiritStone = true;
                }

                spiritStonePanel.SetActive(true);
            }
            else if (deltaSpiritStone < 0)
            {
                var refundedSpiritStone = -deltaSpiritStone;
                // A delta of -4 shows "+4", and a refund never blocks the button.
                spiritStoneText.text = "+" + refundedSpiritStone;
                spiritStonePanel.SetActive(true);
            }
            else
            {
                spiritStonePanel.SetActive(false);
            }
        }
        else
        {
            spiritStonePanel.SetActive(false);
        }

        // A disabled button is drawn at half alpha. An enabled one is fully opaque.
        var transfuseInteractable = transCrystalQuantity > 0 && !insufficientSpiritStone;
        ApplyTransfuseButtonState(
            DefaultTransfuseButtonLabel,
            transfuseInteractable,
            transfuseInteractable ? 1f : 0.5f);
    }

    public void NextTransCrystal()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Wraps around: from the last crystal it goes back to index 0.
        if (selectedTransCrystalIndex + 1 >= transCrystalList.Count)
        {
            selectedTransCrystalIndex = 0;
        }
        else
        {
            selectedTransCrystalIndex += 1;
        }
        RefreshManageTransfusePanel();
    }

    public void PrevTransCrystal()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Wraps around: from index 0 it goes to the last crystal.
        if (selectedTransCrystalIndex - 1 < 0)
        {
            selectedTransCrystalIndex = transCrystalList.Count - 1;
        }
        else
        {
            selectedTransCrystalIndex -= 1;
        }
        RefreshManageTransfusePanel();
    }

    /// <summary>
    /// Steps the source back one place with wrap-around. If that lands on the target, it steps once
    /// more. Example: with 3 axies, from 1 and to 0, it steps to 0, which is taken, so it wraps to
    /// 2. With two axies the second step returns to the starting index, so the selection does not
    /// change.
    /// </summary>
    public void PrevFromAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (selectedFromAxieIndex - 1 < 0)
        {
            selectedFromAxieIndex = axieList.Count - 1;
        }
        else
        {
            selectedFromAxieIndex -= 1;
        }

        if (selectedFromAxieIndex == selectedToAxieIndex)
        {
            if (selectedFromAxieIndex - 1 < 0) {
                selectedFromAxieIndex = axieList.Count - 1;
            }
            else {
                selectedFromAxieIndex -= 1;
            }
        }

        selectedFromAxie = axieList[selectedFromAxieIndex];
        RefreshFromAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Same as PrevFromAxie, but it steps forward and wraps from the last index to 0.
    /// </summary>
    public void NextFromAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (selectedFromAxieIndex + 1 >= axieList.Count)
        {
            selectedFromAxieIndex = 0;
        }
        else
        {
            selectedFromAxieIndex += 1;
        }

        if (selectedFromAxieIndex == selectedToAxieIndex)
        {
            if (selectedFromAxieIndex + 1 >= axieList.Count) {
                selectedFromAxieIndex = 0;
            }
            else {
                selectedFromAxieIndex += 1;
            }
        }

        selectedFromAxie = axieList[selectedFromAxieIndex];
        RefreshFromAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Steps the target back with wrap-around and skips the source's index once, mirroring
    /// PrevFromAxie.
    /// </summary>
    public void PrevToAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (selectedToAxieIndex - 1 < 0)
        {
            selectedToAxieIndex = axieList.Count - 1;
        }
        else
        {
            selectedToAxieIndex -= 1;
        }

        if (selectedToAxieIndex == selectedFromAxieIndex)
        {
            if (selectedToAxieIndex - 1 < 0) {
                selectedToAxieIndex = axieList.Count - 1;
            }
            else {
                selectedToAxieIndex -= 1;
            }
        }

        selectedToAxie = axieList[selectedToAxieIndex];
        RefreshToAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Steps the target forward with wrap-around and skips the source's index once.
    /// </summary>
    public void NextToAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (selectedToAxieIndex + 1 >= axieList.Count)
        {
            selectedToAxieIndex = 0;
        }
        else
        {
            selectedToAxieIndex += 1;
        }

        if (selectedToAxieIndex == selectedFromAxieIndex)
        {
            if (selectedToAxieIndex + 1 >= axieList.Count) {
                selectedToAxieIndex = 0;
            }
            else {
                selectedToAxieIndex += 1;
            }
        }

        selectedToAxie = axieList[selectedToAxieIndex];
        RefreshToAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    public void TransferExp()
    {
        var busyTarget = EnsureTransfuseBusyTarget();
        // When the lobby refuses to begin the request, nothing is recorded or sent and the pending
        // fields keep their values.
        if (!lobbyController.TryBeginInlineRequest(TransfusionRequestKey, busyTarget))
        {
            return;
        }

        var selectedTransCrystal = transCrystalList[selectedTransCrystalIndex];
        pendingFromAxie = selectedFromAxie;
        pendingToAxie = selectedToAxie;
        pendingTransCrystal = selectedTransCrystal;
        // The spirit stone delta is computed again from the current grades and tiers, using the
        // same call as the panel, so the callback can apply the cost or refund locally.
        pendingSpiritStoneDelta = AxieDatabaseHelper.GetDeltaSpiritStone(
            selectedFromAxie.spiritGrade,
            selectedToAxie.spiritGrade,
            selectedFromAxie.tier,
            selectedToAxie.tier);
        pendingFromAxieLevel = selectedFromAxie.level;
        pendingToAxieLevel = selectedToAxie.level;

        var req = new TransferExpRequest();
        req.data = new TransferExpRequestData()
        {
            accountWalletId = AxieSessionHelper.GetAccountWallet().id,
            fromAxieId = pendingFromAxie.id,
            toAxieId = pendingToAxie.id,
            itemBaseId = selectedTransCrystal.id
        };

        // Both effects stay visible until the response callback turns them off.
        fromAxieTransfuseEffect.SetActive(true);
        toAxieTransfuseEffect.SetActive(true);
        // The callback takes no arguments. It reads the result from
        // APIHelper.instance.transferExpResponse.
        APIHelper.TransferExp(req, CheckTransferExpResponseAndSaveExtData);
    }

    /// <summary>
    /// Handles the transfer result. It clears the effects in both cases, and on a resultCode of "0"
    /// it applies the server's axie data and local item changes, fills and shows the obtained
    /// panel, and refreshes this screen and the lobby.
    /// </summary>
    public void CheckTransferExpResponseAndSaveExtData()
    {
        fromAxieTransfuseEffect.SetActive(false);
        toAxieTransfuseEffect.SetActive(false);

        // A null response goes to the error branch, where the null-conditional access passes a
        // null message to the error panel.
        if (APIHelper.instance.transferExpResponse != null && APIHelper.instance.transferExpResponse.resultCode.Equals("0"))
        {
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("TRANSFUSED");

            var fromAxieExtData = APIHelper.instance.transferExpResponse.data.fromAxieExtData;
            // The session entries for both axies are replaced with the data the server returned.
            AxieSessionHelper.UpdateAxieInList(fromAxieExtData);
            var toAxieExtData = APIHelper.instance.transferExpResponse.data.toAxieExtData;
            AxieSessionHelper.UpdateAxieInList(toAxieExtData);

            // Local counts are adjusted instead of reloaded: one crystal is removed, and spirit
            // stones are taken or refunded by the delta saved when the request was sent. The
            // refund call takes the enum's name as a string.
            AxieSessionHelper.ReduceAccountItemQuantityByItemBase(pendingTransCrystal, 1);
            if (pendingSpiritStoneDelta > 0)
            {
                AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritStone, pendingSpiritStoneDelta);
            }
            else if (pendingSpiritStoneDelta < 0)
            {
                AxieSessionHelper.AddAccountItemQuantityByType(ItemBaseType.SpiritStone.ToString(), -pendingSpiritStoneDelta);
            }

            // The old level comes from the copy taken before the request and the new level from
            // the response. For example, 12 and 5 give "Lv 12 >> 5".
            var fromAxieLvObtained = "Lv " + pendingFromAxieLevel + " >> " + fromAxieExtData.level;
            var toAxieLvObtained = "Lv " + pendingToAxieLevel + " >> " + toAxieExtData.level;
            obtainedController.SetAxieLevelObtained(pendingFromAxie, fromAxieLvObtained);
            obtainedController.SetAxieLevelObtained(pendingToAxie, toAxieLvObtained);

            if (APIHelper.instance.transferExpResponse.data.obtainedItems != null &&
                APIHelper.instance.transferExpResponse.data.obtainedItems.Count > 0)
            {
                var obtainedItems = APIHelper.instance.transferExpResponse.data.obtainedItems;
                // Every returned item is added to the account, but only non-null entries with a
                // quantity above 0 are listed on the obtained panel.
                AxieSessionHelper.AddAccountItemQuantity(obtainedItems);
                for (int i = 0; i < obtainedItems.Count; i++)
                {
                    var obtainedItem = obtainedItems[i];
                    if (obtainedItem == null || obtainedItem.quantity <= 0)
                    {
                        continue;
                    }

                    obtainedController.SetItemsObtained(obtainedItem.ItemBase, obtainedItem.quantity);
                }
            }

            obtainedController.DisplayObtainedPanel();
            lobbyController.EndInlineRequest(TransfusionRequestKey);
            // Refreshing after the request ends recomputes the crystal choice, the spirit stone
            // line and the button from the new levels and counts.
            RefreshRequiredTransCrystal();
            RefreshTransfusionPanel();
            lobbyController.RefreshAxieData();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
            lobbyController.MarkDirty(LobbyUiScope.Forge);
        }
        else
        {
            lobbyController.EndInlineRequest(TransfusionRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.transferExpResponse?.resultMessage);
        }

        // The pending copy is cleared after both success and failure.
        pendingFromAxie = null;
        pendingToAxie = null;
        pendingTransCrystal = null;
        pendingSpiritStoneDelta = 0;
        pendingFromAxieLevel = 0;
        pendingToAxieLevel = 0;
    }

    // --- PART TRANSFUSION PANEL --- //

    public void DisplayTransfusion()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(transfusionPanel);
    }

    /// <summary>
    /// Plays the click sound. HideTransfusion closes the panel without any sound.
    /// </summary>
    public void CloseTransfusion()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideTransfusion();
    }

    public void HideTransfusion()
    {
        LobbyUiTransitionUtility.Hide(transfusionPanel);
    }
}
