/*
 * Fills one node of a skill index UI with one skill's data: its level, part image and name, three
 * evolution gems, up to three effect descriptions and a gem requirement badge. SetSkillBase is the
 * only method. It stores the passed controller, indices and skill in public fields, then sets
 * every widget from those values. Each effect section and the requirement badge are either shown
 * or hidden on every call, so a node always reflects the most recent skill passed in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using TMPro;
using DarkTonic.MasterAudio;

public class SkillIndexNodeController : MonoBehaviour
{
    public TextMeshProUGUI skillLevelText;
    public Image partImage;
    public TextMeshProUGUI skillNameText;
    public Image skillEvoGem1Image;
    public Image skillEvoGem2Image;
    public Image skillEvoGem3Image;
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

    //Build Time Fields
    public int partIndex;
    public int skillIndex;
    public int levelIndex;
    public int evoLevel;
    public AxieSkillBase axieSkillBaseRef;
    public SkillIndexController skillIndexController;

    /// <summary>
    /// Of the stored indices, only evoLevel is read again in this method. partName goes straight to
    /// the name text, and partBase supplies only the part sprite.
    /// </summary>
    public void SetSkillBase(SkillIndexController skillIndexController, AxieSkillBase axieSkillBase, AxieClass axieClass, PartBase partBase, string partName, int skillIndex, int evoLevel, int levelIndex)
    {
        this.skillIndexController = skillIndexController;
        this.skillIndex = skillIndex;
        this.levelIndex = levelIndex;
        this.evoLevel = evoLevel;
        this.axieSkillBaseRef = axieSkillBase;

        skillLevelText.text = "Lv " + axieSkillBaseRef.level;
        partImage.sprite = partBase.image;
        skillNameText.text = partName;
        // The class-less gem sprite marks unfilled evolution slots, and the class-coloured sprite
        // marks filled ones.
        Sprite partGemSprite = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
        Sprite partGemClassSprite = AxieDatabaseHelper.GetPartGemSprite(axieClass);

        // Gems fill from left to right. evoLevel 3 gives three class gems and 2 gives two class
        // gems and one plain one. Any other value, such as 0, 1 or 4, falls to the last branch:
        // one class gem and two plain ones.
        if (evoLevel == 3)
        {
            skillEvoGem1Image.sprite = partGemClassSprite;
            skillEvoGem2Image.sprite = partGemClassSprite;
            skillEvoGem3Image.sprite = partGemClassSprite;
        }
        else if (evoLevel == 2)
        {
            skillEvoGem1Image.sprite = partGemClassSprite;
            skillEvoGem2Image.sprite = partGemClassSprite;
            skillEvoGem3Image.sprite = partGemSprite;
        }
        else
        {
            skillEvoGem1Image.sprite = partGemClassSprite;
            skillEvoGem2Image.sprite = partGemSprite;
            skillEvoGem3Image.sprite = partGemSprite;
        };

        if (axieSkillBaseRef != null)
        {
            string activeDesc = axieSkillBaseRef.GetActiveSkillEffectDesc();
            string passiveDesc = axieSkillBaseRef.GetPassiveSkillEffectDesc();
            string triggerDesc = axieSkillBaseRef.GetTriggerSkillEffectDesc();
            // A description is shown only when it is non-empty and is not the literal text "None".
            // Otherwise its whole root is hidden, so stale text from an earlier skill stays
            // invisible.
            if (activeDesc.Length > 0 && !activeDesc.Equals("None"))
            {
                skillActiveDescText.text = activeDesc;
                skillActiveRoot.SetActive(true);
            }
            else
            {
                skillActiveRoot.SetActive(false);
            }

            if (passiveDesc.Length > 0 && !passiveDesc.Equals("None"))
            {
                skillPassiveDescText.text = passiveDesc;
                skillPassiveRoot.SetActive(true);
            }
            else
            {
                skillPassiveRoot.SetActive(false);
            }

            if (triggerDesc.Length > 0 && !triggerDesc.Equals("None"))
            {
                skillTriggerDescText.text = triggerDesc;
                skillTriggerRoot.SetActive(true);
            }
            else
            {
                skillTriggerRoot.SetActive(false);
            }

            BoardModifier skillReq = axieSkillBaseRef.GetSkillRequirement();
            // Only the first positive count among indices 0, 1 and 2 is shown, in that order:
            // index 0 uses the moon sprite, 1 the star and 2 the sun. For example, modifiers {0,
            // 2, 3} show the star with "2", and the sun count of 3 is not shown.
            if (skillReq.gemModifiers[0] > 0)
            {
                skillReqImage.sprite = moonSprite;
                skillReqText.text = skillReq.gemModifiers[0].ToString();
                skillReqImage.gameObject.SetActive(true);
            }
            else if (skillReq.gemModifiers[1] > 0)
            {
                skillReqImage.sprite = starSprite;
                skillReqText.text = skillReq.gemModifiers[1].ToString();
                skillReqImage.gameObject.SetActive(true);
            }
            else if (skillReq.gemModifiers[2] > 0)
            {
                skillReqImage.sprite = sunSprite;
                skillReqText.text = skillReq.gemModifiers[2].ToString();
                skillReqImage.gameObject.SetActive(true);
            }
            else
            {
                // With no positive requirement, the count text is cleared and the badge is hidden.
                skillReqText.text = "";
                skillReqImage.gameObject.SetActive(false);
            }
        }
    }
}
