// ReSharper disable ArrangeObjectCreationWhenTypeEvident

#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
#endregion Imports

namespace Evrivik.RCTM.Views {
	/// <summary>
	/// Build-menu view that shows the cards of the chosen filter and sub-filter as a horizontally
	/// scrolling row of pooled buttons, along with the category buttons and red badges that count
	/// new owned cards per filter and sub-filter. Selection, scroll position, card order and badge
	/// counts are static, so they outlive each view instance until Dispose clears them.
	/// </summary>
	public class ParkEntitySelectionView : BaseView {
		#region SelectionViewUpdateType enum

		/// <summary>
		/// Actions that UpdateView can request; None and any unlisted value do nothing.
		/// </summary>
		public enum SelectionViewUpdateType {
			RefreshSelectionList,
			SetFilter,
			SetSubFilter,
			None,
		}

		#endregion SelectionViewUpdateType enum
	
		#region Fields
		
		[SerializeField] ScrollRect scrollRect;
		[SerializeField] RectTransform cardListContent;
								
		[SerializeField] CollectionButton collectionButton;
		[SerializeField] Transform categoryList;
		[SerializeField] Text selectionTitle;
		[SerializeField] Text mainRedBadge;
		[SerializeField] Image filterBack;

		[SerializeField] Sprite emptyFilterSprite;
		
		[SerializeField] ParkEntityDataButton peDataListElementPrefab;
		[SerializeField] CategoryButton categoryButtonPrefab;
		
		[SerializeField] ParkEntityDataFilterButton[] peMainFilterButtons;
		
		/// <summary>
		/// Buttons are reused by index across refreshes and never destroyed; buttons past the
		/// current count are only moved to an offscreen position.
		/// </summary>
		[NonSerialized] List<ParkEntityDataButton> cardButtons = new List<ParkEntityDataButton>();
		[NonSerialized] List<CategoryButton> categoryButtons = new List<CategoryButton>();
		[NonSerialized] CollectionButton coasterCollectionButton;

		static readonly string COASTER = "Coaster";
		static readonly string STATUE = "Statue";
		static readonly string SEASONAL = "Seasonal";

		/// <summary>
		/// Static so the last filter, sub-filter and scroll offset return when the view is shown
		/// again; Dispose, SetFilter and SetSubFilter reset them.
		/// </summary>
		[NonSerialized] static string selectedFilter = null;
		[NonSerialized] static string selectedSubFilter = null;
		[NonSerialized] static float previousScrollPosition = 0f;
		
		/// <summary>
		/// Cached display order for the current sub-filter, rebuilt by ShowCards only when null or
		/// dirty, so a selection change must call SetNeedCardsReorderingNextTime or the old order
		/// is shown.
		/// </summary>
		[NonSerialized] static bool reorderedCardsDirty = true;
		[NonSerialized] static List<BaseCardData> reorderedCards = null;
		
		/// <summary>
		/// When set, ComputeRedBadge recounts every card from scratch; refreshMainRedBadgesNeeded
		/// only makes it rewrite the main filter buttons from the existing counts.
		/// </summary>
		[NonSerialized] static bool filterBadgesDirty = true;
		[NonSerialized] static bool refreshMainRedBadgesNeeded = true;
		
		/// <summary>
		/// New-card counts keyed by filter and by sub-filter. A key is removed once its count drops
		/// to zero or below, so a missing key means no badge. Both stay null until the first
		/// ComputeRedBadge run.
		/// </summary>
		[NonSerialized] static Dictionary<string, int> filterBadges = null;
		[NonSerialized] static Dictionary<string, int> subFilterBadges = null;
		
		/// <summary>
		/// Per instance and true on creation, so a new view lays out its filter and category
		/// buttons once; SetFilter raises both flags again.
		/// </summary>
		[NonSerialized] bool selectedFilterNeeded = true;
		[NonSerialized] bool selectedSubFilterNeeded = true;
		
