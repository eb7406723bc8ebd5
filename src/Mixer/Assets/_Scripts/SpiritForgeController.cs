/*
 * Drives the spirit forge screen, where the player picks an axie from their list and crafts a
 * scroll from it. InitiateSpiritForge loads the list and picks the selected axie.
 * RefreshSpiritForgePanel then redraws the axie info, the craft costs and the per-part skill
 * nodes, in that order, and PrevAxie and NextAxie cycle the selection and redraw. CraftScroll
 * starts a guarded request through the lobby controller. Its callback applies the server result to
 * the local session: it records obtained items, deducts the costs computed by the last
 * RefreshCraftInfo and refreshes the lobby, with essenceRequiredList carrying the costs between
 * display and deduction.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpiritForgeController : MonoBehaviour
{
	/// <summary>
	/// The same key is passed to TryBeginInlineRequest and to both EndInlineRequest calls, which
	/// ties the start of a craft to its completion.
	/// </summary>
	private const string SpiritForgeMutationRequestKey = "spirit-forge.mutation";

	public GameObject spiritForgePanel;

	public EditTeamController editTeamController;

	public AxieLobbyController lobbyController;

	public ObtainedController obtainedController;

	public MarketplaceSellController marketplaceSellController;

	public AxieMixerController axieMixer;

	public Image axieClassImage;

	public Image axieBorderImage;

	public TextMeshProUGUI axieLevelText;

	public TextMeshProUGUI axieNameText;

	public TextMeshProUGUI axieSpiritGradeText;

	public GameObject skillPanel;

	public TextMeshProUGUI cresenceEssenceCountText;
	public GameObject cresenceEssenceCountRoot;

	public TextMeshProUGUI fieryEssenceCountText;
	public GameObject fieryEssenceCountRoot;

	public TextMeshProUGUI glacierEssenceCountText;
	public GameObject glacierEssenceCountRoot;

	public TextMeshProUGUI spiritScrollCountText;

	public TextMeshProUGUI shardCountText;

	public CanvasGroup craftButtonGroup;
	public TextMeshProUGUI craftButtonText;

	public GameObject skillPanelContentRoot;
	public GameObject skillContentRoot;

	public GameObject skillNodePrefab;

	public GameObject axieCraftEffect;

	/// <summary>
	/// Filled by RefreshCraftInfo and reused after a successful craft to deduct the same essence
	/// amounts that were displayed.
	/// </summary>
	public Dictionary<ItemBaseType, int> essenceRequiredList;

	public List<SpiritForgeSkillNodeController> spiritForgeSkillNodeControllers;

	public List<Axie> axieList;

	/// <summary>
	/// Index into axieList; InitiateSpiritForge resets it to 0 when the list no longer reaches it.
	/// </summary>
	public int selectedAxieIndex = 0;

	public Axie selectedAxie;

	public bool noRefresh;

    public void InitiateAndDisplaySpiritForge()
    {
		InitiateSpiritForge();
		DisplaySpiritForgePanel();
	}

	public void InitiateSpiritForge()
    {
		// A session setting decides whether starter axies appear in the forge list.
		if(AxieSessionHelper.GetShowStarterAxies())
        {
			axieList = AxieSessionHelper.GetAxieList();
		}
        else
        {
			axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
		}

		if (noRefresh)
        {
			noRefresh = false;
		}

		// The index is clamped before use: if the list shrank so the old index is past the end,
		// the selection returns to the first axie.
		if (axieList.Count <= selectedAxieIndex)
		{
			selectedAxieIndex = 0;
		}

		// With no axies nothing is selected or refreshed, so selectedAxie keeps its previous value
		// and the panel is left unchanged.
		if (axieList.Count == 0)
		{
			return;
		}

		selectedAxie = axieList[selectedAxieIndex];

		RefreshSpiritForgePanel();
	}

	public void DisplayAxieDetail()
    {
		editTeamController.OpenAxieDetailSingle(selectedAxie.id);
    }

	/// <summary>
	/// Destroys every node, nulls the list and hides the panel; it does nothing when the list is
	/// already null.
	/// </summary>
	public void RemoveAllNodes()
    {
		if(spiritForgeSkillNodeControllers != null)
        {
			foreach(var node in spiritForgeSkillNodeControllers)
            {
				Destroy(node.gameObject);
            }

			spiritForgeSkillNodeControllers = null;

			skillPanel.SetActive(false);
		}
    }

	public void RefreshSkillInfo()
    {
		skillPanel.SetActive(false);
		RemoveAllNodes();

		spiritForgeSkillNodeControllers = new List<SpiritForgeSkillNodeController>();

		// Each part gets a level 1 node that is always marked selected, and a level 2 node marked
		// selected only when the part's evoLevel is at least 2. A level whose part id has no base
		// gets no node. For example, a part at evoLevel 1 with both bases yields two nodes, and
		// the second is unselected.
		for (int i = 0; i < selectedAxie.parts.Length; i++)
        {
			var part = selectedAxie.parts[i];
			
			var partLevel1 = AxieDatabaseHelper.GetPartBase(SkillDescHelper.GetPartId(part.id, 1));

			if (partLevel1 != null)
			{
				var spiritForgeSkillNodeController = GameObject.Instantiate(skillNodePrefab, skillContentRoot.transform.position, skillContentRoot.transform.rotation, skillContentRoot.transform).GetComponent<SpiritForgeSkillNodeController>();

				spiritForgeSkillNodeController.SetSkill(this, partLevel1, 1, true);

				spiritForgeSkillNodeControllers.Add(spiritForgeSkillNodeController);
			}

			var partLevel2 = AxieDatabaseHelper.GetPartBase(SkillDescHelper.GetPartId(part.id, 2));

			if (partLevel2 != null)
			{
				bool selected = part.evoLevel >= 2;

				var spiritForgeSkillNodeController = GameObject.Instantiate(skillNodePrefab, skillContentRoot.transform.position, skillContentRoot.transform.rotation, skillContentRoot.transform).GetComponent<SpiritForgeSkillNodeController>();

				spiritForgeSkillNodeController.SetSkill(this, partLevel2, 2, selected);

				spiritForgeSkillNodeControllers.Add(spiritForgeSkillNodeController);
			}
        }

		// Layout is forced before the panel is shown so it appears at its final size.
		ForceContentReload();

		LobbyUiTransitionUtility.Show(skillPanel);
	}

	/// <summary>
	/// Computes and shows the costs, and enables the craft button only when the axie's spirit grade
	/// is above 0, it is not a starter axie, and every requirement is met. Only essences with a
	/// positive requirement are shown. The three roots are hidden first so that types missing from
	/// the new axie's list do not stay visible. For example, 3 owned fiery essence against 5
	/// required shows "3/5" and disables the button.
	/// </summary>
	public void RefreshCraftInfo()
    {
		var shardCount = AxieSessionHelper.GetAccountWallet().shardAmount;
		essenceRequiredList = AxieDatabaseHelper.GetScrollCraftEssenceListRequired(selectedAxie);
		var shardRequired = AxieDatabaseHelper.GetScrollCraftShardRequired();
		var spiritScrollRequired = AxieDatabaseHelper.GetScrollCraftSpiritScrollRequired();

		cresenceEssenceCountRoot.SetActive(false);
		fieryEssenceCountRoot.SetActive(false);
		glacierEssenceCountRoot.SetActive(false);

		bool disabled = false;

		foreach (var itemTypeKey in essenceRequiredList.Keys)
        {
			if(itemTypeKey.Equals(ItemBaseType.CresenceEssence))
            {
				int required = essenceRequiredList[itemTypeKey];

				if (required > 0)
				{
					int currentVal = AxieSessionHelper.GetAccountItemQuantityByType(itemTypeKey);
					cresenceEssenceCountText.text = currentVal.ToString() + "/" + required.ToString();
					cresenceEssenceCountRoot.SetActive(true);

					if (required > currentVal)
					{
						disabled = true;
					}
				}
			}
			else if (itemTypeKey.Equals(ItemBaseType.FieryEssence))
			{
				int required = essenceRequiredList[itemTypeKey];

				if (required > 0)
				{
					int currentVal = AxieSessionHelper.GetAccountItemQuantityByType(itemTypeKey);
					fieryEssenceCountText.text = currentVal.ToString() + "/" + required.ToString();
					fieryEssenceCountRoot.SetActive(true);

					if (required > currentVal)
					{
						disabled = true;
					}
				}
			}
			else if (itemTypeKey.Equals(ItemBaseType.GlacierEssence))
			{
				int required = essenceRequiredList[itemTypeKey];

				if (required > 0)
				{
					int currentVal = AxieSessionHelper.GetAccountItemQuantityByType(itemTypeKey);
					glacierEssenceCountText.text = currentVal.ToString() + "/" + required.ToString();
					glacierEssenceCountRoot.SetActive(true);

					if (required > currentVal)
					{
						disabled = true;
					}
				}
			}
		}

		shardCountText.text = shardCount.ToString() + "/" + shardRequired.ToString();

		if (shardRequired > shardCount)
        {
			disabled = true;
		}

		var spiritScrollCount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.SpiritScroll);
		spiritScrollCountText.text = spiritScrollCount.ToString() + "/" + spiritScrollRequired;

		if (spiritScrollRequired > spiritScrollCount)
		{
			disabled = true;
		}

		// Grade is checked before starter status, so a starter axie at grade 0 shows the grade
		// message.
		if (selectedAxie.spiritGrade > 0)
        {
			if (AxieDatabaseHelper.IsStarterAxie(selectedAxie.id))
			{
				craftButtonText.text = "Cannot use Starter Axie";
				craftButtonGroup.alpha = 0.8f;
				craftButtonGroup.interactable = false;
			}
			else
			{
				craftButtonText.text = "CRAFT";
				if (disabled)
				{
					craftButtonGroup.alpha = 0.8f;
					craftButtonGroup.interactable = false;
				}
				else
				{
					craftButtonGroup.alpha = 1f;
					craftButtonGroup.interactable = true;
				}
			}
		}
        else
        {
			craftButtonText.text = "Spirit Grade 1 Required";
			craftButtonGroup.alpha = 0.8f;
			craftButtonGroup.interactable = false;
		}
	}


	public void RefreshSpiritForgePanel()
    {
		// RefreshCraftInfo must run before a craft so essenceRequiredList matches the axie being
		// shown.
		RefreshAxieInfo();
		RefreshCraftInfo();
		RefreshSkillInfo();
    }

	public void RefreshAxieInfo()
    {
		axieMixer.axie = selectedAxie;
		axieMixer.InitiateMix();

		axieBorderImage.color = selectedAxie.axieBase.baseColor;
		axieClassImage.sprite = selectedAxie.axieBase.classSprite;
		axieNameText.text = selectedAxie.name;
		axieLevelText.text = selectedAxie.level.ToString();
		axieSpiritGradeText.text = selectedAxie.spiritGrade.ToString();
	}

	public void PrevAxie()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");

		// Wraps around: going back from index 0 selects the last axie, and NextAxie wraps from the
		// last axie to index 0.
		if (selectedAxieIndex - 1 < 0)
		{
			selectedAxieIndex = axieList.Count - 1;

		}
		else
		{
			selectedAxieIndex--;
		}

		selectedAxie = axieList[selectedAxieIndex];

		RefreshSpiritForgePanel();
	}

	public void NextAxie()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");

		if (selectedAxieIndex + 1 >= axieList.Count)
		{
			selectedAxieIndex = 0;

		}
		else
		{
			selectedAxieIndex++;
		}

		selectedAxie = axieList[selectedAxieIndex];

		RefreshSpiritForgePanel();
	}

	/// <summary>
	/// Sets the button's busy state and asks the lobby to start the request. If the lobby refuses,
	/// nothing is sent and the effect stays hidden; otherwise the effect stays on until the
	/// callback turns it off.
	/// </summary>
	public void CraftScroll()
    {
		GenericAxieRequest param = new GenericAxieRequest();

		param.data = new GenericAxieRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAxie.id);
		var busyTarget = LobbyBusyButtonUtility.Prepare(craftButtonGroup, "...", craftButtonText);
		if (!lobbyController.TryBeginInlineRequest(SpiritForgeMutationRequestKey, busyTarget))
		{
			return;
		}

		axieCraftEffect.SetActive(true);
		APIHelper.CraftScroll(param, CheckCraftScrollResponseAndAddAccountItem);
	}

	/// <summary>
	/// A response counts as a success only when it is non-null and its resultCode is "0". Morph
	/// scrolls are added as new account items only when they carry a Part metadata entry, and
	/// spirit dust raises existing quantities. Any other item type is neither displayed nor added.
	/// </summary>
	public void CheckCraftScrollResponseAndAddAccountItem()
    {
		axieCraftEffect.SetActive(false);
		if (APIHelper.instance.craftScrollResponse != null && APIHelper.instance.craftScrollResponse.resultCode.Equals("0"))
		{
			obtainedController.ResetObtainedList();

			if (APIHelper.instance.craftScrollResponse.data.obtainedItems.Count > 0)
            {
				foreach(var item in APIHelper.instance.craftScrollResponse.data.obtainedItems)
                {
					if(item.ItemBase.type.Equals(ItemBaseType.MorphScroll.ToString()))
                    {
						var metadata = item.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
						if (metadata != null)
						{
							var part = AxieDatabaseHelper.GetPartBase(metadata.value);

							obtainedController.SetItemsObtained(item.ItemBase, part.partName);

							List<AccountItemObj> obtainedItems = new List<AccountItemObj>();
							obtainedItems.Add(item);

							AxieSessionHelper.AddAccountItem(obtainedItems);
                        }
                    }
                    else if(item.ItemBase.type.Equals(ItemBaseType.SpiritDust.ToString()))
                    {
						obtainedController.SetItemsObtained(item.ItemBase, item.ItemBase.name);

						List<AccountItemObj> obtainedItems = new List<AccountItemObj>();
						obtainedItems.Add(item);

						AxieSessionHelper.AddAccountItemQuantity(obtainedItems);
					}
				}
            }


			//reduce account item
			foreach (var itemTypeKey in essenceRequiredList.Keys)
			{
				// Costs are deducted locally, using the essenceRequiredList built by the last
				// RefreshCraftInfo and the current database requirements, not amounts read from
				// the response.
				AxieSessionHelper.ReduceAccountItemQuantityByType(itemTypeKey, essenceRequiredList[itemTypeKey]);
			}

			var spiritScrollRequired = AxieDatabaseHelper.GetScrollCraftSpiritScrollRequired();
			if (spiritScrollRequired > 0)
			{
				AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritScroll, spiritScrollRequired);
			}

			var shardRequired = AxieDatabaseHelper.GetScrollCraftShardRequired();
			if (shardRequired > 0)
			{
				AxieSessionHelper.UpdateShardSpent(shardRequired);
			}

			obtainedController.SetTitle("SCROLL CRAFTED");

			obtainedController.DisplayObtainedPanel();

			// Redraws after the deductions so the counts and button state reflect the spent items;
			// the wider lobby refresh follows.
			RefreshSpiritForgePanel();

			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);

			// The request is ended on both branches, so the key is released after success and
			// after failure.
			lobbyController.EndInlineRequest(SpiritForgeMutationRequestKey, null);
		}
        else
        {
			lobbyController.EndInlineRequest(SpiritForgeMutationRequestKey, null);
			// A null response falls back to a generic message.
			lobbyController.DisplayErrorPanel(APIHelper.instance.craftScrollResponse?.resultMessage ?? "Request failed.", false);
		}
    }


	/// <summary>
	/// Forces a canvas update, then runs the layout input and fitter passes on the skill grid and
	/// on its panel. It finally switches both roots off and on, which makes Unity mark their
	/// layouts for rebuilding again.
	/// </summary>
	public void ForceContentReload()
    {
		Canvas.ForceUpdateCanvases();
		skillContentRoot.GetComponent<GridLayoutGroup>().CalculateLayoutInputVertical();
		skillContentRoot.GetComponent<GridLayoutGroup>().CalculateLayoutInputHorizontal();
		skillContentRoot.GetComponent<ContentSizeFitter>().SetLayoutVertical();
		skillContentRoot.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
		skillPanelContentRoot.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
		skillPanelContentRoot.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputHorizontal();
		skillPanelContentRoot.GetComponent<ContentSizeFitter>().SetLayoutVertical();
		skillPanelContentRoot.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();

		skillContentRoot.SetActive(false);
		skillContentRoot.SetActive(true);
		skillPanelContentRoot.SetActive(false);
		skillPanelContentRoot.SetActive(true);
	}

	public void DisplaySpiritForgePanel()
    {
		MasterAudio.PlaySoundAndForget("ButtonClick");

		// The forge scope is refreshed only when the lobby marks it dirty, and before the panel is
		// shown.
		if (lobbyController.HasDirtyScope(LobbyUiScope.Forge))
		{
			lobbyController.RefreshUi(LobbyUiScope.Forge, true);
		}

		LobbyUiTransitionUtility.Show(spiritForgePanel);
	}

	public void CloseSpiritForgePanel()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");

		HideSpiritForgePanel();
	}

	/// <summary>
	/// Unlike CloseSpiritForgePanel, this plays no click sound.
	/// </summary>
	public void HideSpiritForgePanel()
    {
		LobbyUiTransitionUtility.Hide(spiritForgePanel);
	}
}
