/// <summary>
/// Turns the shop state into JSON fields that SaveManager stores as Shop.gd and also uploads.
/// CompileSaveData copies the purchased pack list into an array, but leaves purchasedPack as it was
/// when the shop has no list. It converts each of the six pack start times to text with
/// DateTime2String, so the timers are saved as strings rather than dates.
/// </summary>
public class ShopSaveData : Evrivik.RCTM.SaveManager.SaveData<Shop, ShopSaveData>
{
    public override string SAVE_PATH
    {
        get { return "Shop.gd"; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public string[] purchasedPack;
    public string starterPackStart;
    public string progressionPack1Start;
    public string progressionPack2Start;
    public string progressionPack3Start;
    public string coasterPackStart;
    public string levelPackStart;

    protected override ShopSaveData CompileSaveData(Shop shopToSave)
    {
        if (shopToSave.PurchasedPack != null)
        {
            purchasedPack = shopToSave.PurchasedPack.ToArray();
        }
        starterPackStart = JsonUtilityX.DateTime2String(shopToSave.StarterPackStart);
        progressionPack1Start = JsonUtilityX.DateTime2String(shopToSave.ProgressionPack1Start);
        progressionPack2Start = JsonUtilityX.DateTime2String(shopToSave.ProgressionPack2Start);
        progressionPack3Start = JsonUtilityX.DateTime2String(shopToSave.ProgressionPack3Start);
        coasterPackStart = JsonUtilityX.DateTime2String(shopToSave.CoasterPackStart);
        levelPackStart = JsonUtilityX.DateTime2String(shopToSave.LevelPackStart);
        return this;
    }
}
