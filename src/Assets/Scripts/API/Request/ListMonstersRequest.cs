using UnityEngine;
using UnityEngine.Networking;

public class ListMonstersRequest
{
    private static string QUERY_JSON = "{\"query\": \"query MyQuery {listMonsters (limit: 1000) { items { id name level parts type primalEffectBaseId manaCoreEffectBaseId config turns }}}\"}";

    // dictionary does not allow null, so we need to convert it to query string like this
    public string GenerateQueryJson()
    {
        return QUERY_JSON;
    }
}
