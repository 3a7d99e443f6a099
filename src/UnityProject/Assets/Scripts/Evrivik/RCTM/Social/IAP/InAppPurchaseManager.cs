/*
 * Wraps the store plugin for connecting, buying and price lookup, and reports outcomes through two
 * public callbacks: OnConnectedToStore and OnPurchaseSuccess(productID, succeeded). Store events
 * go to handlers that unsubscribe themselves when they fire. On iOS or Android a finished purchase
 * is validated with PlayFab in a coroutine before success is reported; on other platforms it is
 * reported directly. Failures either end quietly (user cancellation) or show a retry/close dialog
 * whose callbacks carry the original purchase result. PurchaseItem remembers the shop view so
 * focus can be taken and restored around that dialog.
 */
using UnityEngine;
using System.Collections;
using System;
using PlayFab.ClientModels;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Analytic;
using PlayFab;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using System.Collections.Generic;

namespace Evrivik.RCTM.IAP
{
    public class InAppPurchaseManager
    {
        /// <summary>
        /// Receives one result per ConnectToStore call: true at once if already connected,
        /// otherwise the plugin's connection result.
        /// </summary>
        public Action<bool> OnConnectedToStore;
        /// <summary>
        /// Called with false for cancellations, closed error dialogs, missing connectivity and
        /// failed validation, not only for real errors. Subscribers should treat false as "nothing
        /// granted".
        /// </summary>
        public Action<string, bool> OnPurchaseSuccess;
        /// <summary>
        /// Set by PurchaseItem and reused by the failure dialog and its callbacks, so it refers to
        /// the shop that started the latest purchase.
        /// </summary>
        private ShopView shopView;

        private static InAppPurchaseManager instance = null;

        private InAppPurchaseManager()
        {
        }

        /// <summary>
        /// Created lazily on first access and shared afterwards.
        /// </summary>
        public static InAppPurchaseManager Instance 
        { 
            get 
            {
                if (instance == null)
                    instance = new InAppPurchaseManager();

                return instance;
            }
        }

        ~InAppPurchaseManager()
        {
            instance = null;
        }

        public void ConnectToStore()
        {
            if (UM_InAppPurchaseManager.Client.IsConnected)
                DispatchConnectedToStore (true);
            else
            {
                UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
                UM_InAppPurchaseManager.Client.Connect();
            }
        }

        public bool IsInitialized ()
        {
            return UM_InAppPurchaseManager.Client.IsConnected;
        }

        /// <summary>
        /// Unsubscribes first so the handler fires once per connect attempt.
        /// </summary>
        void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;

            DispatchConnectedToStore (result.isSuccess);
        }

        /// <summary>
        /// The finish handler is added per purchase and removed when it runs.
        /// </summary>
        public void PurchaseItem(string productID, ShopView shopView)
		{
			this.shopView = shopView;

            UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;
            UM_InAppPurchaseManager.Client.Purchase(productID);
        }

        /// <summary>
        /// Returns an empty string when the store plugin does not know the product.
        /// </summary>
        public string GetLocalizedPrice(string productID)
        {
            UM_InAppProduct product = UM_InAppPurchaseManager.GetProductById(productID);

            if(product == null)
                return string.Empty;
			else
            	return product.LocalizedPrice;
        }