		/// <summary>
		/// Refresh, DelayRefresh and ShowSubFilters stop the previous handle before restarting it,
		/// and each coroutine clears its own handle when it finishes.
		/// </summary>
		IEnumerator DelayRefreshCoroutine;
		IEnumerator ShowCardsCoroutine;
		IEnumerator ShowSubFiltersCoroutine;
		IEnumerator ShowBackFilterCoroutine;
		IEnumerator ComputeRedBadgeCoroutine;
		
		#endregion Fields

		#region Transition
		
		public override void TransitionIn(ViewTransitionComplete onInComplete) {
			// The back button behaves like cancel, which restores the three views removed here.
			OnBackButtonPressed = UI_CancelButton;
			
			ViewManager viewManager = ViewManager.Instance;
			
			viewManager.RemoveView(ViewID.BUILD_ESTIMATE, null, false);
			viewManager.RemoveView(ViewID.BUILD_TRACK, null, false);
			viewManager.RemoveView(ViewID.PARK_RIDE_CONTROL, null, false);

			base.TransitionIn(onInComplete);
		}
		
		public override void TransitionOut(ViewTransitionComplete onOutComplete) {
			// Saved so ShowCards can restore the same horizontal scroll when the view reopens.
			previousScrollPosition = scrollRect.horizontalNormalizedPosition;
			
			CoroutineRunner.RunCoroutine(CleanMemory());

			base.TransitionOut(onOutComplete);
		}

		// Give it a frame to clean memory from previous view if necessary
		IEnumerator CleanMemory(){
			yield return null;

			MemoryCleaner.CleanMemory();
		}
            
		#endregion Transition
		
		#region Dispose
		
		/// <summary>
		/// Returns every static field to its initial state, so the next view picks a default filter
		/// again and rebuilds both the card order and the badge counts.
		/// </summary>
		public static void Dispose(){
			selectedFilter = null;
			selectedSubFilter = null;
			previousScrollPosition = 0f;

			reorderedCardsDirty = true;
			reorderedCards = null;

			filterBadgesDirty = true;
			refreshMainRedBadgesNeeded = true;
			
			filterBadges = null;
			subFilterBadges = null;
		}
		
		#endregion Dispose
		
		#region Select an Instance of an Entity to place
		
		protected void Start() {
			// Forced so that a fresh instance rewrites the main filter badges even when static
			// counts survived from an earlier view.
			refreshMainRedBadgesNeeded = true;
			
			Refresh();
		}

		void Refresh() {
			// Restarting instead of stacking means several refresh requests in one frame collapse
			// into a single DelayRefresh pass.
			if (DelayRefreshCoroutine != null) {
				StopCoroutine(DelayRefreshCoroutine);
			}
			
			DelayRefreshCoroutine = DelayRefresh();
			StartCoroutine(DelayRefreshCoroutine);
		}

		IEnumerator DelayRefresh() {
			yield return null;
			
			// The default filter must be resolved first, because RefreshFilters and ShowSubFilters
			// compare buttons against selectedFilter and selectedSubFilter.
			ComputeDefaultFilter();
			RefreshFilters();
			
			if (ShowSubFiltersCoroutine != null) {
				StopCoroutine(ShowSubFiltersCoroutine);
			}
			
			// Category buttons and cards fill in parallel coroutines, one item per frame.
			ShowSubFiltersCoroutine = ShowSubFilters();
			StartCoroutine(ShowSubFiltersCoroutine);
			
			if (ShowCardsCoroutine != null) {
				StopCoroutine(ShowCardsCoroutine);
			}
			
			ShowCardsCoroutine = ShowCards();
			StartCoroutine(ShowCardsCoroutine);
			
			DelayRefreshCoroutine = null;
		}

		public static void SetNeedCardsReorderingNextTime() {
			reorderedCardsDirty = true;
		}
		
