/*
 * Serializable request body holding the single handoff code passed to its constructor.
 */
using System;

[Serializable]
public class WebHandoffConsumeRequestObj {
    public string code;

    public WebHandoffConsumeRequestObj(string code) {
        this.code = code;
    }
}
