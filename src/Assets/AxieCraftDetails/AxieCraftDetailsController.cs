/*
 * Drives a detail panel where the player dials an axie's base level, spirit grade, six part levels
 * and part evolution levels, and sees the resulting stats. The selected* fields hold the choices.
 * Each Next, Prev or Toggle method changes one of them with wraparound, then calls PopulateAxie.
 * PopulateAxie copies every selection onto the axie held in the shared AxieState, rebuilds the
 * mixer image and skill tabs, and calls RefreshAxie, which recomputes stats on that state and
 * writes them to the labels and images. One of the two Initialize methods has to run first so that
 * axieState.axie is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class AxieCraftDetailsController : MonoBehaviour
{
	public GameObject axieCraftDetailsPanel;
	public int selectedBaseLevel = 1;
	/// <summary>
	/// Six entries, one per part, indexed by the partIndex passed from the UI. PopulateAxie writes
	/// entry j to axie.parts[j], so the axie can't have more parts than this array has entries.
	/// </summary>
	public int[] selectedPartLevels = new int[] { 1, 1, 1, 1, 1, 1 };
	/// <summary>
	/// Evolution level per part, cycling from 1 to GetMaxPartEvoLevel. RefreshAxie turns it into
	/// how many of the three gem images show the class sprite.
	/// </summary>
	public int[] selectedPartEvoLevels = new int[] { 1, 1, 1, 1, 1, 1 };
	public TextMeshProUGUI axieName, axieLevel, axieSpiritGrade, axieId;
	public Image axieClassImage, axieAffinityGemImage;
	public TextMeshProUGUI axieHealth, axieSpeed, axieSkill, axieMorale, axieHP, axieDamage, axieShielding, axieHealing, axieAffinity, axieDodge, axieAccuracy, axieCrit, axieDefense;
	public AxieMixerController axieMixer;
	public List<TextMeshProUGUI> activeGemRequirement;
	public List<TextMeshProUGUI> partNames;
	public List<TextMeshProUGUI> partLevels;
	public List<Image> partImages;
	public List<TextMeshProUGUI> skillDesc;
	public List<GameObject> focusedTabs;
	public List<GameObject> inactiveTabs;
	public List<Image> partEvoGem1Images;
	public List<Image> partEvoGem2Images;
	public List<Image> partEvoGem3Images;
	public Sprite moonSprite, sunSprite, starSprite;
	public int selectedSpiritGrade = 0;
	/// <summary>
	/// 0 shows active skill text, 1 passive and 2 trigger. It also picks which focusedTabs and
	/// inactiveTabs entries are swapped, so it must be a valid index into both lists.
	/// </summary>
	public int skillViewIndex = 0;
	public AxieState axieState;  

	/// <summary>
	/// Copies the axie's own levels into the selections so the panel starts from its real build.
	/// </summary>
	public void InitializeAxie(Axie axie)
	{
		selectedBaseLevel = axie.level;
		selectedSpiritGrade = axie.spiritGrade;
		selectedPartLevels = new int[] { axie.parts[0].level, axie.parts[1].level, axie.parts[2].level, axie.parts[3].level, axie.parts[4].level, axie.parts[5].level };
		selectedPartEvoLevels = new int[] { axie.parts[0].evoLevel, axie.parts[1].evoLevel, axie.parts[2].evoLevel, axie.parts[3].evoLevel, axie.parts[4].evoLevel, axie.parts[5].evoLevel };
		axieState.axie = axie;
		PopulateAxie();
	}

	/// <summary>
	/// Starts from the maximum base level, maximum part levels, spirit grade 0 and evo level 1. The
	/// loop runs over partLevels.Count, the number of level labels, so that list must be no longer
	/// than the axie's parts or the selection array.
	/// </summary>
	public void InitializeAxieWithDefaults(Axie axie)
	{
		selectedBaseLevel = AxieDatabaseHelper.GetMaxLevel();
		selectedSpiritGrade = 0;
		var maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
		selectedPartLevels = new int[] { maxPartLevel, maxPartLevel, maxPartLevel, maxPartLevel, maxPartLevel, maxPartLevel };
		selectedPartEvoLevels = new int[] { 1, 1, 1, 1, 1, 1 };
		var state = axieState;
		state.axie = axie;
		state.axie.level = selectedBaseLevel;
		for (int j = 0; j < partLevels.Count; j++)
		{
			state.axie.parts[j].level = selectedPartLevels[j];
		}
		PopulateAxie();
	}

	public void PopulateAxie()
	{
		var axie = axieState.axie;
		axie.level = selectedBaseLevel;
		axie.spiritGrade = selectedSpiritGrade;
		// Clamping here keeps every part level within 1 to the maximum before it is written, even
		// if the selections came from an axie above the current ceiling. For example, with a
		// maximum of 5, a stored 7 becomes 5.
		ClampSelectedPartLevels();
		for (int j = 0; j < axie.parts.Length; j++)
		{
			axie.parts[j].evoLevel = selectedPartEvoLevels[j];
			axie.parts[j].skillIndex = selectedPartEvoLevels[j];
			axie.parts[j].level = selectedPartLevels[j];
			axie.parts[j].levelIndex = selectedPartLevels[j];
			axie.parts[j].calculated = false;
		}
		// All tabs are reset first; then only the entry at skillViewIndex is shown as focused and
		// its inactive twin hidden.
		for (int j = 0; j < focusedTabs.Count; j++)
		{
			focusedTabs[j].SetActive(false);
		}
		for (int j = 0; j < inactiveTabs.Count; j++)
		{
			inactiveTabs[j].SetActive(true);
		}
		focusedTabs[skillViewIndex].SetActive(true);
		inactiveTabs[skillViewIndex].SetActive(false);
		axieMixer.axie = axie;
		axieMixer.InitiateMix();
		axieName.text = axie.name;
		axieId.text = "#" + axie.id;
		axieClassImage.sprite = axie.axieBase.classSprite;
		RefreshAxie();
	}

	public void RefreshAxie()
	{
		var state = axieState;
		var axie = state.axie;
		// These calculations run before any label is filled, because the final stats and skill
		// requirement shown below are read from the state afterwards.
		state.CalculateStats(new StatModifier());
		state.CalculateBattlePower();
		state.CalculateSkillRequirement();
		axieLevel.text = axie.level.ToString();
		axieSpiritGrade.text = axie.spiritGrade.ToString();
		// An affinity other than Moon, Sun or Star leaves the previous gem sprite in place.
		if (axie.axieBase.baseAffinity.Equals(AxieGemType.Moon))
			axieAffinityGemImage.sprite = moonSprite;
		else if (axie.axieBase.baseAffinity.Equals(AxieGemType.Sun))
			axieAffinityGemImage.sprite = sunSprite;
		else if (axie.axieBase.baseAffinity.Equals(AxieGemType.Star))
			axieAffinityGemImage.sprite = starSprite;
		axieHealth.text = (state.finalHealth).ToString();
		axieSpeed.text = (state.finalSpeed).ToString();
		axieSkill.text = (state.finalSkill).ToString();
		axieMorale.text = (state.finalMorale).ToString();
		axieHP.text = (state.maxHealth).ToString();
		axieDamage.text = (state.damagePower).ToString();
		axieShielding.text = (state.shieldingPower).ToString();
		axieHealing.text = (state.healingPower).ToString();
		// The 0% format multiplies by 100 and rounds, so a factor of 0.254 shows as 25%.
		axieAffinity.text = string.Format("{0:0%}", state.skillAffinity);
		axieDodge.text = string.Format("{0:0%}", state.dodgeFactor);
		axieAccuracy.text = string.Format("{0:0%}", state.accuracyFactor);
		axieCrit.text = string.Format("{0:0%}", state.criticalFactor);
		axieDefense.text = string.Format("{0:0%}", state.defenseFactor);

		// gemModifiers must have at least as many entries as there are requirement labels.
		for (int j = 0; j < activeGemRequirement.Count; j++)
		{
			activeGemRequirement[j].text = state.finalSkillRequirement.gemModifiers[j].ToString();
		}
		// For each part, the label shows the level of the skill base chosen for this axie (monster
		// or not), and the description follows the selected tab. A skillViewIndex outside 0 to 2
		// leaves the old text.
		for (int j = 0; j < axie.parts.Length; j++)
		{
			var skillBase = axie.parts[j].GetAxieSkillBase(axie.isMonster);
			partNames[j].text = skillBase.partName;
			partLevels[j].text = "Lv " + skillBase.level.ToString();
			partImages[j].sprite = axie.parts[j].partBase.image;
			if (skillViewIndex == 0)
			{
				skillDesc[j].text = skillBase.GetActiveSkillEffectDesc();
			}
			else if (skillViewIndex == 1)
			{
				skillDesc[j].text = skillBase.GetPassiveSkillEffectDesc();
			}
			else if (skillViewIndex == 2)
			{
				skillDesc[j].text = skillBase.GetTriggerSkillEffectDesc();
			}
			var partClass = skillBase.partBase.partClass;
			var partGemSpriteNoClass = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
			var partGemSpriteWithClass = AxieDatabaseHelper.GetPartGemSprite(partClass);
			// The evo level sets how many of the three gem slots show the class gem, filling from
			// the first: 3 gives three, 2 gives two, and 1 or any other value gives one. The
			// remaining slots show the classless gem.
			if (selectedPartEvoLevels[j] == 3)
			{
				partEvoGem1Images[j].sprite = partGemSpriteWithClass;
				partEvoGem2Images[j].sprite = partGemSpriteWithClass;
				partEvoGem3Images[j].sprite = partGemSpriteWithClass;
			}
			else if (selectedPartEvoLevels[j] == 2)
			{
				partEvoGem1Images[j].sprite = partGemSpriteWithClass;
				partEvoGem2Images[j].sprite = partGemSpriteWithClass;
				partEvoGem3Images[j].sprite = partGemSpriteNoClass;
			}
			else
			{
				partEvoGem1Images[j].sprite = partGemSpriteWithClass;
				partEvoGem2Images[j].sprite = partGemSpriteNoClass;
				partEvoGem3Images[j].sprite = partGemSpriteNoClass;
			}
		}
	}

	/// <summary>
	/// Wraps past the maximum back to 1. For example, if GetMaxLevel returns 60, level 60 steps to
	/// 1.
	/// </summary>
	public void NextBaseLevel()
	{
		var temp = selectedBaseLevel;
		++temp;
		if (temp > AxieDatabaseHelper.GetMaxLevel())
		{
			temp = 1;
		}
		selectedBaseLevel = temp;
		if (axieState != null)
		{
			axieState.axie.level = temp;
			PopulateAxie();
		}
	}

	/// <summary>
	/// Wraps below 1 to the maximum; the axie's level itself is written by PopulateAxie.
	/// </summary>
	public void PrevBaseLevel()
	{
		var temp = selectedBaseLevel;
		--temp;
		if (temp < 1)
		{
			temp = AxieDatabaseHelper.GetMaxLevel();
		}
		selectedBaseLevel = temp;
		if (axieState != null)
		{
			PopulateAxie();
		}
	}

	/// <summary>
	/// Spirit grade runs from 0, not 1, up to GetMaxSpiritGrade, and wraps in both directions.
	/// </summary>
	public void NextSpiritGrade()
	{
		var temp = selectedSpiritGrade;
		++temp;
		if (temp > AxieDatabaseHelper.GetMaxSpiritGrade())
		{
			temp = 0;
		}
		selectedSpiritGrade = temp;
		if (axieState != null)
		{
			axieState.axie.spiritGrade = temp;
			PopulateAxie();
		}
	}

	public void PrevSpiritGrade()
	{
		var temp = selectedSpiritGrade;
		--temp;
		if (temp < 0)
		{
			temp = AxieDatabaseHelper.GetMaxSpiritGrade();
		}
		selectedSpiritGrade = temp;
		if (axieState != null)
		{
			PopulateAxie();
		}
	}

	/// <summary>
	/// partIndex must be 0 to 5. The level wraps between 1 and the maximum part level.
	/// </summary>
	public void NextPartLevel(int partIndex)
	{
		var temp = selectedPartLevels[partIndex];
		++temp;
		if (temp > GetSelectedMaxPartLevel())
		{
			temp = 1;
		}
		selectedPartLevels[partIndex] = temp;
		if (axieState != null)
		{
			PopulateAxie();
		}
	}

	public void PrevPartLevel(int partIndex)
	{
		var temp = selectedPartLevels[partIndex];
		--temp;
		if (temp < 1)
		{
			temp = GetSelectedMaxPartLevel();
		}
		selectedPartLevels[partIndex] = temp;
		if (axieState != null)
		{
			PopulateAxie();
		}
	}

	/// <summary>
	/// Cycles forward only, from 1 up to GetMaxPartEvoLevel and then back to 1.
	/// </summary>
	public void ToggleEvoLevel(int partIndex)
	{
		var temp = selectedPartEvoLevels[partIndex];
		++temp;
		if (temp > AxieDatabaseHelper.GetMaxPartEvoLevel())
		{
			temp = 1;
		}
		selectedPartEvoLevels[partIndex] = temp;
		if (axieState != null)
		{
			PopulateAxie();
		}
	}

	/// <summary>
	/// Goes through PopulateAxie rather than RefreshAxie, because tab visibility is updated only
	/// there.
	/// </summary>
	public void SetSkillView(int index)
	{
		skillViewIndex = index;
		PopulateAxie();
	}

	public void DisplayAxieCraftDetailsPanel()
	{
		axieCraftDetailsPanel.SetActive(true);
	}

	public void HideAxieCraftDetailsPanel()
	{
		axieCraftDetailsPanel.SetActive(false);
	}

	/// <summary>
	/// The one place that sets the part level ceiling, used both for cycling and for clamping.
	/// </summary>
	private int GetSelectedMaxPartLevel()
	{
		return AxieDatabaseHelper.GetMaxPartLevel();
	}

	private void ClampSelectedPartLevels()
	{
		var maxPartLevel = GetSelectedMaxPartLevel();
		for (int j = 0; j < selectedPartLevels.Length; j++)
		{
			selectedPartLevels[j] = Mathf.Clamp(selectedPartLevels[j], 1, maxPartLevel);
		}
	}
}
