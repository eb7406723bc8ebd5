/*
 * Runs a yes/no confirmation popup. GetConfirmation stores the caller's callbacks, plays a click
 * sound and shows the panel with the given or default text. Buttons wired in the editor call
 * ConfirmYes or ConfirmNo, which hide the panel, run the matching stored callback and clear both
 * fields. Guidance helpers find the yes button by reading its persistent onClick listeners.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class ConfirmationController : MonoBehaviour
{
    public GameObject confirmationPanel;
    public TextMeshProUGUI popupText;
    /// <summary>
    /// Shown by the overloads that take no message.
    /// </summary>
    public string DEFAULT_TEXT = "ARE YOU SURE?";

    public UnityAction callbackYes;
    public UnityAction callbackNo;


    /// <summary>
    /// The Display and Close variants play the click sound; the Show and Hide variants only change
    /// the panel.
    /// </summary>
    public void DisplayConfirmationPanel(string popupMessage)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        ShowConfirmationPanel(popupMessage);
    }
    
    public void DisplayConfirmationPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        ShowConfirmationPanel();
    }

    public void ShowConfirmationPanel(string popupMessage)
    {
        popupText.text = popupMessage;
        LobbyUiTransitionUtility.Show(confirmationPanel);
    }

    public void ShowConfirmationPanel()
    {
        popupText.text = DEFAULT_TEXT;
        LobbyUiTransitionUtility.Show(confirmationPanel);
    }

    public void CloseConfirmationPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideConfirmationPanel();
    }

    public void HideConfirmationPanel()
    {
        LobbyUiTransitionUtility.Hide(confirmationPanel);
    }

    /// <summary>
    /// A null callbackNo means declining only closes the panel.
    /// </summary>
    public void GetConfirmation(UnityAction callbackYes, UnityAction callbackNo = null)
    {
        this.callbackYes = callbackYes;
        this.callbackNo = callbackNo;

        DisplayConfirmationPanel();
    }


    public void GetConfirmation(string textMessage, UnityAction callbackYes, UnityAction callbackNo = null)
    {
        this.callbackYes = callbackYes;
        this.callbackNo = callbackNo;

        DisplayConfirmationPanel(textMessage);
    }


    // Call these methods when you set the confirm button by using editor
    public void ConfirmYes()
    {
        CloseConfirmationPanel();

        // Copying and clearing before invoking lets a yes callback call GetConfirmation again
        // without its new callbacks being wiped.
        UnityAction yes = callbackYes;
        callbackYes = null;
        callbackNo = null;

        if (yes != null)
            yes();
    }

    public RectTransform GetGuidanceYesTarget()
    {
        Button confirmButton = FindButtonWithPersistentMethod("ConfirmYes");
        return confirmButton != null ? confirmButton.GetComponent<RectTransform>() : null;
    }

    public bool IsGuidanceVisible()
    {
        // activeInHierarchy is false if the panel or any of its parents is inactive.
        return confirmationPanel != null && confirmationPanel.activeInHierarchy;
    }

    /// <summary>
    /// Prefers a button whose listener calls methodName on this controller. Otherwise it takes the
    /// first listed button naming that method on any target. Returns null if nothing matches.
    /// </summary>
    private Button FindButtonWithPersistentMethod(string methodName)
    {
        if (confirmationPanel == null || string.IsNullOrEmpty(methodName))
            return null;

        // Passing true also collects inactive buttons, but the loop below skips them.
        Button[] candidates = confirmationPanel.GetComponentsInChildren<Button>(true);
        Button fallbackButton = null;

        for (int i = 0; i < candidates.Length; i++)
        {
            Button candidate = candidates[i];
            if (candidate == null || candidate.onClick == null || !candidate.gameObject.activeInHierarchy)
                continue;

            int persistentEventCount = candidate.onClick.GetPersistentEventCount();
            for (int listenerIndex = 0; listenerIndex < persistentEventCount; listenerIndex++)
            {
                if (!string.Equals(candidate.onClick.GetPersistentMethodName(listenerIndex), methodName))
                    continue;

                if (candidate.onClick.GetPersistentTarget(listenerIndex) == this)
                    return candidate;

                if (fallbackButton == null)
                    fallbackButton = candidate;
            }
        }

        return fallbackButton;
    }

    public void ConfirmNo()
    {
        CloseConfirmationPanel();

        // Here the callback runs before the fields are cleared.
        if (callbackNo != null)
            callbackNo();

        callbackYes = null;
        callbackNo = null;
    }
}
