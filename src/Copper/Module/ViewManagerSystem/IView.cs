using System;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>What the ViewManager calls on a view it has opened.</summary>
    public interface IView
    {
        IComparable viewID { get; }

        void SetViewID(IComparable viewID);

        void UpdateView(object data);

        void TransitionIn(ViewTransitionComplete onInComplete);

        void TransitionOut(ViewTransitionComplete onOutComplete);

        void ViewLostFocus();

        void ViewGainedFocus();

        void DestroyView();
    }
}
