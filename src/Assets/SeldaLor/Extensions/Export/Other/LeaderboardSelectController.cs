/*
 * Shows and hides a leaderboard selection panel, playing a click sound when the player opens or
 * closes it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class LeaderboardSelectController : MonoBehaviour 
{
	public GameObject leaderboardSelectPanel;

	public void DisplayLeaderboardSelect()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		leaderboardSelectPanel.SetActive(true);
	}

	public void CloseLeaderboardSelect()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		HideLeaderboardSelect();
	}

	/// <summary>
	/// Hides the panel silently, unlike CloseLeaderboardSelect, which plays the click first.
	/// </summary>
	public void HideLeaderboardSelect()
	{
		leaderboardSelectPanel.SetActive(false);
	}

}
