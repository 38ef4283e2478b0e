using SydeLio.Utils.Helpers;
using Xunit;

namespace SydeLio.Tests
{
    // Field lists are shown through the registration page (AccountTests); these are the replies the server replacement never gives.
    public class ApiFormatterTests
    {
        [Fact]
        public void ValuesThatAreNoListGiveOnlyTheirNameAndOtherRepliesPassUnchanged()
        {
            Assert.Equal("detail:\n\n", ApiFormatter.FormatApiErrors("{\"detail\":\"x\"}").Replace("\r", ""));
            Assert.Equal("Bad Gateway", ApiFormatter.FormatApiErrors("Bad Gateway"));
        }
    }
}
