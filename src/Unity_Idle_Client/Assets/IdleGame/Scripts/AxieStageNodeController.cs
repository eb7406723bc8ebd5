/*
 * Drives one stage node on the stage path. SetStage writes the stage number, swaps the locked and
 * active roots and blocks clicks when locked, then records that the left path shows by default and
 * the right path only when this is not the end node. SetRoadVisible combines its argument with
 * those defaults, so it can hide both segments but never reveals the right one on the end node.
 */
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DarkTonic.MasterAudio.MasterAudio;

public class AxieStageNodeController : MonoBehaviour
{
    public GameObject activeStageRoot;
    public GameObject lockedStageRoot;
    public GameObject leftPath;
    public GameObject rightPath;
    public CanvasGroup activeStageCanvasGroup;
    public TextMeshProUGUI activeStageText;
    public GameObject activeStageFocus;
    public GameObject favouriteIconRoot;

    public AxieStage stageRef;
    public bool locked;
    public AxieStageSelectController stageSelectController;
    private bool leftPathVisibleByDefault;
    private bool rightPathVisibleByDefault;

    /// <summary>
    /// Must run before SetRoadVisible, since it sets the default path flags that method reads.
    /// </summary>
    public void SetStage(AxieStageSelectController stageSelectController, AxieStage stageRef, bool locked, bool isEnd)
    {
        this.stageSelectController = stageSelectController;
        this.stageRef = stageRef;
        this.locked = locked;
        activeStageText.text = stageRef.stageNo.ToString();
        if (locked)
        {
            lockedStageRoot.SetActive(true);
            activeStageRoot.SetActive(false);
            activeStageCanvasGroup.interactable = false;
        }
        else
        {
            lockedStageRoot.SetActive(false);
            activeStageRoot.SetActive(true);
            activeStageCanvasGroup.interactable = true;
        }

        leftPathVisibleByDefault = true;
        rightPathVisibleByDefault = !isEnd;
        SetRoadVisible(true);
        RefreshFavouriteIcon();
    }

    public void SetFocus(bool isFocus)
    {
        if (isFocus)
        {
            activeStageFocus.SetActive(true);
        }
        else
        {
            activeStageFocus.SetActive(false);
        }
    }

    public void SelectStage()
    {
        PlaySoundAndForget("ButtonClick");
        if (stageSelectController != null)
        {
            stageSelectController.SelectStage(stageRef);
        }
    }

    public void RefreshFavouriteIcon()
    {
        if (favouriteIconRoot == null)
        {
            return;
        }

        // The icon shows only for a node that is unlocked both here and per StageFavouriteHelper,
        // and that the helper marks as a favourite.
        bool isFavourite = !locked && stageRef != null && StageFavouriteHelper.IsStageUnlocked(stageRef.stageNo) && StageFavouriteHelper.IsFavourite(stageRef.stageNo);
        favouriteIconRoot.SetActive(isFavourite);
    }

    /// <summary>
    /// Passing true restores the default layout from SetStage; false hides both segments.
    /// </summary>
    public void SetRoadVisible(bool isVisible)
    {
        if (leftPath != null)
        {
            leftPath.SetActive(isVisible && leftPathVisibleByDefault);
        }

        if (rightPath != null)
        {
            rightPath.SetActive(isVisible && rightPathVisibleByDefault);
        }
    }
}