		IEnumerator ShowCards() {
			scrollRect.horizontalNormalizedPosition = previousScrollPosition;

			// First card slot. Hidden buttons sit 32500 units to the right, so pooled buttons left
			// over from a longer list stay out of view.
			Vector3 pos = 195 * Vector3.right - 225 * Vector3.up;
			Vector3 posHided = pos + 32500 * Vector3.right;
			
			// Start hiding cards
			for (int i = 0, n = cardButtons.Count; i < n; ++i) {
				cardButtons[i].transform.localPosition = posHided;
			}

			// Start hiding collection button
			if (coasterCollectionButton != null) {
				coasterCollectionButton.gameObject.SetActive(false);
			}
			
			if (reorderedCards == null || reorderedCardsDirty) {
				// Rearrange cards to create an ordered list of cards (for display) and a list for card to unlock (for unlock anim)
				List<BaseCardData> collectionCards = new List<BaseCardData>();
				List<BaseCardData> ownCards = new List<BaseCardData>();
				List<BaseCardData> unlockedCards = new List<BaseCardData>();
				List<BaseCardData> lockedCards = new List<BaseCardData>();
				
				List<BaseCardData> filteredCards = CardDatabase.GetCardsByFilter(selectedSubFilter);
				for (int i = 0, n = filteredCards.Count; i < n; ++i) {
					BaseCardData card = filteredCards[i];

					// A statue tied to an achievement is listed only for that achievement's last
					// tier. If the achievement is invisible, the statue is listed only when the
					// card is already owned.
					if (selectedSubFilter == STATUE) {
						string unlock = card.achievementUnlock;

						if (unlock != null && unlock != string.Empty) {
							if (AchievementDatabase.IsLastTier(unlock) == false) {
								continue;
							}

							AchievementData achievement = AchievementDatabase.GetAchievementData(unlock);
							Card ownedCard = card.GetCard();
							
							if (achievement != null && achievement.visible == false && ownedCard == null) {
								continue;
							}
						}	
					}

					// Cards from another season are skipped unless owned; cards with an empty
					// season always pass.
					if (card.seasonal != string.Empty && card.seasonal != SeasonalManager.Instance.Seasonal
						&& CardInventory.Instance.GetOwnedCardById(card.identificationName) == null) {
						continue;
					}
					
					// The buckets set the display order: collection pieces, then owned cards, then
					// cards the player level allows, then locked cards. At player level 5, an
					// unowned card needing level 7 is locked, and one needing level 5 is unlocked.
					if (card is BYOCoasterData || card.cardType == CardTypeEnum.BaseSet) {
						collectionCards.Add(card);
					} else {
						Card ownedCard = card.GetCard();
						
						if (ownedCard != null) {
							ownCards.Add(card);
						} else if (card.levelUnlock > Account.Instance.PlayerLevel) {
							lockedCards.Add(card);
						} else {
							unlockedCards.Add(card);
						}
					}
				}
				
				if (reorderedCards == null) {
					reorderedCards = new List<BaseCardData>();
				} else {
					reorderedCards.Clear();
				}
				
				reorderedCards.AddRange(collectionCards);
				reorderedCards.AddRange(ownCards);
				reorderedCards.AddRange(unlockedCards);
				reorderedCards.AddRange(lockedCards);

				reorderedCardsDirty = false;
			}

			// Content width grows by 325 per card from a base of -1723. For 10 cards offsetMax.x
			// is -1723 + 3250 = 1527. Under the coaster filter this drops to 470.75 with the
			// collection closed, or to 1364.5 with it open.
			cardListContent.offsetMax = -1723 * Vector2.right;
			cardListContent.offsetMax += 325f * (float)reorderedCards.Count * Vector2.right;

			bool enableCollection = (selectedFilter == COASTER);
			
			if (enableCollection) {
				if (CollectionButton.isOpen == false) {
					cardListContent.offsetMax -= 1056.25f * Vector2.right;
				} else {
					cardListContent.offsetMax -= 162.5f * Vector2.right;
				}
			}

			// Applied again after resizing, since the same normalized value maps to a different
			// offset once the content width changes.
			scrollRect.horizontalNormalizedPosition = previousScrollPosition;
			
			// Resize/Create/Populate pie list with filtered cards
			for (int i = 0, n = reorderedCards.Count; i < n; ++i) {
				BaseCardData card = reorderedCards[i];
				ParkEntityDataButton peButton = null;
				
				// Rebind resets the reused button's animation state.
				if (i < cardButtons.Count) {
					peButton = cardButtons[i];
					peButton.GetComponent<Animator>().Rebind();
				} else {
					// Only new buttons are configured here; reused buttons keep these settings.
					peButton = Instantiate(peDataListElementPrefab);
					peButton.transform.SetParent(cardListContent.transform, false);
					peButton.inBuildMenu = true;
					peButton.canBeResized = true;
					peButton.isDraggable = true;
					
					cardButtons.Add(peButton);
				}
				
				peButton.transform.localPosition = pos;
				peButton.transform.SetSiblingIndex(i);

				// While the collection is closed, collection pieces advance the slot only slightly
				// so they stack tightly. Base-set pieces are also moved to first sibling,
				// overriding the index set above, so later buttons draw over them. When the
				// collection is open they spread to 279.5 or 260. Chain-and-break pieces advance
				// 373.75 and other cards 325 in both cases.
				if (!CollectionButton.isOpen) {
					if (card is BYOCoasterData) {
						pos += 48.750004f * Vector3.right;
					} else if (card.cardType == CardTypeEnum.BaseSet) {
						if (card is CoasterChainAndBreakData) {
							pos += 373.75f * Vector3.right;
						} else {
							pos += 32.5f * Vector3.right;
						}
						
						peButton.transform.SetAsFirstSibling();
					} else {
						pos += 325 * Vector3.right;
					}
				} else if (card is BYOCoasterData) {
					pos += 279.5f * Vector3.right;
				} else if (card.cardType == CardTypeEnum.BaseSet) {
					if (card is CoasterChainAndBreakData) {
						pos += 373.75f * Vector3.right;
					} else {
						pos += 260 * Vector3.right;
					}
				} else {
					pos += 325 * Vector3.right;
				}	
				
				peButton.name = peDataListElementPrefab.name + "_" + card.identificationName;

				peButton.InitializePEButtonData(card);
			        	
				// One card per frame. If Refresh stops this coroutine midway, the remaining
				// buttons stay at the hidden position.
				yield return null;
			}

			// The collection button appears only under the coaster filter. It is created once at
			// the content origin and afterwards only reactivated.
			if (enableCollection && collectionButton != null) {
				if (coasterCollectionButton != null) {
					coasterCollectionButton.gameObject.SetActive(true);
				} else {
					CollectionButton collection = Instantiate(collectionButton);
					collection.transform.SetParent(cardListContent.transform, false);
					collection.transform.localPosition = Vector3.zero;
					coasterCollectionButton = collection;
				}
			}

			ShowCardsCoroutine = null;
		}
		
