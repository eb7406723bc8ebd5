/*
 * Shows and edits the equipment setup of one team member, picked by axieIndex from the axieStates
 * list. PopulateAxieUI sets the index and RefreshAxieUI redraws everything: the header, each
 * part's skill selection and gem images, the recalculated stats, the meta, primal core and mana
 * core slots, and five AI priority indexes. Every session lookup and write is keyed by axieIndex,
 * so that index must be set before any refresh or save. Priority buttons cycle an index with
 * wraparound, redraw its label, then store all five as a colon-joined string in the session and
 * ask the edit-team controller to recheck its slots.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

/// <summary>
/// Unity serializes these public fields, so the references and lists are expected to be assigned on
/// the component before any of its methods run.
/// </summary>
public class AxieEquipmentController : MonoBehaviour
{
    /// <summary>
    /// Receives CheckSlots after every priority save and OpenAxieDetailSingle from ViewDetail.
    /// </summary>
    public EditTeamController editTeamController;
    public PrimalCoreSelectController primalCoreSelectController;
    /// <summary>
    /// May be left unassigned; OpenManaCoreSelection checks it for null before use.
    /// </summary>
    public ManaCoreSelectController manaCoreSelectController;
    public MetaSelectController metaSelectController;
    public SkillSelectController skillSelectController;


    public GameObject axieEquipmentPanel;
    public AxieMixerController axieMixer;

    /// <summary>
    /// Each slot has a selected image and a background placeholder, and the refresh methods show
    /// exactly one of the two; the selected image's parent is treated as the slot root when slots
    /// are reordered.
    /// </summary>
    public Image selectedPrimalImage;
    public Image selectedPrimalBackgroundImage;

    public Image selectedMetaImage;
    public Image selectedMetaBackgroundImage;

    public Image selectedManaCoreImage;
    public Image selectedManaCoreBackgroundImage;
    
    public TextMeshProUGUI axieLevelText;
    public TextMeshProUGUI axieNameText;

    public Image axieClassImage;
    public Image axieBaseAffinityImage;

    /// <summary>
    /// Entry i shows gemModifiers[i] of the final skill requirement, so gemModifiers needs at least
    /// as many entries as this list.
    /// </summary>
    public List<TextMeshProUGUI> activeGemRequirement;

    /// <summary>
    /// These part lists are indexed by part index and each needs at least as many entries as the
    /// current axie has parts.
    /// </summary>
    public List<Image> partImages;
    public List<TextMeshProUGUI> partLevelTexts;
    public List<CanvasGroup> partButtonGroups;
    public List<Image> partStage1GemImages;
    public List<Image> partStage2GemImages;
    public List<Image> partStage3GemImages;

    /// <summary>
    /// A scroll-on root is shown only for a part with a morph part id, and every scroll-off root is
    /// hidden on refresh.
    /// </summary>
    public List<GameObject> scrollOnRoots;
    public List<GameObject> scrollOffRoots;

    /// <summary>
    /// Moon, star, sun and power priorities index the block AI type list, and skill indexes the
    /// skill AI type list; they are saved in that order.
    /// </summary>
    public int moonPriorityIndex;
    public TextMeshProUGUI moonPriorityText;

    public int starPriorityIndex;
    public TextMeshProUGUI starPriorityText;

    public int sunPriorityIndex;
    public TextMeshProUGUI sunPriorityText;

    public int powerPriorityIndex;
    public TextMeshProUGUI powerPriorityText;

    public int skillPriorityIndex;
    public TextMeshProUGUI skillPriorityText;

    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    /// <summary>
    /// Entries may be null; NextChar and PrevChar step over null slots, but RefreshAxieUI assumes
    /// the entry at axieIndex is not null.
    /// </summary>
    public List<AxieState> axieStates;
    public int axieIndex = 0;
    public AxieState axieState;

    /// <summary>
    /// Keeps a reference to the caller's list, not a copy, so later changes to that list show up
    /// here; defaultIndex must point to a non-null entry.
    /// </summary>
    public void InitiateAxieUIList (List<AxieState> axieStates, int defaultIndex)
    {
        this.axieStates = axieStates;
        this.PopulateAxieUI(defaultIndex);
    }

    public void PopulateAxieUI (int index)
    {
        this.axieIndex = index;
        this.RefreshAxieUI();
    }

    public void RefreshAxieUI ()
    {
        // Slots are activated and ordered first, so the refreshes below fill slots that are
        // already in place.
        this.EnsureEquipmentSlotOrder();

        // ====
        this.axieState = this.axieStates[this.axieIndex];
        // axieState stays cached after this method returns; DisplaySkillSelect, OpenMetaSelection
        // and ViewDetail read it instead of the list.
        Axie axie = this.axieState.axie;

        // ====
        this.axieMixer.axie = axie;
        // The mixer gets the new axie before InitiateMix, so the preview shows the newly selected
        // axie.
        this.axieMixer.InitiateMix();

        // ====
        this.axieNameText.text = axie.name;
        this.axieLevelText.text = axie.level.ToString();
        this.axieClassImage.sprite = axie.axieBase.classSprite;

        // If the affinity is none of Moon, Sun or Star, the sprite is not changed and still shows
        // the previous axie's affinity.
        if (axie.axieBase.baseAffinity.Equals(AxieGemType.Moon))
        {
            this.axieBaseAffinityImage.sprite = this.moonSprite;
        }
        else if (axie.axieBase.baseAffinity.Equals(AxieGemType.Sun))
        {
            this.axieBaseAffinityImage.sprite = this.sunSprite;
        }
        else if (axie.axieBase.baseAffinity.Equals(AxieGemType.Star))
        {
            this.axieBaseAffinityImage.sprite = this.starSprite;
        }

        // ====
        for (
            int partIndex = 0;
            partIndex < axie.parts.Length;
            partIndex++
        )
        {
            Part part = axie.parts[partIndex];
            // Reads the stored selection for this slot and part from the session and decodes it
            // into a skill index and a level index.
            SkillSelectionToken partSkillToken = SkillSelectionCodec.Decode(
                AxieSessionHelper.GetCurrentEditTeamSkillBySlotAndPartIndex (this.axieIndex, partIndex)
            );
            int skillTypeIndex = partSkillToken.skillIndex;
            int selectedSkillLevelIndex = partSkillToken.levelIndex;
            // The stored level index is resolved against the part and axie, and that resolved
            // value is the one applied and shown.
            int resolvedSkillLevelIndex = SkillSelectionCodec.ResolveLevelIndex(
                selectedSkillLevelIndex,
                part,
                axie
            );

            // Worked values: skill index 2 gives evo level 2; skill index 0 falls back to
            // part.evoLevel; with a morph part, index 0 or 4 switches to the morph gem display.
            bool hasMorphPart = StringUtil.IsNotBlank(part.morphPartId);
            bool isMorphSelection = hasMorphPart && (skillTypeIndex == 0 || skillTypeIndex == 4);
            int currentEvoLevel = skillTypeIndex > 0
                ? skillTypeIndex
                : part.evoLevel;

            // The selection must be applied before CalculateStats below, so the stats reflect the
            // chosen evolution and level.
            part.SetSkillSelection(currentEvoLevel, resolvedSkillLevelIndex);

            this.partImages[partIndex].sprite = part.partBase.image;
            // The label shows the resolved index, e.g. a resolved index of 2 gives "Lv 2".
            this.partLevelTexts[partIndex].text = "Lv " + resolvedSkillLevelIndex;

            // The filled gem uses the part's class sprite and the empty gem uses the
            // AxieClass.None sprite.
            Sprite requiredGemSprite = AxieDatabaseHelper.GetPartGemSprite(part.partBase.partClass);
            Sprite emptySprite = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
            
            this.scrollOnRoots[partIndex].SetActive(hasMorphPart);
            this.scrollOffRoots[partIndex].SetActive(false);

            // Gem fill rule: level 3 fills all three stages, level 2 fills two, and any other
            // value, including 4 without a morph part, fills only stage 1.
            if (!isMorphSelection)
            {
                if (currentEvoLevel == 3)
                {
                    this.partStage1GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage2GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage3GemImages[partIndex].sprite = requiredGemSprite;
                }
                else if (currentEvoLevel == 2)
                {
                    this.partStage1GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage2GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage3GemImages[partIndex].sprite = emptySprite;
                }
                else
                {
                    this.partStage1GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage2GemImages[partIndex].sprite = emptySprite;
                    this.partStage3GemImages[partIndex].sprite = emptySprite;
                }
            }
            else
            {

                // For a morph selection, the gem count comes from the morph part id's evolution
                // level, not from the stored skill index.
                int morphEvolutionLevel = SkillDescHelper.GetEvoLevel(part.morphPartId);
                if (morphEvolutionLevel == 3)
                {
                    this.partStage1GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage2GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage3GemImages[partIndex].sprite = requiredGemSprite;
                }
                else if (morphEvolutionLevel == 2)
                {
                    this.partStage1GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage2GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage3GemImages[partIndex].sprite = emptySprite;
                }
                else
                {
                    this.partStage1GemImages[partIndex].sprite = requiredGemSprite;
                    this.partStage2GemImages[partIndex].sprite = emptySprite;
                    this.partStage3GemImages[partIndex].sprite = emptySprite;
                }
            }
            // Every listed part button is made interactive and fully opaque on each refresh.
            this.partButtonGroups[partIndex].interactable = true;
            this.partButtonGroups[partIndex].alpha = 1;
        }

        // Order matters: stats use a fresh StatModifier, then battle power, then the skill
        // requirement, whose finalSkillRequirement feeds the gem texts below.
        this.axieState.CalculateStats (new StatModifier());
        this.axieState.CalculateBattlePower ();
        this.axieState.CalculateSkillRequirement();

        // ====
        for (
            int partIndex = 0;
            partIndex < this.activeGemRequirement.Count;
            partIndex++
        )
        {
            this.activeGemRequirement[partIndex].text = this.axieState.finalSkillRequirement.gemModifiers[partIndex].ToString();
        }

        // ====
        this.RefreshMeta();

        // ====
        this.RefreshPrimalCore ();
        // RefreshManaCore runs EnsureEquipmentSlotOrder a second time, which has no further effect
        // when the slots are already in place.
        this.RefreshManaCore();

        // ====
        this.RefreshConfigs ();
    }

    /// <summary>
    /// The session primal core list is indexed by axieIndex; a null entry shows the empty
    /// placeholder instead of a sprite.
    /// </summary>
    public void RefreshPrimalCore ()
    {
        
        PrimalCoreObj primalCoreObj = AxieSessionHelper.GetCurrentEditTeamPrimalCores()[axieIndex];

        if (primalCoreObj != null)
        {
            this.selectedPrimalBackgroundImage.gameObject.SetActive(false);
            this.selectedPrimalImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreObj.primalCoreBase.name);
            this.selectedPrimalImage.gameObject.SetActive(true);
        }
        else
        {
            this.selectedPrimalBackgroundImage.gameObject.SetActive(true);
            this.selectedPrimalImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The meta slot uses the same rule as the primal core slot: a null session entry shows the
    /// placeholder, otherwise the meta sprite is loaded by its base name.
    /// </summary>
    public void RefreshMeta ()
    {
        MetaObj metaObj = AxieSessionHelper.GetCurrentEditTeamMetas()[axieIndex];
        if (metaObj != null)
        {
            this.selectedMetaBackgroundImage.gameObject.SetActive(false);
            this.selectedMetaImage.sprite = ResourceHelper.LoadMetaSprite(metaObj.metaBaseObj.name);
            this.selectedMetaImage.gameObject.SetActive(true);
        }
        else
        {
            this.selectedMetaBackgroundImage.gameObject.SetActive(true);
            this.selectedMetaImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Can also be called on its own, for example after a mana core is picked, so it reorders the
    /// slots itself.
    /// </summary>
    public void RefreshManaCore()
    {
        this.EnsureEquipmentSlotOrder();

        // If either image is unassigned, the method returns without changing the slot.
        if (this.selectedManaCoreImage == null ||
            this.selectedManaCoreBackgroundImage == null)
        {
            return;
        }

        ManaCoreObj manaCoreObj = AxieSessionHelper.GetCurrentEditTeamManaCores()[axieIndex];

        // The sprite appears only when the core has a base; the sprite is loaded from the account
        // item's ItemBase, or from null when there is no account item.
        if (manaCoreObj != null && manaCoreObj.manaCoreBase != null)
        {
            this.selectedManaCoreBackgroundImage.gameObject.SetActive(false);
            this.selectedManaCoreImage.sprite = ResourceHelper.LoadItemSprite(manaCoreObj.accountItemObj != null ? manaCoreObj.accountItemObj.ItemBase : null);
            this.selectedManaCoreImage.gameObject.SetActive(true);
        }
        else
        {
            this.selectedManaCoreBackgroundImage.gameObject.SetActive(true);
            this.selectedManaCoreImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Acts only when all three slot roots exist and share one parent; it then activates them and
    /// sets the order to primal, meta, then mana core as the first three siblings.
    /// </summary>
    private void EnsureEquipmentSlotOrder()
    {
        Transform primalSlotRoot = this.selectedPrimalImage != null ? this.selectedPrimalImage.transform.parent : null;
        Transform manaCoreSlotRoot = this.selectedManaCoreImage != null ? this.selectedManaCoreImage.transform.parent : null;
        Transform metaSlotRoot = this.selectedMetaImage != null ? this.selectedMetaImage.transform.parent : null;

        if (primalSlotRoot == null ||
            manaCoreSlotRoot == null ||
            metaSlotRoot == null ||
            primalSlotRoot.parent != manaCoreSlotRoot.parent ||
            primalSlotRoot.parent != metaSlotRoot.parent)
        {
            return;
        }

        primalSlotRoot.gameObject.SetActive(true);
        manaCoreSlotRoot.gameObject.SetActive(true);
        metaSlotRoot.gameObject.SetActive(true);

        primalSlotRoot.SetSiblingIndex(0);
        metaSlotRoot.SetSiblingIndex(1);
        manaCoreSlotRoot.SetSiblingIndex(2);
    }

    /// <summary>
    /// Opens the skill picker for one part of the axie cached by the last refresh.
    /// </summary>
    public void DisplaySkillSelect (int partIndex)
    {
        Part part = this.axieState.axie.parts[partIndex];
        this.skillSelectController.InitiateSkillSelection(this.axieIndex, partIndex, part);
    }

    /// <summary>
    /// The config is stored as "moon:star:sun:power:skill", e.g. "1:0:2:1:3"; null or the literal
    /// "null" loads the defaults. A string with fewer than five parts or a non-numeric part makes
    /// int.Parse or the indexing throw.
    /// </summary>
    public void RefreshConfigs ()
    {
        // ====
        string axieConfig = AxieSessionHelper.GetCurrentEditTeamConfigs()[this.axieIndex];

        if (axieConfig != null && !axieConfig.Equals("null"))
        {
            string [] splittedConfigs = axieConfig.Split(":");

            this.SetPriorities (
                int.Parse (splittedConfigs[0]),
                int.Parse (splittedConfigs[1]),
                int.Parse (splittedConfigs[2]),
                int.Parse (splittedConfigs[3]),
                int.Parse (splittedConfigs[4])
            );
        }
        else
        {
            this.LoadDefaultPriorities(); 
        }

        // ====
        this.RefreshPriorityText ();
    }

    /// <summary>
    /// All four block priorities get the same default block AI index and skill gets the default
    /// skill AI index; nothing is saved to the session here.
    /// </summary>
    public void LoadDefaultPriorities ()
    {
        int moonPriorityIndex = AxieDatabaseHelper.GetDefaultBlockAITypeIndex();
        int skillPriorityIndex = AxieDatabaseHelper.GetDefaultSkillAITypeIndex();

        AxieDatabaseHelper.GetBlockAITypeByIndex(moonPriorityIndex);
        AxieDatabaseHelper.GetSkillAITypeByIndex(skillPriorityIndex);

        this.SetPriorities(moonPriorityIndex, moonPriorityIndex, moonPriorityIndex, moonPriorityIndex, skillPriorityIndex);
    }

    /// <summary>
    /// Only assigns the fields; the labels change only when RefreshPriorityText runs, as
    /// RefreshConfigs does next.
    /// </summary>
    public void SetPriorities(int moonPriorityIndex, int starPriorityIndex, int sunPriorityIndex, int powerPriorityIndex, int skillPriorityIndex)
    {
        this.moonPriorityIndex = moonPriorityIndex;
        this.starPriorityIndex = starPriorityIndex;
        this.sunPriorityIndex = sunPriorityIndex;
        this.powerPriorityIndex = powerPriorityIndex;
        this.skillPriorityIndex = skillPriorityIndex;
    }

    /// <summary>
    /// Unlike the core pickers, the meta picker also receives the axie itself.
    /// </summary>
    public void OpenMetaSelection()
    {
        this.metaSelectController.InitializeMetaSelection(this.axieIndex, this.axieState.axie);
    }


    public void OpenPrimalCoreSelection()
    {
        this.primalCoreSelectController.InitializePrimalCoreSelection(this.axieIndex);
    }

    public void OpenManaCoreSelection()
    {
        if (this.manaCoreSelectController != null)
        {
            this.manaCoreSelectController.InitializeManaCoreSelection(this.axieIndex);
        }
    }

    /// <summary>
    /// The three slot getters prefer the button around the placeholder and fall back to the
    /// selected image's button.
    /// </summary>
    public RectTransform GetGuidancePrimalSlotTarget()
    {
        return this.GetEquipmentSlotTarget(this.selectedPrimalImage, this.selectedPrimalBackgroundImage);
    }

    public RectTransform GetGuidanceMetaSlotTarget()
    {
        return this.GetEquipmentSlotTarget(this.selectedMetaImage, this.selectedMetaBackgroundImage);
    }

    public RectTransform GetGuidanceManaCoreSlotTarget()
    {
        return this.GetEquipmentSlotTarget(this.selectedManaCoreImage, this.selectedManaCoreBackgroundImage);
    }

    /// <summary>
    /// Finds the close button by the method its persistent onClick calls, so renaming
    /// CloseAxieEquipmentPanel breaks this lookup.
    /// </summary>
    public RectTransform GetGuidanceBackTarget()
    {
        Button backButton = this.FindButtonWithPersistentMethod(
            this.axieEquipmentPanel,
            "CloseAxieEquipmentPanel"
        );

        return backButton != null ? backButton.GetComponent<RectTransform>() : null;
    }

    private RectTransform GetEquipmentSlotTarget(Image selectedImage, Image backgroundImage)
    {
        RectTransform backgroundRect = this.GetButtonRectFromImage(backgroundImage);
        if (backgroundRect != null)
        {
            return backgroundRect;
        }

        return this.GetButtonRectFromImage(selectedImage);
    }

    /// <summary>
    /// GetComponentInParent checks the image's own object first and then its ancestors; with no
    /// Button found, the image's own RectTransform is returned.
    /// </summary>
    private RectTransform GetButtonRectFromImage(Image image)
    {
        if (image == null)
        {
            return null;
        }

        Button button = image.GetComponentInParent<Button>();
        return button != null
            ? button.GetComponent<RectTransform>()
            : image.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Inactive children are gathered but buttons inactive in the hierarchy are skipped. A match
    /// whose target is this component is returned at once; otherwise the first match aimed at
    /// another object is returned, or null.
    /// </summary>
    private Button FindButtonWithPersistentMethod(GameObject root, string methodName)
    {
        if (root == null || string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        Button[] buttons = root.GetComponentsInChildren<Button>(true);
        Button fallbackButton = null;

        for (int buttonIndex = 0; buttonIndex < buttons.Length; buttonIndex++)
        {
            Button button = buttons[buttonIndex];
            if (button == null || button.onClick == null || !button.gameObject.activeInHierarchy)
            {
                continue;
            }

            int persistentEventCount = button.onClick.GetPersistentEventCount();
            for (int eventIndex = 0; eventIndex < persistentEventCount; eventIndex++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(eventIndex), methodName))
                {
                    continue;
                }

                if (button.onClick.GetPersistentTarget(eventIndex) == this)
                {
                    return button;
                }

                if (fallbackButton == null)
                {
                    fallbackButton = button;
                }
            }
        }

        return fallbackButton;
    }

    /// <summary>
    /// Written in the format RefreshConfigs parses, e.g. moon 1, star 0, sun 2, power 1, skill 3
    /// gives "1:0:2:1:3".
    /// </summary>
    public void SaveIntoSessionPriority ()
    {
        string resultString = 
            this.moonPriorityIndex + ":" +
            this.starPriorityIndex + ":" +
            this.sunPriorityIndex + ":" +
            this.powerPriorityIndex + ":" +
            this.skillPriorityIndex;

        AxieSessionHelper.SetCurrentEditTeamConfig(this.axieIndex, resultString);

        // Runs after the session write so the edit-team check sees the new config.
        this.editTeamController.CheckSlots ();
    }

    /// <summary>
    /// Block AI labels are looked up by index for the four block priorities, and the skill label by
    /// index in the skill AI list.
    /// </summary>
    public void RefreshPriorityText ()
    {
        this.moonPriorityText.text = AxieDatabaseHelper.GetBlockAITypeByIndex(this.moonPriorityIndex).ToString();
        this.starPriorityText.text = AxieDatabaseHelper.GetBlockAITypeByIndex(this.starPriorityIndex).ToString();
        this.sunPriorityText.text = AxieDatabaseHelper.GetBlockAITypeByIndex(this.sunPriorityIndex).ToString();
        this.powerPriorityText.text = AxieDatabaseHelper.GetBlockAITypeByIndex(this.powerPriorityIndex).ToString();
        this.skillPriorityText.text = AxieDatabaseHelper.GetSkillAITypeByIndex(this.skillPriorityIndex).ToString();
    }


    /// <summary>
    /// Forward step with wrap: with 4 block AI types, index 3 becomes 0. The count is read on each
    /// click.
    /// </summary>
    public void NextMoonPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();

        int nextMoonPriorityIndex = this.moonPriorityIndex + 1;

        if (nextMoonPriorityIndex >= blockAiCount)
        {
            nextMoonPriorityIndex = 0;
        }

        this.moonPriorityIndex = nextMoonPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Backward step with wrap: with 4 block AI types, index 0 becomes 3.
    /// </summary>
    public void PrevMoonPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        
        int prevMoonPriorityIndex = this.moonPriorityIndex - 1;

        if (prevMoonPriorityIndex < 0)
        {
            prevMoonPriorityIndex = blockAiCount - 1;
        }

        this.moonPriorityIndex = prevMoonPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Star uses the same block AI list and wrap rule as moon; only its own field changes before
    /// the whole config is saved.
    /// </summary>
    public void NextStarPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int nextStarPriorityIndex = this.starPriorityIndex + 1;

        if (nextStarPriorityIndex >= blockAiCount)
        {
            nextStarPriorityIndex = 0;
        }

        this.starPriorityIndex = nextStarPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// From index 0 this wraps to the last block AI type.
    /// </summary>
    public void PrevStarPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int prevStarPriorityIndex = this.starPriorityIndex - 1;

        if (prevStarPriorityIndex < 0)
        {
            prevStarPriorityIndex = blockAiCount - 1;
        }

        this.starPriorityIndex = prevStarPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Every click saves all five priorities, not just sun's.
    /// </summary>
    public void NextSunPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int nextSunPriorityIndex = this.sunPriorityIndex + 1;

        if (nextSunPriorityIndex >= blockAiCount)
        {
            nextSunPriorityIndex = 0;
        }

        this.sunPriorityIndex = nextSunPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Label refresh comes before the save, so the text updates even though CheckSlots runs
    /// afterwards.
    /// </summary>
    public void PrevSunPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int prevSunPriorityIndex = this.sunPriorityIndex - 1;

        if (prevSunPriorityIndex < 0)
        {
            prevSunPriorityIndex = blockAiCount - 1;
        }

        this.sunPriorityIndex = prevSunPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Power also cycles through the block AI list, not a separate list.
    /// </summary>
    public void NextPowerPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int nextPowerPriorityIndex = this.powerPriorityIndex + 1;

        if (nextPowerPriorityIndex >= blockAiCount)
        {
            nextPowerPriorityIndex = 0;
        }

        this.powerPriorityIndex = nextPowerPriorityIndex;

        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Same wrap rule as the other block priorities, stepping backwards.
    /// </summary>
    public void PrevPowerPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int blockAiCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int prevPowerPriorityIndex = this.powerPriorityIndex - 1;

        if (prevPowerPriorityIndex < 0)
        {
            prevPowerPriorityIndex = blockAiCount - 1;
        }

        this.powerPriorityIndex = prevPowerPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Skill cycles through the skill AI list, whose count can differ from the block AI count.
    /// </summary>
    public void NextSkillPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int skillAiCount = AxieDatabaseHelper.GetSkillAITypeCount();

        int nextSkillPriorityIndex = this.skillPriorityIndex + 1;

        if (nextSkillPriorityIndex >= skillAiCount)
        {
            nextSkillPriorityIndex = 0;
        }

        this.skillPriorityIndex = nextSkillPriorityIndex;
        this.RefreshPriorityText ();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// From index 0 this wraps to the last skill AI type.
    /// </summary>
    public void PrevSkillPriority ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int skillAiCount = AxieDatabaseHelper.GetSkillAITypeCount();
        int prevSkillPriorityIndex = this.skillPriorityIndex - 1;

        if (prevSkillPriorityIndex < 0)
        {
            prevSkillPriorityIndex = skillAiCount - 1;
        }

        this.skillPriorityIndex = prevSkillPriorityIndex;
        this.RefreshPriorityText();
        this.SaveIntoSessionPriority ();
    }

    /// <summary>
    /// Bound as the back button's click handler and found by name in GetGuidanceBackTarget; it adds
    /// the click sound before hiding.
    /// </summary>
    public void CloseAxieEquipmentPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        this.HideAxieEquipmentPanel();
    }    

    /// <summary>
    /// Hides the panel without playing a sound.
    /// </summary>
    public void HideAxieEquipmentPanel()
    {
        this.axieEquipmentPanel.SetActive(false);
    }

    public void DisplayAxieEquipmentPanel()
    {
        this.axieEquipmentPanel.SetActive(true);
    }

    /// <summary>
    /// Steps forward with wrap, stepping over at most two null entries in a row; e.g. [A, null,
    /// null, B] at index 0 lands on 3. Three nulls in a row would land on a null entry.
    /// </summary>
    public void NextChar()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int nextAxieIndex = this.axieIndex + 1;

        if (nextAxieIndex >= axieStates.Count)
        {
            nextAxieIndex = 0;
        }

        if (axieStates[nextAxieIndex] == null)
            nextAxieIndex++;

        if (nextAxieIndex >= axieStates.Count)
        {
            nextAxieIndex = 0;
        }

        if (axieStates[nextAxieIndex] == null)
            nextAxieIndex++;

        if (nextAxieIndex >= axieStates.Count)
        {
            nextAxieIndex = 0;
        }

        this.PopulateAxieUI(nextAxieIndex);
    }

    /// <summary>
    /// Mirror of NextChar going backwards; e.g. [A, B, null] at index 0 wraps to 2, steps over the
    /// null and lands on 1.
    /// </summary>
    public void PrevChar()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        int prevAxieIndex = this.axieIndex - 1;

        if (prevAxieIndex < 0)
        {
            prevAxieIndex = axieStates.Count - 1;
        }

        if (axieStates[prevAxieIndex] == null)
            prevAxieIndex--;

        if (prevAxieIndex < 0)
        {
            prevAxieIndex = axieStates.Count - 1;
        }

        if (axieStates[prevAxieIndex] == null)
            prevAxieIndex--;

        if (prevAxieIndex < 0)
        {
            prevAxieIndex = axieStates.Count - 1;
        }

        this.PopulateAxieUI(prevAxieIndex);
    }

    /// <summary>
    /// Reapplies the session selections before the detail view opens, passing the raw skill index,
    /// which unlike RefreshAxieUI does not turn 0 into part.evoLevel.
    /// </summary>
    public void ViewDetail ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        Axie axie = this.axieState.axie;

        for (
            int partIndex = 0;
            partIndex < axie.parts.Length;
            partIndex++
        )
        {
            Part part = axie.parts[partIndex];
            SkillSelectionToken partSkillToken = SkillSelectionCodec.Decode(
                AxieSessionHelper.GetCurrentEditTeamSkillBySlotAndPartIndex (this.axieIndex, partIndex)
            );
            int resolvedLevelIndex = SkillSelectionCodec.ResolveLevelIndex(
                partSkillToken.levelIndex,
                part,
                axie
            );

            part.SetSkillSelection(
                partSkillToken.skillIndex,
                resolvedLevelIndex
            );
        }

        // Receives the cached state, whose stats were last calculated in RefreshAxieUI.
        this.editTeamController.OpenAxieDetailSingle (this.axieState);
    }
}
