/*
 * Fills one selectable skill card from a skill's data and keeps its lock and equip buttons in step
 * with it. SetSkillBase stores the indices and draws the level, name, evolution gems, scroll
 * badge, effect descriptions and gem requirement. It then calls SetLockedAndSelected, which
 * decides whether the card can be used and which of the three buttons shows. SelectSkill passes
 * the stored indices back to the owning SkillSelectController. ForceLayoutGroup rebuilds layout
 * from the deepest children upward and then through every ancestor, so size changes from new text
 * reach the parents.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkillSelectNodeController : MonoBehaviour
{
    public TextMeshProUGUI skillLevelText;
    public TextMeshProUGUI skillNameText;

    public Image skillEvoGem1Image;
    public Image skillEvoGem2Image;
    public Image skillEvoGem3Image;

    public GameObject scrollOnRoot;

    public Image skillReqImage;
    public TextMeshProUGUI skillReqText;

    public GameObject skillActiveRoot;
    public GameObject skillPassiveRoot;
    public GameObject skillTriggerRoot;

    public TextMeshProUGUI skillActiveDescText;
    public TextMeshProUGUI skillPassiveDescText;
    public TextMeshProUGUI skillTriggerDescText;

    public VerticalLayoutGroup skillVerticalLayoutGroup;

    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    public GameObject inUseButton;
    public GameObject equipButton;
    public GameObject lockedButton;

    public CanvasGroup canvasGroup;

    /// <summary>
    /// partIndex, skillIndex and levelIndex are passed back unchanged through SelectSkill; a
    /// skillIndex of 4 also marks a scroll skill in SetSkillBase.
    /// </summary>
    public int partIndex;

    public int skillIndex;

    public int levelIndex;

    public int evoLevel;

    public bool isSelected;
    /// <summary>
    /// isLocked is written only by SetLockedAndSelected and read by ResetSelected, so ResetSelected
    /// depends on an earlier SetLockedAndSelected call.
    /// </summary>
    public bool isLocked;

    public AxieSkillBase axieSkillBaseRef;

    public SkillSelectController skillSelectController;

    public void SetSkillBase(SkillSelectController skillSelectController, AxieSkillBase axieSkillBase, AxieClass axieClass, string partName, int partIndex, int skillIndex, int evoLevel, int levelIndex, bool isSelected, bool isLocked)
    {
        this.skillSelectController = skillSelectController;
        this.skillIndex = skillIndex;
        this.partIndex = partIndex;
        this.levelIndex = levelIndex;

        this.evoLevel = evoLevel;

        axieSkillBaseRef = axieSkillBase; // skill data

        // Slot index 4 is the scroll slot, and scrollOnRoot is shown only for it.
        bool isScrollSkill = skillIndex == 4;

        skillLevelText.text = "Lv " + axieSkillBaseRef.level.ToString(); // skill level
        skillNameText.text = partName; // part name

        // The None class gives the empty gem sprite used for evolution steps not yet reached.
        Sprite emptyGemSprite = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
        Sprite partGemSprite = AxieDatabaseHelper.GetPartGemSprite(axieClass);

        // evolution gems
        if (evoLevel == 3)
        {
            skillEvoGem1Image.sprite = partGemSprite; // gem 1 filled
            skillEvoGem2Image.sprite = partGemSprite; // gem 2 filled
            skillEvoGem3Image.sprite = partGemSprite; // gem 3 filled
        }
        else if (evoLevel == 2)
        {
            skillEvoGem1Image.sprite = partGemSprite; // gem 1 filled
            skillEvoGem2Image.sprite = partGemSprite; // gem 2 filled
            skillEvoGem3Image.sprite = emptyGemSprite; // gem 3 empty
        }
        else
        {
            // Any evoLevel other than 2 or 3 lands here, so 0, 1 or 4 all show exactly one filled
            // gem.
            skillEvoGem1Image.sprite = partGemSprite; // gem 1 filled
            skillEvoGem2Image.sprite = emptyGemSprite; // gem 2 empty
            skillEvoGem3Image.sprite = emptyGemSprite; // gem 3 empty
        }

        // scroll skill
        scrollOnRoot.SetActive(isScrollSkill);

        if (axieSkillBaseRef != null)
        {
            var activeSkillDesc = axieSkillBaseRef.GetActiveSkillEffectDesc();
            var passiveSkillDesc = axieSkillBaseRef.GetPassiveSkillEffectDesc();
            var triggerSkillDesc = axieSkillBaseRef.GetTriggerSkillEffectDesc();

            // A section is shown only when its description is non-empty and not the literal
            // "None"; otherwise its root is hidden and its text is left as it was.
            if (activeSkillDesc.Length > 0 && !activeSkillDesc.Equals("None"))
            {
                skillActiveDescText.text = activeSkillDesc;
                skillActiveRoot.SetActive(true);
            } 
            else
            {
                skillActiveRoot.SetActive(false);
            }

            if (passiveSkillDesc.Length > 0 && !passiveSkillDesc.Equals("None"))
            {
                skillPassiveDescText.text = passiveSkillDesc;
                skillPassiveRoot.SetActive(true);
            }
            else
            {
                skillPassiveRoot.SetActive(false);
            }

            if (triggerSkillDesc.Length > 0 && !triggerSkillDesc.Equals("None"))
            {
                skillTriggerDescText.text = triggerSkillDesc;
                skillTriggerRoot.SetActive(true);
            }
            else
            {
                skillTriggerRoot.SetActive(false);
            }

            BoardModifier boardModifier = axieSkillBaseRef.GetSkillRequirement();

            // At most one requirement is shown, checked in the order moon (index 0), star (1), sun
            // (2). With modifiers [0, 2, 3] the star icon and "2" appear and the sun count is
            // ignored.
            if (boardModifier.gemModifiers[0] > 0) // moon gem modifier
            {
                skillReqImage.sprite = moonSprite;
                skillReqText.text = boardModifier.gemModifiers[0].ToString();
                skillReqImage.gameObject.SetActive(true);
            }
            else if (boardModifier.gemModifiers[1] > 0) // star gem modifier
            {
                skillReqImage.sprite = starSprite;
                skillReqText.text = boardModifier.gemModifiers[1].ToString();
                skillReqImage.gameObject.SetActive(true);
            }
            else if (boardModifier.gemModifiers[2] > 0) // sun gem modifier
            {
                skillReqImage.sprite = sunSprite;
                skillReqText.text = boardModifier.gemModifiers[2].ToString();
                skillReqImage.gameObject.SetActive(true);
            }
            else
            {
                // When no modifier is positive, the count text is cleared and the icon hidden.
                skillReqText.text = "";
                skillReqImage.gameObject.SetActive(false);
            }
        }

        // Runs last so the lock and selection state decide which buttons are visible after the
        // content is filled in.
        SetLockedAndSelected(isLocked, isSelected);
    }

    /// <summary>
    /// Reapplies selection using the stored isLocked, so a locked card stays locked with only the
    /// locked button shown. Unlike SetLockedAndSelected, the unlocked branch does not set
    /// interactable or alpha, so those keep whatever values they had last.
    /// </summary>
    public void ResetSelected(bool isSelected)
    {
        if (isLocked)
        {
            canvasGroup.interactable = false;
            canvasGroup.alpha = 0.8f;
            inUseButton.SetActive(false);
            equipButton.SetActive(false);
            lockedButton.SetActive(true);
        }
        else
        {
            SetSelected(isSelected);
        }
    }

    /// <summary>
    /// A locked card gets alpha 0.8, no interaction and only the locked button. An unlocked card
    /// gets full alpha and interaction, then SetSelected chooses its button.
    /// </summary>
    public void SetLockedAndSelected(bool isLocked, bool isSelected)
    {
        this.isLocked = isLocked;
        if(isLocked)
        {
            canvasGroup.interactable = false;
            canvasGroup.alpha = 0.8f;
            inUseButton.SetActive(false);
            equipButton.SetActive(false);
            lockedButton.SetActive(true);
        } else
        {
            canvasGroup.interactable = true;
            canvasGroup.alpha = 1f;
            SetSelected(isSelected);
        }
    }

    /// <summary>
    /// Exactly one of the in-use and equip buttons is shown and the locked button is always hidden
    /// here, so calling this directly on a locked card replaces its locked display.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        if(isSelected)
        {
            inUseButton.SetActive(true);
            equipButton.SetActive(false);
            lockedButton.SetActive(false);
        } else
        {
            inUseButton.SetActive(false);
            equipButton.SetActive(true);
            lockedButton.SetActive(false);
        }
    }

    /// <summary>
    /// Relies on SetSkillBase having set skillSelectController and the indices first.
    /// </summary>
    public void SelectSkill()
    {
        skillSelectController.SelectSkill(skillIndex, levelIndex, partIndex);
    }

    public void ForceLayoutGroup()
    {
        // Falls back to this node's own transform when no layout group is assigned.
        var layoutRoot = skillVerticalLayoutGroup != null ? skillVerticalLayoutGroup.transform : transform;
        RefreshLayoutHierarchy(layoutRoot);
    }

    /// <summary>
    /// Walks the tree in post-order: children are rebuilt before their parent, so each parent
    /// measures children that are already sized. Inactive subtrees are skipped entirely. After each
    /// node, every ancestor up to the scene root is rebuilt as well, and this runs at every level
    /// of the recursion.
    /// </summary>
    private void RefreshLayoutHierarchy(Transform rootTransform)
    {
        if (rootTransform == null || !rootTransform.gameObject.activeInHierarchy)
        {
            return;
        }

        for (int childIndex = 0; childIndex < rootTransform.childCount; childIndex++)
        {
            RefreshLayoutHierarchy(rootTransform.GetChild(childIndex));
        }

        ApplyLayoutNow(rootTransform);

        for (var ancestor = rootTransform.parent; ancestor != null; ancestor = ancestor.parent)
        {
            ApplyLayoutNow(ancestor);
        }
    }

    /// <summary>
    /// Runs the layout group's horizontal pass before its vertical pass, because heights can depend
    /// on widths set horizontally. A ContentSizeFitter then resizes the rect, and LayoutRebuilder
    /// does an immediate rebuild for RectTransforms. Disabled components and inactive objects are
    /// skipped.
    /// </summary>
    private void ApplyLayoutNow(Transform targetTransform)
    {
        if (targetTransform == null || !targetTransform.gameObject.activeInHierarchy)
        {
            return;
        }

        var layoutGroup = targetTransform.GetComponent<LayoutGroup>();
        if (layoutGroup != null && layoutGroup.enabled)
        {
            layoutGroup.CalculateLayoutInputHorizontal();
            layoutGroup.SetLayoutHorizontal();
            layoutGroup.CalculateLayoutInputVertical();
            layoutGroup.SetLayoutVertical();
        }

        var contentSizeFitter = targetTransform.GetComponent<ContentSizeFitter>();
        if (contentSizeFitter != null && contentSizeFitter.enabled)
        {
            contentSizeFitter.SetLayoutHorizontal();
            contentSizeFitter.SetLayoutVertical();
        }

        var rectTransform = targetTransform as RectTransform;
        if (rectTransform != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }
}