		/// <summary>
		/// With no sub-filter chosen, takes the first active entry under selectedFilter. If no
		/// filter is chosen either, it takes the first active entry and its filter. If nothing
		/// matches, both keep their values.
		/// </summary>
		void ComputeDefaultFilter() {
			if (selectedSubFilter == null) {
				for (int i = 0, n = CardDatabase.buildMenuFilterDatabase.Count; i < n; ++i) {
					BuildMenuFilter buildMenuFilter = CardDatabase.buildMenuFilterDatabase[i];
					
					if (buildMenuFilter.isActive) {
						if (selectedFilter == null || buildMenuFilter.filter == selectedFilter) {
							selectedSubFilter = buildMenuFilter.subFilter;

							if (selectedFilter == null) {
								selectedFilter = buildMenuFilter.filter;
							}

							return;
						}
					}
				}
			}
		}
		
		IEnumerator ShowSubFilters() {
			// A full layout happens only after a filter change or on a new instance; otherwise
			// only the selection highlight of the existing buttons is updated.
			if (selectedSubFilterNeeded) {
				if (CardDatabase.buildMenuFilterDatabase != null) {
					// Hide all subfilters
					Vector3 pos = -777 * Vector3.right - 100 * Vector3.up;
					Vector3 posHided = pos + 21000 * Vector3.right;
					
					for (int i = 0, n = categoryButtons.Count; i < n; ++i) {
						categoryButtons[i].transform.localPosition = posHided;
					}
					
					int j = 0;
					
					for (int i = 0, n = CardDatabase.buildMenuFilterDatabase.Count; i < n; ++i) {
						BuildMenuFilter buildMenuFilter = CardDatabase.buildMenuFilterDatabase[i];

						if (buildMenuFilter.isActive && buildMenuFilter.filter == selectedFilter) {
							// With no season running, the seasonal category appears only if some
							// seasonal card remains after the filtering below, meaning it is owned
							// or has an empty season. During a season the category always appears.
							if (buildMenuFilter.subFilter == SEASONAL && string.IsNullOrEmpty(SeasonalManager.Instance.Seasonal)) {
								List<BaseCardData> filteredCards = CardDatabase.GetCardsByFilter(buildMenuFilter.subFilter);
							
								for (int k = filteredCards.Count - 1; k >= 0; --k) {
									BaseCardData card = filteredCards[k];
									
									if (card.seasonal != string.Empty && card.seasonal != SeasonalManager.Instance.Seasonal
										&& CardInventory.Instance.GetOwnedCardById(card.identificationName) == null) {
										filteredCards.RemoveAt(k);
									}
								}
							
								if (filteredCards.Count == 0) {
									continue;
								}
							}

							CategoryButton categoryButton = null;
							
							if (j < categoryButtons.Count) {
								categoryButton = categoryButtons[j];
								categoryButton.GetComponent<Animator>().Rebind();
							} else {
								categoryButton = Instantiate(categoryButtonPrefab);
								categoryButton.transform.SetParent(categoryList, false);
									
								categoryButtons.Add(categoryButton);
							}
							
							categoryButton.transform.localPosition = pos;
							
							// Category buttons sit 210 units apart, starting at x = -777.
							pos += 210 * Vector3.right;

							categoryButton.name = categoryButtonPrefab.name + "_" + buildMenuFilter.subFilter;
							categoryButton.buildMenuCategory = new BuildMenuFilter(buildMenuFilter);
							categoryButton.selectionView = this;
							// Badges start hidden; ComputeRedBadge, started after this loop, fills
							// them in.
							categoryButton.redBadge.SetActive(false);
							categoryButton.Refresh(categoryButton.buildMenuCategory.subFilter == selectedSubFilter, false);
							
							++j;
							
							yield return null;
						}
					}
					
					// Cleared only after every button is laid out, so a run stopped midway lays
					// them all out again next time.
					selectedSubFilterNeeded = false;
				}
			} else {
				for (int i = 0, n = categoryButtons.Count; i < n; ++i) {
					CategoryButton categoryButton = categoryButtons[i];
					categoryButton.Refresh(categoryButton.buildMenuCategory.subFilter == selectedSubFilter, false);
				}
			}

			if (ComputeRedBadgeCoroutine != null) {
				StopCoroutine(ComputeRedBadgeCoroutine);
			}

			ComputeRedBadgeCoroutine = ComputeRedBadge();
			StartCoroutine(ComputeRedBadgeCoroutine);
			
			ShowSubFiltersCoroutine = null;
		}
		
