/*
 * Fills a two-sided versus panel for one tournament match and shows it on request. DisplayMatch
 * writes player1's team into the left widgets and player2's into the right, one slot per axie.
 * DisplayVersus only activates the root, so the caller fills the panel first, as the bracket
 * controller does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleVersusUIController : MonoBehaviour
{
    /// <summary>
    /// Last match passed to DisplayMatch; it is only stored here.
    /// </summary>
    public CompetitionMatchObj match;

    public GameObject versusRoot;

    //Left
    public TextMeshProUGUI player1Name;
    /// <summary>
    /// Every per-axie array and list is indexed by the axie's position in its team, so each needs
    /// at least as many entries as the team has axies.
    /// </summary>
    public TextMeshProUGUI[] player1AxieNames;
    public List<Image> player1AxieImages;
    public List<Image> player1PanelAxieClassIcons;
    public List<Image> player1PanelBackgroundFill;
	public TextMeshProUGUI[] player1Skill1EffectDesc;
	public Image[] player1Skill1PartImage;
	public TextMeshProUGUI[] player1Skill1PartName;
	public TextMeshProUGUI[] player1Skill2EffectDesc;
	public Image[] player1Skill2PartImage;
	public TextMeshProUGUI[] player1Skill2PartName;
	public TextMeshProUGUI[] player1Skill3EffectDesc;
	public Image[] player1Skill3PartImage;
	public TextMeshProUGUI[] player1Skill3PartName;
	public TextMeshProUGUI[] player1Skill4EffectDesc;
	public Image[] player1Skill4PartImage;
	public TextMeshProUGUI[] player1Skill4PartName;

    //Right
    public TextMeshProUGUI player2Name;
    public TextMeshProUGUI[] player2AxieNames;
    public List<Image> player2AxieImages;
    public List<Image> player2PanelAxieClassIcons;
    public List<Image> player2PanelBackgroundFill;
	public TextMeshProUGUI[] player2Skill1EffectDesc;
	public Image[] player2Skill1PartImage;
	public TextMeshProUGUI[] player2Skill1PartName;
	public TextMeshProUGUI[] player2Skill2EffectDesc;
	public Image[] player2Skill2PartImage;
	public TextMeshProUGUI[] player2Skill2PartName;
	public TextMeshProUGUI[] player2Skill3EffectDesc;
	public Image[] player2Skill3PartImage;
	public TextMeshProUGUI[] player2Skill3PartName;
	public TextMeshProUGUI[] player2Skill4EffectDesc;
	public Image[] player2Skill4PartImage;
	public TextMeshProUGUI[] player2Skill4PartName;

    /// <summary>
    /// Slots past a team's axie count are left untouched and keep whatever an earlier call wrote.
    /// </summary>
    public void DisplayMatch(CompetitionMatchObj match)
    {
        this.match = match;

        TeamObj team1 = match.player1;
        TeamObj team2 = match.player2;

        
        player1Name.text = team1.accountWalletObj.nickname;
        for(int i = 0; i < team1.axies.Count; i++)
        {
            Axie axie = team1.axies[i];

            player1AxieNames[i].text = axie.name;

            player1AxieImages[i].sprite = axie.imageSprite;

            player1PanelAxieClassIcons[i].sprite = axie.axieBase.classSprite;

			player1PanelBackgroundFill[i].color = axie.axieBase.baseColor;

			// Body parts 2 to 5 feed skill slots 1 to 4 in order, so every axie needs at least six
			// parts; parts 0 and 1 are not shown.
			player1Skill1PartImage[i].sprite = axie.parts[2].partBase.image;
			player1Skill2PartImage[i].sprite = axie.parts[3].partBase.image;
			player1Skill3PartImage[i].sprite = axie.parts[4].partBase.image;
			player1Skill4PartImage[i].sprite = axie.parts[5].partBase.image;

			player1Skill1PartName[i].text = axie.parts[2].partBase.partName;
			player1Skill2PartName[i].text = axie.parts[3].partBase.partName;
			player1Skill3PartName[i].text = axie.parts[4].partBase.partName;
			player1Skill4PartName[i].text = axie.parts[5].partBase.partName;

			// The skill base is looked up with the axie's monster flag as argument before its
			// active effect text is read.
			player1Skill1EffectDesc[i].text = axie.parts[2].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
			player1Skill2EffectDesc[i].text = axie.parts[3].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
			player1Skill3EffectDesc[i].text = axie.parts[4].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
			player1Skill4EffectDesc[i].text = axie.parts[5].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
		}

        player2Name.text = team2.accountWalletObj.nickname;
        // Mirrors the left loop for the second team, with the same part-to-slot mapping.
        for (int i = 0; i < team2.axies.Count; i++)
        {
            Axie axie = team2.axies[i];

            player2AxieNames[i].text = axie.name;

            player2AxieImages[i].sprite = axie.imageSprite;

            player2PanelAxieClassIcons[i].sprite = axie.axieBase.classSprite;

			player2PanelBackgroundFill[i].color = axie.axieBase.baseColor;

			player2Skill1PartImage[i].sprite = axie.parts[2].partBase.image;
			player2Skill2PartImage[i].sprite = axie.parts[3].partBase.image;
			player2Skill3PartImage[i].sprite = axie.parts[4].partBase.image;
			player2Skill4PartImage[i].sprite = axie.parts[5].partBase.image;

			player2Skill1PartName[i].text = axie.parts[2].partBase.partName;
			player2Skill2PartName[i].text = axie.parts[3].partBase.partName;
			player2Skill3PartName[i].text = axie.parts[4].partBase.partName;
			player2Skill4PartName[i].text = axie.parts[5].partBase.partName;

			player2Skill1EffectDesc[i].text = axie.parts[2].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
			player2Skill2EffectDesc[i].text = axie.parts[3].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
			player2Skill3EffectDesc[i].text = axie.parts[4].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
			player2Skill4EffectDesc[i].text = axie.parts[5].GetAxieSkillBase(axie.isMonster).GetActiveSkillEffectDesc();
		}
    }

    /// <summary>
    /// Only turns the panel on; it does not refresh it from match.
    /// </summary>
    public void DisplayVersus()
    {
        versusRoot.SetActive(true);
    }
}
