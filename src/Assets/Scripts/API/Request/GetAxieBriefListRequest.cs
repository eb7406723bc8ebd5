/*
 * Builds a GraphQL request for one page of axies owned by a given account, sorted by ascending id
 * from offset zero and asking only for brief fields. Both constructors fill in the same operation
 * name, variables and query, and differ only in page size.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAxieBriefListRequest : GraphQLRequest<GetAxieBriefListVariables>
{
    /// <summary>
    /// Asks for the total count and, for each result, the id, name, class, image and each part's
    /// id, name and type.
    /// </summary>
    public static string QUERY_STRING = "query GetAxieBriefList($auctionType: AuctionType, $criteria: AxieSearchCriteria, $from: Int, $sort: SortBy, $size: Int, $owner: String) {\n  axies(auctionType: $auctionType, criteria: $criteria, from: $from, sort: $sort, size: $size, owner: $owner) {\n    total\n    results {\n      ...AxieBrief\n    }\n  }\n}\n\nfragment AxieBrief on Axie {\n  id\n  name\n   class\n  image\n  parts {\n    id\n    name\n    type\n}\n}\n";

    /// <summary>
    /// Uses a fixed page size of 100, so an owner with more axies gets only the first 100 by
    /// ascending id.
    /// </summary>
    public GetAxieBriefListRequest(string ownerId)
    {
        // Initialize GraphQLRequest properties
        operationName = "GetAxieBriefList";
        variables = new GetAxieBriefListVariables();
        variables.from = 0;
        variables.size = 100;
        variables.sort = "IdAsc";
        variables.auctionType = "All";
        variables.owner = ownerId;
        query = QUERY_STRING;
    }

    public GetAxieBriefListRequest(string ownerId, int maxSize)
    {
        // Initialize GraphQLRequest properties
        operationName = "GetAxieBriefList";
        variables = new GetAxieBriefListVariables();
        variables.from = 0;
        // maxSize is passed through as given, with no bounds applied here.
        variables.size = maxSize;
        variables.sort = "IdAsc";
        variables.auctionType = "All";
        variables.owner = ownerId;
        query = QUERY_STRING;
    }
}