		/// <summary>
		/// The selected main filter hides its badge, supplies the title and gets the backdrop slid
		/// behind it. Other buttons show a badge only when their count is positive and
		/// ComputeRedBadge has already written their badge text.
		/// </summary>
		void RefreshFilters() {
			if (selectedFilterNeeded) {
				for (int i = 0, n = peMainFilterButtons.Length; i < n; ++i) {
					ParkEntityDataFilterButton filterButton = peMainFilterButtons[i];

					if (filterButton.filter == selectedFilter) {
						Vector3 backFilterPos = filterBack.transform.position;
						
						if (backFilterPos.y != filterButton.transform.position.y) {
							ShowBackFilterCoroutine = ShowBackFilter(filterButton);
							StartCoroutine(ShowBackFilterCoroutine);
						}

						filterButton.redBadge.SetActive(false);
						selectionTitle.text = filterButton.hiddenTitleText.text;
					} else if (filterBadges != null && filterBadges.ContainsKey(filterButton.filter) && filterButton.redBadgeText.text != string.Empty) {
						filterButton.redBadge.SetActive(filterBadges[filterButton.filter] > 0);
					}
				}
			
				selectedFilterNeeded = false;
			}
		}
		
		/// <summary>
		/// Slides the backdrop over 0.25 s from one backdrop width left of x = 0 to x = 0, at the
		/// button's height. Lerp clamps its factor, so overshooting time lands exactly on the end.
		/// A hidden backdrop first appears at the start point and waits 0.2 s.
		/// </summary>
		IEnumerator ShowBackFilter(ParkEntityDataFilterButton filterButton) {
			Vector3 endPosition = new Vector3(0, filterButton.transform.position.y, filterButton.transform.position.z);
			Vector3 startPosition = endPosition - Vector3.right * filterBack.rectTransform.GetWidth();
			
			float totalTime = 0.25f;
			float timeElapsed = 0f;
			
			if (filterBack.enabled == false) {
				filterBack.enabled = true;
				filterBack.transform.position = Vector3.Lerp(startPosition, endPosition, timeElapsed / totalTime);
				
				yield return new WaitForSeconds(0.2f);
			}

			while (timeElapsed < totalTime) {
				timeElapsed += Time.deltaTime;
				filterBack.transform.position = Vector3.Lerp(startPosition, endPosition, timeElapsed / totalTime);

				yield return null;
			}
			
			ShowBackFilterCoroutine = null;
		}

