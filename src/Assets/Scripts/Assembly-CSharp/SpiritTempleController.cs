/*
 * Drives the spirit temple panel, where the player steps through their axies, compares stats at
 * the current and next spirit grade, and pays spirit stones and shards to raise the grade by one.
 * InitiateSpiritTemple loads the list and picks the selected axie, and RefreshSpiritTemplePanel
 * then redraws the axie card and the refine preview; PrevAxie and NextAxie move the selection in a
 * ring. RefineSpirit stores the axie and its cost in pending fields before sending the request.
 * The response callback uses those fields to apply the result locally, then clears them.
 * refiningAxie carries the chosen axie across the reload so the selection stays on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

public class SpiritTempleController : MonoBehaviour
{
	/// <summary>
	/// TryBeginInlineRequest and both EndInlineRequest calls must use this same key, so the request
	/// that was begun is the one that gets released.
	/// </summary>
	private const string SpiritTempleRequestKey = "spirit-temple.refine";

	public GameObject spiritTemplePanel;

	public EditTeamController editTeamController;

	public AxieLobbyController lobbyController;

	public ObtainedController obtainedController;

	public AxieMixerController axieMixer;

	public Image axieClassImage;

	public Image axieBorderImage;

	public TextMeshProUGUI axieLevelText;

	public TextMeshProUGUI axieNameText;

	public TextMeshProUGUI axieSpiritGradeText;

	public GameObject axieRebornEffect;

	public GameObject statPanel;

	public TextMeshProUGUI spiritStoneCountText;

	public TextMeshProUGUI shardCountText;

	public CanvasGroup rebornButtonGroup;

	public TextMeshProUGUI rebornButtonText;

	public TextMeshProUGUI fromSpiritGradeText;

	public TextMeshProUGUI toSpiritGradeText;

	public TextMeshProUGUI fromHealthText;

	public TextMeshProUGUI toHealthText;

	public TextMeshProUGUI fromSpeedText;

	public TextMeshProUGUI toSpeedText;

	public TextMeshProUGUI fromSkillText;

	public TextMeshProUGUI toSkillText;

	public TextMeshProUGUI fromMoraleText;

	public TextMeshProUGUI toMoraleText;

	public TextMeshProUGUI fromMorphText;

	public TextMeshProUGUI toMorphText;

	public Color normalColor;

	public Color positiveColor;

	public List<Axie> axieList;

	public int selectedAxieIndex;

	public Axie selectedAxie;

	public Axie refiningAxie;

	/// <summary>
	/// RefreshRefineInfo gives these Clone() results and reuses them for the stat preview; the "to"
	/// state's axie has its spiritGrade raised before stats are calculated.
	/// </summary>
	public AxieState fromAxieState;

	public AxieState toAxieState;

	/// <summary>
	/// Set in RefineSpirit and read in CheckRefineSpiritResponseAndUpdateExtData, then reset to
	/// null and 0 after either outcome. The cost is taken at send time, so the local deduction
	/// matches that request even if the selection changes before the response arrives.
	/// </summary>
	private Axie pendingRefineAxie;

	private int pendingSpiritStoneRequired;

	private int pendingShardRequired;

	/// <summary>
	/// Can return null, so every caller checks before using the result; while busy the button shows
	/// "..." at alpha 0.6.
	/// </summary>
	private InlineBusyTarget EnsureRebornBusyTarget()
	{
		InlineBusyTarget inlineBusyTarget = LobbyBusyButtonUtility.Prepare(rebornButtonGroup, "...", rebornButtonText);
		if (inlineBusyTarget != null)
		{
			inlineBusyTarget.busyAlpha = 0.6f;
		}
		return inlineBusyTarget;
	}

	private void ApplyRebornButtonState(string label, bool interactable, float alpha)
	{
		InlineBusyTarget inlineBusyTarget = EnsureRebornBusyTarget();
		// While a request is running, the new label and interactivity are stored as the idle state
		// to restore later, so the busy look is not overwritten.
		if (inlineBusyTarget != null && inlineBusyTarget.isBusy)
		{
			inlineBusyTarget.SetIdleState(alpha, interactable, interactable, label, interactable);
			return;
		}
		if (rebornButtonText != null)
		{
			rebornButtonText.text = label;
		}
		if (rebornButtonGroup != null)
		{
			rebornButtonGroup.interactable = interactable;
			rebornButtonGroup.alpha = alpha;
			rebornButtonGroup.blocksRaycasts = interactable;
		}
		if (inlineBusyTarget != null)
		{
			// Records the state just applied as the idle state, so ending a busy phase returns the
			// button to it.
			inlineBusyTarget.CaptureCurrentIdleState();
		}
	}

	public void InitiateAndDisplaySpiritTemple()
	{
		InitiateSpiritTemple();
		DisplaySpiritTemple();
	}

	public void InitiateSpiritTemple()
	{
		// Starter axies are left out unless the session's show-starter flag is set.
		axieList = ((!AxieSessionHelper.GetShowStarterAxies()) ? AxieSessionHelper.GetAxieListWithoutStarterAxies() : AxieSessionHelper.GetAxieList());
		selectedAxieIndex = 0;
		// After a refine, the same axie is found again by id so the selection does not jump.
		// refiningAxie is then cleared, so later openings start at index 0. If the id is missing,
		// the index stays 0. An empty list makes the indexing below throw.
		if (refiningAxie != null)
		{
			for (int i = 0; i < axieList.Count; i++)
			{
				if (axieList[i].id.Equals(refiningAxie.id))
				{
					selectedAxieIndex = i;
				}
			}
			refiningAxie = null;
		}
		selectedAxie = axieList[selectedAxieIndex];
		RefreshSpiritTemplePanel();
	}

	public void DisplayAxieDetail()
	{
		editTeamController.OpenAxieDetailSingle(selectedAxie.id);
	}

	public void RefreshRefineInfo()
	{
		int level = selectedAxie.level;
		int spiritGrade = selectedAxie.spiritGrade;
		int maxSpiritGrade = AxieDatabaseHelper.GetMaxSpiritGrade();
		int shardAmount = AxieSessionHelper.GetAccountWallet().shardAmount;
		int accountItemQuantityByType = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.SpiritStone);
		// At max grade there is no cost to show: the counts appear without a "/required" part, the
		// button reads "MAXED" and is disabled, and every "to" value is "0".
		if (spiritGrade >= maxSpiritGrade)
		{
			spiritStoneCountText.text = accountItemQuantityByType.ToString();
			shardCountText.text = shardAmount.ToString();
			ApplyRebornButtonState("MAXED", false, 0.8f);
			Axie axie = selectedAxie.Clone();
			fromAxieState.axie = axie;
			int morphPartCount = AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);
			fromAxieState.CalculateStats(new StatModifier());
			fromSpiritGradeText.text = axie.spiritGrade.ToString();
			fromHealthText.text = fromAxieState.finalHealth.ToString();
			fromSpeedText.text = fromAxieState.finalSpeed.ToString();
			fromSkillText.text = fromAxieState.finalSkill.ToString();
			fromMoraleText.text = fromAxieState.finalMorale.ToString();
			fromMorphText.text = morphPartCount.ToString();
			toSpiritGradeText.text = axie.spiritGrade.ToString();
			toHealthText.text = "0";
			toHealthText.color = normalColor;
			toSkillText.text = "0";
			toSkillText.color = normalColor;
			toSpeedText.text = "0";
			toSpeedText.color = normalColor;
			toMoraleText.text = "0";
			toMoraleText.color = normalColor;
			toMorphText.text = "0";
			toMorphText.color = normalColor;
			statPanel.SetActive(true);
		}
		else
		{
			int tier = selectedAxie.tier;
			int spiritStoneRequired = AxieDatabaseHelper.GetSpiritStoneRequired(spiritGrade, tier);
			int spiritShardRequired = AxieDatabaseHelper.GetSpiritShardRequired(spiritGrade);
			spiritStoneCountText.text = accountItemQuantityByType + "/" + spiritStoneRequired;
			shardCountText.text = shardAmount + "/" + spiritShardRequired;
			// Below the max level the button stays disabled whatever the resources. At max level
			// it is enabled only when both stones and shards meet the requirement.
			if (level < AxieDatabaseHelper.GetMaxLevel())
			{
				ApplyRebornButtonState("Lv 50 Required", false, 0.8f);
			}
			else if (accountItemQuantityByType >= spiritStoneRequired && shardAmount >= spiritShardRequired)
			{
				ApplyRebornButtonState("REBORN", true, 1f);
			}
			else
			{
				ApplyRebornButtonState("REBORN", false, 0.8f);
			}
			Axie currentAxie = selectedAxie.Clone();
			Axie nextGradeAxie = selectedAxie.Clone();
			nextGradeAxie.spiritGrade++;
			int currentMorphPartCount = AxieDatabaseHelper.GetMorphPartCount(currentAxie.spiritGrade, currentAxie.tier);
			int nextMorphPartCount = AxieDatabaseHelper.GetMorphPartCount(nextGradeAxie.spiritGrade, nextGradeAxie.tier);
			fromAxieState.axie = currentAxie;
			toAxieState.axie = nextGradeAxie;
			fromAxieState.CalculateStats(new StatModifier());
			toAxieState.CalculateStats(new StatModifier());
			fromSpiritGradeText.text = currentAxie.spiritGrade.ToString();
			fromHealthText.text = fromAxieState.finalHealth.ToString();
			fromSpeedText.text = fromAxieState.finalSpeed.ToString();
			fromSkillText.text = fromAxieState.finalSkill.ToString();
			fromMoraleText.text = fromAxieState.finalMorale.ToString();
			fromMorphText.text = currentMorphPartCount.ToString();
			// For example, health going from 200 to 212 shows "+12" in positiveColor. A zero or
			// negative delta, such as "0" or "-3", is shown unsigned in normalColor.
			int healthDelta = toAxieState.finalHealth - fromAxieState.finalHealth;
			int skillDelta = toAxieState.finalSkill - fromAxieState.finalSkill;
			int speedDelta = toAxieState.finalSpeed - fromAxieState.finalSpeed;
			int moraleDelta = toAxieState.finalMorale - fromAxieState.finalMorale;
			int morphCountDelta = nextMorphPartCount - currentMorphPartCount;
			toSpiritGradeText.text = nextGradeAxie.spiritGrade.ToString();
			if (healthDelta > 0)
			{
				toHealthText.text = "+" + healthDelta;
				toHealthText.color = positiveColor;
			}
			else
			{
				toHealthText.text = healthDelta.ToString();
				toHealthText.color = normalColor;
			}
			if (skillDelta > 0)
			{
				toSkillText.text = "+" + skillDelta;
				toSkillText.color = positiveColor;
			}
			else
			{
				toSkillText.text = skillDelta.ToString();
				toSkillText.color = normalColor;
			}
			if (speedDelta > 0)
			{
				toSpeedText.text = "+" + speedDelta;
				toSpeedText.color = positiveColor;
			}
			else
			{
				toSpeedText.text = speedDelta.ToString();
				toSpeedText.color = normalColor;
			}
			if (moraleDelta > 0)
			{
				toMoraleText.text = "+" + moraleDelta;
				toMoraleText.color = positiveColor;
			}
			else
			{
				toMoraleText.text = moraleDelta.ToString();
				toMoraleText.color = normalColor;
			}
			if (morphCountDelta > 0)
			{
				toMorphText.text = "+" + morphCountDelta;
				toMorphText.color = positiveColor;
			}
			else
			{
				toMorphText.text = morphCountDelta.ToString();
				toMorphText.color = normalColor;
			}
			statPanel.SetActive(true);
		}
	}

	public void RefreshSpiritTemplePanel()
	{
		RefreshAxieInfo();
		RefreshRefineInfo();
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
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
		// Wraps around, so from index 0 it goes to the last axie; with one axie the index stays at
		// 0.
		if (selectedAxieIndex - 1 < 0)
		{
			selectedAxieIndex = axieList.Count - 1;
		}
		else
		{
			selectedAxieIndex--;
		}
		selectedAxie = axieList[selectedAxieIndex];
		RefreshSpiritTemplePanel();
	}

	public void NextAxie()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
		// Wraps around, so from the last axie it goes back to index 0.
		if (selectedAxieIndex + 1 >= axieList.Count)
		{
			selectedAxieIndex = 0;
		}
		else
		{
			selectedAxieIndex++;
		}
		selectedAxie = axieList[selectedAxieIndex];
		RefreshSpiritTemplePanel();
	}

	public void RefineSpirit()
	{
		InlineBusyTarget busyTarget = EnsureRebornBusyTarget();
		// When this returns false, nothing is sent and no field changes.
		if (lobbyController.TryBeginInlineRequest(SpiritTempleRequestKey, busyTarget))
		{
			pendingRefineAxie = selectedAxie;
			pendingSpiritStoneRequired = AxieDatabaseHelper.GetSpiritStoneRequired(selectedAxie.spiritGrade, selectedAxie.tier);
			pendingShardRequired = AxieDatabaseHelper.GetSpiritShardRequired(selectedAxie.spiritGrade);
			GenericAxieRequest genericAxieRequest = new GenericAxieRequest();
			genericAxieRequest.data = new GenericAxieRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAxie.id);
			axieRebornEffect.SetActive(true);
			// Lets the InitiateSpiritTemple call in the callback select this axie again after the
			// list is reloaded.
			refiningAxie = pendingRefineAxie;
			APIHelper.RefineSpirit(genericAxieRequest, CheckRefineSpiritResponseAndUpdateExtData);
		}
	}

	public void CheckRefineSpiritResponseAndUpdateExtData()
	{
		axieRebornEffect.SetActive(false);
		// Only a response that exists and has resultCode "0" counts as success; anything else,
		// including a null response, goes to the error branch.
		if (APIHelper.instance.refineSpiritResponse != null && APIHelper.instance.refineSpiritResponse.resultCode.Equals("0"))
		{
			obtainedController.ResetObtainedList();
			obtainedController.SetTitle("SPIRIT UPGRADED");
			// The new grade is computed from the pending axie's grade plus one, the same value
			// written to the list below.
			string text = "Spirit Grade " + (pendingRefineAxie.spiritGrade + 1);
			obtainedController.SetAxieLevelObtained(pendingRefineAxie, text);
			obtainedController.DisplayObtainedPanel();
			// Deducts the stone and shard amounts captured when the request was sent, not values
			// recalculated now.
			AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritStone, pendingSpiritStoneRequired);
			AxieSessionHelper.UpdateShardAmount(-pendingShardRequired);
			// Writes the refined axie back to the session list at level 1 with 0 exp, the next
			// spirit grade and unchanged mastery.
			AxieSessionHelper.UpdateAxieInList(new AxieExtDataObj
			{
				axieId = pendingRefineAxie.id,
				level = 1,
				exp = 0,
				mastery = pendingRefineAxie.mastery,
				spiritGrade = pendingRefineAxie.spiritGrade + 1
			});
			// The request is ended in both branches, and here it is ended before the panel
			// reloads.
			lobbyController.EndInlineRequest(SpiritTempleRequestKey);
			lobbyController.RefreshAxieData();
			// Rebuilds the list and panel from the updated session data and reselects
			// refiningAxie.
			InitiateSpiritTemple();
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
			lobbyController.MarkDirty(LobbyUiScope.Forge);
		}
		else
		{
			lobbyController.EndInlineRequest(SpiritTempleRequestKey);
			// Falls back to a fixed message when no response object exists.
			lobbyController.DisplayErrorPanel((APIHelper.instance.refineSpiritResponse != null) ? APIHelper.instance.refineSpiritResponse.resultMessage : "Request failed");
		}
		// Cleared after success and failure alike, so no old cost can be applied again.
		pendingRefineAxie = null;
		pendingSpiritStoneRequired = 0;
		pendingShardRequired = 0;
	}

	public void DisplaySpiritTemple()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
		LobbyUiTransitionUtility.Show(spiritTemplePanel);
	}

	public void CloseSpiritTemple()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
		HideSpiritTemple();
	}

	public void HideSpiritTemple()
	{
		LobbyUiTransitionUtility.Hide(spiritTemplePanel);
	}
}
