/*
 * Opens a popup showing an image loaded by resource name and keeps an "info-panel.load" request
 * open on the lobby controller while it loads. Opening clears the old image, begins the request,
 * shows the popup and then loads the sprite with PopulateInfoImage as callback. That callback ends
 * the request, and hiding the panel also ends it, so closing mid-load clears the busy state too.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelController : MonoBehaviour
{
    public AxieLobbyController axieLobbyController;
    public GameObject infoPanelPopup;
    public Image infoImage;
    public InlineBusyTarget panelBusyTarget;

    public void DisplayInfoPanel(string resourceName)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Cleared first so the previous image isn't visible while the new one loads.
        ResetInfoImage();
        axieLobbyController.BeginPanelRefreshRequest("info-panel.load", panelBusyTarget);

        if (infoPanelPopup != null)
        {
            // A popup that is already active is snapped to its shown state instead of replaying
            // the transition.
            if (infoPanelPopup.activeSelf)
            {
                LobbyUiTransitionUtility.ShowImmediate(infoPanelPopup);
            }
            else
            {
                LobbyUiTransitionUtility.Show(infoPanelPopup);
            }
        }

        ResourceHelper.LoadResourceSprite(resourceName, PopulateInfoImage);
    }

    public void SetLoading(bool loading)
    {
        if (panelBusyTarget != null)
        {
            panelBusyTarget.SetBusy(loading);
        }
    }

    public void CloseInfoPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideInfoPanel();
    }

    public void HideInfoPanel()
    {
        axieLobbyController.EndRequest("info-panel.load", true);
        ResetInfoImage();
        if (infoPanelPopup != null)
        {
            LobbyUiTransitionUtility.Hide(infoPanelPopup);
        }
    }

    public void PopulateInfoImage(Sprite infoSprite)
    {
        if (infoImage != null)
        {
            infoImage.sprite = infoSprite;
            // A null sprite leaves the image disabled, but the request is still ended.
            infoImage.enabled = infoSprite != null;
        }
        axieLobbyController.EndRequest("info-panel.load", true);
    }

    private void ResetInfoImage()
    {
        if (infoImage != null)
        {
            infoImage.enabled = false;
            infoImage.sprite = null;
        }
    }
}
