/*
 * Serializable wrapper holding an array of offers under one items field.
 */
using System;

[Serializable]
public class OfferBaseObjList
{
    public OfferBaseObj[] items;
}
