/*
 * Serializable request and response shapes for challenging a gym. The request wraps a data object
 * holding the wallet and gym ids. The response returns a battle session, the gym, the offense
 * team, a transaction id and a list of modes.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChallengeDojoRequest {
    public ChallengeDojoRequestData data;
}

[Serializable]
public class ChallengeDojoRequestData {
    public string accountWalletId;
    public string gymId;
    public string transactionId;
    public string axieIds;

    public ChallengeDojoRequestData(string accountWalletId, string gymId) {
        this.accountWalletId = accountWalletId;
        this.gymId = gymId;
    }

    /// <summary>
    /// This overload also fills axieIds. Neither constructor sets transactionId, so it stays null
    /// until assigned.
    /// </summary>
    public ChallengeDojoRequestData(string accountWalletId, string gymId, string axieIds) {
        this.accountWalletId = accountWalletId;
        this.gymId = gymId;
        this.axieIds = axieIds;
    }
}

[Serializable]
public class ChallengeDojoResponse {
    public string resultCode;
    public string resultMessage;
    public ChallengeDojoResponseData data;
}

[Serializable]
public class ChallengeDojoResponseData {
    public BattleSessionObj battleSession;
    public GymObj gym;
    public TeamSetupObj offTeam;
    public string transactionId;
    public List<ModeBaseObj> modes;
}
