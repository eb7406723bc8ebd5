/*
 * Drives one axie card in a team-editing list. SetAxie stores an Axie and its index both here and
 * in the AxieState, then fills the name, level, spirit grade, class icon and base colour.
 * RefreshAxie re-reads those fields and the image sprite. Clicks play "ButtonClick" through
 * MasterAudio and pass to EditTeamController, either to select the axie or to open its detail
 * view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static DarkTonic.MasterAudio.MasterAudio;

public class AxieSelectionController : MonoBehaviour
{
    public EditTeamController editTeamController;
    public Button rootButton;
    public GameObject rootObject;

    public Image axieImage;
    public AxieMixerController axieMixer;
    public Image axieClassImage;
    public Image axieCardBaseImage;
    public TextMeshProUGUI axieName;
    public TextMeshProUGUI axieLevel;
    public TextMeshProUGUI axieSpiritGrade;

    public bool selected;
    public bool selectable;
    public Axie axieRef;
    public AxieState axieStateRef;
    public int axieIndex;

    public void SetSelected(bool selected)
    {
        this.selected = selected;
    }

    public void SetActive(bool active)
    {
        rootObject.SetActive(active);
    }

    public void SetSelectable(bool selectable)
    {
        this.selectable = selectable;
        // Keeps the flag and the button's interactable state in step, so a card that is not
        // selectable cannot be clicked.
        rootButton.interactable = selectable;
    }

    public void SetAxie(Axie axie, int axieIndex)
    {
        // axieStateRef must already be assigned, since it is written to before any local field.
        axieStateRef.axie = axie;
        axieStateRef.axieIndex = axieIndex;
        // Every newly assigned axie starts out unselected.
        SetSelected(false);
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

    public void RefreshAxie()
    {
        // Before SetAxie has run, axieRef is empty and nothing is redrawn.
        if (axieRef != null)
        {
            axieImage.sprite = axieRef.imageSprite;
            axieName.text = axieRef.name;
            axieSpiritGrade.text = axieRef.spiritGrade.ToString();
            axieLevel.text = axieRef.level.ToString();
            axieClassImage.sprite = axieRef.axieBase.classSprite;
            axieCardBaseImage.color = axieRef.axieBase.baseColor;
        }
    }

    public void SelectCharacter()
    {
        if (selectable)
        {
            PlaySoundAndForget("ButtonClick");
            editTeamController.SelectAxie(axieRef, axieIndex, true);
        }
    }

    public void ViewDetail()
    {
        PlaySoundAndForget("ButtonClick");
        // The detail view opens whether or not the card is selectable, and the flag is passed on.
        editTeamController.OpenAxieDetailSelection(axieStateRef, selectable);
    }
}
