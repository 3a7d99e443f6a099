/*
 * Builds the shop screen: one button per shop pack, plus an extra offer-wall button when video ads
 * are allowed, and one category button per active category that has at least one pack. Filter
 * shows only the buttons of one category. When the list sits in a ScrollRect with a grid and size
 * fitter, Filter also lays the buttons out by hand in a horizontal row. Refresh re-syncs the
 * existing buttons with the current pack list and then re-applies the filter. Opening the view
 * resets the purchase flag and starts a connection check that closes the game when offline;
 * closing it may show a store-exit video hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Events;

namespace Evrivik.RCTM.Views
{
	public class ShopView : BaseView
	{
		[SerializeField]
		private Transform shopListContent;

		[SerializeField]
		private Transform categoryListContent;

		[SerializeField]
		private GameObject shopButtonPrefab;

		[SerializeField]
		private GameObject categoryButtonPrefab;

		/// <summary>
		/// Its bannerNames are passed to every GetShopPacks call, and it is refreshed whenever the
		/// filter is applied.
		/// </summary>
		public ShopPromo shopPromo;

		/// <summary>
		/// Holds the offer-wall button, when present, followed by one button per shop pack. Filter,
		/// Refresh and the category build all scan this list.
		/// </summary>
		public List<ShopButton> shopButtons = new List<ShopButton>();

		[NonSerialized]
		private List<CategoryButton> categoryButtons = new List<CategoryButton>();

		/// <summary>
		/// Set only by UpdateView, or by Refresh when the current value no longer has a category
		/// button. While it is None, the first category button is selected at startup instead.
		/// </summary>
		private ShopCategoryEnum defaultCategory;

		private ShopCategoryEnum selectedShopCategory;

		/// <summary>
		/// Starts true so that the first Filter call always lays out the buttons, even when the
		/// requested category equals the initial selected value.
		/// </summary>
		private bool filterChange = true;

		private bool shouldDisplayOfferWall = true;

		/// <summary>
		/// Order matters here: shop buttons must exist before category buttons, because a category
		/// only gets a button when some shop button belongs to it.
		/// </summary>
		private void Start()
		{
			shouldDisplayOfferWall = FPSGuard.Instance.ShouldAllowVideoAds;
			InitializeShopButton();
			InitializeCategoryButton();
			if (defaultCategory != ShopCategoryEnum.None) {
				Filter(defaultCategory);
			}
			EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "OpenShop");
		}

		/// <summary>
		/// Updates or removes existing buttons only; packs that were added to the shop since Start
		/// get no new button here.
		/// </summary>
		public void Refresh() {
			List<ShopPack> shopPacks = Shop.Instance.GetShopPacks (shopPromo.bannerNames);

			// Walks backwards so that removing an entry does not skip the next one.
			for (int i = this.shopButtons.Count - 1; i >= 0; i--) {
				ShopButton shopButton = this.shopButtons [i];
				// The offer-wall button is built locally rather than from the pack list, so it
				// would never match and must be kept.
				if (shopButton.shopPack.identificationtName == "Offer_Wall") {
					continue;
				}
				bool exists = false;
				for (int j = 0, count = shopPacks.Count; j < count; j++) {
					ShopPack shopPack = shopPacks [j];
					if (shopButton.shopPack.identificationtName == shopPack.identificationtName) {
						exists = true;
						break;
					}
				}
				if (exists) {
					shopButton.Refresh ();
				}else{
					this.shopButtons.Remove (shopButton);
					Destroy (shopButton.gameObject);
				}
			}

			// Drops each category button that has no remaining shop button. For example, if the
			// last pack of a category was removed above, that category's tab goes too.
			for (int i = this.categoryButtons.Count - 1; i >= 0; i--) {
				CategoryButton categoryButton = this.categoryButtons [i];
				bool remove = true;
				for (int j = 0, count = this.shopButtons.Count; j < count; j++) {
					if (this.shopButtons [j].shopPack.shopCategory == categoryButton.shopCategory.shopCategory) {
						remove = false;
						break;
					}
				}
				if (remove) {
					this.categoryButtons.Remove (categoryButton);
					Destroy (categoryButton.gameObject);
				}
			}

			// Keeps defaultCategory pointing at a category that still has a button, falling back
			// to the first one. If no category buttons remain, the old value is kept.
			bool setDefault = false;
			for (int i = this.categoryButtons.Count - 1; i >= 0; i--) {
				if (defaultCategory == this.categoryButtons[i].shopCategory.shopCategory) {
					setDefault = true;
					break;
				}
			}
			if (!setDefault && 0 < this.categoryButtons.Count) {
				defaultCategory = this.categoryButtons [0].shopCategory.shopCategory;
			}

			bool refreshFilter = false;
			for (int i = this.categoryButtons.Count - 1; i >= 0; i--) {
				if (selectedShopCategory == this.categoryButtons [i].shopCategory.shopCategory) {
					refreshFilter = true;
					break;
				}
			}

			// When the selected category lost its button, switch to the default; otherwise force a
			// re-layout of the same category, because its buttons may have changed.
			if (!refreshFilter) {
				Filter (defaultCategory);
			}else{
				Filter (selectedShopCategory, true);
			}

			if (shopPromo) {
				shopPromo.RefreshPromotionPanel (selectedShopCategory);
			}

		}

		/// <summary>
		/// Only a ShopCategoryEnum payload has an effect; it chooses the category that Start
		/// filters to.
		/// </summary>
		public override void UpdateView (object data)
		{
			if (data != null)
			{
				if (data is ShopCategoryEnum)
				{
					defaultCategory = (ShopCategoryEnum)data;
				}
			}
		}

		private void InitializeShopButton(){
			if (shouldDisplayOfferWall) {
				shopButtons.Add(InitializeOfferWallShopButton ());
			}
			List<ShopPack> shopPacks = Shop.Instance.GetShopPacks(shopPromo.bannerNames);
			for (int i = 0, count = shopPacks.Count; i < count; i++) {
				ShopPack shopPack = shopPacks[i];
				GameObject go = Instantiate(shopButtonPrefab) as GameObject;
				go.transform.SetParent(shopListContent,false);
				go.name = shopButtonPrefab.name + "_" + shopPack.identificationtName;
				ShopButton shopButton = go.GetComponent<ShopButton>();
				shopButton.shopPack = new ShopPack(shopPack);
				shopButton.shopView = this;
				shopButton.Refresh();
				Button button = shopButton.GetComponent<Button>();
				// Pack buttons ask for purchase confirmation; the offer-wall button gets a
				// different listener.
				button.onClick.AddListener(shopButton.ConfirmPurchaseUI);
				shopButtons.Add(shopButton);
			}
		}

		private void InitializeCategoryButton(){
			if (Shop.shopCategoryDatabase != null) {
				for (int i = 0, count = Shop.shopCategoryDatabase.Count; i < count; i++) {
					ShopCategory shopCategory = Shop.shopCategoryDatabase[i];
					if (shopCategory.isActive) {
						bool shouldAdd = true;
						// The flag ends up false when at least one shop button belongs to this
						// category, and only then is a category button created.
						for (int j = 0, countShop = shopButtons.Count; j < countShop; j++) {
							if (shopButtons [j].shopPack.shopCategory == shopCategory.shopCategory) {
								shouldAdd = false;
								break;
							}
						}
						if (!shouldAdd) {
							GameObject go = GameObject.Instantiate (categoryButtonPrefab) as GameObject;
							go.transform.SetParent (categoryListContent, false);
							CategoryButton categoryButton = go.GetComponent<CategoryButton> ();
							categoryButton.shopCategory = new ShopCategory (shopCategory);
							categoryButton.shopView = this;
							categoryButton.Refresh (false);
							categoryButtons.Add (categoryButton);
						}
					}
				}

				// Only when no default was supplied does the first category button select itself.
				if (categoryButtons.Count > 0 && defaultCategory == ShopCategoryEnum.None) {
					categoryButtons [0].SelectCategory ();
				}
			}
		}

		/// <summary>
		/// Returns early when the category is unchanged and force is false. Otherwise it highlights
		/// the matching category button, shows only that category's shop buttons, refreshes the
		/// promo panel and sends analytics.
		/// </summary>
		public void Filter (ShopCategoryEnum shopCategory, bool force = false){
			if (this.selectedShopCategory != shopCategory) {
				filterChange = true;
			}
			this.selectedShopCategory = shopCategory;
			if (!filterChange && !force) {
				return;
			}
			filterChange = false;
			for (int i = 0, count = categoryButtons.Count; i < count; i ++){
				CategoryButton categoryButton = categoryButtons[i];
				if ( categoryButton.shopCategory.shopCategory == shopCategory ){
					categoryButton.Refresh(true);
				}else {
					categoryButton.Refresh(false);
				}
			}
			// Manual horizontal layout applies only when a parent ScrollRect exists and the
			// content has a GridLayoutGroup, a ContentSizeFitter and a RectTransform. Otherwise
			// the buttons are only shown or hidden.
			bool horizontalLayout = false;
			Vector3 initPos = -155f * Vector3.right - 190f * Vector3.up;
			ScrollRect scrollRect = shopListContent.GetComponentInParent<ScrollRect> ();
			if (scrollRect) {
				GridLayoutGroup gridLayoutGroup = shopListContent.GetComponent<GridLayoutGroup> ();
				if (gridLayoutGroup) {
					ContentSizeFitter fitter = shopListContent.GetComponent<ContentSizeFitter> ();
					if (fitter) {
						RectTransform rectTrans = shopListContent.GetComponent<RectTransform> ();
						if (rectTrans) {
							scrollRect.horizontalNormalizedPosition = 0f;
							int count = 0;
							for (int i = 0, iMax = shopButtons.Count; i < iMax; i++) {
								ShopButton shopButton = shopButtons [i];
								if (shopButton.shopPack.shopCategory == shopCategory) {
									count += 1;
								}
							}
							// The grid and fitter are disabled so that they do not override the
							// positions and width set by hand below.
							gridLayoutGroup.enabled = false;
							fitter.enabled = false;
							// Right offset is -1987 + 310 × visible buttons; with 3 buttons that
							// gives -1987 + 930 = -1057.
							rectTrans.offsetMax = -1987f * Vector2.right;
							rectTrans.offsetMax += 310f * count * Vector2.right;
							horizontalLayout = true;
						}
					}
				}
			}
			for (int i = 0, count = shopButtons.Count; i < count; i ++) {
				ShopButton shopButton = shopButtons[i];
				if (shopButton.shopPack.shopCategory == shopCategory) {
					if (horizontalLayout) {
						// Each visible button is stepped 310 to the right before it is placed, so
						// with the start at x = -155 the first sits at 155 and the second at 465.
						initPos += 310f * Vector3.right;
						shopButton.transform.localPosition = initPos;
					}
					shopButton.gameObject.SetActive (true);
				} else{
					shopButton.gameObject.SetActive (false);
				}
			}
			if (shopPromo) {
				shopPromo.RefreshPromotionPanel (shopCategory);
			}

			// Both analytics events fire only when the filter actually ran, not on the early
			// return.
			Analytic.AnalyticsWrapper.SendEvent (AnalyticsConstants.CheckStoreEventName, new Dictionary<string, object> {
				{"storeTab", selectedShopCategory.ToString() }
			});
			Analytic.AnalyticsWrapper.SendTapjoyEvent ("CheckStore", "StoreTab", selectedShopCategory.ToString(), 0);
		}

		/// <summary>
		/// The store-exit hook shows only when nothing was bought since the view last opened,
		/// because TransitionIn clears HasPurchasedItem.
		/// </summary>
		public void CloseUi(){		
			if (!Shop.Instance.HasPurchasedItem)
			{
				RewardVideosBehaviour.Instance.ShowStoreExitHook();
			}
			Shop.Instance.CloseShopUi ();
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete){
			OnBackButtonPressed = CloseUi;
			Shop.Instance.HasPurchasedItem = false;
			SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.MenuOpen);
			base.TransitionIn (onInComplete);

			// Runs on the shared coroutine runner rather than on this view's own object.
			CoroutineRunner.RunCoroutine (CheckInternetConnection ());
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete){
			
			MemoryCleaner.CleanMemory ();
			SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.MenuClose);
			base.TransitionOut (onOutComplete);
			SocialPlatformsManager.Instance.DoServerSave();
		}

		#region Connnection
		/// <summary>
		/// Polls the connection state once a second until the check reports done. With no
		/// connection, the game is closed with a localized error message.
		/// </summary>
		private IEnumerator CheckInternetConnection()
		{
			ConnectionManager.StartCheckForInternetConnection(string.Empty);

			WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1);
			while (!ConnectionManager.checkingDone)
			{
				yield return waitForSecondsInstance;
			}

			if (!ConnectionManager.hasInternetConnection)
			{
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "ShopView:CheckInternetConnection");
				yield break;
			}

			MemoryCleaner.CleanMemory();
		}

		#endregion


		/// <summary>
		/// Builds a synthetic zero-price pack in the Bundle category, so it appears only under that
		/// tab. Refresh recognises it by the "Offer_Wall" name.
		/// </summary>
		private ShopButton InitializeOfferWallShopButton(){
			ShopPack shopPack = new ShopPack ();
			shopPack.identificationtName = "Offer_Wall";
			shopPack.isActive = true;
			shopPack.seasonal = string.Empty;
			shopPack.displayName = "tapjoy__card__title";
			shopPack.shopCategory = ShopCategoryEnum.Bundle;
			shopPack.displayedImage = "Shop/Tickets/ticket01";
			shopPack.badge = string.Empty;
			shopPack.sticker = string.Empty; 
			shopPack.stickerColor = "#5097FFFF";
			shopPack.priceType = CurrencyTypeEnum.None;
			shopPack.pastPrice = 0f;
			shopPack.price = 0f;
			shopPack.pastArticleAmountCoins = 0;
			shopPack.articleAmountCoins = 0;
			shopPack.pastArticleAmountTickets = 0;
			shopPack.articleAmountTickets = 0;
			shopPack.articlePack = string.Empty;

			GameObject go = Instantiate(shopButtonPrefab) as GameObject;
			go.transform.SetParent(shopListContent,false);
			go.name = shopButtonPrefab.name + "_" + shopPack.identificationtName;
			ShopButton shopButton = go.GetComponent<ShopButton>();
			shopButton.shopPack = new ShopPack(shopPack);
			shopButton.shopView = this;
			shopButton.Refresh();
			Button button = go.GetComponent<Button>();
			// Opens the offer wall instead of the purchase confirmation.
			button.onClick.AddListener(shopButton.OpenOfferWallUI);

			return shopButton;
		}


	}
}
