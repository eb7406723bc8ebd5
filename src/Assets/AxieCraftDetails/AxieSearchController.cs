/*
 * Looks up an axie by the id typed into the input field and opens it in the craft details panel.
 * Craft sends the request through APIHelper, and CheckGetAxieDetailAndDisplay is its callback,
 * reading the response stored on APIHelper.instance.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class AxieSearchController : MonoBehaviour
{
	public AxieCraftLabController axieCraftLabController;
	public AxieCraftDetailsController axieCraftDetailsController;
	public GameObject axieCraftPanel;
	public TMP_InputField axieIdInput;

	public void Craft()
	{
		// An empty input sends no request and shows nothing.
		if (axieIdInput.text.Length > 0)
		{
			axieCraftLabController.DisplayConnecting();
			APIHelper.GetAxieDetail(axieIdInput.text, CheckGetAxieDetailAndDisplay);
		}
	}

	public void CheckGetAxieDetailAndDisplay()
	{
		// Success means a response exists and its resultCode is the string "0". The fetched axie
		// is then loaded with maximum levels rather than its own. On failure, the response's
		// message is shown, or a generic one if there was no response.
		if (APIHelper.instance.getAxieDetailResponse != null && APIHelper.instance.getAxieDetailResponse.resultCode.Equals("0"))
		{
			axieCraftLabController.HideConnecting();
			axieCraftDetailsController.InitializeAxieWithDefaults(APIHelper.instance.getAxieDetailResponse.GetAxie());
			axieCraftDetailsController.DisplayAxieCraftDetailsPanel();
		}
		else
		{
			var errorMessage = APIHelper.instance.getAxieDetailResponse != null ? APIHelper.instance.getAxieDetailResponse.resultMessage : "Something went wrong.";
			axieCraftLabController.DisplayErrorPanel(errorMessage, false);
		}
	}

	public void DisplayAxieCraftPanel()
	{
		axieCraftPanel.SetActive(true);
	}

	public void CloseAxieCraftPanel()
	{
		HideAxieCraftPanel();
	}

	public void HideAxieCraftPanel()
	{
		axieCraftPanel.SetActive(false);
	}
}
