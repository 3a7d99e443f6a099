/*
 * Shows one peep's stats. UpdateView takes a PeepViewData, keeps its PeepComponent, and in one
 * pass fills the fun, satiety and hygiene values, the profile texts, the satisfaction slider and
 * the happiness icon from it. While the view is open the main HUD has lost focus, and it regains
 * focus on transition out. The back button closes the view and tells the thought bubble display it
 * was tapped.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.AI.Peeps;

namespace Evrivik.RCTM.Views
{
    public class PeepView : BaseView {
        #region DataType enum 

        public enum DataType {
            configInfo,
            peepProfileInfo,
            peepNeedsInfo
        }

        #endregion DataType enum
        
        #region Member Variables

        [SerializeField] PeepHappinessIcon peepHappinessIcon = default;
        [SerializeField] Slider satisfactionSlider = default;

        [SerializeField] Text funValueText         = default;
        [SerializeField] Text satietyValueText     = default;
        [SerializeField] Text hygieneValueText     = default;
        
        [SerializeField] RectTransform detailedStats = default;

        [SerializeField] Text ageValueText = default;
        [SerializeField] Text favoriteFoodValueText = default;
        [SerializeField] Text favoriteIntensityText = default;

        protected PeepComponent peepComponent;

        #endregion Member Variables

        public class PeepViewData {
            public PeepComponent peepComponent;
        }

        #region Transition

        public override void TransitionIn(ViewTransitionComplete onInComplete) {
            ViewManager viewManager = ViewManager.Instance;
            
            // Also removes the main menu if it is active and dispatches the close event for
            // marketing campaign feedback before the base transition runs.
            viewManager.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewLostFocus();
            
            if (viewManager.IsActiveView(ViewID.MainMenu)) {
                viewManager.RemoveView(ViewID.MainMenu, null, false);
            }

            OnBackButtonPressed = CloseView;
            EventSystem.Dispatch(CampaignBoostEvents.OnCloseMarketingCampaignFeedBack);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete) {
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewGainedFocus();

            base.TransitionOut(onOutComplete);
        }
        
        #endregion Transition
        
        public override void UpdateView(object data) {
            // Any other data, null included, is ignored, and the fields keep their values.
            if(data is PeepViewData) {
                PeepViewData viewData = (PeepViewData) data;

                peepComponent = viewData.peepComponent;

                UpdatePeepViewInfoFields();
            }
        }

        void UpdatePeepViewInfoFields() {
            // Stats show as whole numbers, floored and clamped at zero.
            funValueText.text      = FloorAboveZero(peepComponent.Fun).ToString();
            satietyValueText.text  = FloorAboveZero(peepComponent.Satiety).ToString();
            hygieneValueText.text  = FloorAboveZero(peepComponent.Hygiene).ToString();
            
            ageValueText.text                 = EnumToStringConverter.GetStringForPeepAgeType(peepComponent.PeepProfileType);
            favoriteFoodValueText.text        = EnumToStringConverter.GetStringForFoodType(peepComponent.FoodPreference);
            // Favourite intensity comes from the profile type, as age does.
            favoriteIntensityText.text        = EnumToStringConverter.GetStringForPeepFavoriteIntensity(peepComponent.PeepProfileType);

            UpdateSatisfactionSliderAndIcon();
        }

        void UpdateSatisfactionSliderAndIcon() {
            float peepSatisfaction = peepComponent.GetPeepSatisfaction();
            
            peepHappinessIcon.SetHappinessIcon(peepSatisfaction);
            // Satisfaction is divided by 100 for the slider, so 75 fills three quarters of it.
            satisfactionSlider.normalizedValue = peepSatisfaction / 100.0f;
        }

        /// <summary>
        /// Floors, then clamps negatives to zero: 3.9 gives 3, and -0.5 floors to -1 and gives 0.
        /// </summary>
        int FloorAboveZero(float floatValue) {
            int flooredFloat = Mathf.FloorToInt(floatValue);

            if (flooredFloat < 0) {
                return 0;
            }

            return flooredFloat;
        }
        
        public void UI_InfoButtonPressed() {
            // Each press flips the detailed stats panel between shown and hidden.
            detailedStats.gameObject.SetActive(!detailedStats.gameObject.activeSelf);
        }
        
        #region User Input Callbacks

        /// <summary>
        /// Back-button handler set in TransitionIn. It removes this view, then notifies the thought
        /// bubble display.
        /// </summary>
        private void CloseView(){
            ViewManager.Instance.RemoveView(ViewID.PeepView, null, false);
            
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }

        #endregion User Input Callbacks
    }
}
