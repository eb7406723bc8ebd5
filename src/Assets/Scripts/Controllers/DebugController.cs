/*
 * Accumulates an ever-growing log string through AddLog, and Update copies the whole string into
 * the text label every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugController : MonoBehaviour
{
	public GameObject root;

	public TextMeshProUGUI logText;

	public string logs = "";

	public void HideDebugPanel()
	{
		LobbyUiTransitionUtility.Hide(root);
	}

	public void DisplayDebugPanel()
	{
		LobbyUiTransitionUtility.Show(root);
	}

	public void AddLog(string log)
	{
		logs += "\n" + log;
	}

	void Update()
	{
		logText.text = logs;
	}
}
