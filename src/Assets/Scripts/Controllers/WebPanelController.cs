/*
 * Button handlers for web content: opening plays a click and hands the URL to the system through
 * Application.OpenURL, while hiding clears and closes the in-app browser and then deactivates
 * webPanel.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WebPanelController : MonoBehaviour
{
	public AxieLobbyController axieLobbyController;
    public GameObject webPanel;

	public void DisplayWebPanel(string url)
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");

		Application.OpenURL(url);
	}

	public void HideWebPanel()
	{
        MasterAudio.PlaySoundAndForget("ButtonClick");

		InAppBrowser.ClearCache();
		InAppBrowser.CloseBrowser();
        webPanel.SetActive(false);
	}
}
