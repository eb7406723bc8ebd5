/*
 * Last event queued for a battle action; it decides what follows once the action's effects have
 * played.
 */
using UnityEngine;

[System.Serializable]
public class BattleActionEndEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public BattleActionEndEvent(BattleActionResult result)
    {
        this.actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {

        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        // When the action broke board gems, the event completes without queuing NextPlayerEvent
        // and without ending the skill cast.
        if (actionResult.breakBoardGems != null && actionResult.breakBoardGems.HasValues())
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        // End Turn 
        if (actionResult.endsTurn && !controller.isEnded)
        {
            // endsTurn takes priority over enableInputOnEnd. If neither flag is set, the event
            // only completes.
            BattleEventHelper.EnqueueEvent(new NextPlayerEvent());
        }
        else if (actionResult.enableInputOnEnd && !controller.isEnded)
        {
            controller.battleState.EndSkillCast();
        }

        this.status = BattleEventStatus.Completed;
        return true;
    }
}
