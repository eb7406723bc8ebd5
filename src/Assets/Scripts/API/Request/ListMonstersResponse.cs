/*
 * Holds a result code and message with a response whose data wraps the monster list.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ListMonstersResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public ListMonstersResponse response;
}

[Serializable]
public class ListMonstersResponse
{
    public MonsterObjListWrapper data;
}
