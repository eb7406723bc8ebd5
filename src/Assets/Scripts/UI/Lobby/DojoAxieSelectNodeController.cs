/*
 * Displays one axie in the Dojo selection list and sends the player's pick back to its controller.
 * SetAxie must run first, because it stores the controller and the axie that SelectAxie uses.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DarkTonic.MasterAudio;
using Spine.Unity;
using Spine;

public class DojoAxieSelectNodeController : MonoBehaviour
{

    public DojoAxieSelectController dojoAxieSelectController;

    public GameObject rootObject;

    public AxieMixerController axieMixer;
    public Image axieClassImage;
    public Image axieCardBaseImage;
    public TextMeshProUGUI axieName;
    public TextMeshProUGUI axieLevel;
    public TextMeshProUGUI axieSpiritGrade;
    public TextMeshProUGUI selectButtonText;
    public CanvasGroup selectButtonGroup;

    //INITIALIZED
    public Axie axieRef;


    /// <summary>
    /// Passes a busy target that shows "..." on the select button while the request is in flight.
    /// </summary>
    public void SelectAxie()
    {
        dojoAxieSelectController.SelectAxie(axieRef.id, LobbyBusyButtonUtility.Prepare(selectButtonGroup, "...", selectButtonText));
    }

    /// <summary>
    /// Rebuilds the axie's look through the mixer and fills in its name, level, spirit grade, class
    /// icon and card color.
    /// </summary>
    public void SetAxie(DojoAxieSelectController controller, Axie axie, bool selectable)
    {
        dojoAxieSelectController = controller;

        axieRef = axie;

        axieMixer.axie = axie;
        axieMixer.InitiateMix();
        
        axieName.text = axieRef.name;
        axieLevel.text = axieRef.level.ToString();
        axieSpiritGrade.text = axieRef.spiritGrade.ToString();

        axieClassImage.sprite = axieRef.axieBase.classSprite;
        axieCardBaseImage.color = axieRef.axieBase.baseColor;

        if (selectable)
        {
            selectButtonGroup.alpha = 1f;
            selectButtonGroup.interactable = true;
            selectButtonText.text = "SELECT";
        }
        else
        {
            selectButtonGroup.alpha = 0.7f;
            selectButtonGroup.interactable = false;
            selectButtonText.text = "OCCUPIED";
        }
    }

}
