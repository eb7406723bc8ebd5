/*
 * Returns the part of an alias before its first "1", or failing that its first "2", else an empty
 * string.
 */
using System;
using SkyMavis.AxieMixer;
using UnityEngine;

public class AccessoryHelper : MonoBehaviour
{
    public static string GetSlot(string alias)
    {
        // Any "1" wins over an earlier "2": "a2b1" yields "a2b".
        if (alias.Contains("1"))
        {
            return alias.Substring(0, alias.IndexOf("1"));
        }

        if (alias.Contains("2"))
        {
            return alias.Substring(0, alias.IndexOf("2"));
        }

        return "";
    }
}
