/*
 * Builds a JSON body holding a GraphQL query that fetches one account wallet by id, splicing the
 * escaped id between fixed prefix and suffix strings.
 */
using System;
using UnityEngine.Networking;

public class GetAccountWalletRequest
{
    public string accountWalletId;
    private static string QUERY_JSON_PRE = "{\"query\": \"query MyQuery { getAccountWallet(id: \\\"";
    private static string QUERY_JSON_POST = "\\\") { id username roninAddress latestStageCleared }}\"}";

    public GetAccountWalletRequest(string inAccountWalletId)
    {
        this.accountWalletId = inAccountWalletId;
    }

    public string GenerateQueryJson()
    {
        return QUERY_JSON_PRE + EscapeForQuery(this.accountWalletId) + QUERY_JSON_POST;
    }

    /// <summary>
    /// The id sits in a query string literal inside a JSON string, so it is escaped twice. For
    /// example, a"b becomes a\"b and then a\\\"b. Null or empty input is returned as is, and
    /// concatenating null adds nothing.
    /// </summary>
    private static string EscapeForQuery(string value)
    {
        if (string.IsNullOrEmpty(value)) {
            return value;
        }

        // Escape for the query string literal, then for the enclosing JSON string
        string queryEscaped = value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        return queryEscaped.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
