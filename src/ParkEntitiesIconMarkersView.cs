/*
 * Overlay view while park entity and park expansion icon markers are shown. Opening and closing
 * notify both marker managers, and opening passes this view's GameObject. UpdateView forwards a
 * filter array to the entity marker manager only.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.Views
{
    public class ParkEntitiesIconMarkersView : BaseView
    {
        /// <summary>
        /// Values sent as an array through UpdateView to choose which marker kinds the entity
        /// marker manager shows.
        /// </summary>
        public enum IconMarkerTypeFilter
        {
            ShowBroken,
            ShowDisconnected,
            ShowCollect,
            ShowNotOpen
        }

        #region INHERITANCE

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            ParkEntitiesIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewOpened(gameObject);
            ParkExpansionIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewOpened(gameObject);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            ParkEntitiesIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewClosed();
            ParkExpansionIconMarkerManager.Instance.OnParkEntitiesIconMarkersViewClosed();

            base.TransitionOut(onOutComplete);
        }

        public override void UpdateView(object data)
        {
            // A null value is forwarded as null, and any other data type is ignored so the filters
            // stay as they were. The expansion marker manager never receives filters.
            if (data is IconMarkerTypeFilter[])
                ParkEntitiesIconMarkerManager.Instance.UpdateShowIconFilters(data as IconMarkerTypeFilter[]);
            else if (data == null)
                ParkEntitiesIconMarkerManager.Instance.UpdateShowIconFilters(null);
        }

        #endregion
    }
}
