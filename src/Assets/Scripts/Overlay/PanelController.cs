/*
 * Shows or hides one assigned panel through LobbyUiTransitionUtility; the Display and Close
 * handlers play the click sound first, while HidePanel does not.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PanelController : MonoBehaviour
{
    public GameObject panel;

    public void DisplayPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        LobbyUiTransitionUtility.Show(panel);
    }

    public void ClosePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HidePanel();
    }

    public void HidePanel()
    {
        LobbyUiTransitionUtility.Hide(panel);
    }
}
