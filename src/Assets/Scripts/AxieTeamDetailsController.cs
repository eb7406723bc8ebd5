/*
 * Shows a team's combined stats by loading the given axies into the shared PlayerState, applying
 * the current edit team's skills and metas, and reading back its computed totals. The panel swaps
 * to its empty view when the list has no non-null entries.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class AxieTeamDetailsController : MonoBehaviour
{
    public TextMeshProUGUI teamMaxHealth;
    public TextMeshProUGUI teamDamage;
    public TextMeshProUGUI teamDodgeRate;
    public TextMeshProUGUI teamAccRate;
    public TextMeshProUGUI teamCritRate;
    public TextMeshProUGUI teamDefenseRate;
    public GameObject teamPowerRoot;
    public GameObject emptyTeamRoot;
    public PlayerState playerState;

    public List<Axie> axies;

    public void PopulateTeamDetails(List<Axie> axies)
    {
        this.axies = axies;
        // Clears axies from any earlier call first, even when the new team turns out empty, so
        // totals never mix two teams.
        playerState.RemoveAxies();

        // Null slots are skipped, so a list holding only nulls counts as an empty team.
        int axieCount = 0;
        foreach (var axie in axies) {
            if (axie != null) {
                axieCount++;
            }
        }

        if (axieCount > 0) {
            playerState.AddAxies(axies);
            var skillsArray = AxieSessionHelper.GetCurrentEditTeamSkills();
            playerState.SetSkills(skillsArray);
            var teamMetas = AxieSessionHelper.GetCurrentEditTeamMetas();
            playerState.SetMetas(teamMetas);

            playerState.InitializeAxies(new StatModifier());
            teamMaxHealth.text = playerState.maxHealth.ToString();
            teamDamage.text = playerState.totalDamagePower.ToString();
            // The "#%" format multiplies by 100 with no decimals, so 0.153 shows "15%", while zero
            // shows just "%" because "#" drops a zero digit.
            teamDodgeRate.text = playerState.totalDodgeFactor.ToString("#%");
            teamAccRate.text = playerState.totalAccuracyFactor.ToString("#%");
            teamCritRate.text = playerState.totalCriticalFactor.ToString("#%");
            teamDefenseRate.text = playerState.totalDefenseFactor.ToString("#%");
            teamPowerRoot.SetActive(true);
            emptyTeamRoot.SetActive(false);
        }
        else {
            teamPowerRoot.SetActive(false);
            emptyTeamRoot.SetActive(true);
        }
    }
}
