using System;
using UnityEngine;
using UnityEngine.Networking;

public class ListAccountWalletRequest
{
    public string username;
    public string key;

    private static string QUERY_JSON_PRE_USERNAME = "{\"query\": \"query MyQuery { listAccountWallets(filter: {username: {eq: \\\"";
    private static string QUERY_JSON_PRE_KEY = "\\\"}, key: {eq: \\\"";
    private static string QUERY_JSON_POST = "\\\"}}) { items { id username roninAddress latestStageCleared }}}\"}";

    public ListAccountWalletRequest(string inUsername, string inKey){
        username = inUsername;
        key = inKey;
    }

    // dictionary does not allow null, so we need to convert it to query string like this
    public string GenerateQueryJson(){
        return QUERY_JSON_PRE_USERNAME + EscapeQueryValue(username) + QUERY_JSON_PRE_KEY + EscapeQueryValue(key) + QUERY_JSON_POST;
    }

    // escapes the value first as a GraphQL string literal, then as part of the JSON string around it
    private static string EscapeQueryValue(string value)
    {
        if (value == null)
        {
            return "";
        }

        string graphQlEscaped = value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
        return graphQlEscaped.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
   
}