        private void OnPurchaseFlowFinishedAction(UM_PurchaseResult result) 
        {   
            UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFlowFinishedAction;

			if (result.isSuccess == true) 
			{
                // Only device builds have receipts to validate; elsewhere the result is reported
                // as success without a server check.
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                    ValidateWithPlayfab (result);
                else
                    DispatchPurchaseSuccess (result.product.id, true);
			} 
			else
			{
				if(ViewManager.Instance.IsActiveView(ViewID.PurchaseView))
					ViewManager.Instance.RemoveView(ViewID.PurchaseView);

                // A cancellation on either store is reported as a failure without showing the
                // error dialog.
                if ((result.IOS_PurchaseInfo != null &&
					result.IOS_PurchaseInfo.TransactionErrorCode == SA.IOSNative.StoreKit.TransactionErrorCode.PAYMENT_CANCELLED) ||
					result.ResponceCode == (int)IABError.USER_CANCELED)
				{
                    DispatchPurchaseSuccess (result.product.id, false);
					return;
				}

				//pop up error
				GameDialog confirmDialogData = new GameDialog(Localization.Instance.GetLocalizedString("popup__purchase_canceled__message"));
				
				confirmDialogData.title = Localization.Instance.GetLocalizedString("popup__purchase_canceled__title");
				confirmDialogData.acceptButtonString = Localization.Instance.GetLocalizedString("popup__purchase_canceled__button");
				confirmDialogData.acceptButtonCallback = UI_RetryCallback;
				// The purchase result travels as callback data, so Retry can buy the same product
				// again and Close can report it.
				confirmDialogData.acceptButtonCallbackData = result;
				
				confirmDialogData.closeButtonCallback = UI_CloseCallback;
				confirmDialogData.closeButtonCallbackData = result;
				confirmDialogData.closeButtonEnabled = true;
				
				ViewManager.Instance.AddView (ViewID.GameDialogView, confirmDialogData);

				// The shop loses focus while the dialog is up; both dialog callbacks give it back.
				shopView.ViewLostFocus();
			}
        }

