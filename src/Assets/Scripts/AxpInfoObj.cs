/*
 * Holds one axieId with its currentAxp, axpCap and gainedAxp integers.
 */
using System;
using UnityEngine;

[Serializable]
public class AxpInfoObj  {

    public string axieId;
    public int currentAxp;
    public int axpCap;
    public int gainedAxp;
}
