using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

public class SpiritTempleController : MonoBehaviour
{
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

	public AxieState fromAxieState;

	public AxieState toAxieState;

	private Axie pendingRefineAxie;

	private int pendingSpiritStoneRequired;

	private int pendingShardRequired;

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
		if (inlineBusyTarget != null && inlineBusyTarget.isBusy)
		{
			inlineBusyTarget.SetIdleState(alpha, interactable, interactable, label, interactable);
			return;
		}
		if (rebornButtonText != null)
		{
			((TMP_Text)rebornButtonText).text = label;
		}
		if (rebornButtonGroup != null)
		{
			rebornButtonGroup.interactable = interactable;
			rebornButtonGroup.alpha = alpha;
			rebornButtonGroup.blocksRaycasts = interactable;
		}
		if (inlineBusyTarget != null)
		{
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
		axieList = ((!AxieSessionHelper.GetShowStarterAxies()) ? AxieSessionHelper.GetAxieListWithoutStarterAxies() : AxieSessionHelper.GetAxieList());
		selectedAxieIndex = 0;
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
		if (spiritGrade >= maxSpiritGrade)
		{
			((TMP_Text)spiritStoneCountText).text = accountItemQuantityByType.ToString();
			((TMP_Text)shardCountText).text = shardAmount.ToString();
			ApplyRebornButtonState("MAXED", false, 0.8f);
			Axie axie = selectedAxie.Clone();
			fromAxieState.axie = axie;
			int morphPartCount = AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);
			fromAxieState.CalculateStats(new StatModifier());
			((TMP_Text)fromSpiritGradeText).text = axie.spiritGrade.ToString();
			((TMP_Text)fromHealthText).text = fromAxieState.finalHealth.ToString();
			((TMP_Text)fromSpeedText).text = fromAxieState.finalSpeed.ToString();
			((TMP_Text)fromSkillText).text = fromAxieState.finalSkill.ToString();
			((TMP_Text)fromMoraleText).text = fromAxieState.finalMorale.ToString();
			((TMP_Text)fromMorphText).text = morphPartCount.ToString();
			((TMP_Text)toSpiritGradeText).text = axie.spiritGrade.ToString();
			((TMP_Text)toHealthText).text = "0";
			((Graphic)toHealthText).color = normalColor;
			((TMP_Text)toSkillText).text = "0";
			((Graphic)toSkillText).color = normalColor;
			((TMP_Text)toSpeedText).text = "0";
			((Graphic)toSpeedText).color = normalColor;
			((TMP_Text)toMoraleText).text = "0";
			((Graphic)toMoraleText).color = normalColor;
			((TMP_Text)toMorphText).text = "0";
			((Graphic)toMorphText).color = normalColor;
			statPanel.SetActive(true);
		}
		else
		{
			int tier = selectedAxie.tier;
			int spiritStoneRequired = AxieDatabaseHelper.GetSpiritStoneRequired(spiritGrade, tier);
			int spiritShardRequired = AxieDatabaseHelper.GetSpiritShardRequired(spiritGrade);
			((TMP_Text)spiritStoneCountText).text = accountItemQuantityByType + "/" + spiritStoneRequired;
			((TMP_Text)shardCountText).text = shardAmount + "/" + spiritShardRequired;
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
			((TMP_Text)fromSpiritGradeText).text = currentAxie.spiritGrade.ToString();
			((TMP_Text)fromHealthText).text = fromAxieState.finalHealth.ToString();
			((TMP_Text)fromSpeedText).text = fromAxieState.finalSpeed.ToString();
			((TMP_Text)fromSkillText).text = fromAxieState.finalSkill.ToString();
			((TMP_Text)fromMoraleText).text = fromAxieState.finalMorale.ToString();
			((TMP_Text)fromMorphText).text = currentMorphPartCount.ToString();
			int healthDelta = toAxieState.finalHealth - fromAxieState.finalHealth;
			int skillDelta = toAxieState.finalSkill - fromAxieState.finalSkill;
			int speedDelta = toAxieState.finalSpeed - fromAxieState.finalSpeed;
			int moraleDelta = toAxieState.finalMorale - fromAxieState.finalMorale;
			int morphCountDelta = nextMorphPartCount - currentMorphPartCount;
			((TMP_Text)toSpiritGradeText).text = nextGradeAxie.spiritGrade.ToString();
			if (healthDelta > 0)
			{
				((TMP_Text)toHealthText).text = "+" + healthDelta;
				((Graphic)toHealthText).color = positiveColor;
			}
			else
			{
				((TMP_Text)toHealthText).text = healthDelta.ToString();
				((Graphic)toHealthText).color = normalColor;
			}
			if (skillDelta > 0)
			{
				((TMP_Text)toSkillText).text = "+" + skillDelta;
				((Graphic)toSkillText).color = positiveColor;
			}
			else
			{
				((TMP_Text)toSkillText).text = skillDelta.ToString();
				((Graphic)toSkillText).color = normalColor;
			}
			if (speedDelta > 0)
			{
				((TMP_Text)toSpeedText).text = "+" + speedDelta;
				((Graphic)toSpeedText).color = positiveColor;
			}
			else
			{
				((TMP_Text)toSpeedText).text = speedDelta.ToString();
				((Graphic)toSpeedText).color = normalColor;
			}
			if (moraleDelta > 0)
			{
				((TMP_Text)toMoraleText).text = "+" + moraleDelta;
				((Graphic)toMoraleText).color = positiveColor;
			}
			else
			{
				((TMP_Text)toMoraleText).text = moraleDelta.ToString();
				((Graphic)toMoraleText).color = normalColor;
			}
			if (morphCountDelta > 0)
			{
				((TMP_Text)toMorphText).text = "+" + morphCountDelta;
				((Graphic)toMorphText).color = positiveColor;
			}
			else
			{
				((TMP_Text)toMorphText).text = morphCountDelta.ToString();
				((Graphic)toMorphText).color = normalColor;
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
		((Graphic)axieBorderImage).color = selectedAxie.axieBase.baseColor;
		axieClassImage.sprite = selectedAxie.axieBase.classSprite;
		((TMP_Text)axieNameText).text = selectedAxie.name;
		((TMP_Text)axieLevelText).text = selectedAxie.level.ToString();
		((TMP_Text)axieSpiritGradeText).text = selectedAxie.spiritGrade.ToString();
	}

	public void PrevAxie()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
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
		if (lobbyController.TryBeginInlineRequest(SpiritTempleRequestKey, busyTarget))
		{
			pendingRefineAxie = selectedAxie;
			pendingSpiritStoneRequired = AxieDatabaseHelper.GetSpiritStoneRequired(selectedAxie.spiritGrade, selectedAxie.tier);
			pendingShardRequired = AxieDatabaseHelper.GetSpiritShardRequired(selectedAxie.spiritGrade);
			GenericAxieRequest genericAxieRequest = new GenericAxieRequest();
			genericAxieRequest.data = new GenericAxieRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAxie.id);
			axieRebornEffect.SetActive(true);
			refiningAxie = pendingRefineAxie;
			APIHelper.RefineSpirit(genericAxieRequest, CheckRefineSpiritResponseAndUpdateExtData);
		}
	}

	public void CheckRefineSpiritResponseAndUpdateExtData()
	{
		axieRebornEffect.SetActive(false);
		if (APIHelper.instance.refineSpiritResponse != null && APIHelper.instance.refineSpiritResponse.resultCode.Equals("0"))
		{
			obtainedController.ResetObtainedList();
			obtainedController.SetTitle("SPIRIT UPGRADED");
			string text = "Spirit Grade " + (pendingRefineAxie.spiritGrade + 1);
			obtainedController.SetAxieLevelObtained(pendingRefineAxie, text);
			obtainedController.DisplayObtainedPanel();
			AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritStone, pendingSpiritStoneRequired);
			AxieSessionHelper.UpdateShardAmount(-pendingShardRequired);
			AxieSessionHelper.UpdateAxieInList(new AxieExtDataObj
			{
				axieId = pendingRefineAxie.id,
				level = 1,
				exp = 0,
				mastery = pendingRefineAxie.mastery,
				spiritGrade = pendingRefineAxie.spiritGrade + 1
			});
			lobbyController.EndInlineRequest(SpiritTempleRequestKey);
			lobbyController.RefreshAxieData();
			InitiateSpiritTemple();
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
			lobbyController.MarkDirty(LobbyUiScope.Forge);
		}
		else
		{
			lobbyController.EndInlineRequest(SpiritTempleRequestKey);
			lobbyController.DisplayErrorPanel((APIHelper.instance.refineSpiritResponse != null) ? APIHelper.instance.refineSpiritResponse.resultMessage : "Request failed");
		}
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
