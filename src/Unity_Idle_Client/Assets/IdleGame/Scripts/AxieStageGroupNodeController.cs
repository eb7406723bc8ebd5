/*
 * Drives one button in the stage selector that stands for a group of stages. stageStart picks the
 * kind: a negative value is the favourites group, a positive value is shown as the first stage
 * number, and zero is the all-stages group. SetStageGroup stores the values and redraws the label
 * and state, SetSelected redraws only the state, and a click passes stageStart back to the select
 * controller.
 */
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DarkTonic.MasterAudio.MasterAudio;

public class AxieStageGroupNodeController : MonoBehaviour
{
    public GameObject activeStageGroupRoot;
    public CanvasGroup activeStageGroupCanvasGroup;
    public TextMeshProUGUI activeStageText;
    public GameObject favouriteIconRoot;
    public GameObject activeStageFocus;
    public GameObject activeStageLock;

    public bool selected;
    public bool locked;
    public int stageStart;
    public int stageEnd;

    public AxieStageSelectController stageSelectController;

    public void SetStageGroup(AxieStageSelectController stageSelectController, int stageStart, int stageEnd, bool selected, bool locked)
    {
        this.stageSelectController = stageSelectController;
        this.selected = selected;
        this.locked = locked;
        this.stageStart = stageStart;
        this.stageEnd = stageEnd;
        RefreshLabel();
        RefreshState();
    }

    private void RefreshLabel()
    {
        if (stageStart < 0)
        {
            activeStageText.text = "FAV";
        }
        else if (stageStart > 0)
        {
            activeStageText.text = stageStart.ToString();
        }
        else
        {
            activeStageText.text = "ALL";
        }
    }

    private void RefreshState()
    {
        // The heart icon replaces the "FAV" text only for an unlocked favourites group that has an
        // icon wired; without the icon the text stays.
        bool showFavouriteIcon = stageStart < 0 && favouriteIconRoot != null && !locked;
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(showFavouriteIcon);
        }

        // Locked groups hide the label and focus, show the lock and block clicks, whatever
        // selected says.
        if (locked)
        {
            activeStageText.gameObject.SetActive(false);
            activeStageLock.SetActive(true);
            activeStageGroupCanvasGroup.interactable = false;
            activeStageFocus.SetActive(false);
            return;
        }

        activeStageFocus.SetActive(selected);
        activeStageText.gameObject.SetActive(!showFavouriteIcon);
        activeStageLock.SetActive(false);
        activeStageGroupCanvasGroup.interactable = true;
    }

    public void SetSelected(bool selected)
    {
        this.selected = selected;
        RefreshState();
    }

    public void SelectStageGroup()
    {
        if (stageSelectController != null)
        {
            PlaySoundAndForget("ButtonClick");
            stageSelectController.SelectStageGroup(stageStart);
        }
    }
}