		public static void SetNeedRedBadgesComputationNextTime() {
			filterBadgesDirty = true;
		}
				
		/// <summary>
		/// Adds amount, which may be negative, to the card's sub-filter count and to its mapped
		/// main filter's count, removing keys that reach zero. With both counts at 1 and amount -1,
		/// both keys vanish. Does nothing before the first count or after Dispose. It updates no UI
		/// and only asks the next ComputeRedBadge to rewrite the main buttons.
		/// </summary>
		public static void AddRedBadges(BaseCardData card, int amount) {
			if (filterBadges != null && subFilterBadges != null && amount != 0) {
				refreshMainRedBadgesNeeded = true;
				
				string subFilter = card.filter;

				if (subFilterBadges.ContainsKey(subFilter) == false) {
					subFilterBadges.Add(subFilter, 0);
				}

				subFilterBadges[subFilter] += amount;
				
				if (subFilterBadges[subFilter] <= 0) {
					subFilterBadges.Remove(subFilter);
				}

				if (CardDatabase.buildMenuFilterBySubFilter.ContainsKey(subFilter)) {
					string filter = CardDatabase.buildMenuFilterBySubFilter[subFilter].filter;
					
					if (filterBadges.ContainsKey(filter) == false) {
						filterBadges.Add(filter, 0);
					}

					filterBadges[filter] += amount;
				
					if (filterBadges[filter] <= 0) {
						filterBadges.Remove(filter);
					}
				}
			}
		}
		
