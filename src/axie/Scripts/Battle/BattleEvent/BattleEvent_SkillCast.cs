#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: a skill cast event when player already planned done their matching plan.
/// </summary>

[System.Serializable]
public class SkillCastEvent : BattleEvent
{
    public AxieState axieState;

    public SkillCastEvent(AxieState axie)
    {
        axieState = axie;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        axieState.playerState.playerUseSkill++;

        controller.battleState.InitiateSkillCast(axieState);
        status = BattleEventStatus.Completed;
        return true;
    }
}
