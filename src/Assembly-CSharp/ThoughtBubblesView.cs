/*
 * Passes the thought bubble view's enable, disable and tap events to PeepsThoughtsDisplayManager,
 * subscribing to InputSystem.onTap on enable and unsubscribing on disable, so taps reach it only
 * while enabled.
 */
using UnityEngine;

namespace Evrivik.RCTM.Views {
	public class ThoughtBubblesView : BaseView {
        public void OnEnable()
        {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewOpened(gameObject);
			InputSystem.onTap += OnTapHandler;
        }
        
		public void OnDisable()
        {
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewClosed();
			InputSystem.onTap -= OnTapHandler;
		}

		void OnTapHandler(Vector2 tapPosition)
		{
			PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
		}
    }
}
