/*
 * Opens the debug info view by its ID through ViewManager and checks that it is created under the
 * main canvas and registered as active. It then removes the view by the same ID and checks that
 * both the object and the registration are gone.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class ViewManagerTests : GameTest
    {
        [Fact]
        public void ViewManagerOpensAViewFromItsPrefabFileAndClosesItUnderTheSameId()
        {
            // A ViewID value is the StringHasher hash of the view's name, shown here for
            // MainHUDView.
            Assert.Equal((int)ViewID.MainHUDView, StringHasher.AdHocHash("MainHUDView"));

            ViewManager.Instance.AddView(ViewID.DebugInfoView);
            // The view is checked only after these frames have run.
            Engine.Frames(2);

            DebugInfoView view = Object.FindObjectOfType<DebugInfoView>();
            Assert.NotNull(view);
            Assert.Same(ViewManager.Instance.GetMainCanvas().transform, view.transform.parent);
            Assert.Equal(ViewID.DebugInfoView, view.viewID);
            Assert.True(ViewManager.Instance.IsActiveView((int)ViewID.DebugInfoView));

            ViewManager.Instance.RemoveView(view.viewID);
            // Unity destroys objects at the end of a frame, so frames must pass before
            // FindObjectOfType stops finding the view.
            Engine.Frames(2);

            Assert.Null(Object.FindObjectOfType<DebugInfoView>());
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.DebugInfoView));
        }
    }
}
