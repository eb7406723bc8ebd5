/*
 * Wraps a serializable list of metadata entries and returns the first one whose name equals the
 * given name, or null when the list is null or nothing matches.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AccountItemMetadataObjList
{
    public List<AccountItemMetadataObj> items;

    public AccountItemMetadataObj GetMetadataByName(string name)
    {
        if (items == null) return null;
        foreach (AccountItemMetadataObj metadata in items)
        {
            if (metadata != null && metadata.name != null && metadata.name.Equals(name))
            {
                return metadata;
            }
        }

        return null;
    }
}
