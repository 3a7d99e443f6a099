using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class StartTests : GameTest
    {
        class ParkEnteredObserver : IEventObserver
        {
            public bool entered;
            public void HandleEvent(System.IComparable gameEvent, object data)
            {
                if ((GameStateEvent)gameEvent == GameStateEvent.ParkEntered) entered = true;
            }
        }

        [Fact]
        public void TheStartRunsFromTheSplashToTheParkWithTheMainHUD()
        {
            Engine.Start();
            var observer = new ParkEnteredObserver();
            EventSystem.Register(observer, typeof(GameStateEvent));

            for (int frame = 0; frame < 30 * 60 && !observer.entered; frame++) Engine.Frame();

            Assert.True(observer.entered);
            Assert.Equal("Park", SceneManager.GetActiveScene().name);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.MainHUDView));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
