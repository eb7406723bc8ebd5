/*
 * Runs the lobby inventory screen. It builds a filtered list of the account's items, shows that
 * list in a virtualized grid, fills a details panel and action buttons for the selected item, and
 * sends open, use, upgrade, salvage and unequip requests. Items flow from the session through
 * InitializeAccountItemList into accountItemList, then through the current filter into
 * displayedAccountItemList, which the grid reads cell by cell through BindInventoryCell. Every
 * mutation shares one inline-request key on the lobby controller, and the pending fields carry the
 * request's item and quantity to its callback. Each callback reads its response from
 * APIHelper.instance, applies it to the session, refreshes lobby UI scopes and ends the inline
 * request.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

/// <summary>
/// A MonoBehaviour wired up through serialized references. Selection state lives in
/// selectedAccountItemRef and selectedItemBaseRef, and every button handler reads it, so an item
/// must be selected through SelectItem before any action button can do anything meaningful.
/// </summary>
public class InventoryController : MonoBehaviour {

    /// <summary>
    /// Every mutation in this class passes this same key to TryBeginInlineRequest and
    /// EndInlineRequest. When TryBeginInlineRequest returns false, the handler returns without
    /// sending anything. Each success and failure path must end the key, or later inventory actions
    /// stay blocked.
    /// </summary>
    private const string InventoryMutationRequestKey = "inventory.mutation";
    /// <summary>
    /// The filter tab whose contents are chosen by ManaCore item type rather than by a category
    /// index match; see ShouldDisplayAccountItemForSelectedFilter.
    /// </summary>
    private const int ManaRuneFilterIndex = 6;

    public GameObject inventoryPanel;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public LabResearchController labResearchController;
    public PrimalForgeController primalForgeController;
    public TransfusionController transfusionController;
    public ForgeController forgeController;
    public ConfirmationController confirmationController;

    /// <summary>
    /// Holds the cells the grid has bound. BindInventoryCell adds each cell at most once, and
    /// RemoveAllNodes and InitializeAccountItemList reset the list to empty.
    /// </summary>
    public List<InventoryNodeController> inventoryNodeControllers;
    /// <summary>
    /// Holds every item that may appear in any tab: non-null, quantity above zero and category
    /// other than MetaCrystal. It is null between RemoveAllNodes and the next
    /// InitializeAccountItemList.
    /// </summary>
    public List<AccountItemObj> accountItemList;
    /// <summary>
    /// Holds the items shown under the current filter, followed by EXTRA_QUANTITY null entries.
    /// Grid cell indices map directly onto this list, and a null entry binds as an empty slot.
    /// </summary>
    private readonly List<AccountItemObj> displayedAccountItemList = new List<AccountItemObj>();
    private VirtualizedGridView inventoryGridView;
    /// <summary>
    /// Caps a single open-all request. Both the button label and the quantity sent are clamped to
    /// it: 730 chests give "Open 500" and a request for 500.
    /// </summary>
    public static int MAX_OPEN_QUANTITY = 500;
    /// <summary>
    /// Sets how many trailing null entries FilterListBasedOnIndex appends, so the grid always shows
    /// this many empty slots after the real items.
    /// </summary>
    public static int EXTRA_QUANTITY = 40;
    /// <summary>
    /// Caps how many ids SalvageAllItem joins into one request.
    /// </summary>
    public static int MAX_SALVAGE_QUANTITY = 100;

    public AccountItemObj selectedAccountItemRef;
    public ItemBaseObj selectedItemBaseRef;
    /// <summary>
    /// Holds the current filter tab; 0 shows every item. InitializeAccountItemList re-applies it,
    /// so the tab survives a rebuild.
    /// </summary>
    public int selectedIndex;

    public GameObject detailsPanel;
    public GameObject inventoryListContentRoot;
    public ScrollRect scrollRect;

    public Image itemBorder;
    public Image itemImage;
    public TextMeshProUGUI itemRankNameText;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemDescText;
    public TextMeshProUGUI itemQuantityText;

    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;
    public GameObject infoButtonRoot;

    public GameObject unequipButton;
    public GameObject useButton;
    public GameObject openButton;
    public GameObject openAllButton;
    public TextMeshProUGUI openAllText;
    public GameObject primalCoreButtons;
    public GameObject salvageAllButtons;
    public TextMeshProUGUI upgradeCostText;
    public GameObject upgradeButton;
    public CanvasGroup upgradeButtonGroup;
    public TextMeshProUGUI salvageGainText;
    public GameObject salvageButton;
    public CanvasGroup salvageButtonGroup;
    public TextMeshProUGUI salvageAllGainText;
    public TextMeshProUGUI salvageAllButtonText;
    public List<PrimalCoreObj> salvageAllList;

    /// <summary>
    /// These three fields are captured when a request is sent, so the callback acts on that
    /// request's item and quantity rather than on whatever is selected when the response arrives.
    /// </summary>
    public int pendingUseQuantity;
    public string pendingUseItemId;
    public AccountItemObj pendingUnequipItemRef;

    /// <summary>
    /// Focused and unfocused tab objects are indexed by filter tab. SelectFilterIndex loops over
    /// the focused array's length and indexes the unfocused array with the same index, so both
    /// arrays must be the same length.
    /// </summary>
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;
    public GameObject inventoryNodePrefab;

	/// <summary>
	/// Rebuilds the inventory UI only when the lobby has marked the Items scope dirty, then shows
	/// the panel. Finally it rebinds the visible cells so their data and highlight match the
	/// current selection.
	/// </summary>
	public void DisplayInventoryPanel()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		if (lobbyController.HasDirtyScope(LobbyUiScope.Items))
		{
			lobbyController.RefreshUi(LobbyUiScope.Items, true);
		}
		LobbyUiTransitionUtility.Show(inventoryPanel);
		RefreshVisibleInventoryNodes();
	}

    /// <summary>
    /// Plays the click sound, then takes the same hide path that other callers use without a sound.
    /// </summary>
    public void CloseInventoryPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
        HideInventoryPanel();
    }

    public void HideInventoryPanel()
    {
        LobbyUiTransitionUtility.Hide(inventoryPanel);
    }

    /// <summary>
    /// Clears first so the rebuild starts from an empty grid with no selection and no stale list.
    /// </summary>
    public void InitializeInventory()
    {
        RemoveAllNodes();
        InitializeAccountItemList();
    }

    /// <summary>
    /// Empties the grid and the displayed list, drops the selection and nulls accountItemList. A
    /// filter applied before reinitialising therefore shows only the empty padding slots.
    /// </summary>
    public void RemoveAllNodes()
    {
        GetInventoryGridView().ClearItems();
        displayedAccountItemList.Clear();
        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        accountItemList = null;
        inventoryNodeControllers = new List<InventoryNodeController>();
        detailsPanel.SetActive(false);
    }

    /// <summary>
    /// Copies the session's items into accountItemList, then applies the current filter. That also
    /// clears the selection and resets the grid's item count.
    /// </summary>
    public void InitializeAccountItemList()
    {
        List<AccountItemObj> res = AxieSessionHelper.GetAccountItemsList();
        accountItemList = new List<AccountItemObj>();
        inventoryNodeControllers = new List<InventoryNodeController>();

        for (int f = 0; f < res.Count; f++)
        {
            AccountItemObj aio = res[f];
            // Skips null entries and entries with zero or negative quantity, so used-up stacks
            // never reach any tab.
            if (aio == null || aio.quantity <= 0) continue;
            // Keeps MetaCrystal-category items out of the inventory list entirely, whatever the
            // selected tab.
            if (aio.ItemBase.category != "MetaCrystal")
            {
                accountItemList.Add(aio);
            }
        }
        SelectFilterIndex(selectedIndex);
    }

    /// <summary>
    /// Clears the selection before refreshing the visible cells so that IsSelectedItem returns
    /// false for every cell and no highlight remains, then hides the details panel.
    /// </summary>
    public void DeselectAllNodes()
    {
        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        RefreshVisibleInventoryNodes();
        HideDetails();
    }

    /// <summary>
    /// Scrolls the grid back to its first item.
    /// </summary>
    public void ForceScrollRectMax()
    {
        GetInventoryGridView().ScrollToStart();
    }

	/// <summary>
	/// Finds the VirtualizedGridView on the content root and adds one if none exists, caching the
	/// result. Initialize is called on every access, not only the first, passing the bind and clear
	/// callbacks and null for the fifth argument.
	/// </summary>
	private VirtualizedGridView GetInventoryGridView()
	{
		if (inventoryGridView == null)
		{
			inventoryGridView = inventoryListContentRoot.GetComponent<VirtualizedGridView>();
			if (inventoryGridView == null)
			{
				inventoryGridView = inventoryListContentRoot.AddComponent<VirtualizedGridView>();
			}
		}
		inventoryGridView.Initialize(
			scrollRect,
			inventoryListContentRoot,
			inventoryNodePrefab,
			BindInventoryCell,
			null,
			ClearInventoryCell
		);
		return inventoryGridView;
	}

	/// <summary>
	/// The grid calls this for each visible cell. An index outside the displayed list, or one of
	/// the padding slots, yields null, so the node shows an empty slot. The highlight is set from
	/// the id-based selection check.
	/// </summary>
	private void BindInventoryCell(GameObject cell, int index)
	{
		InventoryNodeController inventoryNodeController = cell.GetComponent<InventoryNodeController>();
		AccountItemObj accountItemObj = ((index >= 0 && index < displayedAccountItemList.Count) ? displayedAccountItemList[index] : null);
		inventoryNodeController.SetItem(this, accountItemObj);
		inventoryNodeController.SetSelected(IsSelectedItem(accountItemObj));
		// Records each bound cell once so inventoryNodeControllers does not grow as cells are
		// reused during scrolling.
		if (!inventoryNodeControllers.Contains(inventoryNodeController))
		{
			inventoryNodeControllers.Add(inventoryNodeController);
		}
	}

    /// <summary>
    /// Called when the grid releases a cell. It sets the node's item to null so a recycled cell
    /// shows no stale item.
    /// </summary>
    private void ClearInventoryCell(GameObject cell)
    {
        cell.GetComponent<InventoryNodeController>().SetItem(this, null);
    }



    /// <summary>
    /// Does nothing until GetInventoryGridView has created the grid, because there are no bound
    /// cells to refresh before then.
    /// </summary>
    private void RefreshVisibleInventoryNodes()
    {
        if (inventoryGridView != null)
        {
            inventoryGridView.RefreshAllVisibleCells();
        }
    }

    /// <summary>
    /// Compares by id rather than by reference, so another object carrying the selected item's id
    /// still counts as selected.
    /// </summary>
    private bool IsSelectedItem(AccountItemObj accountItem)
    {
        return accountItem != null && selectedAccountItemRef != null && accountItem.id.Equals(selectedAccountItemRef.id);
    }

	/// <summary>
	/// Looks up the Chest category's tab index and returns null if the category is unknown. It
	/// prefers the focused object when that tab is selected and the unfocused one otherwise, which
	/// is the one currently shown. If that slot is empty it falls back to the other array.
	/// </summary>
	public RectTransform GetGuidanceChestTabTarget()
	{
		int itemCategoryIndexByName = AxieDatabaseHelper.GetItemCategoryIndexByName(ItemCategory.Chest.ToString());
		if (itemCategoryIndexByName < 0)
		{
			return null;
		}
		GameObject gameObject = GetCategoryFilterObject(itemCategoryIndexByName, selectedIndex == itemCategoryIndexByName);
		if (gameObject == null)
		{
			gameObject = GetCategoryFilterObject(itemCategoryIndexByName, selectedIndex != itemCategoryIndexByName);
		}
		return GetRect(gameObject);
	}

	/// <summary>
	/// Returns true only when the Chest category exists and its index is the selected tab.
	/// </summary>
	public bool IsGuidanceChestTabSelected()
	{
		int itemCategoryIndexByName = AxieDatabaseHelper.GetItemCategoryIndexByName(ItemCategory.Chest.ToString());
		return itemCategoryIndexByName >= 0 && selectedIndex == itemCategoryIndexByName;
	}

	/// <summary>
	/// Finds the first displayed item that qualifies as a primal chest and scrolls the grid to it
	/// so its cell gets bound. It then searches the visible cells for one whose grid index and
	/// bound item id both match. The method returns null if no chest is listed or the cell is not
	/// visible after the scroll.
	/// </summary>
	public RectTransform GetGuidancePrimalChestItemTarget()
	{
		int displayIndex = -1;
		AccountItemObj targetItem = null;
		for (int i = 0; i < displayedAccountItemList.Count; i++)
		{
			AccountItemObj accountItemObj = displayedAccountItemList[i];
			if (IsGuidancePrimalChest(accountItemObj))
			{
				displayIndex = i;
				targetItem = accountItemObj;
				break;
			}
		}
		if (displayIndex < 0 || targetItem == null)
		{
			return null;
		}
		GetInventoryGridView().ScrollToIndex(displayIndex);
		InventoryNodeController targetNode = null;
		// The targetNode check keeps the first matching cell and ignores any later visits.
		GetInventoryGridView().ForEachVisibleCell(delegate(GameObject cell, int visibleIndex)
		{
			if (visibleIndex != displayIndex || targetNode != null)
			{
				return;
			}
			InventoryNodeController component = cell.GetComponent<InventoryNodeController>();
			if (component != null && component.accountItemRef != null && component.accountItemRef.id.Equals(targetItem.id))
			{
				targetNode = component;
			}
		});
		if (targetNode == null)
		{
			return null;
		}
		// Prefers the node's item slot rect and falls back to the node's own rect when no slot is
		// assigned.
		return GetRect((targetNode.itemSlot != null) ? targetNode.itemSlot : targetNode.gameObject);
	}

	/// <summary>
	/// Returns a rect only when the selected item is a qualifying primal chest, preferring the
	/// open-all button over the single open button. activeInHierarchy means a button under a hidden
	/// details panel is not returned.
	/// </summary>
	public RectTransform GetGuidanceOpenChestButtonTarget()
	{
		if (!IsGuidancePrimalChest(selectedAccountItemRef))
		{
			return null;
		}
		if (openAllButton != null && openAllButton.activeInHierarchy)
		{
			return GetRect(openAllButton);
		}
		if (openButton != null && openButton.activeInHierarchy)
		{
			return GetRect(openButton);
		}
		return null;
	}

	/// <summary>
	/// Picks the focused or unfocused tab array and returns null for a missing array or an
	/// out-of-range index instead of throwing.
	/// </summary>
	private GameObject GetCategoryFilterObject(int index, bool focused)
	{
		GameObject[] array = (focused ? filterCategoryFocusedObjects : filterCategoryUnfocusedObjects);
		if (array == null || index < 0 || index >= array.Length)
		{
			return null;
		}
		return array[index];
	}

	/// <summary>
	/// An item qualifies when it is present, has quantity above zero, has an item base, is not on
	/// sale and has a type containing "PrimalChest".
	/// </summary>
	private bool IsGuidancePrimalChest(AccountItemObj accountItem)
	{
		if (accountItem != null && accountItem.quantity > 0 && accountItem.ItemBase != null && !accountItem.IsOnSale() && !string.IsNullOrEmpty(accountItem.ItemBase.type))
		{
			return accountItem.ItemBase.type.Contains("PrimalChest");
		}
		return false;
	}

	/// <summary>
	/// Uses Unity's overloaded null check, so a destroyed object also returns null.
	/// </summary>
	private RectTransform GetRect(GameObject target)
	{
		if (!(target != null))
		{
			return null;
		}
		return target.GetComponent<RectTransform>();
	}

    /// <summary>
    /// Shows the action buttons for the item's type and category. The branches are tested in order,
    /// and the openable-type check comes first, so a chest in any category gets open buttons.
    /// Buttons a branch does not set keep their previous state.
    /// </summary>
    public void RefreshButton(AccountItemObj accountItem)
    {
        var itemType = accountItem.ItemBase.type;
        var itemCategory = accountItem.ItemBase.category;

		if (IsOpenableInventoryItemType(itemType))
		{
			openButton.SetActive(true);
			// Open-all appears only for stacks larger than one, and its label is clamped: quantity
			// 1 hides it, 3 gives "Open 3", and 600 gives "Open 500".
			if (accountItem.quantity > 1)
			{
				if (accountItem.quantity >= MAX_OPEN_QUANTITY)
				{
					openAllText.text = "Open " + MAX_OPEN_QUANTITY;
				}
				else
				{
					openAllText.text = "Open " + accountItem.quantity;
				}
				openAllButton.SetActive(true);
			}
			else
			{
				openAllButton.SetActive(false);
			}
			primalCoreButtons.SetActive(false);
			salvageAllButtons.SetActive(false);
			useButton.SetActive(false);
			unequipButton.SetActive(false);
		}
		else if (itemCategory.Equals(ItemCategory.Consumable.ToString()))
		{
			useButton.SetActive(true);
			openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);
            upgradeButton.SetActive(false);
            unequipButton.SetActive(false);
        }
        else if (itemCategory.Equals(ItemCategory.Material.ToString()))
        {
            // Morph scrolls get no action buttons.
            if (itemType.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                useButton.SetActive(false);
                openButton.SetActive(false);
                openAllButton.SetActive(false);
                primalCoreButtons.SetActive(false);
                salvageAllButtons.SetActive(false);
                upgradeButton.SetActive(false);
            }
            else if (itemType.EndsWith("Essence"))
            {
                useButton.SetActive(true);
                openButton.SetActive(false);
                openAllButton.SetActive(false);
                primalCoreButtons.SetActive(false);
                salvageAllButtons.SetActive(false);
                upgradeButton.SetActive(false);
            }
            else
            {
                // Reads metadata from selectedItemBaseRef rather than from accountItem, so
                // SelectItem must set the selection before calling this. Use appears when the
                // Feature metadata value is "Laboratory" or when any Parts metadata exists.
                ItemBaseMetadataObj feat = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Feature);
                if (feat != null && feat.value.Equals("Laboratory"))
                {
                    useButton.SetActive(true);
                }
                else
                {
                    ItemBaseMetadataObj parts = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Parts);
                    if (parts != null)
                    {
                        useButton.SetActive(true);
                    }
                    else
                    {
                        useButton.SetActive(false);
                    }
                }
                openButton.SetActive(false);
                openAllButton.SetActive(false);
                primalCoreButtons.SetActive(false);
                salvageAllButtons.SetActive(false);
                upgradeButton.SetActive(false);
            }
            unequipButton.SetActive(false);
        }
        else if (itemType.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            useButton.SetActive(false);
            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);
            // Shows Unequip only when the session reports that this crystal is in use.
            if (AxieSessionHelper.IsMetaCrystalBeingUsed(accountItem.id))
            {
                unequipButton.SetActive(true);
            }
            else
            {
                unequipButton.SetActive(false);
            }
        }
        else if (itemType.Equals(ItemBaseType.PrimalCore.ToString()))
        {
            useButton.SetActive(false);
            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(true);
            upgradeButton.SetActive(false);
            salvageButton.SetActive(false);
            if (AxieSessionHelper.IsPrimalCoreBeingUsed(accountItem.id))
            {
                unequipButton.SetActive(true);
            }
            else
            {
                unequipButton.SetActive(false);
            }
        }
        else if (itemType.Equals(ItemBaseType.ManaCore.ToString()))
        {
            useButton.SetActive(false);
            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(true);
            upgradeButton.SetActive(false);
            salvageButton.SetActive(false);
            if (AxieSessionHelper.IsManaCoreBeingUsed(accountItem.id))
            {
                unequipButton.SetActive(true);
            }
            else
            {
                unequipButton.SetActive(false);
            }
        }
        else
        {
            useButton.SetActive(false);
            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);
            unequipButton.SetActive(false);
        }
    }

    /// <summary>
    /// Asks for confirmation first; only a confirm runs RemoveEquip.
    /// </summary>
    public void AttemptRemoveEquip()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
        confirmationController.GetConfirmation("Unequip this from all Teams?", RemoveEquip, null);
    }

	/// <summary>
	/// Puts the unequip button into its busy state and returns without sending if another inventory
	/// request is running. It then captures the selected item so the callback marks that same item
	/// unequipped.
	/// </summary>
	public void RemoveEquip()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(unequipButton, "Removing...");
		if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, target))
		{
			return;
		}
		pendingUnequipItemRef = selectedAccountItemRef;
		GenericItemRequest genericItemRequest = new GenericItemRequest();
		GenericItemRequestData data = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id);
		genericItemRequest.data = data;
		APIHelper.RemoveEquip(genericItemRequest, CheckRemoveEquipResponseAndRefresh);
	}

    /// <summary>
    /// A response counts as success only when it is present and its resultCode is "0". On success
    /// the item list is reloaded from the server, and the inline request ends inside
    /// CheckRefreshAccountItemsAfterMutation; on failure it ends here.
    /// </summary>
    public void CheckRemoveEquipResponseAndRefresh()
    {
        if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.removeEquipResponse.data);
            // Applies the unequip locally before the reload, so team views change even if the
            // reload fails and falls back to a silent resync.
            LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);
            RefreshAccountItemsAfterMutation(
                LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Items
                | LobbyUiScope.Forge | LobbyUiScope.Season,
                () =>
                {
                    obtainedController.SetObtainedList(
                        APIHelper.instance.removeEquipResponse.data
                    );
                    obtainedController.SetTitle("REMOVED FROM TEAMS");
                    obtainedController.DisplayObtainedPanel();
                    pendingUnequipItemRef = null;
                }
            );
        }
        else
        {
            pendingUnequipItemRef = null;
			lobbyController.EndInlineRequest(InventoryMutationRequestKey);
			// Falls back to a generic message when no response arrived at all.
			lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse?.resultMessage ?? "Request failed");
        }
    }

	/// <summary>
	/// Sends a quantity of exactly one. The busy state goes on the open button for chest and
	/// loot-box types and on the use button for everything else.
	/// </summary>
	public void UseItem()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(GetPrimaryUseButtonRoot(), GetPrimaryUseBusyText());
		if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, target))
		{
			return;
		}
		pendingUseQuantity = 1;
		pendingUseItemId = selectedAccountItemRef.id;
		APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, pendingUseQuantity, CheckUseItemResponseAndRefresh);
	}

    /// <summary>
    /// Routes a Use click by item kind; only some kinds send a use request.
    /// </summary>
    public void UseConsumableItem()
    {

        if (selectedItemBaseRef.type.Equals("EnergyPack"))
        {
            // Traced through the branches with an energy factor of 5: a count of 0 or less shows
            // the full-energy error, 3 asks for confirmation before using, and 5 or more uses the
            // pack directly. The metadata factor is truncated to an integer.
            int dailyEnergy = AxieSessionHelper.GetAccountWallet().AccountStat.dailyEnergyCount;
            int energyFactor = (int)selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(
                ItemMetadataName.Energy
            ).factor;

            if (dailyEnergy <= 0)
            {
                lobbyController.DisplayErrorPanel("You have full energy");
                return;
            }
            else if (dailyEnergy < energyFactor)
            {
                MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
                confirmationController.GetConfirmation("Cannot go beyond Energy Cap.<br>Are you sure?", UseItem, null);
                return;
            }
            UseItem();
        }

        else if (selectedItemBaseRef.category.Equals(ItemCategory.Material.ToString()))
        {
            if (selectedItemBaseRef.type.EndsWith("Essence"))
            {
                forgeController.DisplayForgePanel();
                return;
            }
            else
            {
                ItemBaseMetadataObj feat = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Feature);
                if (feat != null && feat.value.Equals("Laboratory"))
                {
                    labResearchController.DisplayLabResearch();
                }
                ItemBaseMetadataObj parts = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Parts);
                if (parts != null)
                {
                    if (selectedItemBaseRef.type.Equals(ItemBaseType.TransCrystal.ToString()))
                    {
                        transfusionController.DisplayTransfusion();
                        return;
                    }
                }
            }
        }
        else
        {
            UseItem();
        }
    }

	/// <summary>
	/// Sends a single request for the whole stack, clamped to MAX_OPEN_QUANTITY: 730 chests send
	/// 500, and 12 send 12.
	/// </summary>
	public void UseAllItem()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(openAllButton, "Opening...");
		if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, target))
		{
			return;
		}
		pendingUseQuantity = ((selectedAccountItemRef.quantity >= MAX_OPEN_QUANTITY) ? MAX_OPEN_QUANTITY : selectedAccountItemRef.quantity);
		pendingUseItemId = selectedAccountItemRef.id;
		APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, pendingUseQuantity, CheckUseItemResponseAndRefresh);
	}

    /// <summary>
    /// Serves both UseItem and UseAllItem. Unlike the other callbacks, it adjusts the local
    /// quantity by pendingUseQuantity instead of reloading items from the server, then refreshes
    /// the UI and ends the inline request before showing the obtained panel.
    /// </summary>
    public void CheckUseItemResponseAndRefresh()
    {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(
                APIHelper.instance.useItemResponse.data
            );
            // The chest stat reads the current selection, while the quantity reduction on the next
            // line uses the id captured when the request was sent.
            UpdateUsedItemAccountStat(selectedAccountItemRef, pendingUseQuantity);
			AxieSessionHelper.ReduceAccountItemQuantityByAccountItemId(pendingUseItemId, pendingUseQuantity);
			lobbyController.RefreshUi(
				LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items
				| LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile
				| LobbyUiScope.Season
			);
			lobbyController.EndInlineRequest(InventoryMutationRequestKey);
			pendingUseItemId = null;
            obtainedController.SetObtainedList(
                APIHelper.instance.useItemResponse.data
            );
            obtainedController.DisplayObtainedPanel();
        }
        else
        {
            pendingUseItemId = null;
			lobbyController.EndInlineRequest(InventoryMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse?.resultMessage ?? "Request failed");
        }
    }

    /// <summary>
    /// Only PrimalChest types add to the opened-chest stat, by the quantity used; opening 500 adds
    /// 500.
    /// </summary>
    private void UpdateUsedItemAccountStat(AccountItemObj usedItem, int usedQuantity)
    {
        if (usedItem == null || usedItem.ItemBase == null || string.IsNullOrEmpty(usedItem.ItemBase.type))
        {
            return;
        }

		if (usedItem.ItemBase.type.Contains("PrimalChest"))
		{
			AxieSessionHelper.UpdatePrimalChestOpened(usedQuantity);
		}
    }

	/// <summary>
	/// Keeps no pending state; the callback reads everything it needs from the upgrade response.
	/// </summary>
	public void UpgradeItem()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(upgradeButtonGroup, "Upgrading...");
		if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, target))
		{
			return;
		}
		APIHelper.UpgradeItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, CheckUpgradeItemResponseAndRefresh);
	}

    /// <summary>
    /// On success, reloads items first and only then lists what was obtained. Primal and mana cores
    /// show their Grade metadata value, or an empty grade when none exists, and other items show
    /// their quantity. Nothing is shown when the obtained list is empty.
    /// </summary>
    public void CheckUpgradeItemResponseAndRefresh()
    {
        if (APIHelper.instance.upgradeItemResponse != null && APIHelper.instance.upgradeItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(
                APIHelper.instance.upgradeItemResponse.data
            );
            RefreshAccountItemsAfterMutation(
                LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Forge
                | LobbyUiScope.Season,
                () =>
                {
                    List<AccountItemObj> obtainedItems = APIHelper.instance.upgradeItemResponse.data.obtainedItems;
                    if (obtainedItems != null && obtainedItems.Count > 0)
                    {
                        obtainedController.ResetObtainedList();
                        for (int i = 0; i < obtainedItems.Count; i++)
                        {
                            ItemBaseObj obtainedItemBase = AxieDatabaseHelper.GetItemBaseById(obtainedItems[i].accountItemItemBaseId);
                            if (obtainedItemBase.type.Equals(ItemBaseType.PrimalCore.ToString()) || obtainedItemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
                            {
                                AccountItemMetadataObj gradeMeta = obtainedItems[i].ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
                                if (gradeMeta != null)
                                {
                                    obtainedController.SetEquipObtained(obtainedItemBase, gradeMeta.value);
                                }
                                else
                                {
                                    obtainedController.SetEquipObtained(obtainedItemBase, "");
                                }
                            }
                            else
                            {
                                obtainedController.SetItemsObtained(obtainedItemBase, obtainedItems[i].quantity);
                            }
                        }
                        obtainedController.DisplayObtainedPanel();
                    }
                }
            );
        }
        else
        {
			lobbyController.EndInlineRequest(InventoryMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.upgradeItemResponse?.resultMessage ?? "Request failed");
        }
    }

    /// <summary>
    /// Asks for confirmation before salvaging the selected item.
    /// </summary>
    public void InitiateSalvageItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
        confirmationController.GetConfirmation(SalvageItem, null);
    }

    /// <summary>
    /// Asks for confirmation before salvaging all cores at the selected item's rank.
    /// </summary>
    public void InitiateSalvageAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
        confirmationController.GetConfirmation(SalvageAllItem, null);
    }

	/// <summary>
	/// Sends only the selected item's id, and reuses the callback that SalvageAllItem uses.
	/// </summary>
	public void SalvageItem()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(salvageButtonGroup, "Salvaging...");
		if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, target))
		{
			return;
		}
		APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, CheckSalvageItemResponseAndRefresh);
	}

    /// <summary>
    /// Joins the ids of raw cores at the selected item's rank into one comma-separated string. It
    /// takes mana cores when the selection is a ManaCore and primal cores otherwise. Three cores
    /// give "a,b,c", 150 cores send only the first 100, and none sends an empty string.
    /// </summary>
    public void SalvageAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(salvageAllButtons, "Salvaging...", salvageAllButtonText);
		if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, target))
		{
			return;
		}
		string itemIds = "";
        if (selectedAccountItemRef.ItemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
        {
            List<ManaCoreObj> raw = AxieSessionHelper.GetRawManaCoresByRarity(selectedAccountItemRef.ItemBase.rank);
            for (int i = 0; i < raw.Count; i++)
            {
                if (i >= MAX_SALVAGE_QUANTITY) break;
                if (i > 0)
                {
                    itemIds += ",";
                }
                itemIds += raw[i].accountItemObj.id;
            }
        }
        else
        {
            List<PrimalCoreObj> raw = AxieSessionHelper.GetRawPrimalCoresByRarity(selectedAccountItemRef.ItemBase.rank);
            for (int i = 0; i < raw.Count; i++)
            {
                if (i >= MAX_SALVAGE_QUANTITY) break;
                if (i > 0)
                {
                    itemIds += ",";
                }
                itemIds += raw[i].accountItemObj.id;
            }
        }
        APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, itemIds, CheckSalvageItemResponseAndRefresh);
    }

    /// <summary>
    /// Shared by single and bulk salvage. Obtained cores are listed with an empty grade, and other
    /// items with their quantity.
    /// </summary>
    public void CheckSalvageItemResponseAndRefresh()
    {
        if (APIHelper.instance.salvageItemResponse != null && APIHelper.instance.salvageItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(
                APIHelper.instance.salvageItemResponse.data
            );
            RefreshAccountItemsAfterMutation(
                LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Forge
                | LobbyUiScope.Season,
                () =>
                {
                    List<AccountItemObj> obtainedItems = APIHelper.instance.salvageItemResponse.data.obtainedItems;
                    if (obtainedItems != null && obtainedItems.Count > 0)
                    {
                        obtainedController.ResetObtainedList();
                        for (int i = 0; i < obtainedItems.Count; i++)
                        {
                            ItemBaseObj obtainedItemBase = AxieDatabaseHelper.GetItemBaseById(obtainedItems[i].accountItemItemBaseId);
                            if (obtainedItemBase.type.Equals(ItemBaseType.PrimalCore.ToString()) || obtainedItemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
                            {
                                obtainedController.SetEquipObtained(obtainedItemBase, "");
                            }
                            else
                            {
                                obtainedController.SetItemsObtained(obtainedItemBase, obtainedItems[i].quantity);
                            }
                        }
                        obtainedController.DisplayObtainedPanel();
                    }
                }
            );
        }
        else
        {
			lobbyController.EndInlineRequest(InventoryMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.salvageItemResponse?.resultMessage ?? "Request failed");
        }
    }

    /// <summary>
    /// Reloads the account's items from the server, then passes the scope and continuation to
    /// CheckRefreshAccountItemsAfterMutation.
    /// </summary>
    private void RefreshAccountItemsAfterMutation(
        LobbyUiScope scope,
        System.Action onComplete
    )
    {
        APIHelper.GetAccountItems(
            AxieSessionHelper.GetAccountWallet().id,
            () => CheckRefreshAccountItemsAfterMutation(scope, onComplete)
        );
    }

    /// <summary>
    /// Matches the busy label to the button that GetPrimaryUseButtonRoot returns.
    /// </summary>
    private string GetPrimaryUseBusyText()
    {
        if (IsPrimaryUseOpenAction())
        {
            return "Opening...";
        }

        return "Using...";
    }

    private GameObject GetPrimaryUseButtonRoot()
    {
        if (IsPrimaryUseOpenAction())
        {
            return openButton;
        }

        return useButton;
    }

    /// <summary>
    /// Returns false when nothing is selected or the type is empty, so UseItem falls back to the
    /// use button.
    /// </summary>
    private bool IsPrimaryUseOpenAction()
    {
        if (selectedItemBaseRef == null || string.IsNullOrEmpty(selectedItemBaseRef.type))
        {
            return false;
        }

        return IsOpenableInventoryItemType(selectedItemBaseRef.type);
    }

    /// <summary>
    /// Matches by substring, so any type containing one of these four words counts as openable.
    /// </summary>
    private bool IsOpenableInventoryItemType(string type)
    {
        return !string.IsNullOrEmpty(type) &&
            (type.Contains("PrimalChest") ||
            type.Contains("MetaChest") ||
            type.Contains("ManaChest") ||
            type.Contains("LootBox"));
    }

	/// <summary>
	/// The reload is trusted only when both the wrapper and the inner response carry resultCode
	/// "0". In that case the session list is replaced, with an empty list if data is missing, and
	/// the scope refreshes at once. Otherwise the scope is marked dirty and a silent resync runs.
	/// </summary>
	private void CheckRefreshAccountItemsAfterMutation(
		LobbyUiScope scope,
		System.Action onComplete
	)
    {
        GetAccountItemsResponseWrapper wrapper = APIHelper.instance.getAccountItemsResponseWrapper;
        bool usedAuthoritativePayload = wrapper != null &&
            wrapper.resultCode == "0" &&
            wrapper.response != null &&
            wrapper.response.resultCode == "0";

        if (usedAuthoritativePayload)
        {
            AccountItemObjList accountItemList = wrapper.response.data != null
                ? wrapper.response.data.listAccountItems
                : null;
            AxieSessionHelper.SetAccountItemsList(
                accountItemList != null && accountItemList.items != null
                    ? accountItemList.items
                    : new List<AccountItemObj>()
            );
            lobbyController.RefreshUi(scope);
        }
        else
        {
            lobbyController.MarkDirty(scope);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        // Ends the inline request before onComplete, so the busy state clears before the obtained
        // panel opens.
        lobbyController.EndInlineRequest(InventoryMutationRequestKey);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Opens the info panel only when the selection has a non-empty info URL and the lobby has an
    /// info panel controller.
    /// </summary>
    public void DisplaySelectedItemInfo()
    {
        if (selectedItemBaseRef != null &&
            !string.IsNullOrEmpty(selectedItemBaseRef.infoUrl) &&
            lobbyController != null &&
            lobbyController.infoPanelController != null)
        {
            lobbyController.infoPanelController.DisplayInfoPanel(
                selectedItemBaseRef.infoUrl
            );
        }
    }

    /// <summary>
    /// Starts by clearing the old selection and hiding details, then fills the panel and buttons
    /// for the new item. A null item or item base leaves nothing selected and the panel hidden.
    /// </summary>
    public void SelectItem(AccountItemObj accountItem, ItemBaseObj itemBase)
    {
        DeselectAllNodes();
        if (accountItem != null && itemBase != null)
        {
            selectedAccountItemRef = accountItem;
            selectedItemBaseRef = itemBase;
            itemBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            // Primal and mana cores show their grade in the quantity label, but only when the
            // Grade metadata has a factor above zero; otherwise the label is blank.
            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()) ||
                itemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                AccountItemMetadataObj grade = accountItem.ItemMetadatas.GetMetadataByName(
                    ItemMetadataName.Grade.ToString()
                );
                if (grade != null && grade.factor > 0)
                {
                    itemQuantityText.text = grade.value;
                }
                else
                {
                    itemQuantityText.text = "";
                }
            }
            else
            {
                itemQuantityText.text = accountItem.quantity.ToString();
            }
            itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(itemBase.rank);
            itemImage.sprite = ResourceHelper.LoadItemSprite(
                selectedItemBaseRef.imageUrl
            );
            itemNameText.text = selectedItemBaseRef.name;
            itemDescText.text = selectedItemBaseRef.desc;
            RefreshInfoButton();

            // Hides every stat row first, so rows left over from the previous item stay hidden
            // unless this item fills them.
            for (int k = 0; k < statRoots.Length; k++)
            {
                statRoots[k].SetActive(false);
            }

            // Counts the effect rows so the enchant goes into the next slot: two effects fill
            // slots 0 and 1, and the enchant fills slot 2.
            int displayIndex = 0;
            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()))
            {
                PrimalCoreObj primalCore = new PrimalCoreObj();
                primalCore.ConvertFromAccountItem(accountItem);
                List<PrimalEffectBaseObj> effects = primalCore.GetPrimalEffectBases();
                for (int j = 0; j < effects.Count; j++)
                {
                    displayIndex++;
                    PrimalEffectBaseObj primalEffectBase = effects[j];
                    PrimalEffectType primalEffectType = primalEffectBase.GetEffectType();
                    statNameTexts[j].text = PrimalCoreDescHelper.GetPrimalCoreDesc(
                        primalEffectBase.GetEffectType()
                    );
                    statImages[j].sprite = ResourceHelper.LoadEffectSprite(
                        primalEffectType.ToString()
                    );
                    statValueTexts[j].text = string.Format(
                        PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType),
                        primalEffectBase.factor
                    );
                    statRoots[j].SetActive(true);
                }
                if (primalCore.primalEnchantBase != null && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
                {
                    PrimalEnchantBaseObj enchBase = primalCore.primalEnchantBase;
                    // Converts the enchant's type string into the enum by name for the name
                    // lookup; the sprite lookup uses the raw string.
                    PrimalEnchantType enchType = (PrimalEnchantType)System.Enum.Parse(typeof(PrimalEnchantType), enchBase.type);
                    statNameTexts[displayIndex].text = SkillDescHelper.GetEnchantTypeName(enchType);
                    statImages[displayIndex].sprite = ResourceHelper.LoadEnchantSprite(enchBase.type.ToString());
                    statValueTexts[displayIndex].text = string.Format("{0}", enchBase.factor);
                    statRoots[displayIndex].SetActive(true);
                }
            }
            else if (itemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                ManaCoreObj manaCore = new ManaCoreObj();
                manaCore.ConvertFromAccountItem(accountItem);
                List<ManaCoreEffectBaseObj> effects = manaCore.GetManaCoreEffectBases();
                // Mana-core effects stop at the number of stat rows.
                for (int j = 0; j < effects.Count && j < statRoots.Length; j++)
                {
                    ManaCoreEffectBaseObj mEffectBase = effects[j];
                    ManaCoreEffectType mEffectType = mEffectBase.GetEffectType();
                    statNameTexts[j].text = mEffectType.ToString();
                    statImages[j].sprite = ResourceHelper.LoadEffectSprite(mEffectType.ToString());
                    statValueTexts[j].text = ManaCoreDescHelper.FormatTier(mEffectBase);
                    statRoots[j].SetActive(true);
                }
            }
            else if (itemBase.type.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                ItemBaseMetadataObj[] itemBaseMetadataObjs = itemBase.metadatas.items;
                for (int k = 0; k < itemBaseMetadataObjs.Length; k++)
                {
                    ItemBaseMetadataObj itemBaseMetadataObj = itemBaseMetadataObjs[k];
                    // The Part row shows the account item's own part name and image when it
                    // carries Part metadata, and otherwise the item base's value.
                    if (itemBaseMetadataObj.name.Equals(ItemMetadataName.Part.ToString()))
                    {
                        AccountItemMetadataObj accountItemMetadataObj = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
                        statValueTexts[k].text = itemBaseMetadataObj.value;
                        if (accountItemMetadataObj != null)
                        {
                            PartBase pb = AxieDatabaseHelper.GetPartBase(accountItemMetadataObj.value);
                            statValueTexts[k].text = pb.partName;
                            statImages[k].sprite = pb.image;
                        }
                    }
                    else
                    {
                        statImages[k].sprite = ResourceHelper.LoadStatSprite(
                            itemBaseMetadataObj.imageUrl
                        );
                        statNameTexts[k].text = itemBaseMetadataObj.name;
                        statValueTexts[k].text = itemBaseMetadataObj.value;
                    }
                    statRoots[k].SetActive(true);
                }
            }
            else
            {
                // Other items show one stat row per item-base metadata entry, in order.
                ItemBaseMetadataObj[] itemBaseMetadataObjs = itemBase.metadatas.items;
                for (int k = 0; k < itemBaseMetadataObjs.Length; k++)
                {
                    ItemBaseMetadataObj itemBaseMetadataObj = itemBaseMetadataObjs[k];
                    statImages[k].sprite = ResourceHelper.LoadStatSprite(
                        itemBaseMetadataObj.imageUrl
                    );
                    statNameTexts[k].text = itemBaseMetadataObj.name;
                    statValueTexts[k].text = itemBaseMetadataObj.value;
                    statRoots[k].SetActive(true);
                }
            }
            // Runs after the selection fields are set, because RefreshButton reads
            // selectedItemBaseRef.
            RefreshButton(accountItem);
            detailsPanel.SetActive(true);
            // Runs after the panel is active so the layout is measured with the text just
            // assigned.
            ForceContentCalculate();
            RefreshVisibleInventoryNodes();
        }
        else
        {
            RefreshVisibleInventoryNodes();
            HideDetails();
        }
    }

    /// <summary>
    /// Hides the info button together with the panel so it does not stay visible with no selection.
    /// </summary>
    public void HideDetails()
    {
        if (infoButtonRoot != null)
        {
            infoButtonRoot.SetActive(false);
        }

        detailsPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the info button only when the selection has a non-empty info URL; does nothing when no
    /// button root is assigned.
    /// </summary>
    public void RefreshInfoButton()
    {
        if (infoButtonRoot != null)
        {
            bool shouldShow = selectedItemBaseRef != null &&
                !string.IsNullOrEmpty(selectedItemBaseRef.infoUrl);
            infoButtonRoot.SetActive(shouldShow);
        }
    }

    /// <summary>
    /// Turns the layout group off, forces a canvas update, and runs the horizontal layout on the
    /// size fitter and then the group before turning the group back on. This lets the sizes reflect
    /// this frame's text.
    /// </summary>
    public void ForceContentCalculate()
    {
        layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        layoutGroup.SetLayoutHorizontal();
        layoutGroup.enabled = true;
    }

    /// <summary>
    /// Sets selectedIndex before filtering because the filter reads it. It then shows the focused
    /// object for the chosen tab and the unfocused object for every other tab.
    /// </summary>
    public void SelectFilterIndex(int index)
    {
        selectedIndex = index;
        DeselectAllNodes();
        FilterListBasedOnIndex();
        for (int i = 0; i < filterCategoryFocusedObjects.Length; i++)
        {
            if (index == i)
            {
                filterCategoryFocusedObjects[i].SetActive(true);
                filterCategoryUnfocusedObjects[i].SetActive(false);
            }
            else
            {
                filterCategoryFocusedObjects[i].SetActive(false);
                filterCategoryUnfocusedObjects[i].SetActive(true);
            }
        }
    }

	/// <summary>
	/// Opens the primal forge on the selected item.
	/// </summary>
	public void DisplayForgeItem()
	{
		primalForgeController.DisplayDirectPrimal(selectedAccountItemRef);
	}

    /// <summary>
    /// Rebuilds the displayed list from accountItemList, appends EXTRA_QUANTITY empty slots, clears
    /// the selection and resizes the grid. Seven matching items give 47 cells.
    /// </summary>
    public void FilterListBasedOnIndex()
    {
        displayedAccountItemList.Clear();
        if (accountItemList != null)
        {
            for (int i = 0; i < accountItemList.Count; i++)
            {
                AccountItemObj accountItem = accountItemList[i];
                if (ShouldDisplayAccountItemForSelectedFilter(accountItem))
                {
                    displayedAccountItemList.Add(accountItem);
                }
            }
        }

        for (int i = 0; i < EXTRA_QUANTITY; i++)
        {
            displayedAccountItemList.Add(null);
        }

        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        GetInventoryGridView().SetItemCount(displayedAccountItemList.Count);
    }

    /// <summary>
    /// Tab 0 shows every item. The mana rune tab shows ManaCore items regardless of category, and
    /// any other tab needs a category index match. The PrimalCore tab also drops ManaCore items, so
    /// a ManaCore in that category appears only under tabs 0 and 6.
    /// </summary>
    private bool ShouldDisplayAccountItemForSelectedFilter(AccountItemObj accountItem)
    {
        if (accountItem == null || accountItem.ItemBase == null)
        {
            return false;
        }

        if (selectedIndex == 0)
        {
            return true;
        }

        if (selectedIndex == ManaRuneFilterIndex)
        {
            return IsManaRuneItem(accountItem);
        }

        if (AxieDatabaseHelper.GetItemCategoryIndexByName(accountItem.ItemBase.category) != selectedIndex)
        {
            return false;
        }

        int primalCoreIndex = AxieDatabaseHelper.GetItemCategoryIndexByName(ItemCategory.PrimalCore.ToString());
        if (selectedIndex == primalCoreIndex && IsManaRuneItem(accountItem))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches on an exact ManaCore type, unlike the substring checks used for chests.
    /// </summary>
    private bool IsManaRuneItem(AccountItemObj accountItem)
    {
        return accountItem != null &&
            accountItem.ItemBase != null &&
            !string.IsNullOrEmpty(accountItem.ItemBase.type) &&
            accountItem.ItemBase.type.Equals(ItemBaseType.ManaCore.ToString());
    }

}
