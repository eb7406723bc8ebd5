/*
 * Drives a panel where the player picks an axie from the session list, one of its six parts, and a
 * scroll item whose part type matches that part, then sends a request to morph the part with that
 * scroll. The fields axieIndex, partIndex and scrollIndex hold the current selection. Changing the
 * axie or part rebuilds the filtered scroll list before the scroll view is redrawn, while changing
 * the scroll only redraws. MorphPart copies the selection into pending fields before the API call,
 * and CheckMorphPartResponseAndRefresh uses those copies to update session data and then restores
 * the selection by id. A lobby inline-request key keeps morph requests from overlapping, and the
 * morph button's label shows whether the selected scroll can be applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

public class SpiritMorphController : MonoBehaviour
{
    public MorphExtractionController extractionController;
    /// <summary>
    /// The same string is passed to TryBeginInlineRequest and to both EndInlineRequest calls, so
    /// the request that was begun is the one that gets ended.
    /// </summary>
    private const string SpiritMorphRequestKey = "spirit-morph.mutation";
    //spirit panel
    public GameObject spiritMorphPanel;
    public AxieLobbyController lobbyController;
    public ConfirmationController confirmationController;
    public ObtainedController obtainedController;
    public GameObject axieMorphEffect;
    public Image scrollImage;
    public Image[] partImages;
    public TextMeshProUGUI[] partLevelTexts;
    public GameObject[] partSelectedRoots;
    public Image axieCharacterImage;
    public AxieMixerController axieMixer;
    public TextMeshProUGUI axieLevelText;
    public TextMeshProUGUI axieNameText;
    public GameObject skillScrollRoot;
    public TextMeshProUGUI skillLevelText;
    public TextMeshProUGUI skillNameText;
    public Image skillImage;
    public Image skillResourceRequirementImage;
    public TextMeshProUGUI skillResourceRequirementText;
    public GameObject skillRoot;
    public GameObject skillActiveRoot;
    public GameObject skillPassiveRoot;
    public GameObject skillTriggerRoot;
    public TextMeshProUGUI skillActiveDescText;
    public TextMeshProUGUI skillPassiveDescText;
    public TextMeshProUGUI skillTriggerDescText;
    public Image axieClassImage;
    public TextMeshProUGUI spiritGradeText;
    public Image axieBaseAffinityImage;
    public TextMeshProUGUI morphPartCountText;
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;
    public List<Image> partStage1GemImages;
    public List<Image> partStage2GemImages;
    public List<Image> partStage3GemImages;
    public List<GameObject> scrollOnRoots;
    public List<GameObject> scrollOffRoots;
    public List<GameObject> morphEffectRoots;
    public GameObject manageMorphRoot, scrollSelectionRoot, noScrollRoot, partStatRoot;
    public Image partImage;
    public TextMeshProUGUI partNameText;
    public TextMeshProUGUI scrollCountText;
    public Button morphButton;
    public CanvasGroup morphButtonGroup;
    public TextMeshProUGUI morphButtonText;
    /// <summary>
    /// axieList is replaced from the session on each initialize or reload. axieIndex indexes it,
    /// partIndex indexes axieList[axieIndex].parts, and scrollIndex indexes scrollList.
    /// </summary>
    public List<Axie> axieList;
    public List<AccountItemObj> scrollList;
    public int axieIndex;
    public int partIndex;
    public int scrollIndex;
    /// <summary>
    /// These copy the selection at request time, so the response handler acts on the axie and
    /// scroll that were sent even if the indices change while the call is pending.
    /// </summary>
    private Axie pendingMorphAxie;
    private AccountItemObj pendingMorphScroll;

    /// <summary>
    /// Prepares the inline busy target with a "..." label and dims it to 0.6 while busy. It can
    /// return null, and callers check for that.
    /// </summary>
    private InlineBusyTarget EnsureMorphBusyTarget()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(morphButtonGroup, "...", morphButtonText);
        if (busyTarget != null)
        {
            busyTarget.busyAlpha = 0.6f;
        }

        return busyTarget;
    }

    /// <summary>
    /// While a request is in flight, this only records the idle state to restore later and leaves
    /// the live button alone. Otherwise it writes the button directly and captures that as the idle
    /// state. The interactable flag controls both interactability and raycast blocking.
    /// </summary>
    private void ApplyMorphButtonState(string label, bool interactable, float alpha)
    {
        InlineBusyTarget busyTarget = EnsureMorphBusyTarget();
        if (busyTarget != null && busyTarget.isBusy)
        {
            busyTarget.SetIdleState(alpha, interactable, interactable, label, interactable);
            return;
        }

        if (morphButtonText != null)
        {
            morphButtonText.text = label;
        }

        if (morphButtonGroup != null)
        {
            morphButtonGroup.interactable = interactable;
            morphButtonGroup.alpha = alpha;
            morphButtonGroup.blocksRaycasts = interactable;
        }

        if (busyTarget != null)
        {
            busyTarget.CaptureCurrentIdleState(true, true, true);
        }
    }
    /// <summary>
    /// -1 means no morph is pending. The response handler checks this range before it writes to a
    /// part.
    /// </summary>
    private int pendingMorphPartIndex = -1;

    /// <summary>
    /// Expects at least one axie, because the calls below read axieList[0]. The order matters: the
    /// scroll list filter reads the axie and part indices, and the scroll display reads the
    /// filtered list.
    /// </summary>
    public void InitializeSpiritMorphAxies()
    {
        //Get Axie List
        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }

        axieIndex = 0;
	partIndex = 0;
        RefreshAxieDisplay();
	InitializeScrollList();
        RefreshScrollDisplay();
    }

    public void ReloadAxieFromSession()
    {
        // Saves the selected axie and part id before the list is replaced, so the same selection
        // can be found again even if the list order changes.
        Axie selectedAxie = axieList != null && axieIndex >= 0 && axieIndex < axieList.Count ? axieList[axieIndex] : null;
        string selectedPartId = selectedAxie != null && selectedAxie.parts != null && partIndex >= 0 && partIndex < selectedAxie.parts.Length
            ? selectedAxie.parts[partIndex].id
            : null;

        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }

        // With an empty list, the indices and displays are left as they were.
        if (axieList == null || axieList.Count == 0)
        {
            return;
        }

        // If the axie was at index 3 and now sits at index 1, FindIndex returns 1. If it is gone,
        // the old index is clamped instead: an index of 4 in a list that shrank to 3 becomes 2.
        int refreshedAxieIndex = selectedAxie != null
            ? axieList.FindIndex(axie => axie.id == selectedAxie.id)
            : -1;
        axieIndex = refreshedAxieIndex >= 0 ? refreshedAxieIndex : Mathf.Clamp(axieIndex, 0, axieList.Count - 1);

        Part[] refreshedParts = axieList[axieIndex].parts;
        int refreshedPartIndex = selectedPartId != null
            ? System.Array.FindIndex(refreshedParts, part => part.id == selectedPartId)
            : -1;
        // The part is matched by id in the same way, and the old part index is clamped when no
        // part matches.
        partIndex = refreshedPartIndex >= 0 ? refreshedPartIndex : Mathf.Clamp(partIndex, 0, refreshedParts.Length - 1);

        RefreshAxieDisplay();
	InitializeScrollList();
        RefreshScrollDisplay();
    }

    public void PrevAxie()
    {
	MasterAudio.PlaySoundAndForget("ButtonClick");
        axieIndex--;
        // Wraps around: stepping back from 0 goes to the last axie, and NextAxie wraps from the
        // end back to 0.
        if(axieIndex < 0){
            axieIndex = axieList.Count - 1;
        }
        RefreshAxieDisplay();
	InitializeScrollList();
        RefreshScrollDisplay();
    }

    public void NextAxie()
    {
	MasterAudio.PlaySoundAndForget("ButtonClick");
        axieIndex++;
        if(axieIndex >= axieList.Count){
            axieIndex = 0;
        }
        RefreshAxieDisplay();
	InitializeScrollList();
        RefreshScrollDisplay();
    }

    public void SelectPart(int selectedPartIndex)
    {
	MasterAudio.PlaySoundAndForget("ButtonClick");
	// There is no bounds check here. RefreshPartDisplay and the scroll filter index parts with
	// this value.
	partIndex = selectedPartIndex;
        RefreshPartDisplay();
	InitializeScrollList();
        RefreshScrollDisplay();
    }

    public void PrevScroll()
    {
	MasterAudio.PlaySoundAndForget("ButtonClick");
        scrollIndex--;
        // Wraps in the same way as axie navigation. With an empty scrollList this gives -1, which
        // is only read when the list is non-empty.
        if(scrollIndex < 0){
            scrollIndex = scrollList.Count - 1;
        }
        RefreshScrollDisplay();
    }

    public void NextScroll()
    {
	MasterAudio.PlaySoundAndForget("ButtonClick");
        scrollIndex++;
        if(scrollIndex >= scrollList.Count){
            scrollIndex = 0;
        }
        RefreshScrollDisplay();
    }

    /// <summary>
    /// Resets scrollIndex to 0. A scroll is kept only when its Part metadata resolves to a part
    /// base whose partType string equals the selected part's type, so the list changes whenever the
    /// axie or part changes.
    /// </summary>
    public void InitializeScrollList()
    {
	scrollIndex = 0;
	List<AccountItemObj> allScrollList = AxieSessionHelper.GetScrollList();
	scrollList = new List<AccountItemObj>();

	//current Part
	Part currentPart =  axieList[axieIndex].parts[partIndex];
	if(allScrollList.Count > 0){
	    //check the current part 
	    foreach (AccountItemObj item in allScrollList)
	    {
		string partIdByItem = item.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value;
		PartBase partBaseOnList = AxieDatabaseHelper.GetPartBase(partIdByItem);
		if(currentPart.type.Equals(partBaseOnList.partType.ToString())){
		    scrollList.Add(item);
		}
	    }
	}

    }

    /// <summary>
    /// The preview uses the skill of the scroll's part base at the current part's level. For
    /// example, a level 4 part shows the scroll's skill at Lv 4.
    /// </summary>
    public void RefreshScrollDisplay(){
	Axie axie = axieList[axieIndex];
	Part part = axie.parts[partIndex];
	int partLevel = part.level;
	
	if (scrollList != null && scrollList.Count > 0)
	{
            AccountItemObj selectedScroll = scrollList[scrollIndex];
            string partId = selectedScroll.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value;
            PartBase partBase = AxieDatabaseHelper.GetPartBase(partId);
            AxieSkillBase partSkillBase = AxieDatabaseHelper.GetAxieSkillBase(partBase, partLevel);

            if (partSkillBase != null)
            {
		string activeSkillDesc = partSkillBase.GetActiveSkillEffectDesc();
		string passiveSkillDesc = partSkillBase.GetPassiveSkillEffectDesc();
		string triggerSkillDesc = partSkillBase.GetTriggerSkillEffectDesc();

		// A description section is shown only when its text is non-empty and is not the literal
		// "None". Otherwise its root is hidden.
		if(activeSkillDesc.Length > 0 && (!activeSkillDesc.Equals("None"))){
		    skillActiveDescText.text = activeSkillDesc;
		    skillActiveRoot.SetActive(true);
		}else{
		    skillActiveRoot.SetActive(false);
		}

		if(passiveSkillDesc.Length > 0 && (!passiveSkillDesc.Equals("None"))){
		    skillPassiveDescText.text = passiveSkillDesc;
		    skillPassiveRoot.SetActive(true);
		}else{
		    skillPassiveRoot.SetActive(false);
		}

		if(triggerSkillDesc.Length > 0 && (!triggerSkillDesc.Equals("None"))){
		    skillTriggerDescText.text = triggerSkillDesc;
		    skillTriggerRoot.SetActive(true);
		}else{
		    skillTriggerRoot.SetActive(false);
		}
                

		//get skill requirement
		BoardModifier boardModifier = partSkillBase.GetSkillRequirement();
		int[] gemModifiers = boardModifier.gemModifiers;
		// Only the first positive cost is shown, checked in the order moon, star, sun for indices
		// 0, 1, 2. For example, {0, 2, 1} shows the star sprite with "2".
		if (gemModifiers[0] > 0)
		{
		    skillResourceRequirementImage.sprite = moonSprite;
		    skillResourceRequirementText.text = gemModifiers[0].ToString();
		    skillResourceRequirementImage.gameObject.SetActive(true);
		}
		else if (gemModifiers[1] > 0)
		{
		    skillResourceRequirementImage.sprite = starSprite;
		    skillResourceRequirementText.text = gemModifiers[1].ToString();
		    skillResourceRequirementImage.gameObject.SetActive(true);
		}
		else if (gemModifiers[2] > 0)
		{
		    skillResourceRequirementImage.sprite = sunSprite;
		    skillResourceRequirementText.text = gemModifiers[2].ToString();
		    skillResourceRequirementImage.gameObject.SetActive(true);
		}
		else
		{
		    skillResourceRequirementImage.gameObject.SetActive(false);
		    skillResourceRequirementText.text = "";
		}

		skillLevelText.text = "Lv " +  partLevel.ToString();
		skillNameText.text = partBase.partName;
		skillImage.sprite = partBase.image;
                LobbyUiTransitionUtility.Show(skillRoot);
            }else{
                LobbyUiTransitionUtility.Hide(skillRoot);
	    }

	    // These are filled even when no skill base is found, so the part name and image always
	    // match the selected scroll.
	    partImage.sprite = partBase.image;
	    partNameText.text = partBase.partName;

            //scroll item
            ItemBaseObj scrollBase = AxieDatabaseHelper.GetItemBaseByName(selectedScroll.ItemBase.name);
            // The scroll sprite is loaded from the image URL of the item base found by the
            // scroll's base name.
            scrollImage.sprite = ResourceHelper.LoadItemSprite(scrollBase.imageUrl);

            //Scroll Count
            scrollCountText.text = (scrollIndex+1)+"/"+scrollList.Count;   

	    if(!selectedScroll.IsOnSale()){
                //If Axie this part already morphed && it is replacing another morph, then allow morph
		bool isAlreadyMorphed = StringUtil.IsNotBlank(part.morphPartId);

                // Morph is allowed below the cap, or at the cap when this part is already morphed,
                // since replacing a morph does not raise the count. With a cap of 2 and a count of
                // 2, a morphed part gets MORPH and an unmorphed one gets MAXED. A cap of 0 or less
                // with no allowed morph gives NO MORPH, and a count above a positive cap gives
                // MAXED.
                int totalMorphedScrolled = AxieDatabaseHelper.GetAxieMorphedPartCount(axie);
                int maximumSpiritScrollCountOfAxie = AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);

                if(totalMorphedScrolled <= maximumSpiritScrollCountOfAxie && (totalMorphedScrolled < maximumSpiritScrollCountOfAxie || isAlreadyMorphed)){
		    ApplyMorphButtonState("MORPH", true, 1f);
                }else if(maximumSpiritScrollCountOfAxie <= 0){
                    ApplyMorphButtonState("NO MORPH", false, 0.8f);
                }else{
                    ApplyMorphButtonState("MAXED", false, 0.8f);
                }

		noScrollRoot.SetActive(false);
		scrollSelectionRoot.SetActive(true);
		partStatRoot.SetActive(true);
		
	    }else{
		// A scroll that is on sale is still previewed but cannot be used.
		ApplyMorphButtonState("ON SALE", false, 0.8f);	
		noScrollRoot.SetActive(false);
		scrollSelectionRoot.SetActive(true);
		partStatRoot.SetActive(true);
	    }
	}else{
	    // No scroll matches this part type, so the skill and stat sections are hidden and the
	    // empty-state root is shown.
	    ApplyMorphButtonState("NO SCROLLS", false, 0.8f);	
	    skillRoot.SetActive(false);
	    noScrollRoot.SetActive(true);
	    scrollSelectionRoot.SetActive(false);
	    partStatRoot.SetActive(false);
	}

	// The extraction panel is refreshed on every scroll redraw. The layout is forced last so it
	// reflects the sections toggled above.
	manageMorphRoot.SetActive(true);
        if (extractionController != null)
        {
            extractionController.Refresh();
        }
        ForceLayoutGroup();

    }
    
    /// <summary>
    /// Shows morphs used against the cap, for example "1/3", or "No Morph" when the cap is 0 or
    /// less. It ends by redrawing the part row.
    /// </summary>
    public void RefreshAxieDisplay(){
	Axie axie = axieList[axieIndex];

	axieMixer.axie = axie;
	axieMixer.InitiateMix();

	//update Axie name level
	axieNameText.text = axie.name;
	axieLevelText.text = axie.level.ToString();

	//set class
	axieClassImage.sprite = axie.axieBase.classSprite;

	//set axie affinity
	if(axie.axieBase.baseAffinity.Equals(AxieGemType.Moon)){
	    axieBaseAffinityImage.sprite = moonSprite;
	}else if(axie.axieBase.baseAffinity.Equals(AxieGemType.Sun)){
	    axieBaseAffinityImage.sprite = sunSprite;
	}else if(axie.axieBase.baseAffinity.Equals(AxieGemType.Star)){
	    axieBaseAffinityImage.sprite = starSprite;
	}

	//set spirit grade
	spiritGradeText.text = axie.spiritGrade.ToString();

	//set the morph count
	int totalMorphedScrolled = AxieDatabaseHelper.GetAxieMorphedPartCount(axie);
	int maximumSpiritScrollCountOfAxie = AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);
	if(maximumSpiritScrollCountOfAxie <= 0){
	   morphPartCountText.text = "No Morph";
	}else{
	    morphPartCountText.text = totalMorphedScrolled.ToString()+ "/"+maximumSpiritScrollCountOfAxie.ToString();
	}

	RefreshPartDisplay();
    }

    public void RefreshPartDisplay()
    {
	Axie axie = axieList[axieIndex];
	
	// Fixed at six parts. The axie's parts and every per-part UI array must have at least six
	// entries.
	for (int x = 0; x < 6; x++)
	{	
		Part part = axie.parts[x];	
		int partEvoLevel = part.evoLevel;

		//Set Part Strength
		partLevelTexts[x].text = "Lv " + part.level.ToString();
		partImages[x].sprite = part.partBase.image;
	
		//Set Part Selected
		if(x == partIndex){
		    partSelectedRoots[x].SetActive(true);
		}else{
		    partSelectedRoots[x].SetActive(false);
		}

		//Set Part Category Affinity
		if(partEvoLevel == 3){
		    partStage1GemImages[x].sprite = AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
		    partStage2GemImages[x].sprite = AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
		    partStage3GemImages[x].sprite =  AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
		}else if(partEvoLevel == 2){
		    partStage1GemImages[x].sprite = AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
		    partStage2GemImages[x].sprite =  AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
		    partStage3GemImages[x].sprite =  AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
		}else{
		    partStage1GemImages[x].sprite = AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
		    partStage2GemImages[x].sprite =  AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
		    partStage3GemImages[x].sprite =  AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
		}

		// A morphed part shows the morph effect and the scroll-on marker. The scroll-off marker is
		// hidden in both branches.
		if(StringUtil.IsNotBlank(part.morphPartId)){
		    morphEffectRoots[x].SetActive(true);
		    scrollOnRoots[x].SetActive(true);
		    scrollOffRoots[x].SetActive(false);
		}else{
		    morphEffectRoots[x].SetActive(false);
		    scrollOnRoots[x].SetActive(false);
		    scrollOffRoots[x].SetActive(false);
		}

	}
    }

    /// <summary>
    /// Both roots must carry a VerticalLayoutGroup and a ContentSizeFitter, because GetComponent
    /// results are used here without null checks.
    /// </summary>
    public void ForceLayoutGroup()
    {
	//Disable all the components
        skillScrollRoot.GetComponent<VerticalLayoutGroup>().enabled = false;
        manageMorphRoot.GetComponent<VerticalLayoutGroup>().enabled = false;

        //Update the canvas!
        Canvas.ForceUpdateCanvases();

        //Recalculate the layout!
        skillScrollRoot.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
        manageMorphRoot.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();

        //Reposition the elements!
        skillScrollRoot.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        manageMorphRoot.GetComponent<ContentSizeFitter>().SetLayoutVertical();

        //Enable all the components
        //The layout will re-recalculate properly after we enabled the layout group again! This resets the layout!
        skillScrollRoot.GetComponent<VerticalLayoutGroup>().enabled = true;
        manageMorphRoot.GetComponent<VerticalLayoutGroup>().enabled = true;
    }

    /// <summary>
    /// Refreshes the extraction panel before the panel is shown.
    /// </summary>
    public void DisplaySpiritMorphPanel(){ 
	    MasterAudio.PlaySoundAndForget("ButtonClick");
                if (extractionController != null)
                {
                    extractionController.Refresh();
                }
            LobbyUiTransitionUtility.Show(spiritMorphPanel);
    }

    public void CloseSpiritMorphPanel(){
	    MasterAudio.PlaySoundAndForget("ButtonClick");
            HideSpiritMorphPanel();
    }

    /// <summary>
    /// Hides the panel without the click sound that CloseSpiritMorphPanel plays.
    /// </summary>
    public void HideSpiritMorphPanel(){
            LobbyUiTransitionUtility.Hide(spiritMorphPanel);
    }
    
    /// <summary>
    /// Both prompts lead to MorphPart. Only the wording changes, depending on whether the selected
    /// part already has a morphPartId.
    /// </summary>
    public void InitiateMorphPart(){
    	MasterAudio.PlaySoundAndForget("ButtonClick");
	if(StringUtil.IsNotBlank(this.axieList[axieIndex].parts[partIndex].morphPartId)){
	    confirmationController.GetConfirmation("Confirm Replace Morph?", MorphPart, null);
	}else{
	    confirmationController.GetConfirmation("Confirm Morph?", MorphPart, null);
	}
    }

    public void MorphPart()
    {
    	MasterAudio.PlaySoundAndForget("ButtonClick");
        // Stops when no scroll is selectable at the current index.
        if (scrollList == null || scrollList.Count <= scrollIndex)
        {
            return;
        }

        InlineBusyTarget busyTarget = EnsureMorphBusyTarget();
        // If the lobby does not begin the request, nothing is sent and no pending state is set.
        if (!lobbyController.TryBeginInlineRequest(SpiritMorphRequestKey, busyTarget))
        {
            return;
        }

        // The request names the axie and the scroll item but not the part. The part is tracked
        // locally through pendingMorphPartIndex until the response arrives.
        pendingMorphAxie = axieList[axieIndex];
        pendingMorphScroll = scrollList[scrollIndex];
        pendingMorphPartIndex = partIndex;

        axieMorphEffect.SetActive(true);

        MorphPartRequest morphPartRequest = new MorphPartRequest();
        MorphPartRequestData morphPartRequestData = new MorphPartRequestData();
        morphPartRequestData.accountWalletId = AxieSessionHelper.GetAccountWallet().id;
        morphPartRequestData.axieId = pendingMorphAxie.id;
        morphPartRequestData.accountItemId = pendingMorphScroll.id;
        morphPartRequest.data = morphPartRequestData;

        // The callback takes no arguments and reads the result from
        // APIHelper.instance.morphPartResponse.
        APIHelper.MorphPart(morphPartRequest, CheckMorphPartResponseAndRefresh);
    }

    public void CheckMorphPartResponseAndRefresh(){
	axieMorphEffect.SetActive(false);
	// Only a non-null response whose resultCode is "0" counts as success.
	if(APIHelper.instance.morphPartResponse != null && APIHelper.instance.morphPartResponse.resultCode.Equals("0")){
	    //display popup
	    obtainedController.ResetObtainedList();
	    obtainedController.SetTitle("PART MORPHED");

            //get part info
            AccountItemObj morphedScroll = pendingMorphScroll;
            string morphPartBaseId = morphedScroll.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value;
            PartBase morphPartBase = AxieDatabaseHelper.GetPartBase(morphPartBaseId);
            string partName = morphPartBase.partName;

            Axie morphedAxie = pendingMorphAxie;
            //set text
	    obtainedController.SetAxieLevelObtained(morphedAxie, partName);

            // Updates the session copy by part type, and also sets morphPartId on the pending axie
            // object so its morph state is current before the selection is reloaded.
            AxieSessionHelper.UpdateAxieMorphIdInList(morphedAxie.id, morphPartBase.partType.ToString(),morphPartBaseId);
            if (morphedAxie != null && pendingMorphPartIndex >= 0 && morphedAxie.parts != null && pendingMorphPartIndex < morphedAxie.parts.Length)
            {
                morphedAxie.parts[pendingMorphPartIndex].morphPartId = morphPartBaseId;
            }

  	    //remove current scroll in scrollList
	    AxieSessionHelper.ReduceAccountItemQuantityByAccountItemId(morphedScroll.id, 1);

            //show stats achieved
            obtainedController.DisplayObtainedPanel();

            // The request is ended before the reload, so the redraw and button updates that follow
            // run after the busy state is released.
            lobbyController.EndInlineRequest(SpiritMorphRequestKey, null);
            ReloadAxieFromSession();
            lobbyController.RefreshAxieData();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
            lobbyController.MarkDirty(LobbyUiScope.Forge);
	}else{
            lobbyController.EndInlineRequest(SpiritMorphRequestKey, null);
	    // A generic message is shown when no response object exists.
	    lobbyController.DisplayErrorPanel(APIHelper.instance.morphPartResponse != null ? APIHelper.instance.morphPartResponse.resultMessage : "Morph failed. Please try again.");
	}
        // Pending state is cleared after both success and failure, so a later response cannot
        // reuse it.
        pendingMorphAxie = null;
        pendingMorphScroll = null;
        pendingMorphPartIndex = -1;
    }

}
