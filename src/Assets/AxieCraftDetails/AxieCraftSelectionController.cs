/*
 * Backs one axie card in an enlist list. SetAxie fills the card and its AxieState with a given
 * axie and index. The button handlers pass that index to EnlistAxieController, either to toggle
 * enlistment or to open the detail view. The selected flag and the highlight frame stay in step
 * through SetSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class AxieCraftSelectionController : MonoBehaviour
{
	public EnlistAxieController enlistAxieController;
	public Button rootButton;
	public GameObject rootObject, selectedFrame;
	public Image axieImage;
	public AxieMixerController axieMixer;
	public Image axieClassImage, axieCardBaseImage;
	public TextMeshProUGUI axieName, axieLevel, axieSpiritGrade;
	public bool selected;
	public Axie axieRef;
	public AxieState axieStateRef;
	public int axieIndex;

	public void SetSelected(bool selected)
	{
		this.selected = selected;
		selectedFrame.SetActive(selected);
	}

	public void SetAxie(Axie axie, int axieIndex, bool selected)
	{
		// The card's AxieState receives the axie and its list index as well as the card's own
		// fields.
		axieStateRef.axie = axie;
		axieStateRef.axieIndex = axieIndex;
		SetSelected(selected);
		this.axieIndex = axieIndex;
		axieRef = axie;

		axieMixer.axie = axie;
		axieMixer.InitiateMix();
		axieName.text = axieRef.name;
		axieLevel.text = axieRef.level.ToString();
		axieSpiritGrade.text = axieRef.spiritGrade.ToString();
		axieClassImage.sprite = axieRef.axieBase.classSprite;
		axieCardBaseImage.color = axieRef.axieBase.baseColor;
	}

	/// <summary>
	/// Plays a click sound, then enlists if the card is not selected and delists if it is. The flag
	/// itself changes only through SetSelected.
	/// </summary>
	public void SelectAxie()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		if (!selected)
		{
			enlistAxieController.EnlistAxie(axieIndex);
		}
		else
		{
			enlistAxieController.DelistAxie(axieIndex);
		}
	}

	public void ViewDetail()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		enlistAxieController.OpenAxieDetailByIndex(axieIndex);
	}
}
