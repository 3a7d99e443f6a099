/*
 * Opens the Helpshift FAQ screen with player metadata attached. A lazily created singleton gets
 * the SDK instance and installs it once on construction; OpenFAQ then builds a connection-status
 * string, totals dollar-priced purchased packs into a lifetime spend, and passes both with the
 * player ID and level as custom metadata, adding a paid-user tag when spend is above zero.
 */
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using System.Collections.Generic;
using System.Text;
using Helpshift;
using UnityEngine;
using System;

public class HelpshiftHelper : MonoBehaviour
{
    private Helpshift.HelpshiftSdk help;

    private HelpshiftHelper()
    {
        help = HelpshiftSdk.getInstance();
        if (help != null)
        {
            help.install();
        }
    }

    private static readonly string FacebookToken = "FB";
    private static readonly string GameCenterToken = "GC";
    private static readonly string GooglePlayToken = "GP";
    private static readonly string AnonymousToken = "Anonymous";
    private static readonly string PlayerIdParameter = "PlayerID";
    private static readonly string ConnectStatusParameter = "ConnectStatus";
    private static readonly string PlayerLevelParameter = "PlayerLevel";
    private static readonly string LifeTimeSpendingsParameter = "LifeTimeSpendings";
    private static readonly string PaidUserTag = "paid_user";

    private static HelpshiftHelper instance;

    public static HelpshiftHelper Instance
    {
        get
        {
            // ReferenceEquals bypasses UnityEngine.Object's overloaded equality, which can report
            // an object created with new as null, so the check stays a plain reference test.
            if (ReferenceEquals(instance, null))
            {
                instance = new HelpshiftHelper();
            }
            return instance;
        }
    }

    public void InstallHelpshiftSDK()
    {
    }

    public void OpenFAQ()
    {

        // Example: Facebook plus gaming network on any platform other than iPhone gives "FB+GP";
        // gaming network alone on iPhone gives "GC"; neither gives "Anonymous".
        StringBuilder connectedPlatforms = new StringBuilder();

        if (SocialPlatformsManager.Instance.IsFacebookConnected())
        {
            connectedPlatforms.Append(FacebookToken);
            if (SocialPlatformsManager.Instance.IsGamingNetworkConnected())
            {
                connectedPlatforms.Append("+").Append(Application.platform != RuntimePlatform.IPhonePlayer ? GooglePlayToken : GameCenterToken);
            }
        }
        else if (SocialPlatformsManager.Instance.IsGamingNetworkConnected())
        {
            connectedPlatforms.Append(Application.platform != RuntimePlatform.IPhonePlayer ? GooglePlayToken : GameCenterToken);
        }
        else
        {
            connectedPlatforms.Append(AnonymousToken);
        }

        // Only Dollar-priced packs count and IDs with no shop pack are skipped, so two purchases
        // at 4.99 plus one pack in another currency sum to 9.98.
        float lifeTimeSpendings = 0.0f;

        int packCount = Shop.Instance.PurchasedPack.Count;
        for (int i = 0; i < packCount; i++)
        {
            ShopPack pack = Shop.GetShopPackOfId(Shop.Instance.PurchasedPack[i]);
            if (pack != null && pack.priceType == Evrivik.RCTM.GeneratedEnums.CurrencyTypeEnum.Dollar)
            {
                lifeTimeSpendings += pack.price;
            }
        }

        Dictionary<string, object> customMetadata = new Dictionary<string, object>() {
                {PlayerIdParameter, SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId},
                {ConnectStatusParameter, connectedPlatforms.ToString()},
                {PlayerLevelParameter, Account.Instance.PlayerLevel},
                {LifeTimeSpendingsParameter, lifeTimeSpendings}
        };

        // The hs-tags entry is added only for spending players, so free players send no tags at
        // all.
        if (lifeTimeSpendings > 0)
        {
            customMetadata.Add("hs-tags", new string[] { PaidUserTag });
        }

        Dictionary<string, object> config = new Dictionary<string, object>() {
                {"hs-custom-metadata", customMetadata}
        };

        help.showFAQs(config);
    }
}