		IEnumerator ComputeRedBadge() {
			if (filterBadges == null  || filterBadgesDirty) {
				if (filterBadges == null) {
					filterBadges = new Dictionary<string, int>();
					subFilterBadges = new Dictionary<string, int>();
				} else {
					filterBadges.Clear();
					subFilterBadges.Clear();
				}
				
				refreshMainRedBadgesNeeded = true;
				
				for (int i = 0, n = CardDatabase.AllCardDatabase.Count; i < n; ++i) {
					// Yields at every hundredth index including 0, so 250 cards take three frames.
					if (i % 100 == 0) {
						yield return null;
					}
					
					Card ownedCard = CardDatabase.AllCardDatabase[i].GetCard();

					if (ownedCard != null && ownedCard.IsNewCard()) {
						AddRedBadges(CardDatabase.AllCardDatabase[i], 1);
					}
				}

				filterBadgesDirty = false;
			}

			if (refreshMainRedBadgesNeeded) {
				for (int i = 0, n = peMainFilterButtons.Length; i < n; ++i) {
					ParkEntityDataFilterButton button = peMainFilterButtons[i];
					button.redBadge.SetActive(false);
					
					// Filters with no key keep the badge hidden just above. The selected filter
					// gets its text but no visible badge.
					if (filterBadges.ContainsKey(button.filter)) {
						int badge = filterBadges[button.filter];
						button.redBadgeText.text = badge.ToString();
						
						if (button.filter != selectedFilter) {
							button.redBadge.SetActive(badge > 0);
						}
					
						yield return null;
					}
				}
				
				refreshMainRedBadgesNeeded = false;
			}

			// Category badges are rewritten on every run, whatever the dirty flags say.
			for (int i = 0, n = categoryButtons.Count; i < n; ++i) {
				CategoryButton button = categoryButtons[i];
				button.redBadge.SetActive(false);
				
				if (subFilterBadges.ContainsKey(button.buildMenuCategory.subFilter)) {
					int badge = subFilterBadges[button.buildMenuCategory.subFilter];
					button.redBadgeText.text = badge.ToString();
					button.redBadge.SetActive(badge > 0);
					
					yield return null;
				}
			}

			ComputeRedBadgeCoroutine = null;
		}
		
		#endregion Select an Instance of an Entity to place
		
		#region User Input Callbacks

		/// <summary>
		/// Reverses TransitionIn: removes this view, restores the three views TransitionIn removed,
		/// and returns the game to its normal state.
		/// </summary>
		public void UI_CancelButton() {
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1.0f);

			ViewManager viewManager = ViewManager.Instance;
			
			viewManager.RemoveView(ViewID.ParkEntitySelectionView, null, false);
			viewManager.AddView(ViewID.BUILD_ESTIMATE);
			viewManager.AddView(ViewID.BUILD_TRACK);
			viewManager.AddView(ViewID.PARK_RIDE_CONTROL);
			
			EventSystem.Dispatch(GameStateEvent.NormalGameState);
		}

        #endregion User Input Callbacks

        #region Data Binding

        public override void UpdateView(object data) {
			if(data == null) {
				return;
			}

			SelectionViewUpdateType type = SelectionViewUpdateType.None;
			string dataToChange = null;
			if(data is object[]) {

				object[] dataArray = (object[])data;

				// Expects a boxed int, either alone or as the first element beside a string, such
				// as new object[] { (int)SelectionViewUpdateType.SetFilter, filterName }.
				type = (SelectionViewUpdateType)(int)dataArray[0];
				dataToChange = (string)dataArray[1];

			} else {
				type = (SelectionViewUpdateType)(int)data;
			}

			switch(type) {
				case SelectionViewUpdateType.RefreshSelectionList:
					Refresh();
					break;
				case SelectionViewUpdateType.SetFilter:
					SetFilter(dataToChange);
					break;
				case SelectionViewUpdateType.SetSubFilter:
					SetSubFilter(dataToChange);
					break;
			}
		}
		
		/// <summary>
		/// A new filter clears the sub-filter so ComputeDefaultFilter picks that filter's first
		/// active one. It also forces the filter and category buttons to be laid out again and
		/// resets scrolling to the left. Choosing the current filter again does nothing.
		/// </summary>
		public void SetFilter(string filter){
			if (selectedFilter != filter) {
				selectedFilter = filter;
				selectedFilterNeeded = true;
				selectedSubFilter = null;
				selectedSubFilterNeeded = true;
				
				previousScrollPosition = 0f;
				
				SetNeedCardsReorderingNextTime();
		
				Refresh();
			}
		}
		
		/// <summary>
		/// Unlike SetFilter, this does not lay out the category buttons again; ShowSubFilters only
		/// re-highlights them.
		/// </summary>
		public void SetSubFilter(string subFilter){
			if (selectedSubFilter != subFilter) {				
				selectedSubFilter = subFilter;

				previousScrollPosition = 0f;
				
				SetNeedCardsReorderingNextTime();

				Refresh();
			}
		}

		#endregion Data Binding
	}
}
