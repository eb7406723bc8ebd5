/*
 * Fills one history row from a point-audit record: its time, both players' nicknames, both
 * three-axie teams, the point change, the resulting total and a verb for the outcome. Each team
 * slot's mixer is given its axie state and then asked to build it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ArenaHistoryNodeController : MonoBehaviour {

    public TextMeshProUGUI timestampText;

    public TextMeshProUGUI offPlayerNameText;
    public AxieMixerController offPlayerAxie1Mixer;
    public AxieMixerController offPlayerAxie2Mixer;
    public AxieMixerController offPlayerAxie3Mixer;

    public TextMeshProUGUI defPlayerNameText;
    public AxieMixerController defPlayerAxie1Mixer;
    public AxieMixerController defPlayerAxie2Mixer;
    public AxieMixerController defPlayerAxie3Mixer;

    public TextMeshProUGUI actionText;
    public TextMeshProUGUI pointGainText;
    public TextMeshProUGUI pointLossText;
    public TextMeshProUGUI finalPointText;
    public void SetNode (ArenaPointAuditObj node)
    {
        // The record holds Unix time. The format gives day, month and four-digit year, then the
        // hour with no leading zero, the minutes and an AM/PM marker.
        DateTime timestamp = DateUtil.UnixTimeStampToDateTime(node.timestamp);
        string timestampStr = timestamp.ToString("dd/MM/yyyy h:mm tt");
        timestampText.text = timestampStr;
        TeamSetupObj offTeam = node.BattleSession.offTeam;
        TeamSetupObj defTeam = node.BattleSession.defTeam;
        offPlayerNameText.text = node.BattleSession.AccountWallet.nickname;
        defPlayerNameText.text = node.BattleSession.DefAccountWallet.nickname;

        offPlayerAxie1Mixer.axie = offTeam.axie1State;
        offPlayerAxie1Mixer.InitiateMix();
        offPlayerAxie2Mixer.axie = offTeam.axie2State;
        offPlayerAxie2Mixer.InitiateMix();
        offPlayerAxie3Mixer.axie = offTeam.axie3State;
        offPlayerAxie3Mixer.InitiateMix();

        defPlayerAxie1Mixer.axie = defTeam.axie1State;
        defPlayerAxie1Mixer.InitiateMix();
        defPlayerAxie2Mixer.axie = defTeam.axie2State;
        defPlayerAxie2Mixer.InitiateMix();
        defPlayerAxie3Mixer.axie = defTeam.axie3State;
        defPlayerAxie3Mixer.InitiateMix();

        // Gain and loss go to separate fields, and the unused one is blanked. For example,
        // fromPoint 1000 and toPoint 1012 put "+12" in the gain field, while toPoint 990 puts
        // "-10" in the loss field, with the minus sign coming from ToString.
        int dif = node.toPoint - node.fromPoint;
        if (dif > 0)
        {
            pointGainText.text = "+" + dif.ToString();
            pointLossText.text = "";
        } else if (dif < 0)
        {
            pointLossText.text = dif.ToString();
            pointGainText.text = "";
        } else
        {
            pointGainText.text = "";
            pointLossText.text = "";
        }
        finalPointText.text = node.toPoint.ToString();

        // Attack and defend records with matching outcomes share wording. A type that matches none
        // of the six leaves actionText unchanged.
        if (node.type.Equals("ArenaAttackInit") || node.type.Equals("ArenaDefendInit"))
        {
            actionText.text = "Challenged";
        } else if (node.type.Equals("ArenaAttackVictory") || node.type.Equals("ArenaDefendDefeat"))
        {
            actionText.text = "Has Defeated";
        } else if (node.type.Equals("ArenaAttackDefeat") || node.type.Equals("ArenaDefendVictory"))
        {
            actionText.text = "Defeated By";
        }
    }
}
