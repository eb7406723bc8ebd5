/*
 * Holds a list of account quests and returns the first whose type equals the given string, or
 * null.
 */
using System.Collections.Generic;

[System.Serializable]
public class AccountQuestObjList
{
	public List<AccountQuestObj> items;
	public AccountQuestObj GetAccountQuestByType(string type)
	{
		foreach (AccountQuestObj accountQuest in items)
		{
			if (accountQuest.type.Equals(type))
			{
				return accountQuest;
			}
		}

		return null;
	}
}
