/*
 * Copies the wallet's soft, hard and heart currency balances into serialized fields, which
 * SaveManager writes to Wallet.gd and also uploads. Soft currency is stored as a float and the
 * other two as ints.
 */
using System;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;

[Serializable]
public class WalletSaveData : SaveData<Wallet, WalletSaveData>
{
    public override string SAVE_PATH
    {
        get { return "Wallet.gd"; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public float softCurrency;

    public int hardCurrency;

    public int heartCurrency;

    protected override WalletSaveData CompileSaveData(Wallet walletToSave)
    {
        softCurrency = walletToSave.SoftCurrency;
        hardCurrency = walletToSave.HardCurrency;
        heartCurrency = walletToSave.HeartCurrency;

        return this;
    }
}
