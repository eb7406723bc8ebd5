/*
 * Clears the player's input selection, then queues a skill-cast event for this axie; the other
 * method shows the axie in the popup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SkillCastController : MonoBehaviour
{
    public AxieState axieState;
    public AxieBattleUIController uiController;

    public void CastSkill()
    {
        axieState.playerState.inputController.RemoveSelection();

        BattleEventHelper.EnqueueEvent(new SkillCastEvent(axieState));
    }

    public void DisplayPopupInfo()
    {
        uiController.SetPopupAxie(axieState);
    }
}
