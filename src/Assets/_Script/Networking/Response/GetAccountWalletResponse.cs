/*
 * Reply without result fields; the wallet is nested as data.getAccountWallet.
 */
using System;

[Serializable]
public class GetAccountWalletResponse
{
    public GetAccountWalletResponseData data;
}

[Serializable]
public class GetAccountWalletResponseData
{
    public AccountWalletObj getAccountWallet;
}
