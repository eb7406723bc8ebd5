/*
 * Plain serializable records for one account wallet: currency amounts, limits, profile choices and
 * nested quest, stat, offer, arena, item, axie, team, mail, icon and blessing data.
 * AccountWalletObjList holds an array of wallets. AccountWalletObjListWrapper nests that list
 * under a field named listAccountWallets, so a payload with that top-level field maps onto these
 * types.
 */
using System.Collections.Generic;

[System.Serializable]
public class AccountWalletObj
{
    public string id;
    public string userId;
    public string nickname;
    public string username;
    public string roninAddress;
    public string authProvider;
    public string waypointSub;
    public string waypointIdentityAddress;
    public string waypointSecondaryAddress;
    public string waypointDefaultWallet;
    public int shardAmount;
    public int gemAmount;
    public string profileIconId;
    public string profileAxieId;
    public int enlistLimit;
    public int teamLimit;
    public int energyLimit;
    public int addScoutSlots;
    public int scoutingLimit;
    public int listLimit;
    public string accountWalletDefaultTeamId;
    public AccountQuestClaimObj AccountQuestClaim;
    public AccountStatObj AccountStat;
    public AccountOfferObjList AccountOffers;
    public ArenaProfileObj ArenaProfile;
    public Axie profileCachedAxie;
    public List<AccountItemObj> accountItems;
    public List<Axie> accountAxies;
    public List<TeamSetupObj> accountTeams;
    public List<AccountMailObj> accountMails;
    public List<AccountProfileIconObj> accountProfileIcons;
    public AtiaBlessingStatusObj blessingStatus;
}

[System.Serializable]
public class AccountWalletObjList
{
	public AccountWalletObj[] items;
}

[System.Serializable]
public class AccountWalletObjListWrapper
{
	public AccountWalletObjList listAccountWallets;
}
