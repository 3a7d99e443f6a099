/*
 * Tells TrainStationIconMarkerManager when the train station marker view opens, passing its
 * GameObject, and when it closes; both calls come before the base transition runs.
 */
using UnityEngine;

namespace Evrivik.RCTM.Views {
    public class TrainStationIconMarkerView : BaseView {
		public override void TransitionIn(Copper.Module.ViewManagerSystem.ViewTransitionComplete onInComplete)
		{
			TrainStationIconMarkerManager.Instance.OnTrainStationIconMarkersViewOpened(this.gameObject);
            
			base.TransitionIn(onInComplete);
		}
		
		public override void TransitionOut(Copper.Module.ViewManagerSystem.ViewTransitionComplete onOutComplete)
		{
			TrainStationIconMarkerManager.Instance.OnTrainStationIconMarkersViewClosed();

			base.TransitionOut(onOutComplete);
		}
    }
}