        public void UI_RetryCallback (object data)
        {
			// Ignores data that is not a purchase result.
			if(data is UM_PurchaseResult)
			{			
				shopView.ViewGainedFocus();
				UM_PurchaseResult purchaseResult = (UM_PurchaseResult)data;
                // Starts a fresh purchase flow for the same product; its outcome arrives through
                // the finish handler again.
                PurchaseItem(purchaseResult.product.id, shopView);

                //Analytics Retried
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseFailEventName, 
                    new Dictionary<string, object> { { "purchaseFailProductID", purchaseResult.product.id }, 
                        { "purchaseRetry", "Yes" } });
            }
        }   
        
        public void UI_CloseCallback (object data)
        {  
            if(data is UM_PurchaseResult)
            {
                shopView.ViewGainedFocus();
                
                UM_PurchaseResult purchaseResult = (UM_PurchaseResult)data;

                DispatchPurchaseSuccess (purchaseResult.product.id, false);

                //Analytics Fail
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseFailEventName, 
                    new Dictionary<string, object> { { "purchaseFailProductID", purchaseResult.product.id}, 
                        { "purchaseRetry", "No" } });
            }
        }  

        public bool IsProductedPurchased(string productID)
        {
            return UM_InAppPurchaseManager.Client.IsProductPurchased(productID);
        }

        private void ValidateWithPlayfab (UM_PurchaseResult purchaseResult)
        {
            // Runs as a coroutine because the connectivity check has to be polled.
            Copper.Utils.CoroutineRunner.RunCoroutine (RunValidateWithPlayfab (purchaseResult));
        }

        IEnumerator RunValidateWithPlayfab (UM_PurchaseResult purchaseResult)
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);

            // One WaitForSeconds instance is reused across iterations, polling once a second until
            // the connectivity check finishes.
            var waitForSecondsInstance = new WaitForSeconds(1.0f); 
            while (!ConnectionManager.checkingDone)
            {
                yield return waitForSecondsInstance;
            }
           
            bool hasInternet = ConnectionManager.hasInternetConnection;
            if (hasInternet && SocialPlatformsManager.Instance.IsPlayfabConnected())
            {
                // iOS sends the StoreKit receipt; Android sends the original purchase JSON and,
                // below, its signature.
                string validationReceipt = Application.platform == RuntimePlatform.IPhonePlayer ? purchaseResult.IOS_PurchaseInfo.Receipt : purchaseResult.Google_PurchaseInfo.OriginalJson;

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // The price goes to PlayFab in hundredths and is truncated by the cast; for
                    // example, 2.50 becomes 250.
                    ValidateIOSReceiptRequest iosRequest = new ValidateIOSReceiptRequest
                    {
                        ReceiptData = validationReceipt,
                        CurrencyCode = purchaseResult.product.CurrencyCode,
                        PurchasePrice = (int)(purchaseResult.product.ActualPriceValue * 100)
                    };

                    try
                    {
                        PlayFabClientAPI.ValidateIOSReceipt(iosRequest,
                        (result) =>
                        {
                            // Success is reported first. Then the transaction goes to analytics,
                            // and an af_purchase event with revenue, product and currency goes to
                            // AppsFlyer.
                            DispatchPurchaseSuccess(purchaseResult.product.id, true);

                            //Analytics
                            AnalyticsWrapper.SendTransactionEvent(purchaseResult.product.id, purchaseResult.product.ActualPriceValue, purchaseResult.product.CurrencyCode, validationReceipt, null, purchaseResult.IOS_PurchaseInfo.TransactionIdentifier);

                            //AppsFlyer event
                            Dictionary<string, string> additionalEventValues = new Dictionary<string, string>();
                            additionalEventValues.Add("af_revenue", purchaseResult.product.ActualPriceValue.ToString());
                            additionalEventValues.Add("af_content_id", purchaseResult.product.id);
                            additionalEventValues.Add("af_currency", purchaseResult.product.CurrencyCode);   
                            AppsFlyer.trackRichEvent ("af_purchase", additionalEventValues);
                        },
                        (error) =>
                        {  
                            // A PlayFab rejection or request error reports failure.
                            DispatchPurchaseSuccess(purchaseResult.product.id, false);
                        });
                    }
                    catch (Exception e)
                    {
                       // An exception thrown while sending the request also reports failure.
                       DispatchPurchaseSuccess(purchaseResult.product.id, false);
                    }
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    ValidateGooglePlayPurchaseRequest androidRequest = new ValidateGooglePlayPurchaseRequest
                    {
                        ReceiptJson = validationReceipt,
                        Signature = purchaseResult.Google_PurchaseInfo.Signature,
                        CurrencyCode = purchaseResult.product.CurrencyCode,
                        PurchasePrice = (uint)(purchaseResult.product.ActualPriceValue * 100)
                    };

                    try
                    {
                        PlayFabClientAPI.ValidateGooglePlayPurchase(androidRequest,
                        (result) =>
                        {
                            DispatchPurchaseSuccess(purchaseResult.product.id, true);

                            //Analytics
                            AnalyticsWrapper.SendTransactionEvent(purchaseResult.product.id, purchaseResult.product.ActualPriceValue, purchaseResult.product.CurrencyCode, validationReceipt, purchaseResult.Google_PurchaseInfo.Signature, null);

                            //AppsFlyer event
                            Dictionary<string, string> additionalEventValues = new Dictionary<string, string>();
                            additionalEventValues.Add("af_revenue", purchaseResult.product.ActualPriceValue.ToString());
                            additionalEventValues.Add("af_content_id", purchaseResult.product.id);
                            additionalEventValues.Add("af_currency", purchaseResult.product.CurrencyCode);   
                            AppsFlyer.trackRichEvent ("af_purchase", additionalEventValues);
                        },
                        (error) =>
                        {
                            DispatchPurchaseSuccess(purchaseResult.product.id, false);
                        });
                    }
                    catch (Exception e)
                    {
                        DispatchPurchaseSuccess(purchaseResult.product.id, false);
                    }
                }
            }
            else
            {
                // Without internet or a PlayFab session the purchase is reported as failed, not
                // queued for later.
                DispatchPurchaseSuccess(purchaseResult.product.id, false);
            }
        }

        private void DispatchConnectedToStore (bool connected) 
        {
            // Does nothing when there are no subscribers.
            if (OnConnectedToStore != null)
                OnConnectedToStore(connected);
        }

        private void DispatchPurchaseSuccess (string productID, bool success) 
        {
            if (OnPurchaseSuccess != null)
                OnPurchaseSuccess(productID, success);
        }
    }
}
