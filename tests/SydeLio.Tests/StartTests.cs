using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public void StartShowsTheDeviceSearchAndTheMenuOpensItsPages()
        {
            var screen = app.Home();
            Assert.Contains("== Search device ==", screen);
            screen = app.Do("menu About");
            Assert.Contains("About", screen);
        }
    }
}
