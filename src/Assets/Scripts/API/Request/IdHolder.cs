/*
 * Wraps a single string id.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class IdHolder
{
    public string id;
}
