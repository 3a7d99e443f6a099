/*
 * Base for views driven by the view manager. It stores the view's ID and keeps one back-button
 * handler subscribed to InputSystem while the view is shown and focused.
 */
using System;
using Copper.Module.ViewManagerSystem;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    public class BaseView : MonoBehaviour, IView
    {
        public IComparable viewID
        {
            get { return _viewID; }
        }

        protected InputSystem.BackButtonPressedHandler OnBackButtonPressed
        {
            get { return onBackButtonPressed; }
            // Replacing the handler unregisters the old one first and then registers the new one,
            // so the old handler stops receiving back presses.
            set
            {
                UnregisterBackButtonAction();
                onBackButtonPressed = value;
                RegisterBackButtonAction();
            }
        }

        protected InputSystem.BackButtonPressedHandler onBackButtonPressed;
        /// <summary>
        /// Tracks whether the handler is subscribed, so repeated register or unregister calls add
        /// or remove it only once.
        /// </summary>
        private bool backButtonRegistered;

        private IComparable _viewID;

        protected void RegisterBackButtonAction()
        {
            if (onBackButtonPressed != null && !backButtonRegistered)
            {
                backButtonRegistered = true;
                InputSystem.onBackButtonPressed +=  onBackButtonPressed;
            }
        }

        protected void UnregisterBackButtonAction()
        {
            if (onBackButtonPressed != null && backButtonRegistered)
            {
                backButtonRegistered = false;
                InputSystem.onBackButtonPressed -= onBackButtonPressed;
            }
        }

        public virtual void DestroyView()
        {

        }
        
        public void SetViewID(IComparable viewID)
        {
            _viewID = viewID;
        }

        public virtual void TransitionIn(ViewTransitionComplete onInComplete)
        {
            RegisterBackButtonAction();
            // The completion callback is invoked synchronously before this method returns.
            onInComplete();
        }

        public virtual void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UnregisterBackButtonAction();
            onOutComplete();
        }

        public virtual void UpdateView(object data)
        {

        }

        /// <summary>
        /// Losing focus detaches the back-button handler, and regaining focus reattaches the same
        /// one.
        /// </summary>
        public virtual void ViewLostFocus()
        {
            UnregisterBackButtonAction();
        }

        public virtual void ViewGainedFocus()
        {
            RegisterBackButtonAction();
        }
    }
}
