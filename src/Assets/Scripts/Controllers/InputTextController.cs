/*
 * Shows a text-entry panel and passes the entered text to the caller. GetInputText stores a yes
 * callback and an optional no callback, then fills and focuses the field. ConfirmYes and ConfirmNo
 * hide the panel, run the matching callback and clear both callbacks.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class InputTextController : MonoBehaviour
{
    public GameObject inputTextPanel;
    public TMP_InputField inputField;

    public UnityAction<string> callbackYes;
    public UnityAction callbackNo;

    public void DisplayInputTextPanel(string prepopulatedText)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        ShowInputTextPanel(prepopulatedText);
    }

    public void ShowInputTextPanel(string prepopulatedText)
    {
        inputField.text = prepopulatedText;
        LobbyUiTransitionUtility.Show(inputTextPanel);
    }

    public void CloseInputTextPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideInputTextPanel();
    }

    public void HideInputTextPanel()
    {
        LobbyUiTransitionUtility.Hide(inputTextPanel);
    }

    public void GetInputText(string prepopulatedText, UnityAction<string> callbackYes, UnityAction callbackNo = null)
    {
        this.callbackYes = callbackYes;
        this.callbackNo = callbackNo;
        DisplayInputTextPanel(prepopulatedText);
        // Runs after the panel is shown, so the field takes focus.
        inputField.Select();
    }

    /// <summary>
    /// Both callbacks are cleared before invoking, so the yes callback can start a new GetInputText
    /// without its callbacks being wiped. The text is read after the panel is hidden.
    /// </summary>
    public void ConfirmYes()
    {
        CloseInputTextPanel();
        UnityAction<string> yes = callbackYes;
        callbackYes = null;
        callbackNo = null;
        if (yes != null)
        {
            yes.Invoke(inputField.text);
        }
    }

    public void ConfirmNo()
    {
        CloseInputTextPanel();
        if (callbackNo != null)
        {
            callbackNo.Invoke();
        }
        callbackYes = null;
        callbackNo = null;
    }
}
