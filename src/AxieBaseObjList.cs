/*
 * Serializable array of axie base records, with a wrapper under listAxieBases.
 */
using System;

[Serializable]
public class AxieBaseObjList
{
  public AxieBaseObj[] items;
}

[System.Serializable]
public class AxieBaseListObjWrapper
{
	public AxieBaseObjList listAxieBases;
}
