/*
 * Runs the loading sequence for the craft lab scene. Start sends a logged-out player back to
 * MainMenu; otherwise it requests client settings, and CheckListSettingsAndGetAll checks the app
 * version and the maintenance flag. It then either downloads base data through GetAll, with
 * SaveBase as the completion callback, or goes straight to the skill index. The loading bar moves
 * through fixed fractions along this path, and a failed response shows the error panel with a
 * reload button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Events;

public class AxieCraftLabController : MonoBehaviour
{
	/// <summary>
	/// Loading-bar targets: 0.05 when the screen first appears, and 0.18 to 0.82 as the band for
	/// the base data download.
	/// </summary>
	private const float CraftLoadStartProgress = 0.05f;
	private const float CraftLoadDownloadStartProgress = 0.18f;
	private const float CraftLoadDownloadEndProgress = 0.82f;

	public RectTransform safeArea;
	public AxieTransitionController axieTransitionController;
	public LoadingController loadingController;
	public SkillIndexController skillIndexController;

	public GameObject connectingPanel;
	public Animation connectingAnimation;
	public GameObject errorPanel;
	public TextMeshProUGUI errorText;
	public GameObject errorReloadButton, errorBackButton;

	public void DisplayLoadingScreen()
	{
		loadingController.SetProgressTarget(CraftLoadStartProgress, false, true);
	}

	public void InitiateGetAll()
	{
		var latestClientVersion = AxieSessionHelper.GetClientBaseVersion();
		// Downloads only when the stored base version is below the client base version. For
		// example, loaded 3 and client 4 starts a download, while loaded 4 jumps to 0.82 and opens
		// the skill index.
		if (AxieSessionHelper.GetBaseLoadedVersion() < latestClientVersion)
		{
			loadingController.SetProgressTarget(CraftLoadDownloadStartProgress);
			APIHelper.GetAll(SaveBase, SetCraftDownloadProgress);
		}
		else
		{
			loadingController.SetProgressTarget(CraftLoadDownloadEndProgress);
			skillIndexController.InitiateSkillIndex();
			loadingController.SetProgressTarget(1f, true);
		}
	}

	public void SaveBase()
	{
		// Success needs a non-null response whose resultCode is "0". Anything else shows the
		// reload error.
		if (APIHelper.instance.getAllResponse != null && APIHelper.instance.getAllResponse.resultCode.Equals("0"))
		{
			AxieDatabaseHelper.SetGetAllData(APIHelper.instance.getAllResponse.data);
			// The version is recorded only after the data is stored, so a failed download is tried
			// again on the next load.
			AxieSessionHelper.SetBaseLoadedVersion(AxieSessionHelper.GetClientBaseVersion());
			loadingController.HideProgress();
			skillIndexController.InitiateSkillIndex();
			loadingController.SetProgressTarget(1f, true);
		}
		else
		{
			DisplayErrorPanel("Something went wrong.", true);
		}
	}

	public void DisplayErrorPanel(string errorMessage, bool isReload)
	{
		HideConnecting();
		errorText.text = errorMessage;
		LobbyUiTransitionUtility.Show(errorPanel);
		// Exactly one of the two buttons is shown: reload when isReload is true, back otherwise.
		errorReloadButton.SetActive(isReload);
		errorBackButton.SetActive(!isReload);
	}

	public void HideErrorPanel()
	{
		LobbyUiTransitionUtility.Hide(errorPanel);
	}

	public void DisplayConnecting()
	{
		LobbyUiTransitionUtility.Show(connectingPanel);
		if (connectingAnimation != null)
		{
			connectingAnimation.Play("LoadingSpin");
		}
	}

	public void HideConnecting()
	{
		LobbyUiTransitionUtility.Hide(connectingPanel);
	}

	public void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}

	private void Awake()
	{
		if (Screen.sleepTimeout != SleepTimeout.NeverSleep)
		{
			// Stops the device from sleeping while this scene loads.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
		EnsureCraftUiTransitions();
	}

	public void BackToLogin()
	{
		axieTransitionController.LoadScene("MainMenu");
	}

	public void SetSafeArea()
	{
		safeArea.anchorMin = new Vector2(0, 0);
		safeArea.anchorMax = new Vector2(1, 1);
		// Insets the panel 100 units from the left and right edges while it still stretches to the
		// full parent.
		safeArea.offsetMin = new Vector2(100, 0);
		safeArea.offsetMax = new Vector2(-100, 0);
	}

	public void SetNoSafeArea()
	{
		safeArea.anchorMin = new Vector2(0, 0);
		safeArea.anchorMax = new Vector2(1, 1);
		safeArea.offsetMin = new Vector2(0, 0);
		safeArea.offsetMax = new Vector2(0, 0);
	}

	public void InitiateLoading()
	{
		DisplayLoadingScreen();
		APIHelper.ListSettings(CheckListSettingsAndGetAll);
	}

	public void CheckListSettingsAndGetAll()
	{
		if (APIHelper.instance.listSettingsResponse != null && APIHelper.instance.listSettingsResponse.resultCode.Equals("0"))
		{
			AxieSessionHelper.SetClientSettings(APIHelper.instance.listSettingsResponse.data.listClientSettings);
			var latestClientVersion = AxieSessionHelper.GetClientMinVersion();
			var maintenanceFlag = AxieSessionHelper.GetMaintenanceFlag();
			// Application.version must be a plain integer string, because int.Parse throws on
			// anything else.
			var appVersion = int.Parse(Application.version);
			// A stored BYPASS_MAINTENANCE of 1 clears the maintenance flag, so only the version
			// check can still return the player to login.
			if (PlayerPrefs.HasKey("BYPASS_MAINTENANCE") && PlayerPrefs.GetInt("BYPASS_MAINTENANCE") == 1)
				maintenanceFlag = 0;
			if (appVersion >= latestClientVersion)
			{
				if (maintenanceFlag == 1)
				{
					BackToLogin();
				}
				else
				{
					InitiateGetAll();
				}
			}
			else
			{
				BackToLogin();
			}
		}
		else
		{
			DisplayErrorPanel("Something went wrong.", true);
		}
	}

	void Start()
	{
		SetNoSafeArea();
		// Sets the time scale to 1 so animations run at normal speed, whatever value was left
		// before.
		UnityEngine.Time.timeScale = 1f;
		DisplayLoadingScreen();
		if (AxieSessionHelper.instance.loggedIn)
		{
			InitiateLoading();
		}
		else
		{
			BackToLogin();
		}
	}

	private void SetCraftDownloadProgress(float progress)
	{
		// Progress callbacks are ignored when no loading controller is assigned.
		if (loadingController == null)
		{
			return;
		}

		loadingController.SetDownloadProgress(progress);
		loadingController.SetRangedProgress(CraftLoadDownloadStartProgress, CraftLoadDownloadEndProgress, progress);
	}

	private void EnsureCraftUiTransitions()
	{
		// Called from Awake, so both panels are prepared before Start begins the flow that may
		// show them.
		LobbyUiTransitionUtility.EnsureTransition(connectingPanel);
		LobbyUiTransitionUtility.EnsureTransition(errorPanel);
	}
}
