using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class TrainStationAndTilingTests : GameTest
    {
        [Fact]
        public void TappingTheTrainStationOpensItsBubbleViewAndTappingElsewhereClosesIt()
        {
            TrainStationIconMarkerManager.Instance.OpenIconMarkerBubbles();
            Engine.Frames(2);

            TrainStationIconMarkerView view = Object.FindObjectOfType<TrainStationIconMarkerView>();
            Assert.NotNull(view);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.TrainStationIconMarkerView));
            Assert.True(TrainStationIconMarkerManager.Instance.AreBubblesOpen);

            TrainStationIconMarkerManager.Instance.CloseIconMarkerBubbles();
            Engine.Frames(2);

            Assert.False(ViewManager.Instance.IsActiveView(ViewID.TrainStationIconMarkerView));
            Assert.False(TrainStationIconMarkerManager.Instance.AreBubblesOpen);
            TrainStationIconMarkerManager.Instance.Dispose();
        }

        [Fact]
        public void NightLightsTexturePlaysItsTilesOnlyWhileUpdating()
        {
            GameObject lights = new GameObject("NightLights");
            AnimateTiledTexture texture = lights.AddComponent<AnimateTiledTexture>();
            Engine.Frames(10);
            Assert.Equal(0, texture.FrameIndex);

            texture.StartUpdatingTiling();
            Engine.Seconds(0.25f);
            Assert.True(texture.FrameIndex > 0);

            texture.StopUpdatingTiling();
            Engine.Frames(10);
            Assert.Equal(0, texture.FrameIndex);
        }

        [Fact]
        public void ACoasterNodeTogglesBetweenSmallAndWideInfluence()
        {
            CoasterSuperNode node = new GameObject("Node").AddComponent<CoasterSuperNode>();
            Assert.Equal(CoasterSuperNode.InfluenceType.None, node.influenceType);
            Assert.Equal(CoasterSuperNode.InfluenceType.Wide, node.ToggleInfluenceType());
            Assert.Equal(CoasterSuperNode.InfluenceType.None, node.ToggleInfluenceType());
        }
    }
}
