using Xunit;

namespace Tests
{
    public class SmokeTest : SceneTest
    {
        [Fact]
        public void CreateGroundNextGoesToForward()
        {
            Guardian();
            Click("Button_BigZoneCreateGround_Next");
            Assert.Equal("Canvas_big_zone_create_forward", Screen);
        }
    }
}
