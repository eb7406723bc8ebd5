/*
 * Drives one gym entry in the dojo list. SetGym binds the gym, its index and the owning
 * DojoSelectionController, clears selection and fills the labels, including a star grade that
 * compares the session's training axie and part with the gym trainer. DisplayNode mixes the
 * trainer and reveals the node only for gyms at the controller's current level. A click on the
 * node hands the bound gym back to the selection controller.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DojoNodeController : MonoBehaviour
{
    public DojoSelectionController dojoSelectionController;

    public Sprite starOnSprite;
    public Sprite starOffSprite;

    public GameObject rootPanel;
    public GameObject selectedFrame;
    public Image dojoBackgroundImage;

    public TextMeshProUGUI dojoNameText;
    public TextMeshProUGUI dojoExpText;

    public Image[] trainerStarImages;

    public TextMeshProUGUI ownerNameText;
    public TextMeshProUGUI trainerAxieNameText;
    public TextMeshProUGUI trainerMasteryText;
    public Image trainerImage;
    public AxieMixerController trainerMixer;

    public bool selected;
    public GymObj gymRef;
    public int gymIndex;

    public void SetSelected(bool selected)
    {
        this.selected = selected;
        selectedFrame.SetActive(selected);
    }

    public void HideNode()
    {
        rootPanel.SetActive(false);
    }

    public void DisplayNode()
    {
        trainerMixer.axie = gymRef.trainer;
        trainerMixer.InitiateMix();

        // selectedIndex is zero-based against one-based gym levels, so index 0 reveals level 1
        // gyms. On a mismatch the panel is left as it was, and HideNode is the only call here that
        // turns it off.
        if(dojoSelectionController.selectedIndex + 1 == gymRef.level)
        {
            rootPanel.SetActive(true);
        }
    }

    public void SetGym(DojoSelectionController dojoSelectionController, GymObj gymObj, int index)
    {
        this.dojoSelectionController = dojoSelectionController;

        gymRef = gymObj;
        gymIndex = index;

        // A newly bound gym always starts unselected, so the frame from a previously bound gym is
        // cleared.
        SetSelected(false);

        Axie myAxie = AxieSessionHelper.GetTrainingAxie();
        Part myPart = AxieSessionHelper.GetTrainingPart();

        Axie axieRef = gymObj.trainer;

        int trainingGrade = TrainingHelper.GetTrainingGrade(myAxie, myPart, axieRef);

        dojoNameText.text = gymObj.name;
        dojoExpText.text = "+" + gymObj.gymBaseObj.expReward.ToString() + " EXP";

        // Exactly four stars are drawn, so trainerStarImages needs at least four entries. A grade
        // of 2 lights stars 0 and 1, a grade of 0 or less lights none, and a grade above 4 lights
        // all four.
        for (int i = 0; i < 4; i++)
        {
            trainerStarImages[i].sprite = i < trainingGrade ? starOnSprite : starOffSprite;
        }

        ownerNameText.text = gymObj.ownerAccount.nickname;
        trainerAxieNameText.text = axieRef.name;
        trainerMasteryText.text = axieRef.mastery.ToString();

        trainerImage.sprite = gymRef.trainer.imageSprite;
        dojoBackgroundImage.sprite = ResourceHelper.LoadDojoSprite(gymObj.image);
    }

    public void SelectGym()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        dojoSelectionController.SelectGym(gymRef);
    }
}
