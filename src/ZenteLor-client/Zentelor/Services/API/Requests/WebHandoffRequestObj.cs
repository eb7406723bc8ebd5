/*
 * Serializable request body holding one account token ID supplied at construction.
 */
using System;

[Serializable]
public class WebHandoffRequestObj {
    public string accountTokenId;

    public WebHandoffRequestObj(string accountTokenId) {
        this.accountTokenId = accountTokenId;
    }
}
