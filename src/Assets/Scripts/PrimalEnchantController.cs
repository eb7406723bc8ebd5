/*
 * Drives a panel for enchanting a primal core with prime crystals. DisplayDirectPrimal builds the
 * list of crystal tiers and preselects the highest tier the account holds enough of. It then
 * paints the core's stats, the selected crystal and one enchant node per enchant of that crystal's
 * type. Enchanting goes through a confirmation dialog, then a keyed inline lobby request, then an
 * asynchronous API call whose callback reads the response stored on APIHelper.instance. The
 * pending fields hold the crystal and core that were sent, so the callback deducts and reports
 * against them rather than against whatever is selected when the response arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class PrimalEnchantController : MonoBehaviour
{
    /// <summary>
    /// The same key is passed to TryBeginInlineRequest and to both EndInlineRequest calls, so begin
    /// and end refer to one request slot.
    /// </summary>
    private const string PrimalEnchantRequestKey = "primal-enchant.mutation";
    public GameObject rootPanel;
    public PrimalForgeController primalForgeController;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;
    public InfoPanelController infoPanelController;
    public Image primalCoreFrameImage;
    public Image primalCoreImage;
    public TextMeshProUGUI gradeText;
    public TextMeshProUGUI nameText;
    public List<Image> effectTypeImages;
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantFactorText;
    public GameObject enchantRoot;
    public TextMeshProUGUI primeCrystalNameText;
    public Image primeCrystalImage;
    public Image primeCrystalFrameImage;
    public CanvasGroup enchantButtonGroup;
    public TextMeshProUGUI primeCrystalQuantityText;
    public List<TextMeshProUGUI> primalCoreFactorTexts;
    public List<GameObject> primalCoreEffectRoots;
    public GameObject primalEnchantListContentRoot;
    public List<ItemBaseObj> primeCrystalBases;
    public List<PrimalEnchantBaseObj> primalEnchantBases;
    public List<PrimalEnchantNodeController> primalEnchantNodeControllers;
    /// <summary>
    /// Core shown in the panel. RefreshPrimalCore and AttemptEnchantItem dereference it without a
    /// null check, so DisplayDirectPrimal or RefreshDirectPrimal must set it first.
    /// </summary>
    public PrimalCoreObj primalCoreRef;
    public ItemBaseObj selectedPrimeCrystal;
    /// <summary>
    /// Index into primeCrystalBases. InitPrimeCrystals resets it, and PrevPrimeCrystal and
    /// NextPrimeCrystal wrap it so it stays within the list.
    /// </summary>
    public int primeCrystalIndex;
    public GameObject primalEnchantNodePrefab;
    /// <summary>
    /// Set in EnchantItem and cleared at the end of CheckEnchantItemResponseAndRefresh, on success
    /// and on failure alike.
    /// </summary>
    private ItemBaseObj pendingPrimeCrystalRef;
    private PrimalCoreObj pendingPrimalCoreRef;

    /// <summary>
    /// InitPrimeCrystals must run before InitializePrimalEnchant, because RefreshPrimeCrystal reads
    /// primeCrystalBases at primeCrystalIndex.
    /// </summary>
    public void DisplayDirectPrimal(PrimalCoreObj primalCoreRef)
    {
        this.primalCoreRef = primalCoreRef;
        InitPrimeCrystals();
        InitializePrimalEnchant();
        DisplayPanel();
    }

    /// <summary>
    /// Keeps the existing crystal list and selected index and redraws only for the new core.
    /// </summary>
    public void RefreshDirectPrimal(PrimalCoreObj primalCoreRef)
    {
        this.primalCoreRef = primalCoreRef;
        InitializePrimalEnchant();
        DisplayPanel();
    }

    public void DisplayPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        rootPanel.SetActive(true);
    }

    public void ClosePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HidePanel();
    }

    public void HidePanel()
    {
        rootPanel.SetActive(false);
    }

    /// <summary>
    /// Draws the core first, then the crystal. The crystal refresh also rebuilds the enchant nodes.
    /// </summary>
    public void InitializePrimalEnchant()
    {
        RefreshPrimalCore();
        RefreshPrimeCrystal();
    }

    public void RefreshPrimeCrystal()
    {
        if (primeCrystalBases != null && primeCrystalBases.Count > 0)
        {
            // Relies on primeCrystalIndex being in range, which the wrap logic and
            // InitPrimeCrystals ensure.
            selectedPrimeCrystal = primeCrystalBases[primeCrystalIndex];
            var qty = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(selectedPrimeCrystal.id);

            primeCrystalNameText.text = selectedPrimeCrystal.name;
            primeCrystalImage.sprite = ResourceHelper.LoadItemSprite(selectedPrimeCrystal.imageUrl);
            primeCrystalFrameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(selectedPrimeCrystal.rank);
            // Shows held over required, e.g. holding 3 with 5 required reads "3/5".
            primeCrystalQuantityText.text = qty.ToString() + "/" + PrimalEnchantHelper.GetEnchantCrystalRequired().ToString();

            // Continuing the example, 3 is less than 5, so the button is dimmed to alpha 0.5 and
            // made non-interactable.
            if (qty >= PrimalEnchantHelper.GetEnchantCrystalRequired())
            {
                this.enchantButtonGroup.alpha = 1;
                this.enchantButtonGroup.interactable = true;
            }
            else
            {
                this.enchantButtonGroup.alpha = .5f;
                this.enchantButtonGroup.interactable = false;
            }

        }
        else {
            // With no crystal tiers, the enchant button's alpha and interactable state are left as
            // they were.
            selectedPrimeCrystal = null;
        }

        RefreshPrimalEnchants();
    }

    /// <summary>
    /// Destroys the current nodes, then creates one node per non-null enchant base matching the
    /// selected crystal's type.
    /// </summary>
    public void RefreshPrimalEnchants() {
        RemoveAllNodes();

        // Calls Count without a null check, so it depends on InitPrimeCrystals having created the
        // list.
        if (primeCrystalBases.Count > 0) {
            // This local shadows the public field of the same name; the field is not updated here.
            var primalEnchantBases = AxieDatabaseHelper.GetPrimalEnchantBasesByKey(primeCrystalBases[primeCrystalIndex].type);

            if (primalEnchantBases.Count > 0 && primalEnchantNodePrefab != null) {
                // A new list is created only when nodes will be built; otherwise it stays null
                // from RemoveAllNodes.
                primalEnchantNodeControllers = new List<PrimalEnchantNodeController>();

                foreach (var primalEnchant in primalEnchantBases) {
                    if (primalEnchant == null)
                        continue;

                    // Each node is parented to the content root and placed at that root's position
                    // and rotation.
                    var newPrimalEnchant = Instantiate(primalEnchantNodePrefab,
                                                        primalEnchantListContentRoot.transform.position,
                                                        primalEnchantListContentRoot.transform.rotation,
                                                        primalEnchantListContentRoot.transform);
                    var primalEnchantController = newPrimalEnchant.GetComponent<PrimalEnchantNodeController>();

                    primalEnchantController.SetPrimalEnchant(primalEnchant);

                    primalEnchantNodeControllers.Add(primalEnchantController);
                }
            }
        }        
    }

    /// <summary>
    /// Adds the three crystal tiers in order, skipping any that are not found. It then scans from
    /// the last entry back to pick the highest tier the account can afford. Example: if tiers 1 and
    /// 2 meet the requirement but tier 3 does not, index 2 fails and index 1 is chosen. If none
    /// qualify, the index stays 0.
    /// </summary>
    public void InitPrimeCrystals()
    {
        var primeCrystal = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.PrimeCrystal.ToString());
        var primeCrystal2 = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.PrimeCrystal2.ToString());
        var primeCrystal3 = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.PrimeCrystal3.ToString());
        
        primeCrystalIndex = 0;

        primeCrystalBases = new List<ItemBaseObj>();

        if (primeCrystal != null)
            primeCrystalBases.Add(primeCrystal);

        if (primeCrystal2 != null)
            primeCrystalBases.Add(primeCrystal2);

        if (primeCrystal3 != null)
            primeCrystalBases.Add(primeCrystal3);
        
        if (primeCrystalBases.Count > 0)
        {
            for (int i = primeCrystalBases.Count - 1; i >= 0; i--)
            {
                var accountItemQty = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(primeCrystalBases[i].id);
                var primeCrystalQtyRequired = PrimalEnchantHelper.GetEnchantCrystalRequired();

                if (accountItemQty >= primeCrystalQtyRequired)
                {
                    this.primeCrystalIndex = i;
                    break;
                }
            }
        }
    }

    public void RefreshPrimalCore()
    {
        ItemBaseObj accItemBase = this.primalCoreRef.accountItemObj.ItemBase;
        PrimalCoreBaseObj primalCoreBase = this.primalCoreRef.primalCoreBase;
        List<PrimalEffectBaseObj> primalEffectBases = this.primalCoreRef.GetPrimalEffectBases();
        int grade = this.primalCoreRef.grade;

        //primal stats
        primalCoreFrameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(accItemBase.rank);
        primalCoreImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreBase.name);
        // Grade 3 shows "+3". A grade of 0 or below shows "0".
        gradeText.text = grade > 0 ? "+" + grade.ToString() : "0";

        // Reset and set the effect roots to false
        this.primalCoreEffectRoots.ForEach(delegate (GameObject effRoot)
        {
            effRoot.SetActive(false);
        });

        //effect bases
        for (int i = 0; i < primalEffectBases.Count; i++)
        {
            // The effect, factor-text and root lists are indexed in parallel, so the core's effect
            // count must not exceed their lengths.
            var effectBase = primalEffectBases[i];
            var effectType = effectBase.GetEffectType();

            effectTypeImages[i].sprite = ResourceHelper.LoadEffectSprite(effectType.ToString());
            primalCoreFactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(effectType), effectBase.factor);
            primalCoreEffectRoots[i].SetActive(true);
        }

        //enchant base
        enchantRoot.SetActive(false);
        // The enchant row appears only when an enchant base exists with a non-blank id.
        if (this.primalCoreRef.primalEnchantBase != null && this.primalCoreRef.primalEnchantBase.id.IsNotBlank())
        {
            enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(this.primalCoreRef.primalEnchantBase.type.ToString());
            enchantFactorText.text = string.Format("{0}", this.primalCoreRef.primalEnchantBase.factor);
            enchantRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Nulling the list after destroying its nodes makes a repeated call do nothing.
    /// </summary>
    public void RemoveAllNodes() {
        if (primalEnchantNodeControllers != null) {
            foreach (var primalEnchant in primalEnchantNodeControllers) {
                Destroy(primalEnchant.gameObject);
            }
            primalEnchantNodeControllers = null;
        }
    }

    /// <summary>
    /// An existing Enchant metadata entry changes only the prompt wording. Both prompts lead to
    /// EnchantItem on confirm.
    /// </summary>
    public void AttemptEnchantItem()
    {
        var currAccItemEnchant = this.primalCoreRef.accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString());

        if (currAccItemEnchant != null)
            InitiateReplaceEnchantItem();
        else
            InitiateEnchantItem();
    }

    public void InitiateEnchantItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("Consume Prime Crystal?", EnchantItem);
    }

    public void InitiateReplaceEnchantItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("Replace existing enchant?", EnchantItem);
    }

    /// <summary>
    /// Runs as the confirmation callback.
    /// </summary>
    public void EnchantItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        var busyState = LobbyBusyButtonUtility.Prepare(this.enchantButtonGroup, "Enchanting...");
        // If the request cannot begin under this key, nothing is sent.
        if (!this.lobbyController.TryBeginInlineRequest(PrimalEnchantRequestKey, busyState))
            return;

        // Snapshot taken before the call so the callback uses the crystal and core that were
        // actually submitted.
        this.pendingPrimeCrystalRef = this.selectedPrimeCrystal;
        this.pendingPrimalCoreRef = this.primalCoreRef;
        APIHelper.EnchantItem(AxieSessionHelper.GetAccountWallet().id, this.primalCoreRef.accountItemObj.id, this.selectedPrimeCrystal.id, CheckEnchantItemResponseAndRefresh);
    }

    /// <summary>
    /// Result code "0" counts as success. Any other code, or a null response, takes the error path.
    /// </summary>
    public void CheckEnchantItemResponseAndRefresh() {
        if (APIHelper.instance.enchantItemResponse != null && APIHelper.instance.enchantItemResponse.resultCode.Equals("0")) {
            var mutationData = APIHelper.instance.enchantItemResponse.data;
            // Applies the generic mutation data while leaving items aside. The obtained items are
            // handled just below.
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(mutationData);

            var accountItems = mutationData != null ? mutationData.obtainedItems : null;
            if (accountItems != null && accountItems.Count > 0)
            {
                // Only the first obtained item is stored and shown.
                var newAccountItem = accountItems[0];
                AxieSessionHelper.UpdateAccountItem(newAccountItem);
                obtainedController.ResetObtainedList();

                var newItemBase = AxieDatabaseHelper.GetItemBaseById(newAccountItem.accountItemItemBaseId);
                var currentAccountItemEnchant = newAccountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString());

                // Shows the enchant result when the metadata resolves to an enchant base.
                // Otherwise it falls back to showing the item as equipment.
                if (currentAccountItemEnchant != null) {
                    var enchantBase = AxieDatabaseHelper.GetPrimalEnchantBaseByEnchantMetadata(currentAccountItemEnchant);

                    if (enchantBase != null) {
                        obtainedController.SetEnchantObtained(enchantBase);
                        RefreshPrimalCore();
                    } else {
                        obtainedController.SetEquipObtained(newItemBase, "");
                    }
                } else {
                    obtainedController.SetEquipObtained(newItemBase, "");
                }

                obtainedController.SetTitle("Success");
                obtainedController.ActivateShine();
                obtainedController.DisplayObtainedPanel();
            }

            // Deducts the required crystal count locally from the snapshot tier, not from the tier
            // currently selected.
            if (this.pendingPrimeCrystalRef != null)
                AxieSessionHelper.ReduceAccountItemQuantityByItemBase(this.pendingPrimeCrystalRef, PrimalEnchantHelper.GetEnchantCrystalRequired());
            // Hands the enchanted account item to the forge controller before the forge is
            // reinitialized below.
            if (this.pendingPrimalCoreRef != null && this.pendingPrimalCoreRef.accountItemObj != null)
                this.primalForgeController.upgradedAccountItemRef = this.pendingPrimalCoreRef.accountItemObj;

            // The request is ended before the panel, forge and lobby refreshes run.
            this.lobbyController.EndInlineRequest(PrimalEnchantRequestKey, null);
            InitializePrimalEnchant();
            this.primalForgeController.InitializeForge();
            this.lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
            this.lobbyController.MarkDirty(LobbyUiScope.Forge);
        } else {
            // The error message falls back to fixed text when there is no response object.
            this.lobbyController.EndInlineRequest(PrimalEnchantRequestKey);
            this.lobbyController.DisplayErrorPanel(APIHelper.instance.enchantItemResponse != null ? APIHelper.instance.enchantItemResponse.resultMessage : "Enchant failed. Please try again.");
        }

        this.pendingPrimeCrystalRef = null;
        this.pendingPrimalCoreRef = null;
    }

    /// <summary>
    /// Moving back from index 0 wraps to the last tier. With an empty list the index is unchanged,
    /// and the refresh clears the selection.
    /// </summary>
    public void PrevPrimeCrystal()
    {
        if (primeCrystalBases.Count > 0)
        {
            primeCrystalIndex--;

            if (primeCrystalIndex < 0)
                primeCrystalIndex = primeCrystalBases.Count - 1;
        }
            
        RefreshPrimeCrystal();
    }

    /// <summary>
    /// Moving past the last tier wraps to index 0.
    /// </summary>
    public void NextPrimeCrystal()
    {
        if (primeCrystalBases.Count > 0)
        {
            primeCrystalIndex++;

            if (primeCrystalIndex >= primeCrystalBases.Count)
                primeCrystalIndex = 0;
        }

        RefreshPrimeCrystal();
    }

    public void DisplayEnchantInfoImage()
    {
        // Passes an image name to the info panel.
        infoPanelController.DisplayInfoPanel("PrimalEnchant.png");
    }
}
