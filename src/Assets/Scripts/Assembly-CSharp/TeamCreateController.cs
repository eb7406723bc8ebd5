/*
 * Forwards the create-team action to the TeamSelectController set by Init, which must run before
 * CreateTeam.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class TeamCreateController : MonoBehaviour
{
	public TeamSelectController teamSelectController;

	public void Init(TeamSelectController teamSelectController)
	{
		this.teamSelectController = teamSelectController;
	}

	public void CreateTeam()
	{
		teamSelectController.CreateTeam();
	}
}
