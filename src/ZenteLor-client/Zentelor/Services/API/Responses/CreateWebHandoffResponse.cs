/*
 * Serializable web handoff reply that adds a reference id and an expiresIn value.
 */
using System;

[Serializable]
public class CreateWebHandoffResponse : WebHandoffResponseObj {
    public string reference_id;
    public long expiresIn;
}
