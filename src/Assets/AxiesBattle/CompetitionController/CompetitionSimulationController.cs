/*
 * Runs the tournament bracket scene. Start loads every axie of every team in the session's
 * competition, and LoadingIncCount must be called once per finished load step. On the last step
 * FinishLoading draws the four round columns and the champion slot, then starts the countdowns
 * that Update runs. Update shows the current match's versus panel and later switches to the battle
 * scene, with one timer shared by both phases.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CompetitionSimulationController : MonoBehaviour
{
	/// <summary>
	/// Frame sprite for a team with 3 or more wins in a round, and for the champion.
	/// </summary>
	public Sprite winSprite;
	public Sprite normalSprite;

	public Color normalColor;

	public AxieTransitionController transitionController;

	public CompetitionObj competitionObj;

	//First round

	public GameObject[] firstRoundFocus;
	public Image[] firstRoundFrames;
	public TextMeshProUGUI[] firstRoundNames;
	public TextMeshProUGUI[] firstRoundRanks;

	//Second round

	public GameObject[] secondRoundFocus;
	public Image[] secondRoundFrames;
	public TextMeshProUGUI[] secondRoundNames;
	public TextMeshProUGUI[] secondRoundRanks;

	//Third round

	public GameObject[] thirdRoundFocus;
	public Image[] thirdRoundFrames;
	public TextMeshProUGUI[] thirdRoundNames;
	public TextMeshProUGUI[] thirdRoundRanks;

	//Final round

	public GameObject[] finalRoundFocus;
	public Image[] finalRoundFrames;
	public TextMeshProUGUI[] finalRoundNames;
	public TextMeshProUGUI[] finalRoundRanks;

	//Champion
	public Image championIcon;
	public Image championFrame;
	public GameObject championFocus;
	public TextMeshProUGUI championName;

	/// <summary>
	/// Seconds between the versus panel appearing and the battle scene loading.
	/// </summary>
	public float delayBeforeMatch = 3;
	public bool readyForMatch;

	/// <summary>
	/// Seconds after loading ends before the versus panel appears; currTimer counts down whichever
	/// phase is active.
	/// </summary>
	public float delayBeforeVersus = 3;
	public float currTimer;

	public bool readyForVersus;

	public BattleVersusUIController versusController;
	public LoadingController loadingController;

	/// <summary>
	/// While true, Update does nothing; only FinishLoading clears it.
	/// </summary>
	public bool loading = true;

	// Use this for initialization
	void Start ()
	{
		// Without a competition in the session there is nothing to show, so the scene returns to
		// the loader.
		if (AxieSessionHelper.instance.competition != null)
		{
			competitionObj = AxieSessionHelper.instance.competition;

			loading = true;

			DisplayLoadingScreen();

			InitiateLoadAxies();
		}
		else
		{
			transitionController.LoadScene("AutoPVPLoader");
		}
	}

	public void DisplayLoadingScreen()
	{
		// Shows 0 of 1 until InitiateLoadAxies sets the real total.
		loadingController.SetLoadCount(0, 1);
	}

	/// <summary>
	/// Feeds a match winner straight into the competition and redraws the bracket without going
	/// through the battle scene.
	/// </summary>
	public void TestUpdateMatch(int winner)
	{
		competitionObj.UpdateMatchResult(winner);
		SyncUI();
	}

	public void InitiateLoadAxies()
	{
		// Collects the axies of all teams into one list, which goes to both the database fetch and
		// the API helper.
		List<Axie> axieList = new List<Axie>();

		for (int i = 0; i < competitionObj.teamList.Count; i++)
		{
			TeamObj team = competitionObj.teamList[i];

			axieList.AddRange(team.axies);
		}

		AxieDatabaseHelper.FetchDatabase(axieList);

		APIHelper.SetAxieList(axieList);

		// The total is one more than the axie count and starts at 1, so one step already counts as
		// done; with 4 teams of 3 axies this is 1 of 13, and 12 more LoadingIncCount calls finish
		// it.
		loadingController.SetLoadCount(1, axieList.Count + 1);

	}

	/// <summary>
	/// Advances the load bar by one; on the call that completes it, records the client base version
	/// as loaded and starts the bracket.
	/// </summary>
	public void LoadingIncCount()
	{
		loadingController.IncreaseLoadCount(1);

		if (loadingController.finishLoading)
		{
			AxieSessionHelper.SetBaseLoadedVersion(AxieSessionHelper.GetClientBaseVersion());

			FinishLoading();
		}
	}

	public void FinishLoading()
	{
		loading = false;
		SyncUI();

		InitiateVersus();
	}

	public void InitiateVersus()
	{
		readyForVersus = true;
		currTimer = delayBeforeVersus;
	}

	void Update()
	{
        if (loading)
            return;

		// Two timed phases run in turn: the versus countdown, then the match countdown. Once the
		// competition has ended neither fires, and the timer just keeps falling below zero.
		if (readyForVersus)
		{
			currTimer -= Time.deltaTime;

			if ( currTimer <= 0 && !competitionObj.end)
			{
				readyForVersus = false;
				readyForMatch = true;
				currTimer = delayBeforeMatch;

				// Fills the panel with the current match before making it visible.
				versusController.DisplayMatch(competitionObj.GetCurrentMatch());
				versusController.DisplayVersus();
			}
		}
		else
		if (readyForMatch)
		{
			currTimer -= Time.deltaTime;

			if( currTimer <= 0 && !competitionObj.end)
			{
				readyForMatch = false;

				StartBattle();
			}
		}
	}

	public void StartBattle()
    {
		transitionController.LoadScene("PVPBattle");
    }

	/// <summary>
	/// Redraws all four round columns and the champion slot from competitionObj; called after
	/// loading and after each test result.
	/// </summary>
	public void SyncUI()
	{
		LoadFirstRoundTeams();
		LoadSecondRoundTeams();
		LoadThirdRoundTeams();
		LoadFinalRoundTeams();
		LoadChampionTeam();
	}

	/// <summary>
	/// Each round column follows this pattern. UI arrays are indexed by the team's position in the
	/// round list, so every array needs at least that many entries. A team is highlighted only
	/// while its round is the current one and it plays in the current match.
	/// </summary>
	public void LoadFirstRoundTeams()
	{
		for (int i = 0; i <  competitionObj.firstRoundTeamList.Count; i++)
		{
			TeamObj team = competitionObj.firstRoundTeamList[i];

			if (competitionObj.round == (int)CompetitionSection.ROUND1)
			{
				if (competitionObj.GetCurrentMatch().player1.Equals(team) || competitionObj.GetCurrentMatch().player2.Equals(team) )
				{
					firstRoundFocus[i].SetActive(true);
				}
				else
				{
					firstRoundFocus[i].SetActive(false);
				}
			}
			else
			{
				firstRoundFocus[i].SetActive(false);
			}

			firstRoundNames[i].text = team.accountWalletObj.nickname;

			// A team missing from the wins map shows a blank rank and the plain frame; a score of
			// 3 shows "3" with winSprite, while 2 shows "2" with normalSprite.
			if (competitionObj.firstRoundWinsMap.ContainsKey(team))
			{
				int score = competitionObj.firstRoundWinsMap[team];
				firstRoundRanks[i].text = score.ToString();

				if (score >= 3)
				{
					SetAlpha(firstRoundFrames[i], normalColor, winSprite);
				}
				else
				{
					SetAlpha(firstRoundFrames[i], normalColor, normalSprite);
				}
			}
			else
			{
				firstRoundRanks[i].text = "";

				SetAlpha(firstRoundFrames[i], normalColor, normalSprite);
			}
		}
	}

	public void LoadSecondRoundTeams()
	{
		for (int i = 0; i < competitionObj.secondRoundTeamList.Count; i++)
		{
			TeamObj team = competitionObj.secondRoundTeamList[i];

			if (competitionObj.round == (int)CompetitionSection.ROUND2)
			{
				if (competitionObj.GetCurrentMatch().player1.Equals(team) || competitionObj.GetCurrentMatch().player2.Equals(team))
				{
					secondRoundFocus[i].SetActive(true);
				}
				else
				{
					secondRoundFocus[i].SetActive(false);
				}
			}
			else
			{
				secondRoundFocus[i].SetActive(false);
			}

			secondRoundNames[i].text = team.accountWalletObj.nickname;

			if (competitionObj.secondRoundWinsMap.ContainsKey(team))
			{
				int score = competitionObj.secondRoundWinsMap[team];
				secondRoundRanks[i].text = score.ToString();

				if (score >= 3)
				{
					SetAlpha(secondRoundFrames[i], normalColor, winSprite);
				}
				else
				{
					SetAlpha(secondRoundFrames[i], normalColor, normalSprite);
				}
			}
			else
			{
				secondRoundRanks[i].text = "";

				SetAlpha(secondRoundFrames[i], normalColor, normalSprite);
			}
		}

		
	}

	public void LoadThirdRoundTeams()
	{
		for (int i = 0; i < competitionObj.thirdRoundTeamList.Count; i++)
		{
			TeamObj team = competitionObj.thirdRoundTeamList[i];

			if (competitionObj.round == (int)CompetitionSection.ROUND3)
			{
				if (competitionObj.GetCurrentMatch().player1.Equals(team) || competitionObj.GetCurrentMatch().player2.Equals(team))
				{
					thirdRoundFocus[i].SetActive(true);
				}
				else
				{
					thirdRoundFocus[i].SetActive(false);
				}
			}
			else
			{
				thirdRoundFocus[i].SetActive(false);
			}

			thirdRoundNames[i].text = team.accountWalletObj.nickname;

			if (competitionObj.thirdRoundWinsMap.ContainsKey(team))
			{
				int score = competitionObj.thirdRoundWinsMap[team];
				thirdRoundRanks[i].text = score.ToString();

				if (score >= 3)
				{
					SetAlpha(thirdRoundFrames[i], normalColor, winSprite);
				}
				else
				{
					SetAlpha(thirdRoundFrames[i], normalColor, normalSprite);
				}
			}
			else
			{
				thirdRoundRanks[i].text = "";

				SetAlpha(thirdRoundFrames[i], normalColor, normalSprite);
			}
		}
	}

	public void LoadFinalRoundTeams()
	{
		for (int i = 0; i < competitionObj.finalRoundTeamList.Count; i++)
		{
			TeamObj team = competitionObj.finalRoundTeamList[i];

			// Unlike the earlier columns, the final column also drops all focus once the
			// competition has ended.
			if (competitionObj.round == (int)CompetitionSection.FINAL_ROUND && !competitionObj.end)
			{
				if (competitionObj.GetCurrentMatch().player1.Equals(team) || competitionObj.GetCurrentMatch().player2.Equals(team))
				{
					finalRoundFocus[i].SetActive(true);
				}
				else
				{
					finalRoundFocus[i].SetActive(false);
				}
			}
			else
			{
				finalRoundFocus[i].SetActive(false);
			}

			finalRoundNames[i].text = team.accountWalletObj.nickname;

			if (competitionObj.finalRoundWinsMap.ContainsKey(team))
			{
				int score = competitionObj.finalRoundWinsMap[team];
				finalRoundRanks[i].text = score.ToString();

				if (score >= 3)
				{
					SetAlpha(finalRoundFrames[i], normalColor, winSprite);
				}
				else
				{
					SetAlpha(finalRoundFrames[i], normalColor, normalSprite);
				}
			}
			else
			{
				finalRoundRanks[i].text = "";
				SetAlpha(finalRoundFrames[i], normalColor, normalSprite);
			}
		}
	}

	public void LoadChampionTeam()
	{
		// Nothing is hidden when this test fails, so the champion slot keeps whatever state it
		// had.
		if (competitionObj.championTeam != null && competitionObj.end ) 
		{
			championFocus.SetActive(true);
			championName.text = competitionObj.championTeam.accountWalletObj.nickname;

			SetAlpha(championFrame, normalColor, winSprite);

			championIcon.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets both the tint and the sprite of the frame.
	/// </summary>
	public void SetAlpha(Image image, Color color, Sprite sprite)
	{
		image.color = color;
		image.sprite = sprite;
	}
}
