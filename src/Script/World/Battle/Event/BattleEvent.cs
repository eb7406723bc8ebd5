/*
 * Base class for battle events. StartEvent begins an event, ProgressEvent continues it, EndEvent
 * finishes it, and ConvertToEventStateLog returns a log entry or null. The defaults store the
 * controller, mark the event Progressing on start and Completed on progress.
 */
using UnityEngine;

[System.Serializable]
public abstract class BattleEvent : BattleEventBase
{
    public BattleEventStatus status;
    public AxieBattleController controller;

    public virtual bool StartEvent(AxieBattleController controller)
    {
        this.controller = controller;
        this.status = BattleEventStatus.Progressing;

        return false;
    }

    public virtual bool ProgressEvent(AxieBattleController controller)
    {
        this.controller = controller;
        this.status = BattleEventStatus.Completed;

        return true;
    }

    public virtual void EndEvent(AxieBattleController controller)
    {
        this.controller = controller;
    }

    public virtual EventStateLog ConvertToEventStateLog()
    {
        return null;
    }
}
