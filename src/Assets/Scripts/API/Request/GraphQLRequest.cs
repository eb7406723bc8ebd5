/*
 * Base GraphQL request body with an operation name, typed variables and query text.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public abstract class GraphQLRequest<T>
{
    public string operationName;

    public T variables;
    public string query;
}
