/*
 * Models one gym's live state: its level and exp, timestamps for occupation, challenge and repeat,
 * the trainer setup, and links to its base settings, owner and mode. mergeWith refreshes an
 * existing instance in place from another, so any code already holding this object sees the new
 * values.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GymObj
{
    public string id;
    public string name;
    public int level;
    public int exp;
    public string image;
    public long lastOccupiedDate;
    public long lastChallengedDate;
    public long nextChallengeDate;
    public long nextRepeatDate;

    public string gymOwnerSessionId;
    public string lastChallengedByAccountId;
    public string gymTrainerPrimalEffectId;
    public string trainerPrimalEnchantKey;
    public string defaultTrainerManaCoreEffectBaseId;
    public string trainerManaCoreEffectBaseId;
    public string trainerMetaId;
    public AccountItemObj trainerMetaAccountItem;
    public string trainerConfig;
    public string trainerSkill;
    public string defaultModeBase;

    public Axie trainer;
    public GymBaseObj gymBaseObj;
    public AccountWalletMiniObj ownerAccount;
    public ModeBaseObj mode;

    /// <summary>
    /// Copies every field except id from gymObj, including nulls and zeros, so a gymObj that lacks
    /// a value clears it here, and a null gymObj leaves this gym unchanged. For example, if
    /// gymObj.trainer is null, this.trainer becomes null too, while this.id keeps its old value.
    /// </summary>
    public void mergeWith(GymObj gymObj)
    {
        if (gymObj != null)
        {
            this.name = gymObj.name;            
            this.level = gymObj.level;
            this.exp = gymObj.exp;
            this.image = gymObj.image;
            this.lastOccupiedDate = gymObj.lastOccupiedDate;
            this.lastChallengedDate = gymObj.lastChallengedDate;
            this.nextChallengeDate = gymObj.nextChallengeDate;
            this.nextRepeatDate = gymObj.nextRepeatDate;
            this.gymOwnerSessionId = gymObj.gymOwnerSessionId;
            this.lastChallengedByAccountId = gymObj.lastChallengedByAccountId;
            this.gymTrainerPrimalEffectId = gymObj.gymTrainerPrimalEffectId;
            this.trainerPrimalEnchantKey = gymObj.trainerPrimalEnchantKey;
            this.defaultTrainerManaCoreEffectBaseId = gymObj.defaultTrainerManaCoreEffectBaseId;
            this.trainerManaCoreEffectBaseId = gymObj.trainerManaCoreEffectBaseId;
            this.trainerMetaId = gymObj.trainerMetaId;
            this.trainerMetaAccountItem = gymObj.trainerMetaAccountItem;
            this.trainerConfig = gymObj.trainerConfig;
            this.trainerSkill = gymObj.trainerSkill;
            this.defaultModeBase = gymObj.defaultModeBase;

            // These nested objects, like trainerMetaAccountItem above, are assigned directly
            // rather than cloned, so after merging both gyms may point to the same trainer, base,
            // owner and mode objects.
            this.trainer = gymObj.trainer;
            this.gymBaseObj = gymObj.gymBaseObj;
            this.ownerAccount = gymObj.ownerAccount;
            this.mode = gymObj.mode;
        }
    }

}
